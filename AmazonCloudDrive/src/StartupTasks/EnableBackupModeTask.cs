/*
 * A startup task adds the Backup flag to the customer's app mode in customer settings and
 * completes synchronously.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.StartupTasks
{
    public class EnableBackupModeTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;

        public EnableBackupModeTask(ICustomerSettings customerSettings)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException("customerSettings");
            }

            _customerSettings = customerSettings;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // A bitwise OR keeps any mode flags already set, and running it again changes nothing.
            _customerSettings.AppMode |= AppMode.Backup;

            return Task.FromResult(true);
        }
    }
}
