/*
 * Driver for an AWA5561 decibel meter on a serial port; it exposes the instantaneous decibel
 * reading and a connection flag as listen registers. Each scan sends the ASCII request "AWA0",
 * reads the reply up to the end byte 3, and parses a float from the second comma-separated field.
 * The device connection state is set from two places: the comm object's ConnectStateChanged event,
 * and a successful scan, which sets it to Connected. Register writes are not supported.
 */
using SCADA.Comm;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;

namespace SCADA.Instrument.AWA
{
    [DisplayName("杭州爱华(AWA5561)"), Description("此协议支持杭州爱华AWA5561分贝仪,默认参数19200,N,8,1")]
    [SCADA.Attr.DefaultCommWay(typeof(SerialComm), BaudRate = 19200, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class AWA5561 : BaseDevice
    {
        public AWA5561(IComm comm, string addr) : this(comm, 0)
        {

        }

        public AWA5561(IComm comm, int addr)
        {
            this.Comm = comm;
            DeviceAddress = addr;

            // Registers are keyed by RegName, and OnScan looks them up by the same literal
            // strings, so the names must match.
            var Decibel = new RegInfo() { RegName = "Decibel", Comment = new RegAnnotation() { ViewType = RegViewType.Float, Annotation = "瞬时分贝" } };
            ListenReg.Add(Decibel.RegName, Decibel);

            var ConnectState = new RegInfo() { RegName = "ConnectState", Comment = new RegAnnotation() { ViewType = RegViewType.Default, Annotation = "连接状态" } };
            ListenReg.Add(ConnectState.RegName, ConnectState);

            // Without a comm object the device keeps its default connection state and gets no
            // connection events.
            if (comm != null)
            {
                this.ConnectState = comm.ConnectState;
                comm.ConnectStateChanged += Comm_ConnectStateChanged;
            }
        }

        protected override bool OnScan()
        {
            // Nothing is sent unless the link reports Good; in that case the scan returns false
            // and leaves the registers untouched.
            if (this.Comm?.State == CommWayState.Good)
            {
                var readBytes = new List<byte>() { (byte)'A', (byte)'W', (byte)'A', (byte)'0' };

                var decibelBytes = this.Comm.ReadBytes(readBytes, new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 3 } });
                if (decibelBytes?.Count > 0)
                {
                    float decibel = 0;
                    var fields = decibelBytes.ListToString().Split(',');
                    // Only the first five characters of the second field are parsed, so a field
                    // "065.3dB" gives 65.3; a reply with no comma, or with a shorter or
                    // non-numeric field, falls through to the final return false without touching
                    // any register.
                    if (fields.Length > 1 && fields[1].Length >= 5 && float.TryParse(fields[1].Substring(0, 5), out decibel))
                    {
                        this.ListenReg["Decibel"].Float = decibel;
                        this.ListenReg["Decibel"].State = RegState.Good;
                        this.ListenReg["Decibel"].LastUpdateTime = DateTime.Now;

                        // A parsed value counts as proof of connection, so the flag register is
                        // set to 1 and the device state to Connected.
                        this.ListenReg["ConnectState"].Value = 1;
                        this.ListenReg["ConnectState"].State = RegState.Good;
                        this.ListenReg["ConnectState"].LastUpdateTime = DateTime.Now;
                        ConnectState = ConnectStates.Connected;
                        return true;
                    }
                }
                else
                {
                    // An empty or missing reply is recorded as a Good reading of 0 on the
                    // connection flag, while the decibel register is marked Bad and keeps its last
                    // value.
                    this.ListenReg["ConnectState"].Value = 0;
                    this.ListenReg["ConnectState"].State = RegState.Good;
                    this.ListenReg["ConnectState"].LastUpdateTime = DateTime.Now;
                    $"{this.GetType()} 没有收到数据".PrintDebugLine();

                    this.ListenReg["Decibel"].State = RegState.Bad;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the comm object's connection state onto the device each time it changes.
        /// </summary>
        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            this.ConnectState = e.ConnectState;
        }

        private void Comm_Connected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Writing any register throws NotSupportedException.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            throw new NotSupportedException();
        }
    }
}
