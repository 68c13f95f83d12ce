// Stand-in for TouchSocket written for this project: one TCP connection, its framing, and the file transfers over it.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using TouchSocket.Core;
using TouchSocket.Sockets;

namespace TouchSocket.Rpc.TouchRpc
{
    /// <summary>
    /// Kinds 10..14 go to the side that answers a transfer request, 20..23 back to the side that made it.
    /// </summary>
    internal enum FrameKind : byte
    {
        Hello = 1, Welcome, Refuse,
        PushRequest = 10, PullRequest, PushData, PushEnd, Cancel,
        Ready = 20, PullData, PullEnd, Answer
    }

    /// <summary>
    /// On the wire: int32 length of the rest, kind, int32 transfer id, route, payload.
    /// The route is "" between a client and the service, otherwise the other client's ID.
    /// </summary>
    internal sealed class Frame
    {
        public FrameKind Kind;
        public int Id;
        public string Route;
        public byte[] Body;
        public int Offset;

        public int Length => Body.Length - Offset;

        public BinaryReader Reader() => new BinaryReader(new MemoryStream(Body, Offset, Length));
    }

    internal sealed class Channel
    {
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        private readonly TouchSocketConfig config;
        private readonly object writeLock = new object();
        // Transfers this side asked for, by id; and files open for transfers the other side asked for.
        private readonly ConcurrentDictionary<int, Request> requests = new ConcurrentDictionary<int, Request>();
        private readonly ConcurrentDictionary<(string, int), FileStream> answering = new ConcurrentDictionary<(string, int), FileStream>();
        private int lastId;
        private int closed;

        public Channel(TcpClient tcp, TouchSocketConfig config)
        {
            this.tcp = tcp;
            this.config = config;
            stream = tcp.GetStream();
        }

        public ITcpClientBase Owner { get; set; }

        /// <summary>
        /// Takes the frames whose route is not "" (set on the service's side).
        /// </summary>
        public Func<Frame, bool> Relay { get; set; }

        public Action Closed { get; set; }

        public void Send(FrameKind kind, int id, string route, Action<BinaryWriter> payload = null)
        {
            var ms = new MemoryStream();
            var writer = new BinaryWriter(ms);
            writer.Write(0);
            writer.Write((byte)kind);
            writer.Write(id);
            writer.Write(route);
            payload?.Invoke(writer);
            writer.Flush();
            BinaryPrimitives.WriteInt32LittleEndian(ms.GetBuffer(), (int)ms.Length - 4);
            lock (writeLock)
            {
                stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        public void Answer(Frame frame, ResultCode code)
        {
            Send(FrameKind.Answer, frame.Id, frame.Route, w => w.Write((int)code));
        }

        public Frame Read()
        {
            byte[] head = new byte[4];
            stream.ReadExactly(head);
            byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
            stream.ReadExactly(body);
            var reader = new BinaryReader(new MemoryStream(body));
            var frame = new Frame { Kind = (FrameKind)reader.ReadByte(), Id = reader.ReadInt32(), Route = reader.ReadString(), Body = body };
            frame.Offset = (int)reader.BaseStream.Position;
            return frame;
        }

        public void Start()
        {
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the socket, ends the open transfers and calls Closed, once.
        /// </summary>
        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 1)
            {
                return;
            }
            tcp.Close();
            foreach (var request in requests.Values)
            {
                request.End(ResultCode.Error);
            }
            foreach (var file in answering.Values)
            {
                file.Dispose();
            }
            Closed?.Invoke();
        }

        public Task<Result> PushAsync(string route, FileOperator op) => Task.Run(() => Run(route, op, true));

        public Task<Result> PullAsync(string route, FileOperator op) => Task.Run(() => Run(route, op, false));

        private Result Run(string route, FileOperator op, bool push)
        {
            int id = Interlocked.Increment(ref lastId);
            var request = new Request { Op = op, Push = push };
            try
            {
                if (!Permit())
                {
                    return op.Finish(new Result(ResultCode.Error));
                }
                requests[id] = request;
                if (Volatile.Read(ref closed) == 1)
                {
                    throw new IOException(TouchSocketMessages.Disconnected);
                }
                if (push)
                {
                    using var file = File.OpenRead(op.ResourcePath);
                    Send(FrameKind.PushRequest, id, route, w =>
                    {
                        w.Write(op.SavePath);
                        w.Write((int)op.Flags);
                        w.Write(file.Length);
                    });
                    if (request.Ready.Task.Result)
                    {
                        SendChunks(id, route, request, file);
                    }
                }
                else
                {
                    var local = new FileInfo(op.SavePath);
                    long offset = op.Flags.HasFlag(TransferFlags.AllowBreakpoint) && local.Exists ? local.Length : 0;
                    Send(FrameKind.PullRequest, id, route, w =>
                    {
                        w.Write(op.ResourcePath);
                        w.Write(offset);
                    });
                }
                request.Result.Task.Wait();
            }
            catch (Exception)
            {
                request.End(ResultCode.Error);
            }
            finally
            {
                requests.TryRemove(id, out _);
            }
            return op.Finish(request.Result.Task.Result);
        }

        private void SendChunks(int id, string route, Request request, FileStream file)
        {
            file.Position = request.Offset;
            byte[] buffer = new byte[config.BufferLength];
            while (!request.Result.Task.IsCompleted)
            {
                if (request.Op.Token.IsCancellationRequested)
                {
                    Send(FrameKind.Cancel, id, route);
                    request.End(ResultCode.Canceled);
                    return;
                }
                int n = file.Read(buffer, 0, buffer.Length);
                if (n == 0)
                {
                    Send(FrameKind.PushEnd, id, route);
                    return;
                }
                Send(FrameKind.PushData, id, route, w => w.Write(buffer, 0, n));
                request.Op.Progress = (double)file.Position / file.Length;
            }
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    var frame = Read();
                    if (frame.Route.Length == 0 || Relay == null || !Relay(frame))
                    {
                        Handle(frame);
                    }
                }
            }
            catch
            {
            }
            Close();
        }

        private void Handle(Frame frame)
        {
            if (frame.Kind >= FrameKind.Ready)
            {
                if (requests.TryGetValue(frame.Id, out var request) && !request.Result.Task.IsCompleted)
                {
                    HandleAnswer(frame, request);
                }
                return;
            }
            var key = (frame.Route, frame.Id);
            FileStream file = null;
            try
            {
                var reader = frame.Reader();
                switch (frame.Kind)
                {
                    case FrameKind.PushRequest:
                    case FrameKind.PullRequest:
                        bool push = frame.Kind == FrameKind.PushRequest;
                        var op = push
                            ? new FileOperator { SavePath = reader.ReadString(), Flags = (TransferFlags)reader.ReadInt32() }
                            : new FileOperator { ResourcePath = reader.ReadString() };
                        long number = reader.ReadInt64();
                        if (!Permit())
                        {
                            Answer(frame, ResultCode.Error);
                            return;
                        }
                        long offset, length;
                        if (push)
                        {
                            var local = new FileInfo(op.SavePath);
                            length = number;
                            offset = op.Flags.HasFlag(TransferFlags.AllowBreakpoint) && local.Exists && local.Length <= length ? local.Length : 0;
                            file = OpenWrite(op.SavePath, offset);
                        }
                        else
                        {
                            file = File.OpenRead(op.ResourcePath);
                            length = file.Length;
                            offset = number <= length ? number : 0;
                            file.Position = offset;
                        }
                        answering[key] = file;
                        Send(FrameKind.Ready, frame.Id, frame.Route, w =>
                        {
                            w.Write(offset);
                            w.Write(length);
                        });
                        if (!push)
                        {
                            Task.Run(() => SendFile(frame, key, file));
                        }
                        break;
                    case FrameKind.PushData:
                        if (answering.TryGetValue(key, out file))
                        {
                            file.Write(frame.Body, frame.Offset, frame.Length);
                        }
                        break;
                    case FrameKind.PushEnd:
                        if (answering.TryRemove(key, out file))
                        {
                            file.Dispose();
                            Answer(frame, ResultCode.Success);
                        }
                        break;
                    case FrameKind.Cancel:
                        if (answering.TryRemove(key, out file))
                        {
                            file.Dispose();
                        }
                        break;
                }
            }
            catch (Exception)
            {
                answering.TryRemove(key, out _);
                file?.Dispose();
                Answer(frame, ResultCode.Error);
            }
        }

        /// <summary>
        /// Sends a pulled file; a Cancel disposes it, which ends this.
        /// </summary>
        private void SendFile(Frame frame, (string, int) key, FileStream file)
        {
            try
            {
                byte[] buffer = new byte[config.BufferLength];
                int n;
                while ((n = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Send(FrameKind.PullData, frame.Id, frame.Route, w => w.Write(buffer, 0, n));
                }
                Send(FrameKind.PullEnd, frame.Id, frame.Route);
            }
            catch
            {
            }
            answering.TryRemove(key, out _);
            file.Dispose();
        }

        private void HandleAnswer(Frame frame, Request request)
        {
            try
            {
                var reader = frame.Reader();
                switch (frame.Kind)
                {
                    case FrameKind.Ready:
                        request.Offset = reader.ReadInt64();
                        request.Length = reader.ReadInt64();
                        if (!request.Push)
                        {
                            request.Stream = OpenWrite(request.Op.SavePath, request.Offset);
                        }
                        request.Ready.TrySetResult(true);
                        break;
                    case FrameKind.PullData:
                        if (request.Op.Token.IsCancellationRequested)
                        {
                            Send(FrameKind.Cancel, frame.Id, frame.Route);
                            request.End(ResultCode.Canceled);
                            return;
                        }
                        request.Stream.Write(frame.Body, frame.Offset, frame.Length);
                        request.Op.Progress = (double)request.Stream.Position / request.Length;
                        break;
                    case FrameKind.PullEnd:
                        request.Stream.Dispose();
                        request.End(ResultCode.Success);
                        break;
                    case FrameKind.Answer:
                        request.End((ResultCode)reader.ReadInt32());
                        break;
                }
            }
            catch (Exception)
            {
                request.End(ResultCode.Error);
                Send(FrameKind.Cancel, frame.Id, frame.Route);
            }
        }

        /// <summary>
        /// Asks the plugins, if UsePlugin was set; refused unless one permits.
        /// </summary>
        private bool Permit()
        {
            var e = new FileOperationEventArgs();
            if (config.PluginsEnabled)
            {
                foreach (var plugin in config.Plugins.Items)
                {
                    plugin.OnFileTransfering(Owner, e);
                }
            }
            return e.IsPermitOperation;
        }

        /// <summary>
        /// Opens for writing at offset: cut to it, a new file when it is 0.
        /// </summary>
        private static FileStream OpenWrite(string path, long offset)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var file = new FileStream(path, offset > 0 ? FileMode.Open : FileMode.Create, FileAccess.Write);
            file.SetLength(offset);
            file.Position = offset;
            return file;
        }

        private sealed class Request
        {
            public FileOperator Op;
            public bool Push;
            public long Offset;
            public long Length;
            public FileStream Stream;
            public readonly TaskCompletionSource<bool> Ready = new TaskCompletionSource<bool>();
            public readonly TaskCompletionSource<Result> Result = new TaskCompletionSource<Result>();

            public void End(ResultCode code)
            {
                Stream?.Dispose();
                Ready.TrySetResult(false);
                Result.TrySetResult(new Result(code));
            }
        }
    }
}
