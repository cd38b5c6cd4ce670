namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The status line of a transfer list: counts and bytes of the items, the status text, its
    /// tooltip and icon, and the errored-items text shown while items are in error.
    /// </summary>
    public class TransferMessageViewModel : ReactiveLiteObject
    {
        private int _totalItemCount;
        private int _remainingItemCount;
        private int _completedItemCount;
        private int _erroredItemCount;
        private int _canceledItemsCount;
        private long _remainingBytes;
        private long _completedBytes;
        private bool _transferInProgress;
        private string _statusMessageString;
        private string _statusMessageToolTipString;
        private string _erroredItemsString;
        private TransferStatusMessageIcon _statusIcon;

        public int TotalItemCount { get => _totalItemCount; set => RaiseAndSetIfChanged(ref _totalItemCount, value); }

        public int RemainingItemCount { get => _remainingItemCount; set => RaiseAndSetIfChanged(ref _remainingItemCount, value); }

        public int CompletedItemCount { get => _completedItemCount; set => RaiseAndSetIfChanged(ref _completedItemCount, value); }

        public int ErroredItemCount
        {
            get => _erroredItemCount;
            set
            {
                RaiseAndSetIfChanged(ref _erroredItemCount, value);
                RaisePropertyChanged(nameof(ShowErroredItemsString));
            }
        }

        public int CanceledItemsCount { get => _canceledItemsCount; set => RaiseAndSetIfChanged(ref _canceledItemsCount, value); }

        public long RemainingBytes { get => _remainingBytes; set => RaiseAndSetIfChanged(ref _remainingBytes, value); }

        public long CompletedBytes { get => _completedBytes; set => RaiseAndSetIfChanged(ref _completedBytes, value); }

        public bool TransferInProgress { get => _transferInProgress; set => RaiseAndSetIfChanged(ref _transferInProgress, value); }

        public string StatusMessageString { get => _statusMessageString; set => RaiseAndSetIfChanged(ref _statusMessageString, value); }

        public string StatusMessageToolTipString { get => _statusMessageToolTipString; set => RaiseAndSetIfChanged(ref _statusMessageToolTipString, value); }

        public string ErroredItemsString { get => _erroredItemsString; set => RaiseAndSetIfChanged(ref _erroredItemsString, value); }

        public TransferStatusMessageIcon StatusIcon { get => _statusIcon; set => RaiseAndSetIfChanged(ref _statusIcon, value); }

        /// <summary>
        /// The errored-items text joins the status text only while some items are in error.
        /// </summary>
        public bool ShowErroredItemsString => ErroredItemCount > 0 && !string.IsNullOrEmpty(ErroredItemsString);
    }
}
