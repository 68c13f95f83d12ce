using System.Data;
using System.Data.SqlClient;

namespace SolvoDex.Utils
{
    /// <summary>
    /// Runs SQL with parameters on DBhelp's connection string. Unlike DBhelp, errors are thrown to
    /// the caller.
    /// </summary>
    public class MSSQLHelper
    {
        /// <summary>
        /// The first column of the first row, or null when there is none.
        /// </summary>
        public static object GetSingle(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(DBhelp.constr))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                object obj = cmd.ExecuteScalar();
                return obj is System.DBNull ? null : obj;
            }
        }

        /// <summary>
        /// The number of rows affected.
        /// </summary>
        public static int ExecuteSql(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(DBhelp.constr))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(DBhelp.constr))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                cmd.Parameters.AddRange(parameters);
                da.Fill(dt);
            }
            return dt;
        }
    }
}
