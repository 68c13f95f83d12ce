using System;
using System.Data;
using System.Data.SqlClient;

namespace SolvoDex.Utils
{
    /// <summary>
    /// Records of all hosts between begin and end ("yyyy-MM-dd HH:mm:ss", both included).
    /// </summary>
    public class PageChange
    {
        private const string Range = " FROM [dbo].[IID_DataTraffic] WHERE [Time] BETWEEN @begin AND @end";

        public static int Getcount(string begin, string end)
        {
            return Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1)" + Range, Begin(begin), End(end)));
        }

        /// <summary>
        /// The records that the check found normal (check_Result = 1).
        /// </summary>
        public static int Getcount_Normal(string begin, string end)
        {
            return Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1)" + Range + " AND [check_Result] = 1", Begin(begin), End(end)));
        }

        /// <summary>
        /// At most count records, newest first.
        /// </summary>
        public static DataTable GetData(int count, string begin, string end)
        {
            return MSSQLHelper.Query("SELECT TOP (@count) [Id], [Protocol], [Ip_Source], [Ip_Destination], [Info], [Time], [check_Result], [rgjc_Answer]"
                + Range + " ORDER BY [Time] DESC", new SqlParameter("@count", count), Begin(begin), End(end));
        }

        /// <summary>
        /// The ICA records that the host with this address sent or received.
        /// </summary>
        public static DataTable GetICAData(string ip, string begin, string end)
        {
            return MSSQLHelper.Query("SELECT * FROM [dbo].[ICA_DataTraffic] WHERE ([ip_src] = @ip OR [ip_dst] = @ip) AND [catch_time] BETWEEN @begin AND @end",
                new SqlParameter("@ip", ip), Begin(begin), End(end));
        }

        private static SqlParameter Begin(string begin)
        {
            return new SqlParameter("@begin", Convert.ToDateTime(begin));
        }

        private static SqlParameter End(string end)
        {
            return new SqlParameter("@end", Convert.ToDateTime(end));
        }
    }
}
