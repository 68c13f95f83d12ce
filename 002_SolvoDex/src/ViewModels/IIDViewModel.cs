/*
 * Backs a WPF view that lists detection records for a date range, thirteen per page, re-runs
 * detection against known servers and stores manual labels. LoadData reads a record count and up
 * to 10000 rows from PageChange for the range Pickers.Date to Pickers.Rq, builds AllDataInfo from
 * them and shows page one. The paging commands then cut AllDataInfo into ShowDataInfo through
 * UpdatePage. The view binds the loading, empty and detecting indicators as "Visible"/"Hidden"
 * strings. LoadData is synchronized on the instance, so the constructor's load, Search and
 * Detection take turns rebuilding AllDataInfo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolvoDex.Common;
using SolvoDex.Models;
using SolvoDex.Moddels;
using SolvoDex.Services;
using SolvoDex.Services.Impl;
using SolvoDex.Utils;
using SolvoDex.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Threading.Timer;

namespace SolvoDex.ViewModels
{
    public partial class IIDViewModel : ObservableObject
    {

        public PickersModel Pickers { get; set; }

        /// <summary>
        /// Holds the whole loaded result set as a plain list, so changes to it do not notify the
        /// view; only ShowDataInfo, the current page slice, does.
        /// </summary>
        public List<IIDDataInfo> AllDataInfo { get; set; } = new List<IIDDataInfo>();
        [ObservableProperty]
        private string resultImage = "";
        [ObservableProperty]
        private string showLoading = "Hidden";
        [ObservableProperty]
        private string showNothing = "Hidden";
        [ObservableProperty]
        private string showDectioning = "Hidden";
        [ObservableProperty]
        private string showDectionButton = "Visible";
        [ObservableProperty]
        private List<IIDDataInfo> showDataInfo = new List<IIDDataInfo>();
        [ObservableProperty]
        private int totalPage = 0;
        [ObservableProperty]
        private int pageIndex = 0;

        Task detectionTask;
        /// <summary>
        /// Records per page; for example, 27 records make ceiling(27/13) = 3 pages, and the third
        /// page holds one record.
        /// </summary>
        public const int PageSize = 13;
        private Dictionary<string, TcpListener> IPPorts { get; set; } = new Dictionary<string, TcpListener>();


        public IIDViewModel()
        {
            Pickers = new PickersModel();
            // Loads on the thread pool so building the view model does not wait for the query; the
            // bound properties are therefore first set from a background thread.
            Task.Run(() => {
                LoadData();
            });
        }

        [RelayCommand]
        private async Task Search()
        {
            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = DateTime.Now, Search_Server = 1 });
            try
            {
                // Awaiting lets exceptions from LoadData reach the catch, which hides the loading
                // indicator that LoadData left visible.
                await Task.Run(() => {                
                    LoadData();
                });
            }
            catch (Exception ex)
            {
                ShowLoading = "Hidden";
                System.Windows.MessageBox.Show("查询数据失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 首页命令
        /// </summary>
        [RelayCommand]
        private void FirstPage()
        {
            PageIndex = 1;
            UpdatePage(PageIndex);
        }
        /// <summary>
        /// 上一页命令
        /// </summary>
        [RelayCommand]
        private void PreviousPage()
        {
            PageIndex--;
            if (PageIndex < 1) { PageIndex++; }
            UpdatePage(PageIndex);
        }
        /// <summary>
        /// 下一页命令
        /// </summary>
        [RelayCommand]
        private void NextPage()
        {
            PageIndex++;
            // Keeps NextPage from going past the last page; PreviousPage above undoes its
            // decrement the same way at page 1.
            if (PageIndex > TotalPage) { PageIndex = TotalPage; }
            UpdatePage(PageIndex);
        }
        /// <summary>
        /// 尾页命令
        /// </summary>
        [RelayCommand]
        private void LastPage()
        {
            PageIndex = TotalPage;
            UpdatePage(PageIndex);
        }
        /// <summary>
        /// 跳转页面命令
        /// </summary>
        [RelayCommand]
        private void GoToPage(string pageNum)
        {
            // A null argument converts to 0 and then rises to 1 through the clamps below, while
            // non-numeric text makes Convert.ToInt32 throw.
            if (pageNum == "") { return; }
            PageIndex = Convert.ToInt32(pageNum);
            if (PageIndex > TotalPage) { PageIndex = TotalPage; }
            // The lower clamp runs last, so when TotalPage is 0 the index ends at 1, not 0.
            if (PageIndex < 1) { PageIndex = 1; }
            UpdatePage(PageIndex);
        }

        /// <summary>
        /// 检测服务器
        /// </summary>
        [RelayCommand]
        private void Detection()
        {
            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = DateTime.Now, Detect_Server = 1 });
            // Detection runs on its own started task, hiding the button and showing the detecting
            // indicator while it runs.
            detectionTask = new Task(() => 
            {
                ShowDectionButton = "Hidden";
                ShowDectioning = "Visible";
                IPAddress[] Ips = Dns.GetHostAddresses(Dns.GetHostName());
                int isError = 0;
                // Each server in GlobalValue.ipList is asked on port 5000; an "error" reply sets
                // isError, but the loop still checks the remaining servers.
                foreach (string ipitem in GlobalValue.ipList)
                {
                    string httpUrl = "http://" + ipitem + ":5000/2/";
                    var result = HttpRequest.GET(httpUrl);
                    if (result == "error")
                    {
                        isError = 1;                        
                    }
                }
                ShowDectioning = "Hidden";
                ShowDectionButton = "Visible";
                if (isError == 0)
                {
                    System.Windows.MessageBox.Show("检测完毕", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("检测失败，请检查网络问题！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Moves the end of the range to the current time before reloading, so the list
                // covers up to the moment detection finished.
                Pickers.Rq = DateTime.Now;
                LoadData();

            });
            detectionTask.Start();
        }
        /// <summary>
        /// 人工标注Command
        /// </summary>
        /// <param name="comoBox"></param>
        [RelayCommand]
        private void RgbzChanged(System.Windows.Controls.ComboBox comoBox)
        {
            // The selected item's Uid carries the record id and its Content the label text; text
            // other than "正常" or "异常" leaves result at "-1" and Rgbz_Server unset.
            ComboBoxItem comboBoxItem = (ComboBoxItem)comoBox.SelectedItem;
            var uid = comboBoxItem.Uid.ToString();
            var myCon = comboBoxItem.Content.ToString();

            BehaviorLog behaviorLog = new BehaviorLog();
            string result = "-1";
            if (myCon == "正常")
            {
                behaviorLog.Rgbz_Server = 1;
                result = "1";
            }

            if (myCon == "异常")
            {
                behaviorLog.Rgbz_Server = 0;
                result = "0";
            }
            // The label is saved through the service only; AllDataInfo is not touched, so the list
            // shows the new label after the next LoadData.
            IIDService iIDService = new IIDServiceImpl();
            iIDService.Update_IID_RgjcAnswer(uid, result);
            behaviorLog.Behavior_Time = DateTime.Now;
            GlobalValue.BehaviorLogList.Add(behaviorLog);
            System.Windows.MessageBox.Show("更新标注成功");
        }

        /// <summary>
        /// 版本更新提示命令
        /// </summary>
        [RelayCommand]
        private void SendSomething()
        {
            System.Windows.MessageBox.Show("版本更新ing");
        }

        /// <summary>
        /// 页面更新
        /// </summary>
        /// <param name="pageNum"></param>
        private void UpdatePage(int pageNum)
        {
            int Page = pageNum;
            if (Page > TotalPage) { Page = TotalPage; }
            if (Page < 1) { Page = 1; }
            // Example: page 3 skips 26 records and takes the next 13. With TotalPage 0 the page
            // becomes 1, and an empty AllDataInfo gives an empty slice.
            ShowDataInfo = AllDataInfo.Skip(PageSize * (Page - 1)).Take(PageSize).ToList();

        }

        /// <summary>
        /// 加载数据方法
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void LoadData()
        {
            ShowLoading = "Visible";
            ShowNothing = "Hidden";
            string datestart = Pickers.Date.ToString("yyyy-MM-dd HH:mm:ss");
            string dateend = Pickers.Rq.ToString("yyyy-MM-dd HH:mm:ss");
            int count = PageChange.Getcount(datestart, dateend);
            // An empty range resets every page value and sets ShowDataInfo to null instead of an
            // empty list.
            if(count == 0)
            {
                AllDataInfo.Clear();
                ShowDataInfo = null;
                ResultImage = "";
                TotalPage = 0;
                PageIndex = 0;
                ShowLoading = "Hidden";
                ShowNothing = "Visible";
                return;
            }
            int count_normal = PageChange.Getcount_Normal(datestart, dateend);

            // The summary image depends on whether normal records are more than 80 percent of the
            // total: with 100 records, 81 normal picks l0.png and 80 picks lu.png.
            if (count_normal > count * 0.8) { ResultImage = "http://images.example/SNSG/Images/l0.png"; }
            else { ResultImage = "http://images.example/SNSG/Images/lu.png"; }

            // Caps the rows fetched and the page count at 10000 records, which gives at most
            // ceiling(10000/13) = 770 pages.
            if (count > 10000) { count = 10000; }
            DataTable ALLData = PageChange.GetData(count, datestart, dateend);
            AllDataInfo.Clear();
            TotalPage = 0;
            TotalPage = Convert.ToInt32(Math.Ceiling(count / (PageSize * 1.0)));

            foreach (DataRow item in ALLData.Rows)
            {
                int Id = Convert.ToInt32(item["Id"].ToString());
                string Protocol = item["Protocol"].ToString();
                string Ipsource = item["Ip_Source"].ToString();
                string Ipdestination = item["Ip_Destination"].ToString();
                string Info = item["Info"].ToString();
                string Time = item["Time"].ToString();
                int Result = Convert.ToInt32(item["check_Result"].ToString());
                string checkResult = "";
                // Turns check_Result into an image name suffix: -1 gives ll.png, 0 gives lu.png
                // and 1 gives l0.png. Any other value leaves the suffix empty, giving l.png.
                switch (Result)
                {
                    case -1:
                        checkResult = "l";
                        break;
                    case 0:
                        checkResult = "u";
                        break;
                    case 1:
                        checkResult = "0";
                        break;
                }
                string LabeledResult = item["rgjc_Answer"].ToString();
                // Where no manual label exists ("-1"), the automatic result 1 or 0 stands in for
                // it; an automatic -1 stays "-1".
                if (LabeledResult == "-1")
                {
                    if (Result == 1) LabeledResult = "1";
                    if (Result == 0) LabeledResult = "0";
                }
                AllDataInfo.Add(new IIDDataInfo(Id, Time, Ipsource, Ipdestination, Protocol, Info, "http://images.example/SNSG/Images/l" + checkResult + ".png", ResultImage, LabeledResult));
            }

            // Every load returns to the first page, whatever page was shown before.
            PageIndex = 1;
            UpdatePage(PageIndex);
            ShowLoading = "Hidden";
        }
    }
}
