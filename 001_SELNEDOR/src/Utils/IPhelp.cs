/*
 * Reads the machine's identity and checks IP text. It gets the BIOS serial number through WMI and
 * the local IPv4 address the OS would use for outbound traffic, and tests whether a string is a
 * dotted IPv4 address. JudgeIPFormat reports range and part-count failures with a message box as
 * well as returning false.
 */
using System;

using System.Net.NetworkInformation;

using System.Net.Sockets;
using System.Net;
using System.Windows;
using SELNEDOR.Utils;
using System.Text.RegularExpressions;

namespace SELNEDOR.Utils
{
    public class IPhelp
    {
        public static string getDeviceSN()
        {
            string strCPUID = "";
            System.Management.ManagementClass MgmtClass = new System.Management.ManagementClass("win32_bios");
            System.Management.ManagementObjectCollection MOC = MgmtClass.GetInstances();
            // Only the first BIOS instance is read; if there is none, the result stays an empty
            // string.
            foreach (System.Management.ManagementObject MO in MOC)
            {
                strCPUID = MO.Properties["SerialNumber"].Value.ToString();
                break;
            }

            return strCPUID;
        }
        public static string getLocalIPAddressWithNetworkInterface()
        {
            string ipAddress = String.Empty;
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // Connecting a UDP socket sends no packet; it only makes the OS choose a route, so
                // LocalEndPoint gives the address of the interface that would reach that host.
                socket.Connect("8.8.8.8", 65530);
                IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                ipAddress = endPoint.Address.ToString();
            }
            return ipAddress;
        }

        /// <summary>  
        /// 判断是否是IP地址格式  
        /// </summary>  
        /// <param name="strJudgeString">待判断的IP地址</param>  
        /// <returns>true or false</returns>  
        public static bool JudgeIPFormat(string strJudgeString)
        {
            bool bConductCorrectVerify = false;//是否执行正则的判断的标记  
            bool bResult = true;

            // The unescaped dots match any character, so "1a2b3c4" passes here; the split below
            // then yields one part and is rejected.
            Regex rx = new Regex(@"^[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}.[0-9]{1,3}$");
            bConductCorrectVerify = rx.IsMatch(strJudgeString);
            if (bConductCorrectVerify)
            {
                string[] bytes = strJudgeString.Split('.');
                int l = bytes.Length - 1;
                if (l == 3)
                {
                    for (int i = 0; i <= bytes.Length - 1; i++)
                    {
                        if (Convert.ToInt32(bytes[i]) > 255)
                        {
                            MessageBox.Show("不符合IP格式");
                            bResult = false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("不符合IP格式");
                    bResult = false;
                }
            }
            else
            {
                bResult = false;
            }
            return bResult;

        }
    }
}
