/*
 * Runs the file server page: one command toggles a TouchRpc TCP service on port 7789, using the
 * button caption as the on/off state. Connect and disconnect callbacks arrive off the UI thread
 * and go through the dispatcher to update the page's client list and prepend lines to the log
 * text. For this reason dispatcher and service must be set before OpenService runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolvoDex.Common;
using SolvoDex.Models;
using SolvoDex.Utils;
using SolvoDex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;

namespace SolvoDex.ViewModels
{
    public partial class ServiceViewModel : ObservableObject
    {
        public Dispatcher dispatcher;

        public Service service;

        [ObservableProperty]
        private string logsInfo = "";

        [ObservableProperty]
        private ObservableCollection<TcpTouchRpcSocketClient> clients = new ObservableCollection<TcpTouchRpcSocketClient>();

        [ObservableProperty]
        private List<string> clientItems = new List<string>();

        [ObservableProperty]
        private string serviceButtonContent = "启动服务器";

        private TcpTouchRpcService FileService;

        /// <summary>
        /// 服务器开关
        /// </summary>
        [RelayCommand]
        private void OpenService()
        {
            // The toggle reads the caption, so both caption strings must stay exactly as written
            // here and below.
            if (ServiceButtonContent.Equals("启动服务器"))
            {
                //服务器实例化
                FileService = new TcpTouchRpcService();
                FileService.Connected = FileService_Connected;
                FileService.Disconnected = FileService_Disconnected;
                //服务器配置
                var config = new TouchSocketConfig()
                    .SetListenIPHosts(new IPHost[] { new IPHost(7789) })
                    .SetVerifyToken(Properties.Settings.Default.verifytoken)
                    .UsePlugin()
                      .SetBufferLength(1024 * 1024 * 1)
                      //添加服务器插件
                      .ConfigurePlugins(a =>
                      {
                          a.Add<MyPlugin>();
                      });
                //启动服务器
                try
                {
                    // Setup applies the token, the 1 MB buffer and MyPlugin. If Setup or Start
                    // throws, the service is disposed and the caption stays unchanged, so the next
                    // press tries again.
                    FileService.Setup(config);
                    FileService.Start();
                    GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, OpenService_Server = 1 });
                    ServiceButtonContent = "停止服务器";
                    ShowMsg("启动成功");
                }
                catch (Exception ex)
                {
                    FileService.SafeDispose();
                    ShowMsg(ex.Message);
                }
            }
            else
            {
                FileService.SafeDispose();
                GlobalValue.BehaviorLogList.Add(new BehaviorLog() { Behavior_Time = DateTime.Now, CloseService_Server = 1 });
                ServiceButtonContent = "启动服务器";
                ClientItems.Clear();
                ShowMsg("服务器已关闭");
            }
        }

        /// <summary>
        /// 客户端加入
        /// </summary>
        private void FileService_Connected(TcpTouchRpcSocketClient client, TouchSocketEventArgs e)
        {
            // Invoke blocks the socket thread until the UI thread has added the item, so the list
            // entry exists before the log line is written.
            dispatcher.Invoke(() =>
            {
                service.clients.Items.Add($"{UnicodeToStr("&#xe643;")} 客户端 {client.ID}");
            });
            ShowMsg($"客户端{client.ID}已连接");
        }

        /// <summary>
        /// 客户端退出
        /// </summary>
        private void FileService_Disconnected(TcpTouchRpcSocketClient client, TouchSocketEventArgs e)
        {
            dispatcher.Invoke(() =>
            {
                // The removed text must equal the added text. For ID "3", int.Parse gives 3 and
                // the same string is rebuilt, but a non-numeric ID throws here.
                service.clients.Items.Remove($"{UnicodeToStr("&#xe643;")} 客户端 {int.Parse(client.ID.ToString())}");
            });
            ShowMsg($"客户端{int.Parse(client.ID.ToString())}已断开");
        }

        /// <summary>
        /// 显示信息面板
        /// </summary>
        private void ShowMsg(string msg)
        {
            // The newest message goes first: after "A" and then "B", LogsInfo reads "B\r\nA\r\n".
            dispatcher.Invoke(() => LogsInfo = $"{msg}\r\n" + LogsInfo);
        }
        /// <summary>
        /// Unicode码转字符解码函数
        /// </summary>
        public string UnicodeToStr(string unicodeStr)
        {
            string strResult = "";
            if (!string.IsNullOrEmpty(unicodeStr))
            {
                // Strips "&#" and ";", then splits on 'x'. The part before the first x is skipped
                // and each later part is read as hex, so "&#x41;" splits into "" and "41" and
                // yields "A".
                string[] strlist = unicodeStr.Replace("&#", "").Replace(";", "").Split('x');
                try
                {
                    for (int i = 1; i < strlist.Length; i++)
                    {
                        strResult += ((char)int.Parse(strlist[i], System.Globalization.NumberStyles.HexNumber)).ToString();
                    }
                }
                catch (FormatException ex)
                {
                    // Invalid hex makes the exception message the returned text instead of
                    // throwing.
                    strResult = ex.Message;
                }
            }
            return strResult;
        }
    }
}
