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
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected Database(string schema)
        {
            SELNEDOR.Utils.DBhelp.constr = SolvoDex.Utils.DBhelp.constr = "Data Source=" + file + ";Pooling=False";
            Assert.True(SolvoDex.Utils.DBhelp.SaveSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, schema))));
        }

        protected static void Run(string sql)
        {
            Assert.True(SolvoDex.Utils.DBhelp.SaveSql(sql));
        }

        public void Dispose()
        {
            SELNEDOR.Common.GlobalValue.BehaviorLogList.Clear();
            SolvoDex.Common.GlobalValue.BehaviorLogList.Clear();
            File.Delete(file);
        }
    }
}
