using System.Net;
using System.Net.Sockets;
using SELNEDOR.Models;
using SELNEDOR.Utils;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file-transfer job as ServiceViewModel and ClientViewModel set it up, on 127.0.0.1.
    /// </summary>
    public class TransferTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("transfer").FullName;
        private readonly TcpTouchRpcService service = new TcpTouchRpcService();
        private readonly int port;

        public TransferTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service.Setup(new TouchSocketConfig()
                .SetListenIPHosts(new IPHost[] { new IPHost(port) })
                .SetVerifyToken("FileService")
                .UsePlugin()
                .SetBufferLength(1024 * 1024 * 1)
                .ConfigurePlugins(a =>
                {
                    a.Add<MyPlugin>();
                }));
            service.Start();
        }

        public void Dispose()
        {
            service.SafeDispose();
            Directory.Delete(dir, true);
        }

        // The other side is the service, or (relayed) a second client addressed by its ID.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PushedAndPulledFilesArriveWhole(bool relayed)
        {
            using var client = Connect("FileService");
            using var other = relayed ? Connect("FileService") : null;
            string local = NewFile("local.bin", 3 * 1024 * 1024 + 5);
            string remote = NewFile("remote.bin", 2 * 1024 * 1024 + 7);
            // NewFile overwrites a longer file; AllowBreakpoint goes on from a partial one.
            File.WriteAllBytes(Path.Combine(dir, "pushed.bin"), new byte[4 * 1024 * 1024]);
            File.WriteAllBytes(Path.Combine(dir, "pulled.bin"), File.ReadAllBytes(remote).AsSpan(0, 1024 * 1024).ToArray());
            var push = Model(TransferType.Push, local, "pushed.bin", TransferFlags.NewFile);
            var pull = Model(TransferType.Pull, remote, "pulled.bin", TransferFlags.AllowBreakpoint);

            var pushed = relayed ? client.PushFileAsync(other.ID, push.FileOperator) : client.PushFileAsync(push.FileOperator);
            var pulled = relayed ? client.PullFileAsync(other.ID, pull.FileOperator) : client.PullFileAsync(pull.FileOperator);

            Assert.Equal(ResultCode.Success, (await pushed).ResultCode);
            Assert.Equal(ResultCode.Success, (await pulled).ResultCode);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(Path.Combine(dir, "pushed.bin")));
            Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(Path.Combine(dir, "pulled.bin")));
            for (int i = 0; i < 50 && (push.Progress != 1 || pull.Progress != 1); i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(1, push.Progress);
            Assert.Equal(1, pull.Progress);
        }

        [Fact]
        public async Task TransferCancelledAfterStartEndsCanceled()
        {
            using var client = Connect("FileService");
            string local = NewFile("big.bin", 8 * 1024 * 1024);
            var push = new FileOperator { ResourcePath = local, SavePath = Path.Combine(dir, "pushed.bin") };
            var pull = new FileOperator { ResourcePath = local, SavePath = Path.Combine(dir, "pulled.bin") };
            var transfers = new[] { client.PushFileAsync(push), client.PullFileAsync(pull) };

            // As CancelTransfer does: the token is given after the transfer has started, then cancelled.
            var source = new CancellationTokenSource();
            push.Token = source.Token;
            pull.Token = source.Token;
            source.Cancel();
            await Task.WhenAll(transfers);

            Assert.True(push.IsEnd && pull.IsEnd);
            Assert.Equal(ResultCode.Canceled, push.Result.ResultCode);
            Assert.Equal(ResultCode.Canceled, pull.Result.ResultCode);
        }

        [Fact]
        public void WrongVerifyTokenCannotConnect()
        {
            Assert.ThrowsAny<Exception>(() => Connect("NotFileService"));
        }

        private TcpTouchRpcClient Connect(string token)
        {
            var client = new TcpTouchRpcClient();
            client.Setup(new TouchSocketConfig()
                .SetRemoteIPHost(new IPHost("127.0.0.1:" + port))
                .SetVerifyToken(token)
                .SetBufferLength(1024 * 1024)
                .ConfigurePlugins(a =>
                {
                    a.Add<MyPlugin>();
                }).UsePlugin());
            client.Connect(5000);
            return client;
        }

        private TransferModel Model(TransferType type, string resource, string save, TransferFlags flags)
        {
            var model = new TransferModel
            {
                FilePath = resource,
                FileOperator = new FileOperator { ResourcePath = resource, SavePath = Path.Combine(dir, save), Flags = flags },
                TransferType = type
            };
            model.Start();
            return model;
        }

        private string NewFile(string name, int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
