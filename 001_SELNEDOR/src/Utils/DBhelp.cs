/*
 * Runs SQL text against one SQL Server database, opening and disposing a fresh connection on every
 * call. Getds and Getdt fill a DataSet or DataTable from a query, and SaveSql executes a statement
 * that returns no result set. None of the methods rethrows, so a failure shows only as an empty or
 * partly filled result, or as false.
 */
using System.Data.SqlClient;
using System.Data;

namespace SELNEDOR.Utils
{
    class DBhelp
    {
        /// <summary>
        /// Every method builds its connection from this shared string, so its pool size and connect
        /// timeout apply to all of them.
        /// </summary>
        public static string constr = " Max Pool Size = 32767;server=203.0.113.10,9998;database=SampleDB;uid=sa;pwd=<password>;Connect Timeout=600;";
        public static DataSet Getds(string sql)
        {
            DataSet ds = new DataSet();
            SqlConnection myconn = new SqlConnection(constr);
            SqlCommand mycmd = new SqlCommand(sql, myconn);
            SqlDataAdapter myda = new SqlDataAdapter(mycmd);

            // If Open or Fill throws, the catch disposes the objects and the DataSet is returned
            // as it stands, possibly empty.
            try
            {
                myconn.Open();
                myda.Fill(ds);
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
                myda.Dispose();
            }
            catch
            {
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
                myda.Dispose();
            }
            return ds;
        }
        public static DataTable  Getdt(string sql)
        {
            DataTable dt = new DataTable();
            SqlConnection myconn = new SqlConnection(constr);
            SqlCommand mycmd = new SqlCommand(sql, myconn);
            SqlDataAdapter myda = new SqlDataAdapter(mycmd);

            try
            {
                myconn.Open();
                myda.Fill(dt);
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
                myda.Dispose();
            }
            catch
            {
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
                myda.Dispose();
            }
            return dt;
        }

        public static bool SaveSql(string sql)
        {
            // Stays false unless ExecuteNonQuery completes without an exception; the affected row
            // count is discarded.
            bool b = false;
            SqlConnection myconn = new SqlConnection(constr);
            SqlCommand mycmd = new SqlCommand(sql, myconn);
            try
            {
                myconn.Open();
                mycmd.ExecuteNonQuery();
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
                b = true;
            }
            catch
            {
                myconn.Close();
                myconn.Dispose();
                mycmd.Dispose();
            }
            return b;
        }
    }
}
