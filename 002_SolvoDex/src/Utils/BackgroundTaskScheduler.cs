/*
 * Periodically asks an analysis service to score the last six hours and stores the five highest
 * scores as one database row. Start creates a thread-pool timer that calls ExecuteAnalyzeTask. Any
 * failure during a run shows a message box and calls Stop, which disposes the shared timer so that
 * no later runs happen.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;

namespace SolvoDex.Utils
{
    public class BackgroundTaskScheduler
    {
        private Timer timer;

        public BackgroundTaskScheduler() { }

        public void Start()
        {
            // The first run comes 5 seconds after Start, then one every 20 seconds, on thread-pool
            // threads rather than the UI thread.
            timer = new Timer(ExecuteAnalyzeTask, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(20));
        }

        //每20s分析前6小时内发送的数据
        private void ExecuteAnalyzeTask(object? state)
        {
            string url = "http://" + Properties.Settings.Default.server + ":5002/"; // IAD分析模型接口
                                                         // 创建 POST 请求参数
            DateTime time = DateTime.Now;
            // Both ends come from one captured time, so a run at 14:00:00 sends 08:00:00 to
            // 14:00:00. The same two strings are rebuilt below and stored with the row.
            var parameters = new Dictionary<string, string>
            {
                { "beginTime", time.AddHours(-6).ToString("yyyy-MM-dd HH:mm:ss") },
                { "endTime", time.ToString("yyyy-MM-dd HH:mm:ss") } 
            };
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // 构建 POST 请求内容
                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
                    // 发送 POST 请求
                    var response = client.PostAsync(url, content).Result;
                    // 确保请求成功
                    response.EnsureSuccessStatusCode();
                    // 读取响应内容
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    // 解析 JSON 数据
                    JObject json = JObject.Parse(responseContent);
                    // A response without a code field throws here and is handled by the catch like
                    // a network failure. Any code other than 200 stores nothing and raises no
                    // error.
                    string code = json["code"].ToString();
                    List<string> result = new List<string>();
                    string[] fieldNames = { "", "type", "version", "ihl", "tos", "len", "id", "frag", "ttl", "proto", "ip_chksum", "sport", "dport", "seq", "ack", "dataofs", "reserved", "window", "urgptr", "tcp_chksum" };
                    
                    if (code == "200")
                    {
                        List<string> temArr = new List<string>();
                        // The leading "0" shifts the scores by one, so returned value i pairs with
                        // fieldNames[i+1] and index 0 pairs with the empty name.
                        temArr.Add("0");
                        temArr.AddRange(json["value"].ToObject<List<string>>());
                        //取最大prediction[int,string]的值，得到结果
                        var max = temArr.Select((value, index) => new { Value = value, Index = index })
                                     .OrderByDescending(item => double.Parse(item.Value, System.Globalization.CultureInfo.InvariantCulture))
                                     .Take(5)
                                     .Select(item => item.Index);
                        // Example: value ["0.1","0.9","0.3","0.5"] ranks as indices 2,4,3,1,0,
                        // giving "version:0.9", "tos:0.5", "ihl:0.3", "type:0.1" and ":0". Fewer
                        // than four values leaves result short of five entries, and more than
                        // nineteen can index past fieldNames. Either case throws into the catch.
                        foreach (var item in max)
                        {
                            result.Add(fieldNames[item] + ":" + temArr[item]);
                        }
                        string beginTime = time.AddHours(-6).ToString("yyyy-MM-dd HH:mm:ss");
                        string endTime = time.ToString("yyyy-MM-dd HH:mm:ss");
                        // Single quotes inside each entry are doubled so they stay within the SQL
                        // string literals.
                        string sql = $"INSERT INTO [ICA_AnalysisResult] ([First], [Second], [Third], [Fourth], [Fifth], [Analysis_StartTime], [Analysis_EndTime]) VALUES ('{result[0]?.Replace("'", "''")}', '{result[1]?.Replace("'", "''")}', '{result[2]?.Replace("'", "''")}', '{result[3]?.Replace("'", "''")}', '{result[4]?.Replace("'", "''")}', '{beginTime}', '{endTime}')";
                        MSSQLHelper.ExecuteSql(sql);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("后台分析任务异常，请检查网络问题！");
                    Stop();
                }
            }
        }

        public void Stop()
        {
            // Calling Stop before Start, or a second time, only clears the field, since the null
            // check skips disposal.
            timer?.Dispose();
            timer = null;
        }
    }
}
