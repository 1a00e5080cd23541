/*
 * Driver for a robot controller reached over TCP, default port 8080. Each scan polls joint torques
 * and then joint positions with two text commands and stores the six comma-separated values into
 * the J1 to J6 registers defined by BaseRobot. The connection state follows both the link's state
 * events and whether each reply arrives. Writes are rejected.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using SCADA.Attr;
using SCADA.Drive;
using SCADA.Comm;

namespace SCADA.Robot
{
    [DisplayName("珞石机器人系统")]
    [Description("此协议支持珞石机器人Titanite控制系统通信,默认端口8080")]
    [DefaultCommWay(typeof(TcpComm), Port = 8080)]
    public class Rokae:BaseRobot
    {
 
        public Rokae(IComm comm, int addr) : base(comm)
        {
            // 009's configuration tools create the driver without a link.
            if (comm != null)
                comm.ConnectStateChanged += Comm_ConnectStateChanged;
        }

        /// <summary>
        /// Copies the link's current state onto the device whenever the link reports a change.
        /// </summary>
        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            ConnectState = Comm.ConnectState;
        }

        /// <summary>
        /// Parses addr as a decimal int. Non-numeric text throws before the other constructor runs.
        /// </summary>
        public Rokae(IComm comm, string addr) : this(comm, int.Parse(addr))
        {

        }



        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return false;
        }

        /// <summary>
        /// Sends "jnt_trq\r" and then "jnt_pos\r", and each reply is read up to a 0x0D byte. For
        /// example, the reply "1.5,2,3,4,5,6" sets J1Torque to 1.5 through J6Torque to 6 and stamps
        /// the time. Because the position reply is checked last, its outcome decides the final
        /// ConnectState.
        /// </summary>
        protected override bool OnScan()
        {
            try
            {
                var resp = Comm.ReadBytes(Encoding.ASCII.GetBytes("jnt_trq\r").ToList(), new ResponseInfo(ResponseType.EndFlag)
                {
                    EndFlags = new byte[] { 0x0D }
                });
                if (resp != null)
                {
                    var repArray = resp.ListToString().Trim().Split(',');
                    for (int i = 0; i < 6; i++)
                    {
                        // Fewer than six fields, or a field that is not a number, throws here. The
                        // catch turns that into a false result and leaves ConnectState as it was.
                        ListenReg[$"J{i+1}Torque"].Double = double.Parse(repArray[i]);
                        ListenReg[$"J{i+1}Torque"].LastUpdateTime = DateTime.Now;
                    }
                    ConnectState = ConnectStates.Connected;
                }
                else
                {
                    ConnectState = ConnectStates.UnConnected;
                }
                resp = Comm.ReadBytes(Encoding.ASCII.GetBytes("jnt_pos\r").ToList(), new ResponseInfo(ResponseType.EndFlag)
                {
                    EndFlags = new byte[] { 0x0D }
                });
                if (resp != null)
                {
                    var repArray = resp.ListToString().Trim().Split(',');
                    for (int i = 0; i < 6; i++)
                    {
                        ListenReg[$"J{i+1}Angle"].Double = double.Parse(repArray[i]);
                        ListenReg[$"J{i+1}Angle"].LastUpdateTime = DateTime.Now;
                    }
                    ConnectState = ConnectStates.Connected;
                }
                else
                {
                    ConnectState = ConnectStates.UnConnected;
                }
                // Returns true whenever no exception occurred, even if both replies were null.
                return true;
            }
            catch (Exception)
            {

            }
            return false;


        }
    }
}
