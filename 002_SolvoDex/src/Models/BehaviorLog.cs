/*
 * A plain data holder with ten counters ending in _Client, eight ending in _Server and one
 * timestamp; GlobalValue.BehaviorLogList gathers these during a run so they can be uploaded
 * together.
 */
using System;

namespace SolvoDex.Models
{
    /// <summary>
    /// One user action as a row of BehaviorLog: the counter of that action is set, the others stay 0.
    /// </summary>
    public class BehaviorLog
    {
        public int Search_Client { get; set; }
        public int Rgbz_Client { get; set; }
        public int Port_Client { get; set; }
        public int Detect_Client { get; set; }
        public int Rz_Client { get; set; }
        public int Connection_Client { get; set; }
        public int Disconnection_Client { get; set; }
        public int Send_Client { get; set; }
        public int Recevie_Client { get; set; }
        public int CancelTransfer_Client { get; set; }
        public int Search_Server { get; set; }
        public int Rgbz_Server { get; set; }
        public int Detect_Server { get; set; }
        public int Analyse_Server { get; set; }
        public int ICAGo_DataV_Server { get; set; }
        public int MwGo_DataV_Server { get; set; }
        public int OpenService_Server { get; set; }
        public int CloseService_Server { get; set; }
        /// <summary>
        /// Left unset, this stays DateTime.MinValue, the default of any DateTime property that is
        /// never assigned.
        /// </summary>
        public DateTime Behavior_Time { get; set; }
    }
}
