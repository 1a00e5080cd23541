/*
 * A message type whose constructor just hands the protocol and register area to BaseMessage.
 */
namespace SCADA.Drive.DL
{
    internal class IEC_104Message : BaseMessage
    {
        //构造函数
        public IEC_104Message(BaseProtocol protocol, RegArea regArea):base(protocol, regArea)
        {
        

        }
    }
}
