// Stand-in for TouchSocket written for this project: configuration, plugins, results and the small helpers the programs call.
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;

namespace TouchSocket.Core
{
    /// <summary>
    /// Settings of a client or a service. Every setter returns the config, so they chain in any order.
    /// </summary>
    public class TouchSocketConfig
    {
        internal IPHost RemoteIPHost;
        internal IPHost[] ListenIPHosts = Array.Empty<IPHost>();
        internal string VerifyToken = "";
        internal int BufferLength = 64 * 1024;
        internal bool PluginsEnabled;
        internal PluginsManager Plugins = new PluginsManager();

        public TouchSocketConfig SetRemoteIPHost(IPHost host) => With(() => RemoteIPHost = host);

        public TouchSocketConfig SetListenIPHosts(IPHost[] hosts) => With(() => ListenIPHosts = hosts);

        /// <summary>
        /// A client whose token differs from the service's is refused.
        /// </summary>
        public TouchSocketConfig SetVerifyToken(string token) => With(() => VerifyToken = token ?? "");

        /// <summary>
        /// Size of the chunks a file is sent in.
        /// </summary>
        public TouchSocketConfig SetBufferLength(int length) => With(() => BufferLength = Math.Max(1024, length));

        public TouchSocketConfig ConfigurePlugins(Action<PluginsManager> configure) => With(() => configure(Plugins));

        /// <summary>
        /// Without this the plugins are not asked, so every file operation is refused.
        /// </summary>
        public TouchSocketConfig UsePlugin() => With(() => PluginsEnabled = true);

        private TouchSocketConfig With(Action set)
        {
            set();
            return this;
        }
    }

    public class PluginsManager
    {
        internal readonly List<TouchRpcPluginBase> Items = new List<TouchRpcPluginBase>();

        public T Add<T>() where T : TouchRpcPluginBase, new()
        {
            var plugin = new T();
            Items.Add(plugin);
            return plugin;
        }
    }

    public enum ResultCode
    {
        Default,
        Success,
        Error,
        Canceled
    }

    public sealed class Result
    {
        public Result(ResultCode resultCode)
        {
            ResultCode = resultCode;
        }

        public ResultCode ResultCode { get; }
    }

    public class TouchSocketEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Runs an action every interval, count times (-1: until disposed). Dispose may be called from inside the action.
    /// </summary>
    public sealed class LoopAction : IDisposable
    {
        private readonly int count;
        private readonly int interval;
        private readonly Action<LoopAction> action;
        private volatile bool disposed;

        private LoopAction(int count, int interval, Action<LoopAction> action)
        {
            this.count = count;
            this.interval = interval;
            this.action = action;
        }

        public static LoopAction CreateLoopAction(int count, int intervalMs, Action<LoopAction> action)
        {
            return new LoopAction(count, intervalMs, action);
        }

        public Task RunAsync() => Task.Run(async () =>
        {
            for (int i = 0; (count < 0 || i < count) && !disposed; i++)
            {
                action(this);
                await Task.Delay(interval);
            }
        });

        public void Dispose()
        {
            disposed = true;
        }
    }

    public static class TouchSocketExtensions
    {
        /// <summary>
        /// Disposes, ignoring null and any exception.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            try
            {
                disposable?.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The messages its errors carry.
    /// </summary>
    public static class TouchSocketMessages
    {
        public const string VerifyTokenRefused = "The verify token was refused.";
        public const string Disconnected = "The connection was closed.";
    }
}
