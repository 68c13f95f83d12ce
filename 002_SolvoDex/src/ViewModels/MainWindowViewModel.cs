/*
 * Backs the main window: it switches the shown page, opens an external dashboard, and records user
 * actions and uploads them. The IID, ICA and Service pages are each created on first use, bound to
 * the window and cached, so later switches reuse the same instance and its state. Each switch
 * replays a short height animation. The constructor also fills the shared host list from settings
 * and adds this machine's address.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolvoDex.Common;
using SolvoDex.Models;
using SolvoDex.Utils;
using SolvoDex.Views;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SolvoDex.ViewModels
{
    public partial class MainWindowViewModel:ObservableObject
    {
        [ObservableProperty]
        private ContentControl mainContent = new ContentControl();

        [ObservableProperty] 
        private double windowHeight;

        [ObservableProperty] 
        private double windowWidth;

        public IID iid;
        public ICA ica;
        public Service service;

        public MainWindowViewModel()
        {
            WindowHeight = 680;
            WindowWidth = 1100;

            GlobalValue.ipList.Clear();
            // Settings hold the hosts as one comma-separated string, so "a,b" gives two entries.
            // An empty setting still adds one empty entry.
            GlobalValue.ipList.AddRange(Properties.Settings.Default.hosts.Split(','));
            // The local address is added only if it is absent, so it appears once in the list.
            if (!GlobalValue.ipList.Contains(IPhelp.getLocalIPAddressWithNetworkInterface()))
                GlobalValue.ipList.Add(IPhelp.getLocalIPAddressWithNetworkInterface());
        }
        /// <summary>
        /// 显示IID页面
        /// </summary>
        [RelayCommand]
        void CreateIID(MainWindow window)
        {
            // The cached page is reused so its state survives switching away and back.
            // ParentWindow is set once, at creation. CreateICA and CreateService follow the same
            // pattern.
            if (iid == null)
            {
                iid = new IID();
                iid.ParentWindow = window;
                MainContent = iid;
            }
            else
            {
                MainContent = iid;
            }
            OpenMainContent(window);
        }
        /// <summary>
        /// 显示ICA页面
        /// </summary>
        [RelayCommand]
        void CreateICA(MainWindow window)
        {
            if (ica == null)
            {
                ica = new ICA();
                ica.ParentWindow = window;
                MainContent = ica;
            }
            else
            {
                MainContent = ica;
            }
            OpenMainContent(window);
        }
        /// <summary>
        /// 打开DataV大屏
        /// </summary>
        [RelayCommand]
        void CreateWeb()
        {
            // The open is recorded as a behavior entry before launching. That entry waits in the
            // shared list until an upload sends it.
            GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, MwGo_DataV_Server = 1 });
            string url = "https://datav.aliyuncs.com/share/page/<DATAV_SHARE_ID>";
            // UseShellExecute lets the operating system open the URL with the default browser.
            ProcessStartInfo startInfo = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(startInfo);
        }
        /// <summary>
        /// 打开服务器管理界面
        /// </summary>
        [RelayCommand]
        void CreateService(MainWindow window)
        {
            if (service == null)
            {
                service = new Service();
                service.ParentWindow = window;
                MainContent = service;
            }
            else
            {
                MainContent = service;
            }
            OpenMainContent(window);
        }
        /// <summary>
        /// 暂无
        /// </summary>
        [RelayCommand]
        void CreateMore()
        {
            MessageBox.Show("版本更新ing");
        }
        /// <summary>
        /// 上传用户行为记录到云端数据库
        /// </summary>
        [RelayCommand]
        void UpLoadBehaviorLog()
        {
            try
            {
                // Exceptions that reach this point are reported with a message box rather than
                // rethrown.
                BehaviorLogHepler.UploadData();
            }
            catch (Exception)
            {
                MessageBox.Show("用户操作行为上传失败，请检查网络问题！");
                return;
            }
        }
        /// <summary>
        /// 主视图显示动画
        /// </summary>
        private void OpenMainContent(Window window)
        {
            // The animation sets From but no To, so Height grows from 0 back to the element's own
            // value over 0.15 seconds.
            ContentControl contentControl = window.FindName("mainContent") as ContentControl;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = 0;
            doubleAnimation.Duration = TimeSpan.FromSeconds(0.15);
            Storyboard.SetTarget(doubleAnimation, contentControl);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Height"));
            storyboard.Children.Add(doubleAnimation);
            storyboard.Begin();
        }
    }
}
