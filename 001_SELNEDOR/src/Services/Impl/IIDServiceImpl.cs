/*
 * Writes one record's label to IID_DataTraffic through MSSQLHelper.
 */
using System.Data.SqlClient;
using SELNEDOR.Utils;

namespace SELNEDOR.Services.Impl
{
    public class IIDServiceImpl : IIDService
    {
        public int Update_IID_RgjcAnswer(string id, string answer)
        {
            // int.Parse throws before any query runs if id or answer is not an integer.
            return MSSQLHelper.ExecuteSql("UPDATE [IID_DataTraffic] SET [rgjc_Answer] = @answer WHERE [Id] = @id",
                new SqlParameter("@answer", int.Parse(answer)), new SqlParameter("@id", int.Parse(id)));
        }
    }
}
