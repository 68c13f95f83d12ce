/*
 * Loads network-traffic records for a date range and the local IP address, pages them in the view,
 * and lets the user run a detection request, label records and open or close ports. LoadData reads
 * the count, the normal count and up to 10000 rows through PageChange, builds AllDataInfo, and
 * UpdatePage copies one 13-row slice of it into ShowDataInfo. The paging commands only move
 * PageIndex and call UpdatePage, so they work on whatever the last LoadData stored. LoadData and
 * UpdatePage share the instance lock from the Synchronized attribute, so a reload and a page
 * change never interleave. Opened listeners are kept in IPPorts, keyed by port text, so ClosePort
 * can stop the ones StartPort opened.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SELNEDOR.Common;
using SELNEDOR.Models;
using SELNEDOR.Moddels;
using SELNEDOR.Services;
using SELNEDOR.Services.Impl;
using SELNEDOR.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ComboBox = System.Windows.Controls.ComboBox;
using Task = System.Threading.Tasks.Task;

namespace SELNEDOR.ViewModels
{
    public partial class IIDViewModel : ObservableObject
    {
        #region 属性
        /// <summary>
        /// 条件赛选内容
        /// </summary>
        private string conditioninfo;

        #region 选择器

        /// <summary>
        /// 绑定日期和时间
        /// </summary>
        public PickersModel Pickers { get; set; }

        /// <summary>
        /// 结果集
        /// </summary>
        [ObservableProperty]
        private string resultImage = "";
        #endregion

        /// <summary>
        /// 异步检测
        /// </summary>
        private Task detectionTask;

        /// <summary>
        /// Visibility values are kept as the strings "Visible" and "Hidden"; LoadData and Detection
        /// switch these pairs so one of the loading, empty, detecting and detect-button states
        /// shows at a time.
        /// </summary>
        [ObservableProperty]
        string showLoading = "Hidden"; //加载

        [ObservableProperty]
        string showNothing = "Hidden"; //空

        [ObservableProperty]
        string showDectioning = "Hidden"; //检测中

        [ObservableProperty]
        string showDectionButton = "Visible"; //是否显示检测

        #region 检测列表 底部

        /// <summary>
        /// 全部数据
        /// </summary>
        public List<IIDDataInfo> AllDataInfo { get; set; } = new();

        /// <summary>
        /// 前端显示数据
        /// </summary>
        [ObservableProperty]
        private List<IIDDataInfo> showDataInfo = new();

        /// <summary>
        /// 页总数
        /// </summary>
        [ObservableProperty]
        private int totalPage = 0;

        /// <summary>
        /// 第pageIndex页
        /// </summary>
        [ObservableProperty]
        private int pageIndex = 0;

        /// <summary>
        /// 每页13条数据
        /// </summary>
        public const int PageSize = 13;
        #endregion

        #region 监听端口管理器

        /// <summary>
        /// 监听的端口
        /// </summary>
        private Dictionary<string, System.Net.Sockets.TcpListener> IPPorts { get; set; } = new();

        #endregion


        #endregion

        /// <summary>
        /// Sets up the date pickers and the address filter first, because LoadData reads both of
        /// them.
        /// </summary>
        public IIDViewModel()
        {
            //日期选择器
            Pickers = new PickersModel();
            // The local IP address is stored once here and passed as the third filter to every
            // PageChange query in LoadData.
            conditioninfo = IPhelp.getLocalIPAddressWithNetworkInterface();
            // The first load runs on the thread pool and its task is discarded, so the constructor
            // returns before any data is read.
            _ = Task.Run(() =>
            {
                LoadData();
            });
        }

        #region 条件选择器

        /// <summary>
        /// 查询
        /// </summary>
        [RelayCommand]
        async Task Search()
        {
            // Each command records a BehaviorLog entry in which only the field for its own action
            // is set; here Search_Client is 1.
            GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, Search_Client = 1 });
            // Awaiting the background load keeps the command running until LoadData returns, while
            // the database work stays off the calling thread.
            await Task.Run(() =>
            {
                LoadData();
            });
        }

        #endregion

        #region 结果数据表分页组件

        /// <summary>
        /// 首页
        /// </summary>
        [RelayCommand]
        private void FirstPage()
        {
            // Pages are numbered from 1; PageIndex is 0 only after a load that found no rows.
            PageIndex = 1;
            UpdatePage(PageIndex);
        }

        /// <summary>
        /// 上一页
        /// </summary>
        [RelayCommand]
        private void PreviousPage()
        {
            // Steps back and undoes the step if it went below 1, so page 1 stays on 1. With no
            // data, 0 becomes -1 and is restored to 0.
            PageIndex--;
            if (PageIndex < 1)
                PageIndex++;
            UpdatePage(PageIndex);
        }

        /// <summary>
        /// 下一页
        /// </summary>

        [RelayCommand]
        private void NextPage()
        {
            // Clamps to TotalPage, so on the last page it stays put; with TotalPage 0 the index
            // stays 0.
            PageIndex++;
            if (PageIndex > TotalPage)
                PageIndex = TotalPage;
            UpdatePage(PageIndex);
        }

        /// <summary>
        /// 尾页
        /// </summary>
        [RelayCommand]
        private void LastPage()
        {
            PageIndex = TotalPage;
            UpdatePage(PageIndex);
        }

        /// <summary>
        /// 转到指定页
        /// </summary>
        [RelayCommand]
        private void GoToPage(string pageNum)
        {
            // An empty entry is ignored. Other text is converted and clamped into 1..TotalPage,
            // for example "50" with 3 pages gives 3 and "0" gives 1.
            if (pageNum == "")
                return;
            PageIndex = Convert.ToInt32(pageNum);
            if (PageIndex > TotalPage)
                PageIndex = TotalPage;
            if (PageIndex < 1)
                PageIndex = 1;
            UpdatePage(PageIndex);
        }

        #endregion

        #region 检测器

        /// <summary>
        /// The work runs in a Task that is created and then started; the command returns at once
        /// and the behavior log is written before the request finishes.
        /// </summary>
        [RelayCommand]
        private void Detection()
        {
            detectionTask = new Task(() =>
            {
                // Hides the detect button and shows the detecting indicator until the GET returns,
                // then swaps them back.
                ShowDectionButton = "Hidden";
                ShowDectioning = "Visible";

                string IPHost = "";
                string url = "http://";
                IPHost = IPhelp.getLocalIPAddressWithNetworkInterface();
                // The request goes to port 5000, path "/1/", on this machine's own IP address.
                url += IPHost + ":5000/1/";
                // HttpRequest.GET returns "error" as its failure value, which the branch below
                // tests.
                string returnCode = HttpRequest.GET(url);
                ShowDectioning = "Hidden";
                ShowDectionButton = "Visible";
                if (returnCode == "error")
                {
                    MessageBox.Show("检测完毕", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("检测完毕", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Only on a non-error reply, the second date bound (Rq) moves to the current
                    // time before reloading, so the query range reaches the moment detection
                    // ended.
                    Pickers.Rq = System.DateTime.Now;
                    LoadData();
                }
            });
            detectionTask.Start();
            GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, Detect_Client = 1 });
        }
        #endregion

        #region 下拉框标注事件
        /// <summary>
        /// The selected item's Uid holds the record Id and its Content the chosen label.
        /// </summary>
        [RelayCommand]
        private void SelectionChanged(ComboBox comoBox)
        {
            ComboBoxItem cbi = (ComboBoxItem)comoBox.SelectedItem;
            string str_UID = cbi.Uid.ToString();
            string contentValue = cbi.Content.ToString();
            // "正常" maps to "1" and "异常" to "0"; any other text keeps "-1" and leaves Rgbz_Client
            // unset in the log entry.
            string updateValue = "-1";
            BehaviorLog behaviorLog = new BehaviorLog();
            if (contentValue == "正常")
            {
                behaviorLog.Rgbz_Client = 1;
                updateValue = "1";
            }
            if (contentValue == "异常")
            {
                behaviorLog.Rgbz_Client = 0;
                updateValue = "0";
            }

            IIDService iIDService = new IIDServiceImpl();
            // Writes the label to the database only; the loaded list is unchanged until the next
            // LoadData.
            iIDService.Update_IID_RgjcAnswer(str_UID, updateValue);
            behaviorLog.Behavior_Time = System.DateTime.Now;
            GlobalValue.BehaviorLogList.Add(behaviorLog);
            MessageBox.Show("更新标注成功");


        }

        #endregion

        #region 底部中间状态按钮

        /// <summary>
        /// 开启端口
        /// </summary>
        /// <param name="menuItem"></param>
        [RelayCommand]
        private void StartPort(Object menuItem)
        {
            MenuItem menuItem1 = menuItem as MenuItem;
            var id = menuItem1.Uid;
            // The menu item's Uid is the IID_DataTraffic Id. The Info text is split on single
            // spaces and its thirteenth token (index 12) is taken as the port number.
            var temPortMsg = MSSQLHelper.GetSingle("SELECT [Info]  FROM [dbo].[IID_DataTraffic] where Id=" + int.Parse(id)).ToString();
            string[] temPortMsgs = temPortMsg.Split(" ");
            var port = temPortMsgs[12];
            if (IPPorts.ContainsKey(port))
            {
                MessageBox.Show("端口" + port + "已经开启", "提示");
            }
            else
            {
                // The listener is bound to the loopback address only, on the port parsed above.
                System.Net.Sockets.TcpListener tcpListener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.1"), int.Parse(port));
                // The port is tracked only once it is bound, so a port in use can be opened again later.
                try
                {
                    tcpListener.Start();
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    MessageBox.Show("端口" + port + "打开失败：" + ex.Message, "提示");
                    return;
                }
                IPPorts.Add(port, tcpListener);
                GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, Port_Client = 1 });
                MessageBox.Show("端口" + port + "打开成功");


            }
        }

        /// <summary>
        /// 关闭端口
        /// </summary>
        /// <param name="menuItem"></param>
        [RelayCommand]
        private void ClosePort(Object menuItem)
        {
            // Reads the port from the record exactly as StartPort does, so both commands resolve
            // the same key in IPPorts.
            MenuItem menuItem1 = menuItem as MenuItem;
            var id = menuItem1.Uid.ToString();
            var temPortMsg = MSSQLHelper.GetSingle("SELECT [Info]  FROM [dbo].[IID_DataTraffic] where Id=" + int.Parse(id)).ToString();
            string[] temPortMsgs = temPortMsg.Split(" ");
            var port = temPortMsgs[12];
            // A port opened by StartPort is stopped and removed here. Otherwise netstat output is
            // scanned to find a listening entry for the port.
            if (IPPorts.ContainsKey(port))
            {
                IPPorts[port].Stop();
                IPPorts.Remove(port);
                MessageBox.Show(port + "端口已关闭", "提示");
            }
            else
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "cmd.exe";//cmd的位置
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.StandardInput.WriteLine("netstat -ano");//cmd的指令
                Regex reg = new Regex("\\s ", RegexOptions.Compiled);
                string line = null;
                // The first 8 output lines are read and thrown away before the connection rows are
                // parsed.
                for (int i = 0; i < 8; i++)
                {
                    proc.StandardOutput.ReadLine();
                }

                bool closed = false;
                // Reading stops at end of output or at the first empty line after the skipped
                // lines.
                while ((line = proc.StandardOutput.ReadLine()) != null && line != "")
                {
                    line = line.Trim();

                    if (line.StartsWith("TCP", StringComparison.OrdinalIgnoreCase))
                    {
                        // The regex replaces each whitespace character followed by a space with a
                        // comma; the line is then split on commas and the third field is compared
                        // with ":" plus the port.
                        line = reg.Replace(line, ",");

                        string[] arr = line.Split(',');


                        if (arr[2].EndsWith(":" + port))
                        {
                            // Only the first matching TCP row is acted on. The port number is
                            // passed to Processhelp.CloseProcess, and the loop ends.
                            Processhelp.CloseProcess(int.Parse(port));
                            //杀死端口对应的进程
                            MessageBox.Show(port + "端口已关闭", "提示");
                            proc.StandardInput.WriteLine("exit");
                            closed = true;
                            break;
                        }
                    }
                }
                // Reports that the port is not open when no row matched, and still sends "exit" to
                // the shell before disposing it.
                if (!closed)
                {
                    MessageBox.Show(port + "端口未开启", "提示");
                    proc.StandardInput.WriteLine("exit");
                }
                proc.Dispose();
            }
            // Port_Client 0 is logged on every path through ClosePort, whether or not a port was
            // actually closed.
            GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, Port_Client = 0 });
        }



        #endregion

        /// <summary>
        /// 列表分页方法
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void UpdatePage(int pageNum)
        {
            // Clamps into 1..TotalPage and skips (page − 1) × 13 rows. With 30 rows, TotalPage is
            // 3 and page 3 skips 26, giving 4 rows. With TotalPage 0 the value ends at 1 and the
            // slice is empty.
            int temp = pageNum;
            if (temp > TotalPage)
                temp = TotalPage;
            if (temp < 1)
                temp = 1;
            ShowDataInfo = AllDataInfo.Skip(PageSize * (temp - 1)).Take(PageSize).ToList(); //分页计数

        }
        /// <summary>
        /// 获取数据
        /// One load or page change runs at a time: the startup load, a search and a detection reload
        /// run on other threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void LoadData()
        {
            // Both picker dates are formatted as "yyyy-MM-dd HH:mm:ss" text and passed, with the
            // IP filter, to each PageChange call.
            ShowLoading = "Visible";
            ShowNothing = "Hidden";
            string condition = Pickers.Date.ToString("yyyy-MM-dd HH:mm:ss");
            string condition2 = Pickers.Rq.ToString("yyyy-MM-dd HH:mm:ss");

            var count = PageChange.Getcount(condition, condition2, conditioninfo); //数据总量如果为0
            // With no rows, the list, result image and page counters are cleared and the empty
            // indicator is shown instead of the loader.
            if (count == 0)
            {
                AllDataInfo.Clear();
                ShowDataInfo = null;
                ResultImage = "";
                TotalPage = 0;
                PageIndex = 0;
                ShowLoading = "Hidden";
                ShowNothing = "Visible";
            }
            else
            {
                //正常
                var normalCount = PageChange.Getcount_Normal(condition, condition2, conditioninfo);
                // The overall image depends on the share of normal records: for 100 records, 81
                // normal (over 80) picks the l0 image and 80 picks lu.
                if (normalCount > count * 0.8)
                    ResultImage = "http://assets.example/Images/l0.png";
                else
                    ResultImage = "http://assets.example/Images/lu.png";

                //个数过多超过10000
                if (count > 10000)
                    count = 10000;
                // The count is capped before fetching, so at most 10000 rows load; 10000 rows give
                // 770 pages, since 10000 / 13 = 769.2, rounded up.
                DataTable dt = PageChange.GetData(count, condition, condition2, conditioninfo);//获取数据

                AllDataInfo.Clear();
                TotalPage = 0;

                TotalPage = (int)Math.Ceiling((double)count / PageSize);
                foreach (DataRow row in dt.Rows)
                {
                    int id = Convert.ToInt32(row["Id"].ToString());
                    string protocol = row["Protocol"].ToString();
                    string ip_Source = row["Ip_Source"].ToString();
                    string ip_Destination = row["Ip_Destination"].ToString();
                    string info = row["Info"].ToString();
                    string time = row["Time"].ToString();
                    int checkResult = Convert.ToInt32(row["check_Result"].ToString());
                    string path = "";
                    // Each row's image name is "l" plus a suffix from check_Result: -1 gives "ll",
                    // 0 gives "lu", 1 gives "l0", and any other value leaves the name as "l".
                    if (checkResult == -1)
                    {
                        path = "l";
                    }
                    else if (checkResult == 0)
                    {
                        path = "u";
                    }
                    else if (checkResult == 1)
                    {
                        path = "0";
                    }

                    string rgjc_Answer = row["rgjc_Answer"].ToString();
                    // An unlabeled record ("-1") takes its check result as the shown answer when
                    // that result is 0 or 1; with check result -1 it stays "-1".
                    if (rgjc_Answer == "-1")
                    {
                        if (checkResult == 1)
                            rgjc_Answer = "1";
                        if (checkResult == 0)
                            rgjc_Answer = "0";
                    }
                    AllDataInfo.Add(new IIDDataInfo(id, time, ip_Source, ip_Destination, protocol, info, "http://assets.example/Images/l" + path + ".png", ResultImage, rgjc_Answer)); //加入列表

                }


                // Every reload starts again at page 1. The nested UpdatePage call takes the lock
                // this method already holds, which is allowed because the monitor is reentrant.
                PageIndex = 1;
                UpdatePage(PageIndex);
                ShowLoading = "Hidden";
            }

        }

    }
}
