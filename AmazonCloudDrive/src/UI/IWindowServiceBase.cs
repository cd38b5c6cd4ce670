/*
 * Common window contract: close the window, check whether it is open, and run a dialog function
 * over an IDialogService through three ShowModalDialog overloads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI
{
    public interface IWindowServiceBase
    {
        void Close();
        bool IsOpen { get; }
        /// <summary>
        /// These overloads differ only in the delegate's return type, so a lambda argument selects
        /// one by what it returns.
        /// </summary>
        Task<DialogResult> ShowModalDialog(Func<IDialogService, Task<DialogResult>> action);
        Task<bool> ShowModalDialog(Func<IDialogService, Task<bool>> action);
        IReadOnlyCollection<string> ShowModalDialog(Func<IDialogService, IReadOnlyCollection<string>> action);
    }
}
