/*
 * Turns the in-memory behavior log list into multi-row INSERT statements and writes them through
 * DBhelp.SaveSql. Each entry becomes one parenthesized tuple of its counters plus its formatted
 * time. An empty list sends nothing.
 */
using SolvoDex.Common;

namespace SolvoDex.Utils
{
    public class BehaviorLogHepler
    {
        public static void UploadData()
        {
            if (GlobalValue.BehaviorLogList.Count == 0) return;
            string sql = "INSERT INTO BehaviorLog (Search_Client, Rgbz_Client, Port_Client, Detect_Client, Rz_Client, Connection_Client, Disconnection_Client, Send_Client, Recevie_Client,CancelTransfer_Client, Search_Server, Rgbz_Server, Detect_Server, Analyse_Server, ICAGo_DataV_Server, MwGo_DataV_Server, OpenService_Server, CloseService_Server, Behavior_Time) VALUES ";
            // SQL Server takes at most 1000 rows in one VALUES list, so every 1000 rows are sent apart.
            string insert = sql;
            int rows = 0;
            foreach (var item in GlobalValue.BehaviorLogList)
            {
                // Example: 2500 entries are sent as batches of 1000, 1000 and finally 500. The
                // trailing comma is cut off before each send.
                if (rows > 0 && rows % 1000 == 0)
                {
                    // The true/false result of SaveSql is not checked here, so a failed batch does
                    // not stop the next one.
                    DBhelp.SaveSql(sql.Substring(0, sql.Length - 1));
                    sql = insert;
                }
                rows++;
                sql += $"({item.Search_Client},{item.Rgbz_Client},{item.Port_Client},{item.Detect_Client},{item.Rz_Client},{item.Connection_Client},{item.Disconnection_Client},{item.Send_Client},{item.Recevie_Client},{item.CancelTransfer_Client},{item.Search_Server},{item.Rgbz_Server},{item.Detect_Server},{item.Analyse_Server},{item.ICAGo_DataV_Server},{item.MwGo_DataV_Server},{item.OpenService_Server},{item.CloseService_Server}," +
                    $"'{item.Behavior_Time.ToString("yyyy-MM-dd HH:mm:ss")}'),";
            }
            sql = sql.Substring(0, sql.Length - 1);
            DBhelp.SaveSql(sql);
        }
    }
}
