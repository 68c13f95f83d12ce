/*
 * Drives SolvoDex's IIDViewModel, ICAViewModel and ServiceViewModel against a database built from
 * SolvoDex.sql. The constructor resets the static GlobalValue.ipList to loopback and this
 * machine's address. Each test inserts its rows, creates a view model, and waits for or runs its
 * commands. Checks cover listings, paging, stored labels, analysis results, behavior-log rows and
 * the file service's verify token. Failures from a bad database path, a host that does not answer
 * or an unreachable server must appear as MessageBox texts.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using SolvoDex.Common;
using SolvoDex.Utils;
using SolvoDex.ViewModels;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SolvoDex's IID and ICA screens through their view models, with this machine's addresses as
    /// the listed hosts.
    /// </summary>
    public class SolvodexTests : Database
    {
        private static readonly string Local = SELNEDOR.Utils.IPhelp.getLocalIPAddressWithNetworkInterface();
        private readonly DateTime now = DateTime.Now;

        public SolvodexTests() : base("SolvoDex.sql")
        {
            Setup.Services();
            // ipList is static and shared, so clearing it keeps one test's change, such as the
            // dead host below, out of the next test.
            GlobalValue.ipList.Clear();
            GlobalValue.ipList.AddRange(new[] { "127.0.0.1", Local });
        }

        [Fact]
        public async Task IidListsEveryHostsRecordsAndStoresALabel()
        {
            // Unlike SELNEDOR, every host's rows are listed. Rows 2, 3 and 1 are 1, 2 and 3 hours
            // old and show in that order, while row 4, three days old, is left out.
            Run("INSERT INTO IID_DataTraffic VALUES " +
                $"(1, 'TCP', '10.0.0.5', '10.0.0.9', 'x', '{At(now.AddHours(-3))}', 1, -1)," +
                $"(2, 'TCP', '10.0.0.8', '10.0.0.7', 'x', '{At(now.AddHours(-1))}', 0, -1)," +
                $"(3, 'TCP', '10.0.0.6', '10.0.0.7', 'x', '{At(now.AddHours(-2))}', 1, -1)," +
                $"(4, 'TCP', '10.0.0.6', '10.0.0.7', 'x', '{At(now.AddDays(-3))}', 1, -1)");
            var model = new IIDViewModel();
            Setup.Wait(() => model.PageIndex == 1 && model.ShowLoading == "Hidden");

            Assert.Equal(new[] { 2, 3, 1 }, model.ShowDataInfo.Select(row => row.Id));

            // Row 2 starts at 0, so reading 1 proves the label was stored.
            model.RgbzChangedCommand.Execute(new ComboBox { SelectedItem = new ComboBoxItem { Uid = "2", Content = "正常" } });
            Assert.Equal(1L, MSSQLHelper.GetSingle("SELECT rgjc_Answer FROM IID_DataTraffic WHERE Id = 2"));

            // Pointing DBhelp at a new path under a unique directory makes the next search fail,
            // and the failure must show as a message.
            DBhelp.constr = "Data Source=" + NewFile(Guid.NewGuid() + "/none.db");
            await model.SearchCommand.ExecuteAsync(null);
            Assert.Contains(System.Windows.MessageBox.Shown, text => text.StartsWith("查询数据失败："));
        }

        [Fact]
        public void DetectionReportsAHostThatDoesNotAnswer()
        {
            // In place of this machine's address, a listed host that does not answer.
            GlobalValue.ipList[1] = "127.0.0.1:" + Setup.FreePort() + "/";
            var model = new IIDViewModel();

            model.DetectionCommand.Execute(null);

            // Detection runs in the background, so the test polls for the failure message.
            Setup.Wait(() => Setup.Shown("检测失败，请检查网络问题！"));
        }

        /// <summary>
        /// 13 packets of the listed hosts in the last hour (src "p1" the oldest), and two that are left out.
        /// </summary>
        private void Packets()
        {
            var rows = Enumerable.Range(1, 13).Select(i => Packet("p" + i, i % 2 == 0 ? Local : "10.0.0.9", i % 2 == 0 ? "10.0.0.9" : (i == 13 ? "127.0.0.1" : Local), now.AddMinutes(i - 60)))
                .Append(Packet("other host", "10.0.0.8", "10.0.0.9", now.AddMinutes(-5)))
                .Append(Packet("too old", Local, "10.0.0.9", now.AddDays(-2)));
            // Only these four columns are given, and the others take their defaults.
            Run("INSERT INTO ICA_DataTraffic (src, ip_src, ip_dst, catch_time) VALUES " + string.Join(",", rows));
        }

        private static string Packet(string src, string ipSource, string ipDestination, DateTime time)
        {
            return $"('{src}', '{ipSource}', '{ipDestination}', '{At(time)}')";
        }

        [Fact]
        public void IcaListsTheListedHostsPacketsNewestFirstElevenAPage()
        {
            Packets();
            var model = new ICAViewModel();
            Setup.Wait(() => model.PageIndex == 1 && model.ShowLoading == "Hidden");

            // 13 packets at 11 a page give 2 pages: p13 to p3, then p2 and p1.
            Assert.Equal(2, model.TotalPage);
            Assert.Equal(Enumerable.Range(3, 11).Reverse().Select(i => "p" + i), model.ShowDataInfo.Select(row => row.Src));
            model.NextPageCommand.Execute(null);
            Assert.Equal(new[] { "p2", "p1" }, model.ShowDataInfo.Select(row => row.Src));
        }

        [Fact]
        public async Task AnalyzeShowsTheFiveLeadingFields()
        {
            var model = new ICAViewModel();

            await model.AnalyzeCommand.ExecuteAsync(null);

            // Expects five distinct, non-empty fields in the analysis result.
            Assert.Equal(5, model.AnalyzeResult.Distinct().Count());
            Assert.All(model.AnalyzeResult, field => Assert.False(string.IsNullOrEmpty(field)));
            Assert.True(Setup.Shown("分析完毕"));

            // With the server setting pointed at a port where nobody listens, the analysis must
            // fail with a message.
            SolvoDex.Properties.Settings.Default.server = "127.0.0.1:" + Setup.FreePort() + "/";
            await model.AnalyzeCommand.ExecuteAsync(null);
            Assert.Contains(System.Windows.MessageBox.Shown, text => text.StartsWith("分析失败："));
        }

        [Fact]
        public void BackgroundAnalysisStoresItsResult()
        {
            // Creating the model alone starts the background analysis, and the test then waits for
            // a stored result.
            new ICAViewModel();

            Setup.Wait(() => Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1) FROM ICA_AnalysisResult")) > 0, 15);
            var row = DBhelp.Getdt("SELECT * FROM ICA_AnalysisResult").Rows[0];
            // First must look like "abc_def:0.1234": a lower-case name, a colon, then 0 or 1 with
            // four decimals.
            Assert.Matches("^[a-z_]+:[01]\\.\\d{4}$", row["First"].ToString());
        }

        [Fact]
        public async Task BehaviorLogUploadWritesTheEntriesOfTheScreen()
        {
            var model = new IIDViewModel();
            // With no rows inserted, the single logged search is expected as Search_Server 1 and
            // Search_Client 0.
            await model.SearchCommand.ExecuteAsync(null);

            BehaviorLogHepler.UploadData();

            var rows = DBhelp.Getdt("SELECT Search_Server, Search_Client FROM BehaviorLog").Rows;
            Assert.Single(rows);
            Assert.Equal("1|0", $"{rows[0][0]}|{rows[0][1]}");
        }

        [Fact]
        public void FileServiceTakesTheVerifyTokenOfItsSetting()
        {
            SolvoDex.Properties.Settings.Default.verifytoken = "Changed";
            // The test supplies its own dispatcher and client list to the view model.
            var server = new ServiceViewModel { dispatcher = new Dispatcher(), service = new SolvoDex.Views.Service() };
            server.OpenServiceCommand.Execute(null);
            try
            {
                var client = new TcpTouchRpcClient();
                client.Setup(new TouchSocketConfig().SetRemoteIPHost(new IPHost("127.0.0.1:7789")).SetVerifyToken("Changed"));
                // Connects to port 7789 with the changed token, within a 5000 ms timeout.
                client.Connect(5000);
                client.Close();
            }
            finally
            {
                // Runs the command again and restores the default token even if the connect
                // throws, so later tests see "FileService".
                server.OpenServiceCommand.Execute(null);
                SolvoDex.Properties.Settings.Default.verifytoken = "FileService";
            }
        }

        [Fact]
        public void DBhelpErrorPaths()
        {
            // SaveSql returns false here as in SELNEDOR, but SolvoDex's Getdt and Getds throw
            // instead of returning empty results.
            Assert.False(DBhelp.SaveSql("INSERT INTO NoSuchTable VALUES (1)"));
            Assert.ThrowsAny<Exception>(() => DBhelp.Getdt("SELECT * FROM NoSuchTable"));
            Assert.ThrowsAny<Exception>(() => DBhelp.Getds("SELECT * FROM NoSuchTable"));
        }
    }
}
