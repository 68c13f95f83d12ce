// Stand-in for TouchSocket written for this project: the file-transfer service, its clients and their plugins.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using TouchSocket.Core;
using TouchSocket.Sockets;

namespace TouchSocket.Rpc.TouchRpc
{
    [Flags]
    public enum TransferFlags
    {
        /// <summary>Overwrite the destination (also when no flag is set).</summary>
        NewFile = 1,
        /// <summary>Keep a partial destination and go on from its length.</summary>
        AllowBreakpoint = 2
    }

    /// <summary>
    /// One file transfer: what to send where, and its state while it runs.
    /// </summary>
    public class FileOperator
    {
        private volatile bool isEnd;
        private volatile Result result = new Result(ResultCode.Default);

        public string ResourcePath { get; set; }

        public string SavePath { get; set; }

        public TransferFlags Flags { get; set; }

        /// <summary>
        /// Read before every chunk, so it may be set after the transfer has started.
        /// </summary>
        public CancellationToken Token { get; set; }

        /// <summary>
        /// 0..1; 1 once the transfer succeeded.
        /// </summary>
        public double Progress { get; internal set; }

        public bool IsEnd => isEnd;

        /// <summary>
        /// ResultCode.Default while running.
        /// </summary>
        public Result Result => result;

        internal Result Finish(Result end)
        {
            result = end;
            if (end.ResultCode == ResultCode.Success)
            {
                Progress = 1;
            }
            isEnd = true;
            return end;
        }
    }

    public class FileOperationEventArgs : TouchSocketEventArgs
    {
        /// <summary>
        /// False unless a plugin permits the operation.
        /// </summary>
        public bool IsPermitOperation { get; set; }
    }

    /// <summary>
    /// Asked before this side reads or writes a file for a transfer.
    /// </summary>
    public abstract class TouchRpcPluginBase
    {
        public virtual void OnFileTransfering(ITcpClientBase client, FileOperationEventArgs e)
        {
        }
    }

    public class TcpTouchRpcService : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly ConcurrentDictionary<string, TcpTouchRpcSocketClient> clients = new ConcurrentDictionary<string, TcpTouchRpcSocketClient>();
        private TouchSocketConfig config = new TouchSocketConfig();
        private int lastId;
        private volatile bool disposed;

        public Action<TcpTouchRpcSocketClient, TouchSocketEventArgs> Connected { get; set; }

        public Action<TcpTouchRpcSocketClient, TouchSocketEventArgs> Disconnected { get; set; }

        public void Setup(TouchSocketConfig config) => this.config = config;

        public void Start()
        {
            foreach (var host in config.ListenIPHosts)
            {
                var listener = new TcpListener(string.IsNullOrEmpty(host.Host) ? IPAddress.Any : IPAddress.Parse(host.Host), host.Port);
                listener.Start();
                listeners.Add(listener);
                _ = AcceptLoop(listener);
            }
        }

        /// <summary>
        /// Stops listening and closes every client (their Disconnected is called).
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            foreach (var listener in listeners)
            {
                listener.Stop();
            }
            listeners.Clear();
            foreach (var client in clients.Values)
            {
                client.Close();
            }
        }

        internal bool TryGetClient(string id, out TcpTouchRpcSocketClient client) => clients.TryGetValue(id, out client);

        private async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = await listener.AcceptTcpClientAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Admit(tcp));
            }
        }

        private void Admit(TcpClient tcp)
        {
            var client = new TcpTouchRpcSocketClient(this, new Channel(tcp, config));
            try
            {
                tcp.ReceiveTimeout = 10000;
                var hello = client.Channel.Read();
                if (hello.Kind != FrameKind.Hello || hello.Reader().ReadString() != config.VerifyToken)
                {
                    client.Channel.Send(FrameKind.Refuse, 0, "", w => w.Write(TouchSocketMessages.VerifyTokenRefused));
                    client.Channel.Close();
                    return;
                }
                tcp.ReceiveTimeout = 0;
                client.ID = Interlocked.Increment(ref lastId).ToString();
                client.Channel.Owner = client;
                client.Channel.Relay = client.Relay;
                client.Channel.Closed = () =>
                {
                    clients.TryRemove(client.ID, out _);
                    Disconnected?.Invoke(client, new DisconnectEventArgs());
                };
                clients[client.ID] = client;
                client.Channel.Send(FrameKind.Welcome, 0, "", w => w.Write(client.ID));
                Connected?.Invoke(client, new TouchSocketEventArgs());
                client.Channel.Start();
                if (disposed)
                {
                    client.Close();
                }
            }
            catch
            {
                client.Close();
            }
        }
    }

    /// <summary>
    /// The service's end of one client's connection.
    /// </summary>
    public class TcpTouchRpcSocketClient : ITcpClientBase
    {
        private readonly TcpTouchRpcService service;

        internal TcpTouchRpcSocketClient(TcpTouchRpcService service, Channel channel)
        {
            this.service = service;
            Channel = channel;
        }

        internal Channel Channel { get; }

        public string ID { get; internal set; }

        public void Close() => Channel.Close();

        /// <summary>
        /// Forwards a frame routed to another client, naming this client as its route there.
        /// </summary>
        internal bool Relay(Frame frame)
        {
            bool sent = false;
            if (service.TryGetClient(frame.Route, out var target))
            {
                try
                {
                    target.Channel.Send(frame.Kind, frame.Id, ID, w => w.Write(frame.Body, frame.Offset, frame.Length));
                    sent = true;
                }
                catch
                {
                }
            }
            if (!sent && frame.Kind >= FrameKind.PushRequest && frame.Kind < FrameKind.Cancel)
            {
                Channel.Answer(frame, ResultCode.Error);
            }
            return true;
        }
    }

    public class TcpTouchRpcClient : ITcpClientBase
    {
        private TouchSocketConfig config = new TouchSocketConfig();
        private Channel channel;

        /// <summary>
        /// The ID the service gave this client.
        /// </summary>
        public string ID { get; private set; }

        public Action<ITcpClientBase, DisconnectEventArgs> Disconnected { get; set; }

        public void Setup(TouchSocketConfig config) => this.config = config;

        /// <summary>
        /// Throws when the service cannot be reached in time or refuses the verify token.
        /// </summary>
        public void Connect(int timeout = 5000)
        {
            var host = config.RemoteIPHost ?? throw new InvalidOperationException("No remote IPHost is set.");
            var tcp = new TcpClient();
            try
            {
                tcp.ConnectAsync(host.Host, host.Port).WaitAsync(TimeSpan.FromMilliseconds(timeout)).GetAwaiter().GetResult();
                tcp.ReceiveTimeout = timeout;
                var connecting = new Channel(tcp, config) { Owner = this };
                connecting.Send(FrameKind.Hello, 0, "", w => w.Write(config.VerifyToken));
                var answer = connecting.Read();
                if (answer.Kind != FrameKind.Welcome)
                {
                    throw new InvalidOperationException(answer.Reader().ReadString());
                }
                tcp.ReceiveTimeout = 0;
                ID = answer.Reader().ReadString();
                connecting.Closed = () => Disconnected?.Invoke(this, new DisconnectEventArgs());
                channel = connecting;
                channel.Start();
            }
            catch
            {
                tcp.Dispose();
                throw;
            }
        }

        public void Close() => channel?.Close();

        /// <summary>
        /// Sends the local ResourcePath to be saved at SavePath on the service, or on the client with targetId.
        /// </summary>
        public Task<Result> PushFileAsync(FileOperator fileOperator) => PushFileAsync("", fileOperator);

        public Task<Result> PushFileAsync(string targetId, FileOperator fileOperator) => channel?.PushAsync(targetId ?? "", fileOperator) ?? NotConnected(fileOperator);

        /// <summary>
        /// Fetches ResourcePath of the service, or of the client with targetId, into the local SavePath.
        /// </summary>
        public Task<Result> PullFileAsync(FileOperator fileOperator) => PullFileAsync("", fileOperator);

        public Task<Result> PullFileAsync(string targetId, FileOperator fileOperator) => channel?.PullAsync(targetId ?? "", fileOperator) ?? NotConnected(fileOperator);

        private static Task<Result> NotConnected(FileOperator fileOperator)
        {
            return Task.FromResult(fileOperator.Finish(new Result(ResultCode.Error)));
        }
    }
}
