/*
 * Drives SELNEDOR's IIDViewModel against a database built from SELNEDOR.sql, to which the
 * constructor adds 30 IID_DataTraffic rows. Loaded waits for the model's asynchronous first load.
 * Tests then run its commands and check shown ids, page counters, database values and the texts
 * recorded by MessageBox.Show. Other tests cover BehaviorLogHepler's upload, DBhelp's results on
 * bad SQL and the version query.
 */
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;
using SELNEDOR.Common;
using SELNEDOR.Utils;
using SELNEDOR.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SELNEDOR's IID screen through its view model, on this machine's records.
    /// </summary>
    public class SelnedorTests : Database
    {
        /// <summary>
        /// Rows with this address as source or destination count as this machine's.
        /// </summary>
        private static readonly string Local = IPhelp.getLocalIPAddressWithNetworkInterface();
        private readonly DateTime now = DateTime.Now;
        /// <summary>
        /// Written as the last Info word of every row, and StartPortCommand and ClosePortCommand
        /// act on this port.
        /// </summary>
        private readonly int port = Setup.FreePort();

        /// <summary>
        /// Ids 1..28 are this machine's records of the last hour (1 the oldest), 29 another host's,
        /// 30 this machine's of two days ago. The thirteenth word of Info is a free port.
        /// </summary>
        public SelnedorTests() : base("SELNEDOR.sql")
        {
            var rows = Enumerable.Range(1, 28).Select(i => i % 2 == 0 ? Row(i, Local, "10.0.0.9", now.AddMinutes(i - 60)) : Row(i, "10.0.0.9", Local, now.AddMinutes(i - 60)))
                .Append(Row(29, "10.0.0.8", "10.0.0.7", now.AddMinutes(-10)))
                .Append(Row(30, Local, "10.0.0.7", now.AddDays(-2)));
            Run("INSERT INTO IID_DataTraffic VALUES " + string.Join(",", rows));
        }

        private string Row(int id, string source, string destination, DateTime time)
        {
            // The rgjc column gets 0 when id is a multiple of 3 and 1 otherwise, so row 3 holds 0
            // and row 4 holds 1. Info "a b c d e f g h i j k l {port}" makes the port the
            // thirteenth word.
            return $"({id}, 'TCP', '{source}', '{destination}', 'a b c d e f g h i j k l {port}', '{At(time)}', {(id % 3 == 0 ? 0 : 1)}, -1)";
        }

        private static IIDViewModel Loaded()
        {
            var model = new IIDViewModel();
            // Reading ShowDataInfo before the first page is in place and loading is hidden would
            // race the load.
            Setup.Wait(() => model.PageIndex == 1 && model.ShowLoading == "Hidden");
            return model;
        }

        private static int[] Ids(IIDViewModel model)
        {
            return model.ShowDataInfo.Select(row => row.Id).ToArray();
        }

        [Fact]
        public void ListsThisMachinesRecordsOfTheLastDayNewestFirstThirteenAPage()
        {
            var model = Loaded();

            // 28 rows at 13 a page give 3 pages: 13, 13 and 2.
            Assert.Equal(3, model.TotalPage);
            Assert.Equal(Enumerable.Range(16, 13).Reverse(), Ids(model));
            // AllDataInfo holds all 28 rows newest first, and rows 29 and 30 are left out.
            Assert.Equal(Enumerable.Range(1, 28).Reverse(), model.AllDataInfo.Select(row => row.Id));
            Assert.Equal("0", model.AllDataInfo.Single(row => row.Id == 3).RgjcAnswer);
        }

        [Fact]
        public void PagingStaysWithinThePages()
        {
            var model = Loaded();

            model.NextPageCommand.Execute(null);
            // Page 2 starts at 28 − 13 = 15.
            Assert.Equal(15, Ids(model)[0]);
            model.LastPageCommand.Execute(null);
            Assert.Equal(new[] { 2, 1 }, Ids(model));
            // Next on the last page and Previous on the first keep the page index where it is.
            model.NextPageCommand.Execute(null);
            Assert.Equal(3, model.PageIndex);
            model.PreviousPageCommand.Execute(null);
            Assert.Equal(2, model.PageIndex);
            model.FirstPageCommand.Execute(null);
            model.PreviousPageCommand.Execute(null);
            Assert.Equal(1, model.PageIndex);
            Assert.Equal(28, Ids(model)[0]);

            model.GoToPageCommand.Execute("3");
            Assert.Equal(new[] { 2, 1 }, Ids(model));
            // Empty text and a page beyond TotalPage leave the page unchanged, and "0" goes to
            // page 1.
            model.GoToPageCommand.Execute("");
            Assert.Equal(3, model.PageIndex);
            model.GoToPageCommand.Execute("9");
            Assert.Equal(3, model.PageIndex);
            model.GoToPageCommand.Execute("0");
            Assert.Equal(1, model.PageIndex);
        }

        [Fact]
        public async Task SearchLoadsTheRangeThatWasPickedAndShowsNothingForAnEmptyOne()
        {
            var model = Loaded();

            // Date is the start and Rq the end. Three days ago to yesterday holds only row 30, so
            // there is a single page.
            model.Pickers.Date = now.AddDays(-3);
            model.Pickers.Rq = now.AddDays(-1);
            await model.SearchCommand.ExecuteAsync(null);
            Assert.Equal(new[] { 30 }, Ids(model));
            Assert.Equal(1, model.TotalPage);

            // A range with no rows clears ShowDataInfo, sets PageIndex to 0 and makes ShowNothing
            // visible.
            model.Pickers.Date = now.AddDays(-10);
            model.Pickers.Rq = now.AddDays(-9);
            await model.SearchCommand.ExecuteAsync(null);
            Assert.Null(model.ShowDataInfo);
            Assert.Equal(0, model.PageIndex);
            Assert.Equal("Visible", model.ShowNothing);
        }

        [Fact]
        public void LabelIsStored()
        {
            var model = Loaded();

            // Uid is the record id. Row 4 starts at 1 and row 3 at 0, so each assert sees a
            // changed value. The value comes back as long.
            model.SelectionChangedCommand.Execute(new ComboBox { SelectedItem = new ComboBoxItem { Uid = "4", Content = "异常" } });
            Assert.Equal(0L, MSSQLHelper.GetSingle("SELECT rgjc_Answer FROM IID_DataTraffic WHERE Id = 4"));
            model.SelectionChangedCommand.Execute(new ComboBox { SelectedItem = new ComboBoxItem { Uid = "3", Content = "正常" } });
            Assert.Equal(1L, MSSQLHelper.GetSingle("SELECT rgjc_Answer FROM IID_DataTraffic WHERE Id = 3"));
            Assert.True(Setup.Shown("更新标注成功"));
        }

        [Fact]
        public void PortNamedInTheRecordOpensAndCloses()
        {
            var model = Loaded();
            // Uid "1" picks record 1, whose Info names the port.
            var item = new MenuItem { Uid = "1" };
            // Holding the port first makes the first open fail. The port is released before the
            // second attempt.
            var other = new TcpListener(IPAddress.Loopback, port);
            other.Start();
            model.StartPortCommand.Execute(item);
            other.Stop();
            Assert.Contains(System.Windows.MessageBox.Shown, text => text.StartsWith("端口" + port + "打开失败"));

            model.StartPortCommand.Execute(item);
            Assert.True(Setup.Shown("端口" + port + "打开成功"));
            // A successful connect proves the port is now listening.
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
            }
            model.StartPortCommand.Execute(item);
            Assert.True(Setup.Shown("端口" + port + "已经开启"));

            model.ClosePortCommand.Execute(item);
            Assert.True(Setup.Shown(port + "端口已关闭"));
            // Once the port is closed, a connect must be refused.
            Assert.ThrowsAny<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public void DetectionReloadsUpToNow()
        {
            Setup.Services();
            var model = Loaded();
            // Puts row 31's time more than a second after the first load, so the reload must reach
            // up to the present to include it.
            Thread.Sleep(1100);
            Run($"INSERT INTO IID_DataTraffic VALUES (31, 'TCP', '{Local}', '10.0.0.9', 'x', '{At(DateTime.Now)}', 1, -1)");

            model.DetectionCommand.Execute(null);
            // Detection runs in the background, so the test polls until the newest row is 31.
            Setup.Wait(() => model.AllDataInfo.FirstOrDefault()?.Id == 31);
            Assert.True(Setup.Shown("检测完毕"));
            Assert.Equal("Visible", model.ShowDectionButton);
        }

        [Fact]
        public async Task BehaviorLogUploadWritesTheEntriesOfTheScreen()
        {
            var model = Loaded();
            // One search and one label change are expected to log two rows: "1|0" for the search
            // and "0|1" for the label.
            await model.SearchCommand.ExecuteAsync(null);
            model.SelectionChangedCommand.Execute(new ComboBox { SelectedItem = new ComboBoxItem { Uid = "3", Content = "正常" } });

            BehaviorLogHepler.UploadData();

            var rows = DBhelp.Getdt("SELECT Search_Client, Rgbz_Client FROM BehaviorLog").Rows.Cast<System.Data.DataRow>();
            // One BehaviorLog row is written for each entry in GlobalValue.BehaviorLogList.
            Assert.Equal(GlobalValue.BehaviorLogList.Count, rows.Count());
            Assert.Equal(new[] { "1|0", "0|1" }, rows.Select(row => $"{row[0]}|{row[1]}"));
        }

        [Fact]
        public void DBhelpAnswersFalseOrAnEmptySetOnBadSql()
        {
            // SELNEDOR's DBhelp reports bad SQL as false or as an empty result, not as an
            // exception.
            Assert.False(DBhelp.SaveSql("INSERT INTO NoSuchTable VALUES (1)"));
            Assert.Empty(DBhelp.Getds("SELECT * FROM NoSuchTable").Tables);
            Assert.Empty(DBhelp.Getdt("SELECT * FROM NoSuchTable").Rows);
        }

        [Fact]
        public void VersionQueryFindsTheSeededVersionThenTheNewest()
        {
            // Newest update_time comes first, so row 0 is the latest version. Before the insert,
            // that is the seeded one equal to the version setting.
            const string sql = "select * from INSGversion order by update_time desc";
            Assert.Equal(SELNEDOR.Properties.Settings.Default.version, DBhelp.Getdt(sql).Rows[0]["version"]);
            // Stamped with now, this row becomes the newest and moves to the top.
            Run($"INSERT INTO INSGversion VALUES ('1.10.0', '{At(now)}')");
            Assert.Equal("1.10.0", DBhelp.Getdt(sql).Rows[0]["version"]);
        }
    }
}
