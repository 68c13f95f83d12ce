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
        [ObservableProperty]
        private double progress;

        /// <summary>
        /// Copies FileOperator.Progress into Progress every 100 ms until the transfer ends, then once more.
        /// </summary>
        public void Start()
        {
            LoopAction.CreateLoopAction(-1, 100, loop =>
            {
                // IsEnd is read first: it is set after the final Progress, so that one is not missed.
                bool end = FileOperator.IsEnd;
                Progress = FileOperator.Progress;
                if (end)
                {
                    loop.Dispose();
                }
            }).RunAsync();
        }
    }
}
