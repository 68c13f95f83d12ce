using SELNEDOR.Models;
using System.Collections.Generic;

namespace SELNEDOR.Common
{
    public static class GlobalValue
    {
        /// <summary>
        /// User actions of this run; uploaded on exit by BehaviorLogHepler.
        /// </summary>
        public static List<BehaviorLog> BehaviorLogList = new List<BehaviorLog>();
    }
}
