using SolvoDex.Common;
using SolvoDex.Models;
using SolvoDex.Services;
using SolvoDex.Services.Impl;
using SolvoDex.Utils;
using Xunit;

namespace Tests
{
    public class SolvodexDataTests : Database
    {
        private const string Begin = "2026-01-01 00:00:00";
        private const string End = "2026-01-02 00:00:00";

        public SolvodexDataTests() : base("SolvoDex.sql")
        {
        }

        [Fact]
        public void BehaviorLogUploadWritesEveryEntryAndNothingForAnEmptyList()
        {
            BehaviorLogHepler.UploadData();
            Assert.Equal(0L, MSSQLHelper.GetSingle("SELECT COUNT(1) FROM BehaviorLog"));

            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = new DateTime(2026, 1, 1, 8, 0, 0), OpenService_Server = 1 });
            BehaviorLogHepler.UploadData();

            var rows = DBhelp.Getdt("SELECT OpenService_Server, Search_Server, Behavior_Time FROM BehaviorLog").Rows;
            Assert.Single(rows);
            Assert.Equal("1|0|2026-01-01 08:00:00", $"{rows[0][0]}|{rows[0][1]}|{rows[0][2]}");
        }

        [Fact]
        public void DBhelpErrorPaths()
        {
            Assert.False(DBhelp.SaveSql("INSERT INTO NoSuchTable VALUES (1)"));
            Assert.ThrowsAny<Exception>(() => DBhelp.Getdt("SELECT * FROM NoSuchTable"));
            Assert.Empty(DBhelp.Getds("SELECT * FROM NoSuchTable").Tables);
        }

        [Fact]
        public void PageChangeReadsAllHostsRecordsOfTheRangeNewestFirst()
        {
            Run("INSERT INTO IID_DataTraffic VALUES " +
                "(1, 'TCP', '10.0.0.5', '10.0.0.9', 'x', '2026-01-01 08:00:00', 1, -1)," +
                "(2, 'TCP', '10.0.0.8', '10.0.0.7', 'x', '2026-01-01 09:00:00', 0, -1)," +
                "(3, 'TCP', '10.0.0.6', '10.0.0.7', 'x', '2026-01-01 10:00:00', 1, -1)," +
                "(4, 'TCP', '10.0.0.6', '10.0.0.7', 'x', '2026-01-05 10:00:00', 1, -1)");

            Assert.Equal(3, PageChange.Getcount(Begin, End));
            Assert.Equal(2, PageChange.Getcount_Normal(Begin, End));
            var rows = PageChange.GetData(2, Begin, End).Rows;
            Assert.Equal(new object[] { 3L, 2L }, rows.Cast<System.Data.DataRow>().Select(r => r["Id"]));

            IIDService service = new IIDServiceImpl();
            service.Update_IID_RgjcAnswer("3", "0");
            Assert.Equal(0L, MSSQLHelper.GetSingle("SELECT rgjc_Answer FROM IID_DataTraffic WHERE Id = 3"));
        }

        [Fact]
        public void IcaDataOfOneHostHoldsItsRecordsOfTheRangeOnly()
        {
            Run("INSERT INTO ICA_DataTraffic (src, ip_src, ip_dst, catch_time) VALUES " +
                "('a', '10.0.0.5', '10.0.0.9', '2026-01-01 08:00:00')," +
                "('b', '10.0.0.9', '10.0.0.5', '2026-01-01 09:00:00')," +
                "('c', '10.0.0.8', '10.0.0.9', '2026-01-01 10:00:00')," +
                "('d', '10.0.0.5', '10.0.0.9', '2026-01-04 10:00:00')");

            var rows = PageChange.GetICAData("10.0.0.5", Begin, End).Rows;
            Assert.Equal(new[] { "a", "b" }, rows.Cast<System.Data.DataRow>().Select(r => (string)r["src"]).OrderBy(s => s));
        }
    }
}
