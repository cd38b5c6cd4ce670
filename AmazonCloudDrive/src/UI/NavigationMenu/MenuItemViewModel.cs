using System;
using System.Windows.Input;

namespace Amazon.CloudDrive.UI.NavigationMenu
{
    /// <summary>
    /// One entry of the drive window's navigation menu: its text and icon, the command that opens
    /// its screen, and whether it is selected and shown collapsed (icon only).
    /// </summary>
    public class MenuItemViewModel : ReactiveLiteObject
    {
        private bool _collapsed;
        private bool _selected;

        public MenuItemViewModel(string identifier, string text, ImageType icon, ICommand showTabCommand)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            Text = text;
            Icon = icon;
            ShowTabCommand = showTabCommand ?? throw new ArgumentNullException(nameof(showTabCommand));
        }

        public string Identifier { get; }

        public string Text { get; }

        public ImageType Icon { get; }

        public ICommand ShowTabCommand { get; }

        public bool Collapsed
        {
            get => _collapsed;
            set => RaiseAndSetIfChanged(ref _collapsed, value);
        }

        public bool Selected
        {
            get => _selected;
            set => RaiseAndSetIfChanged(ref _selected, value);
        }
    }
}
