using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A new SQLite database a test, with one program's schema file loaded through its own DBhelp,
    /// and both programs' connection strings pointed at it.
    /// </summary>
    public abstract class Database : IDisposable
    {
        private readonly string file = NewFile(Guid.NewGuid() + ".db");

        protected Database(string schema)
        {
            Use(file, schema);
        }

        internal static void Use(string file, string schema)
        {
            SELNEDOR.Utils.DBhelp.constr = SolvoDex.Utils.DBhelp.constr = "Data Source=" + file + ";Pooling=False";
            Assert.True(SolvoDex.Utils.DBhelp.SaveSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, schema))));
        }

        internal static string NewFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), name);
        }

        protected static void Run(string sql)
        {
            Assert.True(SolvoDex.Utils.DBhelp.SaveSql(sql));
        }

        /// <summary>
        /// Text as the programs write times in SQL.
        /// </summary>
        protected static string At(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public void Dispose()
        {
            SELNEDOR.Common.GlobalValue.BehaviorLogList.Clear();
            SolvoDex.Common.GlobalValue.BehaviorLogList.Clear();
            File.Delete(file);
        }
    }

    internal static class Setup
    {
        /// <summary>
        /// Starts stubs/Services on this machine and points both programs' server setting at it.
        /// </summary>
        public static void Services()
        {
            SELNEDOR.Properties.Settings.Default.server = "127.0.0.1";
            SolvoDex.Properties.Settings.Default.server = "127.0.0.1";
            global::Services.Server.Start();
        }

        /// <summary>
        /// Waits for what a command finishes on another thread.
        /// </summary>
        public static void Wait(Func<bool> done, int seconds = 10)
        {
            for (int i = 0; i < seconds * 20 && !done(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static bool Shown(string text)
        {
            return System.Windows.MessageBox.Shown.Contains(text);
        }
    }
}
