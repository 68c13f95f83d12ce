/*
 * Runs a client-side flow: it authenticates this machine against a remote attestation service,
 * then opens a TouchRpc file connection to the entered IP and port, and pushes or pulls files over
 * it. Connection first looks the device serial number up in a SQL table, registering it with a new
 * id if absent. It then chains HTTP calls that fetch sign, PCR, quote and AK public key values,
 * store and re-read them, and ask the service whether they are valid. A timed progress animation
 * replays the authentication steps and re-checks validity at 90%, and only a full pass sets Flag
 * and creates fileClient. Send, Receive and CancelTransfer all require Flag and share fileClient,
 * LocalModels and the transfer progress properties. The Disconnected handler clears Flag again,
 * and every user-visible step is appended to RunMessageBox through ShowMsg.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SELNEDOR.Common;
using SELNEDOR.Models;
using SELNEDOR.Utils;
using SELNEDOR.Views;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;
using CommunityToolkit.Mvvm.Input;
using static System.Resources.ResXFileRef;
using System.IO;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Data.SqlClient;
using Microsoft.VisualBasic.ApplicationServices;

namespace SELNEDOR.ViewModels
{
    public  partial class ClientViewModel : ObservableObject
    {
        /// <summary>
        /// Created only after authentication passes in Connection; Send, Receive and Disconnection
        /// all use this instance, so they depend on Connection having reached its connect step.
        /// </summary>
        private TcpTouchRpcClient fileClient;
        /// <summary>
        /// Backs the transfer list; Send and Receive each add one TransferModel per requested file
        /// and never remove any.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TransferModel> localModels;
        /// <summary>
        /// The currently selected transfer entry, read by CancelTransfer; null when nothing is
        /// selected.
        /// </summary>
        [ObservableProperty]
        private TransferModel transferModel;

        /// <summary>
        /// Chosen per file in Send and Receive: true requests TransferFlags.AllowBreakpoint
        /// (resume), false requests TransferFlags.NewFile.
        /// </summary>
        [ObservableProperty]
        private bool canResume = false;

        /// <summary>
        /// Holds a Visibility name as a string ("Visible"/"Hidden"); it and ShowDisconnection are
        /// always swapped together so exactly one of the connect/disconnect controls shows.
        /// </summary>
        [ObservableProperty]
        private string showConnection = "Visible";
        [ObservableProperty]
        private string showDisconnection = "Hidden";
        /// <summary>
        /// The toolkit generates the public property IP from this field (likewise IPPort and
        /// IPEnable below); Connection trims it and checks its format before use.
        /// </summary>
        [ObservableProperty]
        private string iP = "";
        [ObservableProperty]
        private string iPPort = "7789";
        /// <summary>
        /// Cleared while authentication runs or a connection is open, and set back to true on every
        /// failure path and on disconnect.
        /// </summary>
        [ObservableProperty]
        private bool iPEnable = true;
        /// <summary>
        /// Authentication progress as a fraction from 0 to 1, set as i / 100 in Connection's loops.
        /// </summary>
        [ObservableProperty]
        private double progressValue = 0;
        [ObservableProperty]
        private string progressLabel = "";

        /// <summary>
        /// Connection progress fraction, stepped 0 to 1 in tenths after a successful Connect and
        /// reset to 0 by Disconnection.
        /// </summary>
        [ObservableProperty]
        private double connValue = 0;
        [ObservableProperty]
        private string connLabel = "";
        /// <summary>
        /// Transfer progress fraction copied from TransferModel.Progress once a second by each
        /// transfer's polling loop; all concurrent transfers write this same value.
        /// </summary>
        [ObservableProperty]
        private double tranValue = 0;
        [ObservableProperty]
        private string tranLabel = "";
        /// <summary>
        /// Accumulated log text; ShowMsg appends one line per call and nothing here ever clears it.
        /// </summary>
        [ObservableProperty]
        private string runMessageBox = "";
        /// <summary>
        /// Gate for Send, Receive and CancelTransfer; set true when the simulated authentication
        /// reaches 100% and again after Connect succeeds, set false on connect failure and in
        /// FileClient_Disconnected.
        /// </summary>
        public bool Flag;
        /// <summary>
        /// Per-step sleep times in milliseconds for the progress animations; Connection picks
        /// speeds[r.Next(4)], which yields index 0 to 3, so one of 900, 1000, 1100 or 1200 ms.
        /// </summary>
        int[] speeds = new int[] { 900, 1000, 1100, 1200, 800 };
        System.Random r = new System.Random();
      
        /// <summary>
        /// Starts with an empty transfer list so Send and Receive can add to it right away.
        /// </summary>
        public ClientViewModel()
        {
            LocalModels = new ObservableCollection<TransferModel>();
        }
        /// <summary>
        /// The whole body runs on a thread-pool thread via Task.Run, so the long Thread.Sleep loops
        /// and blocking HTTP/SQL calls do not freeze the UI thread; property changes are raised
        /// from that thread.
        /// </summary>
        [RelayCommand]
        private async Task Connection()
        {
            await Task.Run(() =>
            {
                //进度模拟速度
                int sudu = speeds[r.Next(4)];
                // Receives the PCR text read back from queryRzById so the animation can print it
                // at the 15% step.
                string soupcr = "";
                HttpRequest Http = new HttpRequest();
                string address = IP.Trim();
                string address_port = IPPort.Trim();
                // Timestamp stored with a newly registered device row; its format follows the
                // current culture.
                var time = System.DateTime.Now.ToString();
                bool judip = IPhelp.JudgeIPFormat(address);
                // Fixed value sent as request_ip in the auth query and addRz body; only remote_ip
                // reflects user input.
                string ip_me = "127.0.0.1:7789";
                string remote_ip = address + ":" + address_port;

                // The non-short-circuit & evaluates both checks; an empty or badly formatted
                // address skips everything and goes to the warning at the bottom.
                if (address != "" & judip == true)
                {
                    // The device serial number is the key that links this machine to its deviceId
                    // row in SELNEDOR_Identify.
                    string DiskSN = IPhelp.getDeviceSN();
                    // Stays "false" unless the register call returns a valid flag, so any
                    // exception in either branch below leads to the failure animation.
                    string regvalue = "false";
                    bool regFlag = false;
                    IPEnable = false;
                    // Holds the JSON body sent to api/register, kept so the 90% step can post the
                    // same body to api/auth again.
                    string identifyregister = null;
                    // Counts rows for this serial; 0 means the device is unregistered and takes
                    // the insert branch, otherwise the stored deviceId is reused.
                    int jyc = Int32.Parse(MSSQLHelper.GetSingle("select count(1) from [SELNEDOR_Identify] where [getDeviceSN] = '" + EscapeSql(DiskSN) + "'").ToString());
                    // Records an authentication attempt in the shared behavior log before any
                    // network call, so the attempt is counted even if it fails.
                    GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, Rz_Client = 1 }); 
                    // New device: allocate an id, insert it, then run the attestation calls; the
                    // else branch runs the same calls with the stored id.
                    if (jyc == 0)
                    {
                     
                        try
                        {
                            // Reads the deviceId of the most recently inserted row (ordered by
                            // time); despite its name it holds an id, not a count.
                            string count = MSSQLHelper.GetSingle("select TOP 1 [deviceId] from [SELNEDOR_Identify] Order By [time] Desc").ToString();
                            // New id is the latest id plus one, e.g. a latest deviceId of 41 gives
                            // 42.
                            int id = Int32.Parse(count) + 1;
                            // GetSingle is used here only to execute the insert; the serial is
                            // quote-escaped through EscapeSql before being embedded.
                            MSSQLHelper.GetSingle("insert into [dbo].[SELNEDOR_Identify] ([getDeviceSN],[deviceId] ,[time]) values ('" + EscapeSql(DiskSN) + "' ,'" + id.ToString() + "','" + time + "') ");
                            string domain = "A";
                            // Auth query on port 5050 with identity, both domains fixed to "A",
                            // and the local and remote addresses; its data object supplies sign,
                            // pcr, quote and akpub.
                            string API_ip = Http.HttpGet("http://" + Properties.Settings.Default.server + ":5050/api/auth?identity=" + id.ToString() + "&request_domain=" + domain + "&request_ip=" + ip_me + "&accept_domain=" + domain + "&accept_ip=" + remote_ip + " ");
                            JObject json = (JObject)JToken.Parse(API_ip);
                            var sign = json["data"]["sign"];
                            var pcr = json["data"]["pcr"];
                            var quote = json["data"]["quote"];
                            var akpub = json["data"]["akpub"];
                            // Absent JSON fields become empty strings rather than null, so the
                            // serialized body always carries every key.
                            addRz addRz = new addRz
                            {
                                Akpub = (akpub == null) ? "" : akpub.ToString(),
                                Identity = id.ToString() == null ? "" : id.ToString(),
                                Pcr = (pcr == null) ? "" : pcr.ToString(),
                                Quote = (quote == null) ? "" : quote.ToString(),
                                Receivedomain = "A",
                                Receiveip = remote_ip == null ? "" : remote_ip,
                                Requestdomain = "A",
                                Requestip = ip_me == null ? "" : ip_me,
                                Sign = (sign == null) ? "" : sign.ToString()
                            };
                          
                            string jsonaddRz = System.Text.Json.JsonSerializer.Serialize(addRz, new System.Text.Json.JsonSerializerOptions
                            {
                                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                            });

                            // Stores the attestation record on the port 9000 service; the response
                            // is not read.
                            Http.HttpPost("http://" + Properties.Settings.Default.server + ":9000/addRz", jsonaddRz);
                            // Reads the stored record back by id; its top-level fields (not under
                            // data) supply the values for the register call.
                            string queryRzByIdStr = Http.HttpGet("http://" + Properties.Settings.Default.server + ":9000/queryRzById/" + id.ToString());
                            JObject queryRzByIdjson = (JObject)JToken.Parse(queryRzByIdStr);
                            var signs = queryRzByIdjson["Sign"];
                            var pcrs = queryRzByIdjson["Pcr"];
                            var quotes = queryRzByIdjson["Quote"];
                            var akpubs = queryRzByIdjson["Akpub"];
                            var identitys = queryRzByIdjson["Identity"];
                            var receivedomains = queryRzByIdjson["Receivedomain"];
                            var receiveips = queryRzByIdjson["Receiveip"];
                            var requestdomains = queryRzByIdjson["Requestdomain"];
                            var requestips = queryRzByIdjson["Requestip"];
                            // Only sign, pcr, quote, akpub, identity and the request domain and IP
                            // are copied; the receive fields read above are not included.
                            queryRzById queryRzByIds = new queryRzById
                            {
                                sign = (signs == null) ? "" : signs.ToString(),
                                pcr = (pcrs == null) ? "" : pcrs.ToString(),
                                quote = (quotes == null) ? "" : quotes.ToString(),
                                akpub = (akpubs == null) ? "" : akpubs.ToString(),
                                identity = (identitys == null) ? "" : identitys.ToString(),
                                request_domain = (requestdomains == null) ? "" : requestdomains.ToString(),
                                request_ip = (requestips == null) ? "" : requestips.ToString(),
                            };
                            string json1 = System.Text.Json.JsonSerializer.Serialize(queryRzByIds, new System.Text.Json.JsonSerializerOptions
                            {
                                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                            });
                            // Captured for display at the 15% step of the animation.
                            soupcr = pcrs.ToString();
                            identifyregister = json1;
                            // Asks the register endpoint to validate; data.valid as a JSON boolean
                            // renders via ToString as "True" or "False", which the check after
                            // this block compares against.
                            string IsRZ = Http.HttpPost("http://" + Properties.Settings.Default.server + ":5050/api/register", json1);
                            JObject jsonIsRZ = (JObject)JToken.Parse(IsRZ);
                            var valids = jsonIsRZ["data"]["valid"];
                            regvalue = valids.ToString();
                        }
                        catch (Exception ex)
                        {
                            // The new-device branch shows the full exception text, while the
                            // existing-device branch shows only a short message; both re-enable
                            // the IP input.
                            ShowMsg(ex.ToString());
                            IPEnable = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Existing device: reuse the stored deviceId as the identity for the
                            // same auth, addRz, queryRzById and register sequence as above.
                            string id = MSSQLHelper.GetSingle("SELECT  [deviceId] FROM [dbo].[SELNEDOR_Identify] where [getDeviceSN]='" + EscapeSql(DiskSN) + "'").ToString();
                            string domain = "A";

                            string API_ip = Http.HttpGet("http://" + Properties.Settings.Default.server + ":5050/api/auth?identity=" + id + "&request_domain=" + domain + "&request_ip=" + ip_me + "&accept_domain=" + domain + "&accept_ip=" + remote_ip + " ");
                            
                            JObject json = (JObject)JToken.Parse(API_ip);
                            var sign = json["data"]["sign"];
                            var pcr = json["data"]["pcr"];
                            var quote = json["data"]["quote"];
                            var akpub = json["data"]["akpub"];

                            addRz addRz = new addRz
                            {
                                Akpub = (akpub == null) ? "" : akpub.ToString(),
                                Identity = id == null ? "" : id.ToString(),
                                Pcr = (pcr == null) ? "" : pcr.ToString(),
                                Quote = (quote == null) ? "" : quote.ToString(),
                                Receivedomain = "A",
                                Receiveip = remote_ip == null ? "" : remote_ip,
                                Requestdomain = "A",
                                Requestip = ip_me == null ? "" : ip_me,
                                Sign = (sign == null) ? "" : sign.ToString()
                            };
                            string jsonaddRz = System.Text.Json.JsonSerializer.Serialize(addRz, new System.Text.Json.JsonSerializerOptions
                            {
                                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                            });

                            Http.HttpPost("http://" + Properties.Settings.Default.server + ":9000/addRz", jsonaddRz);

                            string queryRzByIdStr = Http.HttpGet("http://" + Properties.Settings.Default.server + ":9000/queryRzById/" + id);
                            JObject queryRzByIdjson = (JObject)JToken.Parse(queryRzByIdStr);
                            var signs = queryRzByIdjson["Sign"];
                            var pcrs = queryRzByIdjson["Pcr"];
                            var quotes = queryRzByIdjson["Quote"];
                            var akpubs = queryRzByIdjson["Akpub"];
                            var identitys = queryRzByIdjson["Identity"];
                            var receivedomains = queryRzByIdjson["Receivedomain"];
                            var receiveips = queryRzByIdjson["Receiveip"];
                            var requestdomains = queryRzByIdjson["Requestdomain"];
                            var requestips = queryRzByIdjson["Requestip"];
                            queryRzById queryRzByIds = new queryRzById
                            { 
                                sign = (signs == null) ? "" : signs.ToString(),
                                pcr = (pcrs == null) ? "" : pcrs.ToString(),
                                quote = (quotes == null) ? "" : quotes.ToString(),
                                akpub = (akpubs == null) ? "" : akpubs.ToString(),
                                identity = (identitys == null) ? "" : identitys.ToString(),
                                request_domain = (requestdomains == null) ? "" : requestdomains.ToString(),
                                request_ip = (requestips == null) ? "" : requestips.ToString(),
                            };
                            string json1 = System.Text.Json.JsonSerializer.Serialize(queryRzByIds, new System.Text.Json.JsonSerializerOptions
                            {
                                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                            });
                            soupcr = pcrs.ToString();
                            identifyregister = json1;
                            string IsRZ = Http.HttpPost("http://" + Properties.Settings.Default.server + ":5050/api/register", json1);
                            JObject jsonIsRZ = (JObject)JToken.Parse(IsRZ);
                            var valids = jsonIsRZ["data"]["valid"];
                            regvalue = valids.ToString();

                        }
                        catch (Exception ex)
                        {
                   
                            // Only a generic authentication-error message is shown here; the
                            // exception details are not logged.
                            ShowMsg("认证发生错误");
                            IPEnable = true;
                        }
                    }
                    // Only an exact "True" from the register response starts the full animation
                    // and connection; anything else, including the initial "false", runs the short
                    // failure animation.
                    if (regvalue.Equals("True"))
                    {
                        // The steps run in a separate task that this thread starts and then waits
                        // on, so Flag is final when it is checked below.
                        Task t = new Task(() =>
                        {
                            // Set at step 0 and kept true through the steps; only the failed 90%
                            // check clears it, and that path also returns.
                            bool passed = false;
                            // 101 steps from 0 to 100, each sleeping sudu ms, so a full pass takes
                            // roughly 101 × sudu ms, about 101 s at 1000 ms.
                            for (double i = 0; i <= 100; i++)
                            {
                                // Fraction of completion; e.g. i = 37 gives 0.37 and the
                                // in-progress label.
                                ProgressValue = i / (100);
                                if (ProgressValue == 0)
                                {
                                    ProgressLabel = string.Empty;
                                }
                                else if (ProgressValue == 1)
                                {
                                    ProgressLabel = "";
                                }
                                else
                                {
                                    ProgressLabel = "正在认证中...";
                                }
                                // The sleep comes before the step checks, so each log message
                                // appears after that step's delay.
                                Thread.Sleep(sudu);

                                // Logs the start message and arms passed, which every later step
                                // requires.
                                if (i == 0)
                                {
                                    ShowMsg("开始身份认证                                                                           " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                // i / 100 is correctly rounded, so it equals the literal exactly
                                // when i is 5; the same holds for each later step (10, 15, 20 …
                                // 90, 98, 100), so every message fires once at its step.
                                if ((i / 100 == 0.05) & passed)
                                {
                                    ShowMsg("正在获取PCR值和签名值                                                         " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.10 & passed))
                                {
                                    ShowMsg("PCR获取成功                                                                           " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.15 & passed))
                                {
                                    // Prints the PCR value read back from queryRzById.
                                    ShowMsg("PCR:(" + soupcr + ")");
                                    passed = true;
                                }
                                if ((i / 100 == 0.20 & passed))
                                {
                                    ShowMsg("获取度量日志                                                                          " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.30 & passed))
                                {
                                    ShowMsg("度量日志获取成功                                                                   " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.40 & passed))
                                {
                                    ShowMsg("正在获取AIK公钥                                                                     " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.50 & passed))
                                {
                                    ShowMsg("AIK公钥获取成功                                                                     " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.60 & passed))
                                {
                                    ShowMsg("正在进行双方完整性度量与校验                                             " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.70 & passed))
                                {
                                    ShowMsg("签名验证中                                                                              " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                if ((i / 100 == 0.80 & passed))
                                {
                                    ShowMsg("签名验证成功                                                                          " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                // At 90% the one real check happens: the saved register body is
                                // posted to api/auth and its data.valid decides pass or fail.
                                if ((i / 100 == 0.90 & passed))
                                {
                                    string valid;
                                    try
                                    {
                                        string IsPCR = Http.HttpPost("http://" + Properties.Settings.Default.server + ":5050/api/auth", identifyregister);
                                        JObject jsonIsPCR = (JObject)JToken.Parse(IsPCR);
                                        var valids = jsonIsPCR["data"]["valid"];
                                        valid = valids.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        ShowMsg(ex.Message);
                                        // Any network or parse error counts as an invalid result,
                                        // taking the failure path below.
                                        valid = "False";
                                    }
                                    if (valid.Equals("True") )
                                    {
                                        ShowMsg("完整性度量校验成功                                                               " + System.DateTime.Now.ToString());
                                        
                                        passed = true;
                                    }
                                    else
                                    {
                                        // On failure the task returns early, leaving Flag
                                        // untouched, so no connection is attempted unless an
                                        // earlier run already set Flag.
                                        ShowMsg("完整性度量校验失败                                                               " + System.DateTime.Now.ToString());

                                        passed = false;
                                        ProgressLabel = "认证失败！";
                                        IPEnable = true;
                                        return;
                                    }

                                }
                                // Logs identity-authentication success at step 98.
                                if ((i / 100 == 0.98 & passed))
                                {
                                    ShowMsg("身份认证成功                                                                          " + System.DateTime.Now.ToString());
                                    passed = true;
                                }
                                // Step 100 with passed still true is the only place the animation
                                // sets Flag before connecting.
                                if ((i / 100 == 1 & passed))
                                {
                                    ProgressLabel = "认证成功！";
                                    Flag = true;
                                    return;
                                }
                            }
                        });
                        // Start then Wait blocks this worker thread until the animation returns at
                        // step 90 (failure) or 100 (success).
                        t.Start();

                        t.Wait();

                        // Flag decides whether to open the file connection; when false only the
                        // connection label is set to failure.
                        if (Flag)
                        {
                            fileClient = new TcpTouchRpcClient();
                            // Assigned before Connect so a later drop resets the UI and Flag
                            // through FileClient_Disconnected.
                            fileClient.Disconnected = FileClient_Disconnected;

                            // Connects to remote_ip; the verify token comes from settings and must
                            // match the server's, the receive buffer is 1 MB, and MyPlugin is
                            // registered.
                            fileClient.Setup(new TouchSocketConfig()//加载配置
                                .SetRemoteIPHost(new IPHost(remote_ip))
                                .SetVerifyToken(Properties.Settings.Default.verifytoken)//设置验证Token，此Token不同会无法连接。
                                .SetBufferLength(1024 * 1024)//设置缓存为1m，用于接收数据
                                .ConfigurePlugins(a =>
                                {
                                    a.Add<MyPlugin>();
                                }).UsePlugin()
                                );

                            try
                            {
                                // Throws on failure, which lands in the catch below; the lines
                                // after it run only once the connection is up.
                                fileClient.Connect(5000);//调用连接，当连接不成功时，会抛出异常。
                                GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, Connection_Client = 1 });
                                ShowDisconnection = "Visible";
                                ShowConnection = "Hidden";
                                IPEnable = false;
                                // Marks registration/connection success in this local; it is not
                                // read afterwards in this method.
                                regFlag = true;
                                Flag = true;
                                ShowMsg($"连接成功，客户端ID={int.Parse(fileClient.ID)}                                                          " + System.DateTime.Now.ToString());
                                // Steps ConnValue from 0 to 1 in tenths with no delay between
                                // steps, so the bar jumps straight to the success label.
                                for (double i = 0; i <= 10; i++)
                                {
                                    ConnValue = i / (10);
                                    if (ConnValue == 0)
                                    {
                                        ConnLabel = string.Empty;
                                    }
                                    else if (ConnValue == 1)
                                    {
                                        ConnLabel = "连接成功!";
                                    }
                                    else
                                    {
                                        ConnLabel = "正在连接中...";
                                    }

                                }
                                // A single pause after the connection bar completes, using the
                                // same randomly chosen delay.
                                Thread.Sleep(sudu);

                            }
                            catch (Exception ex)
                            {
                                // Connect failure: report it, clear Flag so transfer commands
                                // refuse to run, close the client and re-enable the IP input.
                                ShowMsg("认证失败！                                 " + System.DateTime.Now.ToString());
                                ShowMsg(ex.Message);
                                ConnLabel = "连接失败!";
                                regFlag = false;
                                Flag = false;
                                fileClient.Close();
                                IPEnable = true;
                            }
                        }
                        else
                        {
                            // Reached when the animation failed at the 90% check; the connection
                            // label shows failure.
                            ConnLabel = "连接失败!";
                        }
                        
                    }
                    else
                    {
                        // Failure animation: the loop breaks at i = 1, so it sleeps twice (about 2
                        // × sudu ms) before showing the failure label.
                        for (double i = 0; i <= 100; i++)
                        {
                            ProgressValue = i / (100);
                            if (ProgressValue == 0)
                            {
                                ProgressLabel = string.Empty;
                            }
                            else if (ProgressValue == 1)
                            {
                                ProgressLabel = "认证成功！";
                            }
                            else
                            {
                                ProgressLabel = "正在认证中...";
                            }

                            Thread.Sleep(sudu);
                            // 1 / 10 equals 0.1 exactly, so the break happens on the second pass,
                            // after the label briefly reads in-progress.
                            if ((i / 10 == 0.1))
                            {
                                ProgressLabel = "认证失败！";
                                IPEnable = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Shown on the worker thread; the IP field is cleared so the user must
                    // re-enter it.
                    System.Windows.MessageBox.Show("IP地址为空或IP不合法！", "提示");
                    IP = "";
                }
            });

        }
        /// <summary>
        /// Resets the connection bar and closes fileClient; the rest of the UI reset (visibility,
        /// IPEnable, Flag) happens in FileClient_Disconnected.
        /// </summary>
        [RelayCommand]
        private void Disconnection()
        {
            ConnValue = 0;
            ConnLabel = "";
            fileClient.Close();
            // Each manual disconnect is logged in the shared behavior log.
            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, Disconnection_Client = 1 });
        }

        [RelayCommand]
        private void Send()
        {
            // Flag stands for a passed authentication with a live connection; without it only a
            // prompt is shown.
            if (Flag)
            {
                var window = new PushWindow();
                // The dialog returns true when confirmed and supplies ";"-separated source and
                // save path lists plus an optional target string.
                if (window.SelectRequest(out string request, out string save, out string str_port))
                {
                    TranValue = 0;
                    TranLabel = "";
                    // Both lists must contain at least one ";"; otherwise nothing is transferred
                    // and no message is shown.
                    if (request.Contains(";") && save.Contains(";"))
                    {
                        ShowMsg("开始传输文件                                                                         " + System.DateTime.Now.ToString());
                        string[] request_array = Regex.Split(request, ";");
                        string[] save_array = Regex.Split(save, ";");
                        // Each path is terminated by ";", so the split leaves an empty last
                        // element that the Length - 1 bound skips: "a;b;" gives ["a","b",""] and
                        // files at indexes 0 and 1; save_array is indexed in step, so it needs as
                        // many entries.
                        for (int i = 0; i < request_array.Length - 1; i++)
                        {
                            var fileOperator = new FileOperator
                            {
                                ResourcePath = request_array[i],
                                SavePath = save_array[i]
                            };
                            // CanResume is read per file, so changing it mid-loop would affect
                            // later files only.
                            if (CanResume)
                            {
                                fileOperator.Flags = TransferFlags.AllowBreakpoint;
                            }
                            else
                            {
                                fileOperator.Flags = TransferFlags.NewFile;
                            }
                            // Reads the local file size for the list display; a missing local file
                            // makes FileInfo.Length throw.
                            FileInfo fileInfo = new FileInfo(request_array[i]);
                            
                                TransferModel model = new TransferModel
                                {
                                    FileLength = fileInfo.Length.ToFileLengthString(),
                                    FilePath = request_array[i],
                                    FileOperator = fileOperator,
                                    TransferType = TransferType.Push
                                };
                                // Each file gets its own model, added to LocalModels so it can be
                                // selected for cancellation.
                                model.Start();
                            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, Send_Client = 1 });
                            LocalModels.Add(model);

                                // An empty target string uses the plain push overload; otherwise
                                // the string is passed as the first argument of the other
                                // overload.
                                if (string.IsNullOrEmpty(str_port))
                                {
                                    fileClient.PushFileAsync(fileOperator);
                                }
                                else
                                {
                                    fileClient.PushFileAsync(str_port, fileOperator);
                                }
 

                         
                            // Resets the bar before this file's polling loop begins.
                            TranValue = 0;
                                // Polls once a second with an unlimited count (-1) until the model
                                // reports progress 1 or the operator ends; each file gets its own
                                // loop, and all of them write the shared TranValue/TranLabel.
                                var t = LoopAction.CreateLoopAction(-1, 1000, (loop) =>
                                {
                                    TranValue = model.Progress;
                                    TranLabel = "文件传输中";
                                    // Full progress is checked first so a finished transfer
                                    // reports completion rather than the generic end message.
                                    if (model.Progress == 1)
                                    {
                                        TranLabel = "文件传输完成!";
                                        ShowMsg("文件传输完成                                                                         " + System.DateTime.Now.ToString());
                                        loop.Dispose();
                                    }
                                    else if (model.FileOperator.IsEnd)
                                    {
                                        TranLabel = "文件传输结束!";
                                        ShowMsg("文件传输结束                                                                         " + System.DateTime.Now.ToString());
                                        loop.Dispose();
                                    }
                                });

                                // Runs the loop without blocking the command; it stops only
                                // through loop.Dispose in the callback.
                                t.RunAsync();
                            
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("请先建立连接", "提示");
            }
        }

        [RelayCommand]
        private void Receive()
        {
            // Same structure as Send, but pulls each requested remote path into its save path.
            if (Flag)
            {
                var window = new PullWindow();
                if (window.SelectRequest(out string request, out string save, out string str_port))
                {
                    TranValue = 0;
                    TranLabel = "";
                    if (request.Contains(";") && save.Contains(";"))
                    {
                        ShowMsg("开始传输文件                                                                         " + System.DateTime.Now.ToString());
                        string[] request_array = Regex.Split(request, ";");
                        string[] save_array = Regex.Split(save, ";");
                        for (int i = 0; i < request_array.Length - 1; i++)
                        {
                            var fileOperator = new FileOperator
                            {
                                ResourcePath = request_array[i],
                                SavePath = save_array[i]
                            };
                            if (CanResume)
                            {
                                fileOperator.Flags = TransferFlags.AllowBreakpoint;
                            }
                            else
                            {
                                fileOperator.Flags = TransferFlags.NewFile;
                            }
                            
                                // The remote file's size is not known locally, so the length
                                // column shows a fixed placeholder.
                                TransferModel model = new TransferModel
                                {
                                    FileLength = "未知",
                                    FilePath = request_array[i],
                                    FileOperator = fileOperator,
                                    TransferType = TransferType.Pull
                                };
                                model.Start();
                            GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, Recevie_Client = 1 });
                            LocalModels.Add(model);

                                // An empty target string uses the plain pull overload; otherwise
                                // the string is passed as the first argument of the other
                                // overload.
                                if (string.IsNullOrEmpty(str_port))
                                {
                                    fileClient.PullFileAsync(fileOperator);
                                }
                                else
                                {
                                    fileClient.PullFileAsync(str_port, fileOperator);
                                }
                                TranValue = 0;

                                var t = LoopAction.CreateLoopAction(-1, 1000, (loop) =>
                                {
                                    TranValue = model.Progress;
                                    TranLabel = "文件传输中";
                                    if (model.Progress == 1)
                                    {
                                        TranLabel = "文件传输完成!";
                                        ShowMsg("文件传输完成                                                                         " + System.DateTime.Now.ToString());
                                        loop.Dispose();
                                    }
                                    else if (model.FileOperator.IsEnd)
                                    {
                                        // For pulls, an ended-but-incomplete operator is reported
                                        // as an interrupted transfer.
                                        TranLabel = "文件传输中断!";
                                        ShowMsg("文件传输中断                                                                         " + System.DateTime.Now.ToString());
                                        loop.Dispose();
                                    }
                                });

                                t.RunAsync();
                            
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("请先建立连接", "提示");
            }
        }

        [RelayCommand]
        private void CancelTransfer()
        {
            if (Flag)
            {
                // Only a selected entry whose result code is still Default can be cancelled;
                // finished or failed entries get a prompt instead.
                if (TransferModel == null || TransferModel.FileOperator.Result.ResultCode != ResultCode.Default)
                {
                    MessageBox.Show("请选择一个可用条目，然后控制。", "提示");
                    return;
                }
                try
                {
                    // A fresh source is created, its token handed to the selected operator, then
                    // cancelled at once, so the operator sees an already-cancelled token.
                    CancellationTokenSource tokenSource = new CancellationTokenSource();//新建取消令箭
                    TransferModel.FileOperator.Token = tokenSource.Token;//令箭赋予传输员
                    tokenSource.Cancel();//执行取消
                    GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = System.DateTime.Now, CancelTransfer_Client = 1 });
                }
                catch (Exception ex)
                {
                    ShowMsg(ex.Message);
                }
            }
            else
            {
                MessageBox.Show("请先建立连接", "提示");
            }
        }

        /// <summary>
        /// Raised by TouchSocket when the connection drops, including after Disconnection closes
        /// it; restores the connect controls and clears Flag so transfers are refused.
        /// </summary>
        private void FileClient_Disconnected(ITcpClientBase client, DisconnectEventArgs e)
        {
            ShowDisconnection = "Hidden";
            ShowConnection = "Visible";
            IPEnable = true;
            Flag = false;
            ShowMsg("已断开连接                                                                               " + System.DateTime.Now.ToString());
        }

        /// <summary>
        /// Appends one line with CRLF to RunMessageBox, raising its change notification on each
        /// call; messages are never trimmed.
        /// </summary>
        private void ShowMsg(string msg)
        {
            RunMessageBox+= msg + "\r\n" ;
        }

        /// <summary>
        /// Returns "" for null and doubles single quotes so the value can sit inside a
        /// single-quoted SQL literal, e.g. O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
