/*
 * Decodes a PPI response frame by checking the leading 0x68 byte, the checksum and the function
 * byte at offset 19. For a read reply, the bytes from offset 25 up to the checksum go to
 * S7200Helper.MsgDecoding to fill Data. Any failed check sets ErrorMsg instead.
 */
using System.Collections.Generic;
using System.Linq;
using SCADA.Drive.Siemens.S7Comm;

namespace SCADA.Drive.Siemens.PPI
{
    class PPIMessage : BaseMessage
    {
        public PPIMessage(BaseProtocol Protocol, RegArea TagArea) : base(Protocol, TagArea)
        {
        }

        public override void Decoding(List<byte> ResponseMsg)
        {
            if (ResponseMsg[0] == 0x68)
            {
                // The expected checksum is the second-to-last byte, compared with CheckSum over
                // the frame from index 5 up to Count-2.
                if (ResponseMsg[ResponseMsg.Count - 2] == ScadaExtersion.CheckSum(ResponseMsg, 5, ResponseMsg.Count - 2))
                {
                    // 0x04 is decoded as a read reply, while 0x05 leaves both Data and ErrorMsg
                    // untouched.
                    if (ResponseMsg[19] == 0x04)
                    {
                        // The body stops at Count-2, so the checksum byte and the final byte are
                        // left out.
                        DataBody = MsgExtersion.SubBody(ResponseMsg, 25, ResponseMsg.Count - 2);
                        if (DataBody.Any())
                        {
                            Data = S7200Helper.MsgDecoding(this, DataBody);
                        }
                        else
                        {
                            ErrorMsg = "读取命令收到的数据区长度为零";
                        }
                    }
                    else if (ResponseMsg[19] == 0x05)
                    {
                    }
                    else
                    {
                        ErrorMsg = GetType().Name + " 响应中没有解析到有效的操作码";
                    }
                }
                else
                {
                    ErrorMsg = GetType().Name + " 和校验错误";
                }
            }
            else
            {
                ErrorMsg = GetType().Name + " 响应的协议头不正确";
            }
        }
    }
}
