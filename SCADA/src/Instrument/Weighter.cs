/*
 * Scale that sends readings as text lines such as "+10.0 g" over a serial link. The constructor
 * tells the link that replies end with CR LF, CR or LF. It copies the link's connection state and
 * follows its changes, and it parses each received line into the weight and unit registers.
 * Dispose detaches both handlers.
 */
using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace SCADA.Instrument
{
    /// <summary>
    /// 一般称重
    /// </summary>
    [DisplayName("普通称重")]
    [Description("普通称重,报文格式 +10.0 g\r\n")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class Weighter : BaseWeighter
    {
        /// <summary>
        /// The address string must be a decimal integer; int.Parse throws otherwise.
        /// </summary>
        public Weighter(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        public Weighter(IComm comm, int addr) : base(comm, addr)
        {
            if (comm is not null)
            {
                comm.ResponseInfos = new List<ResponseInfo>()
                {
                    new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d, 0x0a } },
                    new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d } },
                    new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0a } }
                };

                // Copied once so the device shows the link's state before any change event
                // arrives.
                this.ConnectState = comm.ConnectState;
                comm.ConnectStateChanged += this.Comm_ConnectStateChanged;
                comm.DataReceived += this.Comm_DataReceived;
            }
        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            this.ConnectState = e.ConnectState;
        }

        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            //+10.0 g正，负值表示放的砝码比物体要重
            if (Regex.IsMatch(e.ReceiveMsg.Trim(), "^[+-]?\\d+\\.\\d+\\s*\\S*\\b"))
            {
                var strWeight = Regex.Match(e.ReceiveMsg.Trim(), "^[+-]?\\d+\\.\\d+\\s*\\S*\\b").Value;
                var strValue = Regex.Match(strWeight, "^[+-]?\\d+\\.\\d+").Value;
                var weight = float.Parse(Regex.Match(strWeight, "^[+-]?\\d+\\.\\d+").Value);
                // Removing the number leaves " g"; the match skips the leading space because it
                // must end at a word boundary, so the unit is g.
                var unit = Regex.Match(strWeight.Replace(strValue, ""), "\\S*\\b").Value;
                var time = DateTime.Now;
                this.ListenReg[WEIGHT].Float = weight;
                this.ListenReg[WEIGHT].LastUpdateTime = time;
                this.ListenReg[UNIT].StringValue = unit;
                this.ListenReg[UNIT].LastUpdateTime = time;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this.Comm is not null)
            {
                this.Comm.ConnectStateChanged -= this.Comm_ConnectStateChanged;
                this.Comm.DataReceived -= this.Comm_DataReceived;
            }
        }
    }
}
