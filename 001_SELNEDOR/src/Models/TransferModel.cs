using CommunityToolkit.Mvvm.ComponentModel;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;

namespace SELNEDOR.Models
{
    public enum TransferType
    {
        Push,
        Pull
    }

    /// <summary>
    /// One row of the transfer list: a file and the FileOperator that moves it.
    /// </summary>
    public partial class TransferModel : ObservableObject
    {
        [ObservableProperty]
        private string fileLength;
        [ObservableProperty]
        private string filePath;
        [ObservableProperty]
        private FileOperator fileOperator;
        [ObservableProperty]
        private TransferType transferType;

        /// <summary>
        /// Read through to FileOperator.Progress, so it is never behind the transfer's end.
        /// </summary>
        public double Progress => FileOperator.Progress;

        /// <summary>
        /// Raises the change of Progress every 100 ms until the transfer ends, then once more.
        /// </summary>
        public void Start()
        {
            LoopAction.CreateLoopAction(-1, 100, loop =>
            {
                bool end = FileOperator.IsEnd;
                OnPropertyChanged(nameof(Progress));
                if (end)
                {
                    loop.Dispose();
                }
            }).RunAsync();
        }
    }
}
