using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// 串口通信
    /// </summary>
    [DisplayName("串口通信")]
    [Description("采用串口(RS232/RS485)连接设备")]
    public class SerialComm : BaseComm
    {
        readonly SerialPort _serialPort;

        Thread _readThread;

        /// <summary>
        /// Used when the port is a pseudo terminal: Mono's SerialPort sets the DTR line while opening,
        /// which a pty refuses, so the device is then opened as a plain stream (line settings are the pty's).
        /// </summary>
        System.IO.FileStream _ptyStream;

        /// <summary>
        /// Writes go through their own unbuffered stream so they never mix with the read buffer.
        /// </summary>
        System.IO.FileStream _ptyWriteStream;

        bool IsOpen => _serialPort.IsOpen || _ptyStream != null;

        public SerialComm(SerialPort serialPort)
        {
            _serialPort = serialPort;
            _serialPort.ReadTimeout = 50;
            CommType = "COM";
            CommInfo = $"{serialPort.PortName},{serialPort.BaudRate},{serialPort.Parity},{serialPort.DataBits},{serialPort.StopBits}";
        }

        public string PortName => _serialPort.PortName;

        public int BaudRate => _serialPort.BaudRate;

        /// <summary>
        /// 串口未打开时尝试打开,返回是否已打开
        /// </summary>
        public override bool RouteOK()
        {
            if (IsDisposed || IsPaused)
                return false;
            lock (_serialPort)
            {
                if (!IsOpen)
                {
                    try
                    {
                        try
                        {
                            _serialPort.Open();
                            _serialPort.DiscardInBuffer();
                        }
                        catch (System.IO.IOException) when (Environment.OSVersion.Platform == PlatformID.Unix && System.IO.File.Exists(_serialPort.PortName))
                        {
                            _ptyStream = new System.IO.FileStream(_serialPort.PortName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite, 1);
                            _ptyWriteStream = new System.IO.FileStream(_serialPort.PortName, System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite, 1);
                        }
                        StartRead();
                        ConnectState = ConnectStates.Connected;
                        OnConnected();
                    }
                    catch (Exception ex)
                    {
                        if ((DateTime.UtcNow - LastPrintConnectLogTime).TotalSeconds > 5)
                        {
                            ScadaExtersion.PrintDebugLine($"{CommInfo} 打开失败:{ex.Message}");
                            LastPrintConnectLogTime = DateTime.UtcNow;
                        }
                        ConnectState = ConnectStates.UnConnected;
                    }
                }
                return IsOpen;
            }
        }

        /// <summary>
        /// 读线程:Mono 下 SerialPort 不触发 DataReceived,因此轮询读取
        /// </summary>
        private void StartRead()
        {
            if (_readThread != null && _readThread.IsAlive)
                return;
            _readThread = new Thread(ReadLoop) { IsBackground = true, Name = CommInfo + "_Read" };
            _readThread.Start();
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            while (!IsDisposed && !IsPaused && IsOpen)
            {
                int count;
                try
                {
                    count = _ptyStream != null ? _ptyStream.Read(buffer, 0, buffer.Length) : _serialPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    if (!IsDisposed && !IsPaused)
                    {
                        ScadaExtersion.PrintDebugLine($"{CommInfo} 读取错误:{ex.Message}");
                        ClosePort();
                    }
                    break;
                }
                if (count > 0)
                {
                    OnBeginDataReceive();
                    ReceiveBuffer.AddRange(buffer.Take(count));
                    LastDataReceivedTime = DateTime.UtcNow;
                    OnDataReceived(new DataArrived()
                    {
                        ArrivedDataCount = count,
                        Session = new Session() { IpAddress = _serialPort.PortName }
                    });
                }
            }
        }

        private void ClosePort()
        {
            lock (_serialPort)
            {
                try
                {
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _ptyStream?.Dispose();
                    _ptyStream = null;
                    _ptyWriteStream?.Dispose();
                    _ptyWriteStream = null;
                }
                catch (Exception)
                {
                }
            }
            ConnectState = ConnectStates.UnConnected;
            OnUnConnected();
        }

        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            var data = bytes.ToArray();
            SocketWait.Reset();
            if (!IsOpen && !RouteOK())
            {
                NoResponseCnt++;
                return false;
            }
            try
            {
                if (_ptyStream != null)
                {
                    _ptyWriteStream.Write(data, 0, data.Length);
                    _ptyWriteStream.Flush();
                }
                else
                {
                    _serialPort.Write(data, 0, data.Length);
                }
                TxCount += data.Length;
                TxPackageCount++;
                return true;
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo} 发送错误:{ex.Message}");
                return false;
            }
        }

        public override void Pause()
        {
            IsPaused = true;
            ClosePort();
        }

        public override void Resume()
        {
            IsPaused = false;
            RouteOK();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            base.Dispose();
            ClosePort();
            _serialPort.Dispose();
        }
    }
}
