using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Resources;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.AboutWindow
{
    [ExcludeFromCodeCoverage]
    public class AboutViewModel : ReactiveLiteObject
    {
        private IAppInfo _appInfo;
        public IAppInfo AppInfo 
        { 
            get => _appInfo;
            set => this.RaiseAndSetIfChanged(ref _appInfo, value);
        }

        /// <summary>
        /// Formatted once, when the object is created, with the current year filled into the
        /// localized text.
        /// </summary>
        private string _copyrightNotice = string.Format(Strings.clouddrive_desktop_aboutwindow_copyright, DateTime.Now.Year);
        public string CopyrightNotice 
        { 
            get => _copyrightNotice;
            set => this.RaiseAndSetIfChanged(ref _copyrightNotice, value);
        }
    }
}
