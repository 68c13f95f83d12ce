-- SELNEDOR's tables. Loads into SQL Server (the program's database) and into SQLite (the tests).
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
CREATE TABLE [SELNEDOR_Identify] ([getDeviceSN] NVARCHAR(100), [deviceId] INT, [time] DATETIME);
-- The seed rows: the first device registered gets deviceId 1, and the Version window finds the version.
INSERT INTO [SELNEDOR_Identify] ([getDeviceSN], [deviceId], [time]) VALUES (NULL, 0, '2000-01-01 00:00:00');
INSERT INTO [INSGversion] ([version], [update_time]) VALUES ('1.0.0', '2000-01-01 00:00:00');
