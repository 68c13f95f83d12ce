using SolvoDex.Models;
using System.Collections.Generic;

namespace SolvoDex.Common
{
    public static class GlobalValue
    {
        /// <summary>
        /// User actions of this run; uploaded on exit by BehaviorLogHepler.
        /// </summary>
        public static List<BehaviorLog> BehaviorLogList = new List<BehaviorLog>();

        /// <summary>
        /// Addresses of the hosts whose records are shown and checked.
        /// </summary>
        public static List<string> ipList = new List<string>();
    }
}
