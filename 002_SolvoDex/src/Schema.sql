-- SolvoDex's tables. Loads into SQL Server (the program's database) and into SQLite (the tests).
CREATE TABLE [BehaviorLog] (
    [Search_Client] INT, [Rgbz_Client] INT, [Port_Client] INT, [Detect_Client] INT, [Rz_Client] INT,
    [Connection_Client] INT, [Disconnection_Client] INT, [Send_Client] INT, [Recevie_Client] INT,
    [CancelTransfer_Client] INT, [Search_Server] INT, [Rgbz_Server] INT, [Detect_Server] INT,
    [Analyse_Server] INT, [ICAGo_DataV_Server] INT, [MwGo_DataV_Server] INT, [OpenService_Server] INT,
    [CloseService_Server] INT, [Behavior_Time] DATETIME
);
CREATE TABLE [IID_DataTraffic] (
    [Id] INT PRIMARY KEY, [Protocol] NVARCHAR(20), [Ip_Source] NVARCHAR(50), [Ip_Destination] NVARCHAR(50),
    [Info] NVARCHAR(1000), [Time] DATETIME, [check_Result] INT, [rgjc_Answer] INT
);
CREATE TABLE [INSGversion] ([version] NVARCHAR(20), [update_time] DATETIME);
-- The seed row: the Version window finds the version.
INSERT INTO [INSGversion] ([version], [update_time]) VALUES ('1.0.0', '2000-01-01 00:00:00');
-- One captured packet a row, as the ICA screen reads it.
CREATE TABLE [ICA_DataTraffic] (
    [dst] NVARCHAR(50), [src] NVARCHAR(50), [type] NVARCHAR(20), [version] NVARCHAR(20), [ihl] NVARCHAR(20),
    [tos] NVARCHAR(20), [len] NVARCHAR(20), [id] NVARCHAR(20), [frag] NVARCHAR(20), [ttl] NVARCHAR(20),
    [proto] NVARCHAR(20), [ip_flags] NVARCHAR(20), [ip_src] NVARCHAR(50), [ip_dst] NVARCHAR(50),
    [ip_chksum] NVARCHAR(20), [sport] NVARCHAR(20), [dport] NVARCHAR(20), [seq] NVARCHAR(20), [ack] NVARCHAR(20),
    [dataofs] NVARCHAR(20), [reserved] NVARCHAR(20), [window] NVARCHAR(20), [urgptr] NVARCHAR(20),
    [tcp_flags] NVARCHAR(20), [tcp_chksum] NVARCHAR(20), [catch_time] DATETIME
);
CREATE TABLE [ICA_AnalysisResult] (
    [First] NVARCHAR(100), [Second] NVARCHAR(100), [Third] NVARCHAR(100), [Fourth] NVARCHAR(100),
    [Fifth] NVARCHAR(100), [Analysis_StartTime] DATETIME, [Analysis_EndTime] DATETIME
);
