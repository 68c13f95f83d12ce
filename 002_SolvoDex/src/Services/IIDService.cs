namespace SolvoDex.Services
{
    public interface IIDService
    {
        /// <summary>
        /// Sets the label (rgjc_Answer) of the IID_DataTraffic record with this Id.
        /// </summary>
        int Update_IID_RgjcAnswer(string id, string answer);
    }
}
