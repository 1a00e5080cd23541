/*
 * Decodes an S7 response frame from its function byte at index 19 and its status byte at index 21,
 * then either passes the data section to S7200Helper or sets ErrorMsg. A read whose status is
 * neither 0x0A nor 0x05 takes its data from index 25 onward. A write returns with no error only
 * when its status is 0xFF. A frame too short for these indexes throws, and the catch reports that
 * as an error.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SCADA.Drive.Siemens.S7Comm
{
    /// <summary>
    /// 西门子S7协议的报文解析
    /// </summary>
    class S7CommMessage : BaseMessage
    {
        /// <inheritdoc/>
        public S7CommMessage(BaseProtocol protocol, RegArea tagArea) : base(protocol, tagArea)
        {
        }
        /// <inheritdoc/>
        public override void Decoding(List<byte> responseMsg)
        {
            try
            {
                //判断读写功能码
                if (responseMsg[19] == 0x04)
                {
                    //功能码0x04代表是读取数据的操作	
                    if (responseMsg[21] == 0x0A)
                    {
                        ErrorMsg = "读取命令收到的数据为空,地址可能没有定义";
                    }
                    else if (responseMsg[21] == 0x05)
                    {
                        ErrorMsg = "违规的地址范围";
                    }
                    else
                    {
                        // The data section starts at index 25, and int.MaxValue is passed as the
                        // length argument.
                        DataBody = MsgExtersion.SubBody(responseMsg, 25, int.MaxValue);
                        if (DataBody.Any())
                        {
                            Data = S7200Helper.MsgDecoding(this, DataBody);
                            // Returning here leaves ErrorMsg unset, which marks a read that
                            // decoded.
                            return;
                        }
                        else
                            ErrorMsg = "读取命令收到的数据区长度为零";
                    }
                }
                else if (responseMsg[19] == 0x05)
                {
                    //功能码0x05代表是写入数据的操作
                    if (responseMsg[21] == 0xFF)
                    {
                        //数据写入成功
                        return;
                    }
                    else
                        ErrorMsg = $"在写入数据时收到的返回结果是失败,错误码是:{responseMsg[21]}";
                }
                else
                    ErrorMsg = "消息中没有找到正确的读写标志";
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
                // The exception text is kept in ErrorMsg so the caller can see why decoding
                // failed.
                ErrorMsg = "数据解析时发生错误,错误内容是 " + ex.Message;
            }
        }
    }
}
