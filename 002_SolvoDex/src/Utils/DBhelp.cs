/*
 * Static helpers that run SQL text against one fixed SQL Server connection string. Getds and Getdt
 * open a fresh connection per call, fill a DataSet or DataTable, and rethrow any error after
 * closing. SaveSql runs a non-query and reports success as true or false instead of throwing.
 */
using System.Data;
using System.Data.SqlClient;

namespace SolvoDex.Utils
{
    class DBhelp
    {
        /// <summary>
        /// Shared by every helper below. The pool size and connect timeout are set inside the
        /// string itself.
        /// </summary>
        public static string constr = " Max Pool Size = 32767;" +
                                    "server=203.0.113.10,9998;" +
                                    "database=torvivelDB;" +
                                    "uid=sa;pwd=<DB_PASSWORD>;"+
                                    "Connect Timeout=20000;";
        public static DataSet Getds(string sql)
        {
            DataSet ds = new DataSet();
            SqlConnection conn = new SqlConnection(constr);
            SqlCommand dataCommand = new SqlCommand(sql, conn);
            // CommandTimeout counts seconds, so this allows very long-running queries before the
            // client gives up.
            dataCommand.CommandTimeout = 1800000;
            SqlDataAdapter da = new SqlDataAdapter(dataCommand);
            try
            {
                conn.Open();
                da.Fill(ds);
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();
                da.Dispose();
            }
            catch
            {
                // Closing and disposal are repeated in both branches, so the connection goes back
                // to the pool whether Fill succeeds or fails. The bare throw keeps the original
                // stack trace.
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();
                da.Dispose();
                throw;
            }

            return ds;
        }
        public static DataTable Getdt(string sql)
        {
            DataTable dt = new DataTable();

            SqlConnection conn = new SqlConnection(constr);
            SqlCommand dataCommand = new SqlCommand(sql, conn);
            dataCommand.CommandTimeout = 1800000;
            SqlDataAdapter da = new SqlDataAdapter(dataCommand);

            try
            {
                conn.Open();
                da.Fill(dt);
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();
                da.Dispose();
            }
            catch
            {
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();
                da.Dispose();
                throw;
            }

            return dt;
        }
        public static bool SaveSql(string sql)
        {
            bool result = false;
            SqlConnection conn = new SqlConnection(constr);
            SqlCommand dataCommand = new SqlCommand(sql, conn);
            dataCommand.CommandTimeout = 1800000;

            try
            {
                conn.Open();
                dataCommand.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();
                result = true;
            }
            catch
            {
                // Any exception, whether from opening or from executing, is swallowed here.
                // Callers learn of it only through the false return value.
                conn.Close();
                conn.Dispose();
                dataCommand.Dispose();

            }
            return result;
        }
    }
}
