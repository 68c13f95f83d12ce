namespace SELNEDOR.Models
{
    /// <summary>
    /// Body of the register and auth requests, built from a queryRzById reply. The lower-case
    /// property names are the JSON keys the service expects.
    /// </summary>
    public class queryRzById
    {
        public string sign { get; set; }
        public string pcr { get; set; }
        public string quote { get; set; }
        public string akpub { get; set; }
        public string identity { get; set; }
        public string request_domain { get; set; }
        public string request_ip { get; set; }
    }
}
