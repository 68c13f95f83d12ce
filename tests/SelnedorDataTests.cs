using SELNEDOR.Common;
using SELNEDOR.Models;
using SELNEDOR.Services;
using SELNEDOR.Services.Impl;
using SELNEDOR.Utils;
using Xunit;

namespace Tests
{
    public class SelnedorDataTests : Database
    {
        private const string Begin = "2026-01-01 00:00:00";
        private const string End = "2026-01-02 00:00:00";

        public SelnedorDataTests() : base("SELNEDOR.sql")
        {
            Run("INSERT INTO IID_DataTraffic VALUES " +
                "(1, 'TCP', '10.0.0.5', '10.0.0.9', 'a b c d e f g h i j k l 8080', '2026-01-01 08:00:00', 1, -1)," +
                "(2, 'UDP', '10.0.0.9', '10.0.0.5', 'x', '2026-01-01 09:00:00', 0, -1)," +
                "(3, 'TCP', '10.0.0.5', '10.0.0.7', 'x', '2026-01-01 10:00:00', 1, -1)," +
                "(4, 'TCP', '10.0.0.8', '10.0.0.7', 'x', '2026-01-01 11:00:00', 1, -1)," +
                "(5, 'TCP', '10.0.0.5', '10.0.0.7', 'x', '2026-01-03 10:00:00', 1, -1)");
        }

        [Fact]
        public void BehaviorLogUploadWritesEveryEntryAndNothingForAnEmptyList()
        {
            BehaviorLogHepler.UploadData();
            Assert.Equal(0L, MSSQLHelper.GetSingle("SELECT COUNT(1) FROM BehaviorLog"));

            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = new DateTime(2026, 1, 1, 8, 0, 0), Search_Client = 1 });
            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = new DateTime(2026, 1, 1, 9, 0, 0), Rz_Client = 1 });
            BehaviorLogHepler.UploadData();

            var rows = DBhelp.Getdt("SELECT Search_Client, Rz_Client, Behavior_Time FROM BehaviorLog ORDER BY Behavior_Time").Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("1|0|2026-01-01 08:00:00", $"{rows[0][0]}|{rows[0][1]}|{rows[0][2]}");
            Assert.Equal("0|1|2026-01-01 09:00:00", $"{rows[1][0]}|{rows[1][1]}|{rows[1][2]}");
        }

        [Fact]
        public void DBhelpAnswersFalseOrAnEmptySetOnBadSql()
        {
            Assert.False(DBhelp.SaveSql("INSERT INTO NoSuchTable VALUES (1)"));
            Assert.Empty(DBhelp.Getds("SELECT * FROM NoSuchTable").Tables);
            Assert.Empty(DBhelp.Getdt("SELECT * FROM NoSuchTable").Rows);
        }

        [Fact]
        public void PageChangeReadsOnlyTheLocalAddressesRecordsOfTheRangeNewestFirst()
        {
            Assert.Equal(3, PageChange.Getcount(Begin, End, "10.0.0.5"));
            Assert.Equal(2, PageChange.Getcount_Normal(Begin, End, "10.0.0.5"));

            var rows = PageChange.GetData(2, Begin, End, "10.0.0.5").Rows;
            Assert.Equal(new object[] { 3L, 2L }, rows.Cast<System.Data.DataRow>().Select(r => r["Id"]));
        }

        [Fact]
        public void LabelUpdateIsReadBack()
        {
            IIDService service = new IIDServiceImpl();
            Assert.Equal(1, service.Update_IID_RgjcAnswer("2", "1"));
            Assert.Equal(1L, MSSQLHelper.GetSingle("SELECT rgjc_Answer FROM IID_DataTraffic WHERE Id = 2"));
        }

        [Fact]
        public void PortLookupReadsTheThirteenthWordOfInfo()
        {
            var info = MSSQLHelper.GetSingle("SELECT [Info]  FROM [dbo].[IID_DataTraffic] where Id=" + int.Parse("1")).ToString();
            Assert.Equal("8080", info.Split(" ")[12]);
            Assert.Null(MSSQLHelper.GetSingle("SELECT [Info]  FROM [dbo].[IID_DataTraffic] where Id=" + 99));
        }

        [Fact]
        public void VersionQueryGivesTheNewestFirst()
        {
            Run("INSERT INTO INSGversion VALUES ('1.2.0', '2026-01-01 00:00:00'), ('1.10.0', '2026-03-01 00:00:00'), ('1.9.0', '2026-02-01 00:00:00')");
            var dt = DBhelp.Getdt("select * from INSGversion order by update_time desc");
            Assert.Equal("1.10.0", dt.Rows[0]["version"]);
        }
    }
}
