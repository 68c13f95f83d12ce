using System;
using System.Diagnostics;

namespace SELNEDOR.Utils
{
    public class Processhelp
    {
        /// <summary>
        /// Ends the process that listens on the given TCP port. The owning process id is read
        /// from "netstat -ano" (columns: protocol, local address, foreign address, state, PID); a
        /// listener is the row whose foreign port is 0, which holds whatever language the state
        /// column is printed in. The system's own ids (0, 4) and this process are never ended.
        /// </summary>
        public static void CloseProcess(int port)
        {
            var startInfo = new ProcessStartInfo("netstat", "-ano")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            string output;
            using (var netstat = Process.Start(startInfo))
            {
                output = netstat.StandardOutput.ReadToEnd();
                netstat.WaitForExit();
            }

            int self = Environment.ProcessId;
            foreach (var raw in output.Split('\n'))
            {
                string[] fields = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 5 || !fields[0].Equals("TCP", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!fields[1].EndsWith(":" + port) || !fields[2].EndsWith(":0"))
                {
                    continue;
                }
                if (!int.TryParse(fields[4], out int pid) || pid == 0 || pid == 4 || pid == self)
                {
                    continue;
                }
                try
                {
                    using (var process = Process.GetProcessById(pid))
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (Exception)
                {
                    // The process has already ended, or it may not be ended by this user.
                }
            }
        }
    }
}
