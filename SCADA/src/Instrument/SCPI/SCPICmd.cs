/*
 * Models one SCPI command as a name, an optional parent command and an optional parameter.
 * ToString renders the full command text by walking up the parent chain.
 */
namespace SCADA.Instrument.SCPI
{
    /// <summary>
    /// 标准仪器可编程指令
    /// </summary>
    class SCPICmd
    {

        public SCPICmd(string cmdName)
        {
            CmdName = cmdName;
        }

        public SCPICmd()
        {

        }
        /// <summary>
        /// 命令名
        /// </summary>
        public string CmdName { get; set; }
        /// <summary>
        /// 父命令(缩略前命令)
        /// </summary>
        public SCPICmd ParentCmd { get; set; }
        /// <summary>
        /// 命令参数
        /// </summary>
        public object Parameter { get; set; }
        /// <summary>
        /// Parents render first and are joined by colons, and a parameter follows after one space:
        /// a VOLT command under MEAS with parameter 5 gives "MEAS:VOLT 5".
        /// </summary>
        public override string ToString()
        {
            string str = "";

            if (ParentCmd != null)
                str = ParentCmd.ToString() + ":";

            str += CmdName;

            if (Parameter != null)
                str += " " + Parameter.ToString();

            return str;


        }

    }
}
