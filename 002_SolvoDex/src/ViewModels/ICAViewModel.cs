/*
 * Loads captured packet records for a chosen time range from every address in a global list, sorts
 * them newest first, and shows them eleven per page. The constructor starts that load on a
 * background thread and starts a background scheduler. The paging commands share PageIndex and
 * TotalPage, and all of them end in UpdatePage, which clamps the page again before slicing.
 * Analyze posts the same range to a service on port 5002 and turns the five largest returned
 * scores into packet field names.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolvoDex.Common;
using SolvoDex.Models;
using SolvoDex.Moddels;
using SolvoDex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace SolvoDex.ViewModels;

public partial class ICAViewModel : ObservableObject
{
    /// <summary>
    /// 每页显示11条数据
    /// </summary>
    public const int PageSize = 11;
    /// <summary>
    /// 数据源是否加载完毕
    /// </summary>
    [ObservableProperty]
    private string showLoading = "Hidden";

    /// <summary>
    /// 数据为空是否提示
    /// </summary>
    [ObservableProperty]
    private string showNothing = "Hidden";

    /// <summary>
    /// Replaced as a whole list by AnalyzeAction, so the binding sees a change; it holds up to five
    /// field names.
    /// </summary>
    [ObservableProperty]
    private List<string> analyzeResult = new();
    /// <summary>
    /// Time is the start and Rq is the end of the range, and both loading and analysis read them.
    /// </summary>
    public PickersModel Pickers { get; set; }

    /// <summary>
    /// 数据缓存
    /// </summary>
    public List<ICADataInfo> AllDataInfo { get; set; } = new();

    /// <summary>
    /// 用于展示的信息
    /// </summary>
    /// 

    [ObservableProperty]
    private List<ICADataInfo> showDataInfo = new();

    /// <summary>
    /// Stays 0 when no records were loaded.
    /// </summary>
    [ObservableProperty]
    private int totalPage = 0;

    /// <summary>
    /// One-based; 0 marks the empty state that LoadRecentData sets.
    /// </summary>
    [ObservableProperty]
    private int pageIndex = 0;



    public ICAViewModel()
    {
        //初始化
        Pickers = new PickersModel();
        // Not awaited, so the constructor returns before data arrives, and property changes are
        // raised from a thread-pool thread.
        Task.Run(LoadRecentData);
        BackGroundTaskInit();

     
       
    }

    /// <summary>
    /// Analyze按钮点击
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task Analyze()
    {
        //记录用户行为
        GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = DateTime.Now, Analyse_Server = 1});
        try
        {
            // AnalyzeAction blocks on its HTTP calls, so running it on the pool keeps the UI
            // thread free; its exceptions surface at this await.
            await Task.Run(AnalyzeAction);
        }
        catch (Exception ex)
        {
            MessageBox.Show("分析失败：" + ex.Message);
        }
    }

    [RelayCommand]
    private void DataShow()
    {
        //记录用户行为
        GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = DateTime.Now, ICAGo_DataV_Server = 1 });
        // Opened through the shell so the default browser handles the URL.
        var url = "https://datav.aliyuncs.com/share/page/06fdb965170b783fc777c23187840036";
        var psi = new ProcessStartInfo(url) { UseShellExecute = true };
        Process.Start(psi);
    }


    /// <summary>
    /// 首页
    /// </summary>
    [RelayCommand]
    private void FirstPage()
    {
        // Even with no data, UpdatePage turns page 1 into an empty slice.
        PageIndex = 1;
        UpdatePage(PageIndex);
    }

    /// <summary>
    /// 上一页
    /// </summary>
    [RelayCommand]
    private void PreviousPage()
    {
        // Decrementing and then undoing keeps the index at 1 when already on the first page.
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
        // With no data TotalPage is 0, so this caps the index back to 0.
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

    [RelayCommand]
    private void GoToPage(string pageNum)
    {
        // An empty box is ignored, but text that is not a number makes Convert.ToInt32 throw.
        if (pageNum == "")
            return;
        PageIndex = Convert.ToInt32(pageNum);
        // For example, "50" with 4 pages becomes 4, and "0" becomes 1; with 0 pages the result is
        // 1.
        if (PageIndex > TotalPage)
            PageIndex = TotalPage;
        if (PageIndex < 1)
            PageIndex = 1;
        UpdatePage(PageIndex);
    }

    /// <summary>
    /// 分页
    /// </summary>
    /// <param name="pageNum"></param>
    private void UpdatePage(int pageNum)
    {
        // Clamps its own copy, so callers that pass an out-of-range page still get a valid slice.
        var pageTemp = pageNum;
        if (pageTemp > TotalPage)
            pageTemp = TotalPage;
        if (pageTemp < 1)
            pageTemp = 1;
        // Page 3 skips 22 records and takes the next 11; the last page may hold fewer.
        ShowDataInfo = AllDataInfo
            .Skip(PageSize * (pageTemp - 1))
            .Take(PageSize)
            .ToList();
    }

    /// <summary>
    /// 加载近期数据
    /// </summary>
    private void LoadRecentData()
    {
        //更新界面显示
        ShowLoading = "Visible";
        ShowNothing = "Hidden";

        //格式化时间
        var time = Pickers.Time.ToString("yyyy-MM-dd HH:mm:ss");
        var rq = Pickers.Rq.ToString("yyyy-MM-dd HH:mm:ss");

        //清空缓存
        AllDataInfo.Clear();
        TotalPage = 0;

        //加载数据
        DataTable dt = null!;
        try
        {
            // Rows from all servers are gathered into one list. Because the try wraps the whole
            // loop, one failing server stops the rest, but rows already added are still sorted and
            // shown.
            for (int i = 0; i < GlobalValue.ipList.Count; i++)
            {
                dt = PageChange.GetICAData(GlobalValue.ipList[i], time, rq);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Columns are read by name, so a missing column throws into the catch
                        // below; a DBNull value becomes an empty string.
                        string dst = dr["dst"].ToString()!;
                        string src = dr["src"].ToString()!;
                        string type = dr["type"].ToString()!;
                        string version = dr["version"].ToString()!;
                        string ihl = dr["ihl"].ToString()!;
                        string tos = dr["tos"].ToString()!;
                        string len = dr["len"].ToString()!;
                        string id = dr["id"].ToString()!;
                        string frag = dr["frag"].ToString()!;
                        string ttl = dr["ttl"].ToString()!;
                        string proto = dr["proto"].ToString()!;
                        string ip_flags = dr["ip_flags"].ToString()!;
                        string ip_src = dr["ip_src"].ToString()!;
                        string ip_dst = dr["ip_dst"].ToString()!;
                        string ip_chksum = dr["ip_chksum"].ToString()!;
                        string sport = dr["sport"].ToString()!;
                        string dport = dr["dport"].ToString()!;
                        string seq = dr["seq"].ToString()!;
                        string ack = dr["ack"].ToString()!;
                        string dataofs = dr["dataofs"].ToString()!;
                        string reserved = dr["reserved"].ToString()!;
                        string window = dr["window"].ToString()!;
                        string urgptr = dr["urgptr"].ToString()!;
                        string tcp_flags = dr["tcp_flags"].ToString()!;
                        string tcp_chksum = dr["tcp_chksum"].ToString()!;
                        string? catch_time = dr["catch_time"].ToString();

                        // The values are passed by position, in the order they were read.
                        AllDataInfo.Add(new ICADataInfo(dst, src, type, version, ihl, tos, len, id, frag, ttl, proto,
                            ip_flags, ip_src, ip_dst, ip_chksum, sport, dport, seq, ack, dataofs, reserved, window,
                            urgptr, tcp_flags, tcp_chksum, catch_time));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Shows the whole exception text, not just its message.
            MessageBox.Show("查询数据失败：" + ex);
        }

        //按照抓取时间倒序排序
        AllDataInfo = AllDataInfo.OrderByDescending(item => item.Catchtime).ToList();

        // The emptiness check runs on the sorted copy that replaced the cache.
        if (AllDataInfo.Count < 1)
        {
            // Cleared to null rather than to an empty list, with index 0 marking that no page is
            // shown.
            ShowDataInfo = null!;
            PageIndex = 0;
            ShowLoading = "Hidden";
            ShowNothing = "Visible";
        }
        else
        {
            //按照每页11条记录计算出总页数
            TotalPage = (int)Math.Ceiling(AllDataInfo.Count / (double)PageSize);
            //用于展示的数据
            PageIndex = 1;
            // With 25 records, TotalPage is ceiling(25/11) = 3, and page 1 shows the 11 newest.
            UpdatePage(PageIndex);
            //更新界面显示
            ShowLoading = "Hidden";
        }

    }

    /// <summary>
    /// Runs synchronously and is meant to be called through Task.Run from Analyze.
    /// </summary>
    private void AnalyzeAction()
    {
        //记录用户行为
        GlobalValue.BehaviorLogList.Add(new BehaviorLog { Behavior_Time = DateTime.Now, Analyse_Server = 1 });

        // The host comes from application settings; plain HTTP to the root path on port 5002.
        Uri serverUri = new("http://" + Properties.Settings.Default.server + ":5002/");
        var parameters = new Dictionary<string, string>
        {
            { "beginTime", Pickers.Time.ToString() },
            { "endTime", Pickers.Rq.ToString()}
        };
        //向大数据分析服务器发送POST请求
        using (HttpClient client = new())
        {
            // The body is a JSON object with beginTime and endTime. These use DateTime's default
            // culture format, not the fixed format used when loading.
            var content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
            // Blocking on Result is acceptable only because this runs off the UI thread.
            HttpResponseMessage response = client.PostAsync(serverUri, content).Result;
            // A non-success HTTP status throws here, before the "code" check below; Analyze shows
            // it as "分析失败：" with the error.
            response.EnsureSuccessStatusCode();
            string responseBody = response.Content.ReadAsStringAsync().Result;
            //接收来自远程服务器的响应
            JObject responseJson = JObject.Parse(responseBody);
            // If the response has no "code" key, ToString on null throws, and Analyze reports it.
            string code = responseJson["code"]!.ToString();
            List < string > fields = new();
            // Slot 0 stays null, and slots 1 to 19 name the positions of the returned scores.
            string[] fieldNames = new string[20];
                fieldNames[1] = "type";
                fieldNames[2] = "version";
                fieldNames[3] = "ihl";
                fieldNames[4] = "tos";
                fieldNames[5] = "len";
                fieldNames[6] = "id";
                fieldNames[7] = "frag";
                fieldNames[8] = "ttl";
                fieldNames[9] = "proto";
                fieldNames[10] = "ip_chksum";
                fieldNames[11] = "sport";
                fieldNames[12] = "dport";
                fieldNames[13] = "seq";
                fieldNames[14] = "ack";
                fieldNames[15] = "dataofs";
                fieldNames[16] = "reserved";
                fieldNames[17] = "window";
                fieldNames[18] = "urgptr";
                fieldNames[19] = "tcp_chksum";
                if (code == "200")
            {
                List<string> rawResult = new();
                // The padding entry shifts every returned value up by one position, so that its
                // position matches its field name in fieldNames, where slot 0 is left empty.
                rawResult.Add("0");
                // Scores arrive as strings and are parsed later with the invariant culture, so
                // "0.25" works in any locale.
                rawResult.AddRange(responseJson["value"]!.ToObject<List<string>>()!);
                // If the service returns [0.1, 0.7, 0.3, 0.9, 0.2, 0.5], the indexes rank 4, 2, 6,
                // 3, 5, giving tos, version, id, ihl and len. The sort is stable, so the padding
                // "0" wins ties and enters the top five whenever fewer than five scores are above
                // zero.
                var result =
                    // 将结果中的索引替换为字段名
                    rawResult.Select((value, index) => new
                    {
                        Value = value,
                        Index = index
                    })
                    .OrderByDescending(item => double.Parse(item.Value, System.Globalization.CultureInfo.InvariantCulture))
                    // 只输出前五项最大的值
                    .Take(5)
                    .Select(item => item.Index);
                // The query is lazy, so parsing happens here; a non-numeric score throws
                // FormatException, and a top index of 20 or more falls outside fieldNames.
                foreach(int i in result)
                {
                    fields.Add(fieldNames[i]);                    
                }
                AnalyzeResult = fields;
                // The message boxes are shown from the worker thread.
                MessageBox.Show("分析完毕", "提示",MessageBoxButton.OK,MessageBoxImage.Information);

            }
            else
            {
                MessageBox.Show("分析失败！");
            }

        }
    }

    /// <summary>
    /// 启动后台任务
    /// </summary>
    private void BackGroundTaskInit()
    {
        // The view model keeps no reference to the scheduler beyond this local.
        var scheduler = new BackgroundTaskScheduler();
        scheduler.Start();
    }
}
