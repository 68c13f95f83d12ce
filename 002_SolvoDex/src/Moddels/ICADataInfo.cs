/*
 * Holds one row of captured traffic as twenty-five text fields and one DateTime, all set by a
 * single constructor whose 26 parameters follow the order of the properties. Only the capture time
 * is converted; every other value is stored exactly as given, so numeric-looking fields compare
 * and sort as text unless parsed first. A caller building rows from a query result must pass the
 * columns in this exact order, because every parameter is a string and a swapped pair still
 * compiles.
 */
using System;

namespace SolvoDex.Moddels
{
    /// <summary>
    /// One captured packet of the ICA record table, as the ICA list shows it.
    /// </summary>
    public class ICADataInfo
    {
        public string Dst { get; set; }
        public string Src { get; set; }
        public string Type { get; set; }
        public string Version { get; set; }
        public string Ihl { get; set; }
        public string Tos { get; set; }
        public string Len { get; set; }
        public string Id { get; set; }
        public string Frag { get; set; }
        public string Ttl { get; set; }
        public string Proto { get; set; }
        public string IpFlags { get; set; }
        public string IpSrc { get; set; }
        public string IpDst { get; set; }
        public string IpChksum { get; set; }
        public string Sport { get; set; }
        public string Dport { get; set; }
        public string Seq { get; set; }
        public string Ack { get; set; }
        public string Dataofs { get; set; }
        public string Reserved { get; set; }
        public string Window { get; set; }
        public string Urgptr { get; set; }
        public string TcpFlags { get; set; }
        public string TcpChksum { get; set; }
        /// <summary>
        /// Capture time; the list is sorted on it, so it is kept as a time rather than as text.
        /// </summary>
        public DateTime Catchtime { get; set; }

        public ICADataInfo(string dst, string src, string type, string version, string ihl, string tos, string len, string id,
            string frag, string ttl, string proto, string ipFlags, string ipSrc, string ipDst, string ipChksum, string sport,
            string dport, string seq, string ack, string dataofs, string reserved, string window, string urgptr,
            string tcpFlags, string tcpChksum, string catchtime)
        {
            Dst = dst;
            Src = src;
            Type = type;
            Version = version;
            Ihl = ihl;
            Tos = tos;
            Len = len;
            Id = id;
            Frag = frag;
            Ttl = ttl;
            Proto = proto;
            IpFlags = ipFlags;
            IpSrc = ipSrc;
            IpDst = ipDst;
            IpChksum = ipChksum;
            Sport = sport;
            Dport = dport;
            Seq = seq;
            Ack = ack;
            Dataofs = dataofs;
            Reserved = reserved;
            Window = window;
            Urgptr = urgptr;
            TcpFlags = tcpFlags;
            TcpChksum = tcpChksum;
            // Convert.ToDateTime throws FormatException on text that is not a date, so one bad
            // capture time stops the whole row from being built; a null string gives
            // DateTime.MinValue instead.
            Catchtime = Convert.ToDateTime(catchtime);
        }
    }
}
