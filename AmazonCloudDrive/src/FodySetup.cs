/*
 * Checks at startup that null guards are in effect. A public method must throw
 * ArgumentNullException when passed null and InvalidOperationException when it would return null.
 * Validate throws NotImplementedException if either check does not hold.
 */
using System;

namespace Amazon.CloudDrive
{
    public static class FodySetup
    {
        public static bool NullGuardEnabled()
        {
            try
            {
                // Reaching the next line means no exception was thrown, so the guards are reported
                // as off.
                PublicMethod_ShouldThrow_ArgumentNullException(null);
                return false;
            }
            catch (ArgumentNullException)
            {
                // all good
            }

            try
            {
                PublicMethod_ShouldThrow_WhenNullReturned();
                return false;
            }
            catch (InvalidOperationException)
            {
                // all good
            }

            return true;
        }

        public static void PublicMethod_ShouldThrow_ArgumentNullException(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException(nameof(o), "[NullGuard] o is null.");
            }
        }

        public static object PublicMethod_ShouldThrow_WhenNullReturned()
        {
            // The condition is always true, so this method always throws.
            if (null == null)
            {
                throw new InvalidOperationException(
                    "[NullGuard] Return value of method 'System.Object Amazon.CloudDrive.FodySetup::PublicMethod_ShouldThrow_WhenNullReturned()' is null.");
            }

            return null;
        }

        public static void Validate()
        {
            var result = NullGuardEnabled();

            if (!result)
            {
                throw new NotImplementedException("Fody validation failed.  Please make sure the appropriate modules are enabled.");
            }
        }
    }
}
