/*
 * Runs the main window of a WPF app that also manages a tray icon and a helper process named IID.
 * The constructor binds a MainWindowViewModel, checks the registry for WinPcap, starts IID if it
 * is not already running, and then subscribes the shutdown cleanup and creates the tray icon. A
 * persisted setting, settingcontrol, gates the Theme, Version and Feedback windows: opening one
 * clears it, so later requests open nothing until a close path sets it back to true. The
 * rememberChecked field mirrors the text-settings toggle so that clicks, popup events and menu
 * choices leave the button consistent.
 */
using System;
using System.Linq;
using SolvoDex.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Forms;
using Application = System.Windows.Application;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using Button = System.Windows.Controls.Button;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Clipboard = System.Windows.Clipboard;
using UserControl = System.Windows.Controls.UserControl;

namespace SolvoDex
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created only in InitIcon, which runs only when the constructor gets past the plugin
        /// check; that is also the only case in which Current_Exit, the code that disposes it, is
        /// subscribed.
        /// </summary>
        NotifyIcon notifyIcon;

        /// <summary>
        /// When CheckIIDPlugin finds no capture driver it closes the window, and the constructor
        /// stops before IID, the Exit handler and the tray icon are set up.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!CheckIIDPlugin())
                return;
            InitIIDProcess();
            Application.Current.Exit += Current_Exit;
            InitIcon();
        }

        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag starts only on a left
            // press.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void Theme_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.settingcontrol)
            {
                Views.Theme secondForm = new Views.Theme();
                secondForm.Show();
                secondForm.Topmost = true;
                // Cleared and saved so that any further click on a secondary-window menu does
                // nothing until a close path sets the flag back to true.
                Properties.Settings.Default.settingcontrol = false;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Holds the toggle state as set by ButSetText_Click, so each click flips the button
        /// explicitly from this value rather than from the button's own state.
        /// </summary>
        bool rememberChecked = false;
        private void ButSetText_Click(object sender, RoutedEventArgs e)
        {
            if (rememberChecked)
            {
                butSetText.IsChecked = false;
                rememberChecked = false;
            }

            else
            {
                butSetText.IsChecked = true;
                rememberChecked = true;
            }
        }

        private void SetTextelPopup_LostFocus(object sender, RoutedEventArgs e)
        {
            butSetText.IsChecked = false;
            butSetText.IsEnabled = true;
            rememberChecked = false;
        }

        private void SetTextelPopup_Closed(object sender, EventArgs e)
        {
            butSetText.IsChecked = false;
            butSetText.IsEnabled = true;
            rememberChecked = false;
        }

        private void SetTextelPopup_Opened(object sender, EventArgs e)
        {
            // Disabled while the popup is open so it cannot be toggled again; the Closed and
            // LostFocus handlers re-enable it and clear the check.
            butSetText.IsEnabled = false;
        }

        private void Version_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.settingcontrol)
            {
                Views.Version secondForm = new Views.Version();
                secondForm.Show();
                secondForm.Topmost = true;
                Properties.Settings.Default.settingcontrol = false;
                Properties.Settings.Default.Save();
            }
            // Resets the toggle exactly as closing the popup does, whether or not the window was
            // opened.
            butSetText.IsChecked = false;
            butSetText.IsEnabled = true;
            rememberChecked = false;
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.settingcontrol)
            {
                Views.Feedback secondForm = new Views.Feedback();
                secondForm.Show();
                secondForm.Topmost = true;
                Properties.Settings.Default.settingcontrol = false;
                Properties.Settings.Default.Save();
            }
            butSetText.IsChecked = false;
            butSetText.IsEnabled = true;
            rememberChecked = false;
        }

       

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var result = System.Windows.MessageBox.Show("是否关闭工业互联网边缘云安全防护系统服务器端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // Restored and saved before shutdown, so the next launch can open secondary
                // windows even if one was open at exit.
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();
                Application.Current.Shutdown();
            }
        }

        private void InitIcon()
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.BalloonTipText = "工业互联网边缘云安全防护系统服务器端正在运行...";//设置程序启动时显示的文本
            notifyIcon.Text = "工业互联网边缘云安全防护系统服务器端";//托盘图标上显示的文本
            // The tray icon reuses the icon associated with the running executable.
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            notifyIcon.Icon = icon;
            notifyIcon.Visible = true;

            System.Windows.Forms.ContextMenuStrip shineiconmenu = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem("退出");
            // The menu's single item shuts the app down through the same path as the window's
            // close button, minus the confirmation.
            exit.Click += new EventHandler(ExitMenuItem_Click);
            shineiconmenu.Items.Add(exit);
            notifyIcon.ContextMenuStrip = shineiconmenu;

            notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(OnNotifyIconDoubleClick);
            notifyIcon.ShowBalloonTip(1000);
        }

        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.settingcontrol = true;
            Properties.Settings.Default.Save();
            Application.Current.Shutdown();
        }

        private void OnNotifyIconDoubleClick(object sender, EventArgs e)
        {
            Show();
            // Minimizing and then restoring brings the window back from a hidden or minimized
            // state; switching Topmost on and off raises it above other windows without pinning it
            // there.
            this.WindowState = WindowState.Minimized;
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            if (DataContext is MainWindowViewModel mwvm)
                mwvm.UpLoadBehaviorLogCommand.Execute(null);
            // Hidden before disposal so the icon leaves the tray at once instead of lingering
            // until the tray refreshes.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            // While an SELNEDOR process is running, IID is left running and is not killed.
            if (System.Diagnostics.Process.GetProcessesByName("SELNEDOR").Length != 0)
            {
                return;
            }
            var ps = System.Diagnostics.Process.GetProcesses();
            foreach (var item in ps)
            {
                if (item.ProcessName.Equals("IID"))
                {
                    // Failures such as the process having already exited are ignored, so the loop
                    // still reaches any other IID instances.
                    try
                    {
                        item.Kill();
                        item.WaitForExit();
                    }
                    catch { }
                }
            }
        }

        private bool CheckIIDPlugin()
        {
            
            bool installed = false;
            // Both the native SOFTWARE key and its WOW6432Node view are searched, so a 32-bit
            // WinPcap install on 64-bit Windows is also found.
            RegistryKey retkeyLocalMachine = Microsoft.Win32.Registry.LocalMachine;//HKEY_LOCAL_MACHINE
            RegistryKey retkeySoftware = retkeyLocalMachine.OpenSubKey("SOFTWARE");
            string[] aimnodesofSOFTWARE = retkeySoftware.GetSubKeyNames();

            RegistryKey retkeyWOW6432Node = retkeySoftware.OpenSubKey("WOW6432Node");
            // On 32-bit Windows there is no WOW6432Node, so OpenSubKey returns null and an empty
            // list is used instead.
            string[] aimnodesofWOW6432Node = retkeyWOW6432Node?.GetSubKeyNames() ?? Array.Empty<string>();
            if (aimnodesofSOFTWARE.Contains("WinPcap"))
                installed = true;
            if (aimnodesofWOW6432Node.Contains("WinPcap"))
                installed = true;
            if (installed == false)
            {
                System.Windows.MessageBox.Show("检测到尚未安装IID流量检测相关插件，即将安装该插件，请安装后重新打开！", "提示");
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                // The installer is started through the shell and the window closes without waiting
                // for it, so the user has to reopen the app after installing.
                process.StartInfo.FileName = @"WinPcap_4_1_3.exe";
                process.StartInfo.UseShellExecute = true;
                process.Start();
                Close();
            }
            return installed;
        }
       
        private void InitIIDProcess()
        {
            var ps = System.Diagnostics.Process.GetProcessesByName("IID");
            // IID is launched only when no process by that name exists, so reopening the app does
            // not start a second instance.
            if (ps.Length == 0)
            {
                string executablePath = @"IID.exe";
                // The runas verb needs UseShellExecute and asks Windows to run IID elevated;
                // output redirection stays off because shell execution cannot redirect streams.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    Verb = "runas",
                    FileName = executablePath,
                    UseShellExecute = true,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Minimized
                };

                Process p = new Process()
                {
                    StartInfo = startInfo
                };

                // A failed start, for example a declined elevation prompt, is reported in a
                // message box rather than stopping the window from loading.
                try
                {
                    p.Start();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("IID流量检测程序启动出现错误：\n" + ex.Message,"警告");
                }
            }
        }
    }
}
