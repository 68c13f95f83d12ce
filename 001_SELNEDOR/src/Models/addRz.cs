namespace SELNEDOR.Models
{
    /// <summary>
    /// Body of the addRz request: one attestation record, serialized with these property names.
    /// </summary>
    public class addRz
    {
        public string Akpub { get; set; }
        public string Identity { get; set; }
        public string Pcr { get; set; }
        public string Quote { get; set; }
        public string Receivedomain { get; set; }
        public string Receiveip { get; set; }
        public string Requestdomain { get; set; }
        public string Requestip { get; set; }
        public string Sign { get; set; }
    }
}
