using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;

namespace SELNEDOR.Utils
{
    /// <summary>
    /// Added by both programs. Before a side reads or writes a file for a transfer it asks its plugins, and
    /// refuses unless one permits; this one permits every file operation that reaches this side.
    /// </summary>
    public class MyPlugin : TouchRpcPluginBase
    {
        public override void OnFileTransfering(ITcpClientBase client, FileOperationEventArgs e)
        {
            e.IsPermitOperation = true;
        }
    }
}
