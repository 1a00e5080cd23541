// Replacement for Fleck's WebSocketConnection (the Fleck WebSocket library is not served for net48): one accepted
// TCP client. Reads the HTTP upgrade request, answers "101 Switching Protocols" with Sec-WebSocket-Accept, then reads
// and writes RFC 6455 frames (text, binary, continuation, close, ping, pong). A ping is answered by OnPing, which by
// default sends a pong echoing the ping payload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public string ClientIpAddress { get; internal set; }
        public int ClientPort { get; internal set; }
        internal IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class WebSocketConnection : IWebSocketConnection
    {
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const int OpContinuation = 0x0, OpText = 0x1, OpBinary = 0x2, OpClose = 0x8, OpPing = 0x9, OpPong = 0xA;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private readonly WebSocketConnectionInfo _info = new WebSocketConnectionInfo();
        private volatile bool _opened;
        private volatile bool _closing;
        private int _closed;

        internal WebSocketConnection(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            var remote = client.Client.RemoteEndPoint as IPEndPoint;
            if (remote != null)
            {
                var address = remote.Address.IsIPv4MappedToIPv6 ? remote.Address.MapToIPv4() : remote.Address;
                _info.ClientIpAddress = address.ToString();
                _info.ClientPort = remote.Port;
            }
            OnOpen = () => { };
            OnClose = () => { };
            OnMessage = x => { };
            OnBinary = x => { };
            OnPing = x => SendPong(x);
            OnPong = x => { };
        }

        public Action OnOpen { get; set; }
        public Action OnClose { get; set; }
        public Action<string> OnMessage { get; set; }
        public Action<byte[]> OnBinary { get; set; }
        public Action<byte[]> OnPing { get; set; }
        public Action<byte[]> OnPong { get; set; }
        public IWebSocketConnectionInfo ConnectionInfo => _info;
        private bool IsAvailable => _opened && !_closing && _closed == 0;

        internal void StartReceiving()
        {
            var thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "Fleck " + _info.ClientIpAddress + ":" + _info.ClientPort };
            thread.Start();
        }

        private void ReceiveLoop()
        {
            try
            {
                if (!Handshake())
                {
                    CloseSocket(false);
                    return;
                }
                _opened = true;
                OnOpen();

                var message = new MemoryStream();
                int messageOpcode = 0;
                while (_closed == 0)
                {
                    var header = ReadExactly(2);
                    if (header == null)
                        break;
                    bool fin = (header[0] & 0x80) != 0;
                    int opcode = header[0] & 0x0F;
                    bool masked = (header[1] & 0x80) != 0;
                    long length = header[1] & 0x7F;
                    if (length == 126)
                    {
                        var ext = ReadExactly(2);
                        if (ext == null) break;
                        length = (ext[0] << 8) | ext[1];
                    }
                    else if (length == 127)
                    {
                        var ext = ReadExactly(8);
                        if (ext == null) break;
                        length = 0;
                        for (int i = 0; i < 8; i++)
                            length = (length << 8) | ext[i];
                    }
                    byte[] mask = null;
                    if (masked)
                    {
                        mask = ReadExactly(4);
                        if (mask == null) break;
                    }
                    var payload = length == 0 ? new byte[0] : ReadExactly((int)length);
                    if (payload == null)
                        break;
                    if (masked)
                    {
                        for (int i = 0; i < payload.Length; i++)
                            payload[i] ^= mask[i % 4];
                    }

                    switch (opcode)
                    {
                        case OpText:
                        case OpBinary:
                            message.SetLength(0);
                            messageOpcode = opcode;
                            message.Write(payload, 0, payload.Length);
                            if (fin)
                                Dispatch(messageOpcode, message.ToArray());
                            break;
                        case OpContinuation:
                            message.Write(payload, 0, payload.Length);
                            if (fin)
                                Dispatch(messageOpcode, message.ToArray());
                            break;
                        case OpClose:
                            if (!_closing)
                            {
                                _closing = true;
                                ushort code = payload.Length >= 2 ? (ushort)((payload[0] << 8) | payload[1]) : (ushort)1000;
                                try { WriteFrame(OpClose, CloseBody(code)); } catch (Exception) { }
                            }
                            CloseSocket(true);
                            return;
                        case OpPing:
                            OnPing(payload);
                            break;
                        case OpPong:
                            OnPong(payload);
                            break;
                        default:
                            FleckLog.Debug("Unknown opcode " + opcode + ", closing");
                            Close(1002);
                            return;
                    }
                }
            }
            catch (Exception e)
            {
                if (_closed == 0)
                {
                    FleckLog.Debug("Error while receiving from " + _info.ClientIpAddress + ":" + _info.ClientPort, e);
                }
            }
            CloseSocket(_opened);
        }

        private void Dispatch(int opcode, byte[] data)
        {
            if (opcode == OpText)
                OnMessage(Encoding.UTF8.GetString(data));
            else
                OnBinary(data);
        }

        private bool Handshake()
        {
            var request = new MemoryStream();
            int matched = 0;
            var terminator = new byte[] { 13, 10, 13, 10 };
            while (matched < 4)
            {
                int b = _stream.ReadByte();
                if (b < 0 || request.Length > 16384)
                    return false;
                request.WriteByte((byte)b);
                matched = b == terminator[matched] ? matched + 1 : (b == 13 ? 1 : 0);
            }
            var lines = Encoding.UTF8.GetString(request.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return false;
            var requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2 || requestLine[0] != "GET")
                return false;
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    _info.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            if (!_info.Headers.TryGetValue("Sec-WebSocket-Key", out var key) || string.IsNullOrEmpty(key))
            {
                var bad = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n");
                _stream.Write(bad, 0, bad.Length);
                return false;
            }
            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + WebSocketGuid)));
            }
            var response = new StringBuilder();
            response.Append("HTTP/1.1 101 Switching Protocols\r\n");
            response.Append("Upgrade: websocket\r\n");
            response.Append("Connection: Upgrade\r\n");
            response.Append("Sec-WebSocket-Accept: " + accept + "\r\n");
            if (_info.Headers.TryGetValue("Sec-WebSocket-Protocol", out var protocol) && !string.IsNullOrEmpty(protocol))
                response.Append("Sec-WebSocket-Protocol: " + protocol.Split(',')[0].Trim() + "\r\n");
            response.Append("\r\n");
            var bytes = Encoding.ASCII.GetBytes(response.ToString());
            lock (_sendLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
            }
            return true;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = _stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return null;
                offset += read;
            }
            return buffer;
        }

        private static byte[] CloseBody(int code)
        {
            return new[] { (byte)(code >> 8), (byte)(code & 0xFF) };
        }

        private void WriteFrame(int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(127);
                long length = payload.Length;
                for (int i = 7; i >= 0; i--)
                    frame.WriteByte((byte)(length >> (8 * i)));
            }
            frame.Write(payload, 0, payload.Length);
            var bytes = frame.ToArray();
            lock (_sendLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
        }

        private Task Send(int opcode, byte[] payload)
        {
            if (!IsAvailable)
            {
                const string errorMessage = "Data sent while closing or after close. Ignoring.";
                FleckLog.Warn(errorMessage);
                var failed = new TaskCompletionSource<object>();
                failed.SetException(new InvalidOperationException(errorMessage));
                return failed.Task;
            }
            try
            {
                WriteFrame(opcode, payload ?? new byte[0]);
                return Task.FromResult<object>(null);
            }
            catch (Exception e)
            {
                FleckLog.Info("Failed to send. Disconnecting.", e);
                CloseSocket(true);
                var failed = new TaskCompletionSource<object>();
                failed.SetException(e);
                return failed.Task;
            }
        }

        public Task Send(string message)
        {
            return Send(OpText, Encoding.UTF8.GetBytes(message ?? ""));
        }

        public Task Send(byte[] message)
        {
            return Send(OpBinary, message);
        }

        public Task SendPing(byte[] message)
        {
            return Send(OpPing, message);
        }

        public Task SendPong(byte[] message)
        {
            return Send(OpPong, message);
        }

        public void Close()
        {
            Close(1000);
        }

        private void Close(int code)
        {
            if (!IsAvailable)
                return;
            _closing = true;
            try
            {
                WriteFrame(OpClose, CloseBody(code));
            }
            catch (Exception)
            {
            }
            CloseSocket(true);
        }

        private void CloseSocket(bool raiseOnClose)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;
            _closing = true;
            if (raiseOnClose)
            {
                try
                {
                    OnClose();
                }
                catch (Exception e)
                {
                    FleckLog.Error("OnClose failed", e);
                }
            }
            try
            {
                _client.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
