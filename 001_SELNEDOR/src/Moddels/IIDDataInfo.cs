namespace SELNEDOR.Moddels
{
    /// <summary>
    /// One IID_DataTraffic row as the IID list shows it.
    /// </summary>
    public class IIDDataInfo
    {
        public int Id { get; set; }
        public string Time { get; set; }
        public string IpSource { get; set; }
        public string IpDestination { get; set; }
        public string Protocol { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Icon of this row's check result.
        /// </summary>
        public string CheckImage { get; set; }
        /// <summary>
        /// Icon of the whole range's result.
        /// </summary>
        public string ResultImage { get; set; }
        /// <summary>
        /// The label: "1" normal, "0" abnormal, "-1" none.
        /// </summary>
        public string RgjcAnswer { get; set; }

        public IIDDataInfo(int id, string time, string ipSource, string ipDestination, string protocol, string info, string checkImage, string resultImage, string rgjcAnswer)
        {
            Id = id;
            Time = time;
            IpSource = ipSource;
            IpDestination = ipDestination;
            Protocol = protocol;
            Info = info;
            CheckImage = checkImage;
            ResultImage = resultImage;
            RgjcAnswer = rgjcAnswer;
        }
    }
}
