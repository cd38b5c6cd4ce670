namespace Amazon.CloudDrive.Infrastructure.Native
{
	using System;

    /// <summary>
    /// Represents the <see cref="DllNotFoundException"/> but the DLL was found, it just wasn't able to be loaded into the Mono App
    /// for some reason.
    /// </summary>
    public class DllFoundButNotLoadedException : DllNotFoundException
    {
        #region constructor

        public DllFoundButNotLoadedException(string message)
			: base(message)
		{
            // The message is checked after the base constructor has already run with it.
            if (message == null) throw new ArgumentNullException("message");
		}

        #endregion constructor
    }
}
