using System;
using System.Data;
using System.Data.SqlClient;

namespace SELNEDOR.Utils
{
    /// <summary>
    /// IID_DataTraffic records between begin and end ("yyyy-MM-dd HH:mm:ss", both included) that
    /// this machine sent or received.
    /// </summary>
    public class PageChange
    {
        private const string Range = " FROM [dbo].[IID_DataTraffic] WHERE [Time] BETWEEN @begin AND @end AND ([Ip_Source] = @ip OR [Ip_Destination] = @ip)";

        public static int Getcount(string begin, string end, string localIp)
        {
            return Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1)" + Range, Begin(begin), End(end), Ip(localIp)));
        }

        /// <summary>
        /// The records that the check found normal (check_Result = 1).
        /// </summary>
        public static int Getcount_Normal(string begin, string end, string localIp)
        {
            return Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1)" + Range + " AND [check_Result] = 1", Begin(begin), End(end), Ip(localIp)));
        }

        /// <summary>
        /// At most count records, newest first.
        /// </summary>
        public static DataTable GetData(int count, string begin, string end, string localIp)
        {
            return MSSQLHelper.Query("SELECT TOP (@count) [Id], [Protocol], [Ip_Source], [Ip_Destination], [Info], [Time], [check_Result], [rgjc_Answer]"
                + Range + " ORDER BY [Time] DESC", new SqlParameter("@count", count), Begin(begin), End(end), Ip(localIp));
        }

        private static SqlParameter Begin(string begin)
        {
            return new SqlParameter("@begin", Convert.ToDateTime(begin));
        }

        private static SqlParameter End(string end)
        {
            return new SqlParameter("@end", Convert.ToDateTime(end));
        }

        private static SqlParameter Ip(string localIp)
        {
            return new SqlParameter("@ip", localIp);
        }
    }
}
