/*
 * Runs the SELNEDOR client and server view models end to end against the local stub services and
 * the stub TouchSocket file service. The Connected fixture builds one server and five clients once
 * for the whole class. Its constructor first runs the two failing clients against a separate
 * database, then loads a fresh database and connects the other three. ClientTests checks the state
 * those connections left in message boxes, labels and the server's client list. It drives
 * transfers through the static PushWindow and PullWindow fields and waits for them by counting
 * completion messages in the shared First client's box.
 */
using System.Text.RegularExpressions;
using System.Windows.Threading;
using SELNEDOR.Utils;
using SELNEDOR.ViewModels;
using SELNEDOR.Views;
using SolvoDex.ViewModels;
using SolvoDex.Views;
using TouchSocket.Core;
using TouchSocket.Rpc.TouchRpc;
using TouchSocket.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file server that ServiceViewModel starts, and three SELNEDOR clients that Connection attested
    /// through stubs/Services and connected to it. The attestation takes about 100 s, so they connect
    /// once, together, for all the client tests. Beside them, on a database of their own where this
    /// device has another ID, two clients fail: Overtaken's registration is replaced by Refused's for
    /// another address, so its integrity check fails, and Refused passes it but finds no server there.
    /// </summary>
    public sealed class Connected : IDisposable
    {
        /// <summary>
        /// Both database files sit in the temp folder and are deleted in Dispose: 'other' serves
        /// the failing clients, 'file' the three that connect.
        /// </summary>
        private readonly string file = Database.NewFile(Guid.NewGuid() + ".db"), other = Database.NewFile(Guid.NewGuid() + ".db");
        public readonly string Dir = Directory.CreateTempSubdirectory("transfer").FullName;
        public readonly ServiceViewModel Server = new ServiceViewModel { dispatcher = new Dispatcher(), service = new Service() };
        public readonly ClientViewModel First = Client(), Second = Client(), Third = Client();
        /// <summary>
        /// FreePort only finds a port free at probe time, so Refused dials an address where nothing
        /// listens.
        /// </summary>
        public readonly ClientViewModel Overtaken = Client(), Refused = new ClientViewModel { IP = "127.0.0.1", IPPort = Setup.FreePort().ToString() };

        public Connected()
        {
            // Seeds 'other' with one row for a different device, so this device is not yet
            // registered there when Overtaken and Refused start.
            Database.Use(other, "SELNEDOR.sql");
            Assert.True(DBhelp.SaveSql("INSERT INTO SELNEDOR_Identify VALUES ('another device', 50, '2100-01-01 00:00:00')"));
            Setup.Services();
            Server.OpenServiceCommand.Execute(null);
            // Select is lazy, so ToArray starts Overtaken and waits for its 开始身份认证 before starting
            // Refused, fixing their order.
            var failing = new[] { Overtaken, Refused }.Select(client =>
            {
                var connecting = client.ConnectionCommand.ExecuteAsync(null);
                Setup.Wait(() => client.RunMessageBox.Contains("开始身份认证"));
                return connecting;
            }).ToArray();

            // Loads the schema into 'file' and points both programs' static connection strings at
            // it.
            Database.Use(file, "SELNEDOR.sql");
            var first = First.ConnectionCommand.ExecuteAsync(null);
            // The others take Connection's branch for a registered device, once the first has registered this one.
            Setup.Wait(() => Convert.ToInt32(MSSQLHelper.GetSingle("SELECT COUNT(1) FROM SELNEDOR_Identify")) == 2);
            // Second and Third start only after the wait above, and WaitAll joins all five
            // connection tasks, so every client has settled when the constructor returns.
            Task.WaitAll(failing.Append(first).Append(Second.ConnectionCommand.ExecuteAsync(null)).Append(Third.ConnectionCommand.ExecuteAsync(null)).ToArray());
        }

        private static ClientViewModel Client()
        {
            return new ClientViewModel { IP = "127.0.0.1", IPPort = "7789" };
        }

        public static string Id(ClientViewModel client)
        {
            // Reads the digits after 客户端ID=, e.g. "客户端ID=3" gives "3". With no match,
            // Groups[1].Value is an empty string.
            return Regex.Match(client.RunMessageBox, "客户端ID=(\\d+)").Groups[1].Value;
        }

        public bool Listed(ClientViewModel client)
        {
            // EndsWith keeps ID 1 from matching an entry for client 13, since " 客户端 13" does not
            // end with " 客户端 1".
            return Server.service.clients.Items.Any(item => item.ToString().EndsWith(" 客户端 " + Id(client)));
        }

        public void Dispose()
        {
            Server.OpenServiceCommand.Execute(null);
            Directory.Delete(Dir, true);
            File.Delete(file);
            File.Delete(other);
        }
    }

    public class ClientTests : IClassFixture<Connected>
    {
        private readonly Connected connected;
        private readonly ClientViewModel client;

        public ClientTests(Connected connected)
        {
            this.connected = connected;
            // Most tests use First, so its message box keeps the text of every earlier test.
            client = connected.First;
        }

        [Fact]
        public async Task EmptyAddressIsRefused()
        {
            await new ClientViewModel().ConnectionCommand.ExecuteAsync(null);

            Assert.True(Setup.Shown("IP地址为空或IP不合法！"));
        }

        [Fact]
        public void ConnectionAttestsThisDeviceAndConnectsToTheServer()
        {
            // This device was registered in 'file' as deviceId 1. The query concatenates the
            // serial into the SQL text.
            Assert.Equal(1L, MSSQLHelper.GetSingle("SELECT deviceId FROM SELNEDOR_Identify WHERE getDeviceSN = '" + IPhelp.getDeviceSN() + "'"));
            foreach (var each in new[] { client, connected.Second })
            {
                Assert.True(each.Flag);
                Assert.Equal("认证成功！", each.ProgressLabel);
                Assert.Equal("连接成功!", each.ConnLabel);
                Assert.Contains("完整性度量校验成功", each.RunMessageBox);
                Assert.True(connected.Listed(each));
            }
        }

        [Fact]
        public void AFailedIntegrityCheckOrConnectLetsTheUserTryAgain()
        {
            Assert.Contains("完整性度量校验失败", connected.Overtaken.RunMessageBox);
            Assert.Equal("认证失败！", connected.Overtaken.ProgressLabel);
            Assert.True(connected.Overtaken.IPEnable);

            Assert.Contains("完整性度量校验成功", connected.Refused.RunMessageBox);
            Assert.Equal("连接失败!", connected.Refused.ConnLabel);
            Assert.False(connected.Refused.Flag);
            Assert.True(connected.Refused.IPEnable);
        }

        [Fact]
        public void SendsTwoFilesAndReceivesOne()
        {
            string[] local = { NewFile("a.bin", 3 * 1024 * 1024 + 5), NewFile("b.bin", 1000) };
            // Request and Save are ';'-terminated path lists paired by position, so a.bin is saved
            // as a.bin.sent. With 64 KiB chunks, 3 MiB + 5 bytes leaves a final chunk of 5 bytes.
            PushWindow.Request = string.Join("", local.Select(path => path + ";"));
            PushWindow.Save = string.Join("", local.Select(path => path + ".sent;"));
            // An empty target sends to the service rather than to another client.
            PushWindow.TargetId = "";
            Transfer(client.SendCommand, 2);
            Assert.All(local, path => Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(path + ".sent")));

            string remote = NewFile("remote.bin", 2 * 1024 * 1024 + 7);
            // Client and service share this machine, so the service's copy of remote.bin is the
            // file in Dir.
            PullWindow.Request = remote + ";";
            PullWindow.Save = remote + ".received;";
            Transfer(client.ReceiveCommand, 1);
            Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(remote + ".received"));
        }

        [Fact]
        public void RelayedSendToAnotherClientResumesAPartialFile()
        {
            string local = NewFile("relay.bin", 3 * 1024 * 1024);
            // The destination already holds the first 1 MiB of the source, so a resumed transfer
            // has 2 MiB left to send.
            File.WriteAllBytes(local + ".sent", File.ReadAllBytes(local).AsSpan(0, 1024 * 1024).ToArray());
            PushWindow.Request = local + ";";
            PushWindow.Save = local + ".sent;";
            // With Second's ID as the target, the service forwards each frame to Second's channel.
            PushWindow.TargetId = Connected.Id(connected.Second);
            client.CanResume = true;
            try
            {
                Transfer(client.SendCommand, 1);
            }
            finally
            {
                // The client is shared, so resume is switched off again even when the transfer
                // fails.
                client.CanResume = false;
            }
            // LocalModels.Last() is the operator this send just added.
            Assert.Equal(TransferFlags.AllowBreakpoint, client.LocalModels.Last().FileOperator.Flags);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(local + ".sent"));
        }

        [Fact]
        public void CancelOfAFinishedTransferPrompts()
        {
            string local = NewFile("small.bin", 100);
            PushWindow.Request = local + ";";
            PushWindow.Save = local + ".sent;";
            PushWindow.TargetId = "";
            Transfer(client.SendCommand, 1);

            // Selects the finished transfer. Its result is already Success, so the cancel shows
            // the prompt and leaves that result unchanged.
            client.TransferModel = client.LocalModels.Last();
            client.CancelTransferCommand.Execute(null);

            Assert.True(Setup.Shown("请选择一个可用条目，然后控制。"));
            Assert.Equal(ResultCode.Success, client.TransferModel.FileOperator.Result.ResultCode);
        }

        [Fact]
        public void DisconnectionLeavesTheServer()
        {
            // Only this test uses Third, so disconnecting it leaves First and Second connected for
            // the rest.
            var third = connected.Third;
            Assert.True(connected.Listed(third));

            third.DisconnectionCommand.Execute(null);

            Setup.Wait(() => third.ShowConnection == "Visible");
            Assert.False(third.Flag);
            Assert.True(third.IPEnable);
            // The server removes the entry when the channel's Closed callback runs, so the list is
            // polled instead of checked once.
            Setup.Wait(() => !connected.Listed(third));
        }

        [Fact]
        public void WrongVerifyTokenCannotConnect()
        {
            // A bare stub client with a token the service does not use: Admit answers Refuse and
            // Connect throws.
            var stranger = new TcpTouchRpcClient();
            stranger.Setup(new TouchSocketConfig().SetRemoteIPHost(new IPHost("127.0.0.1:7789")).SetVerifyToken("NotFileService"));

            Assert.ThrowsAny<Exception>(() => stranger.Connect(5000));
        }

        /// <summary>
        /// Runs Send or Receive and waits until each of its files has shown "文件传输完成".
        /// </summary>
        private void Transfer(CommunityToolkit.Mvvm.Input.IRelayCommand command, int files)
        {
            // Adds to the count already in the box, so messages from earlier tests cannot end the
            // wait early. The 30 s limit covers the multi-megabyte files.
            int done = Regex.Matches(client.RunMessageBox, "文件传输完成").Count + files;
            command.Execute(null);
            Setup.Wait(() => Regex.Matches(client.RunMessageBox, "文件传输完成").Count >= done, 30);
            Assert.Equal("文件传输完成!", client.TranLabel);
            Assert.Equal(1, client.TranValue);
        }

        private string NewFile(string name, int length)
        {
            byte[] bytes = new byte[length];
            Random.Shared.NextBytes(bytes);
            string path = Path.Combine(connected.Dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
