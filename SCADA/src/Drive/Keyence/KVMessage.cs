using System.Collections.Generic;

namespace SCADA.Drive.Keyence {
    internal class KVMessage : BaseMessage {
        public KVMessage(BaseProtocol device, RegArea regArea) : base(device, regArea) {
        }

        public override void Decoding(List<byte> responseMsg) {
            if (responseMsg.Count > 0) {
                // Replies starting with E are errors and never add data; E1, E2 and E5 get a
                // named message here, other codes report the reply text.
                if (MessageStr.StartsWith("E")) {
                    if (MessageStr.StartsWith("E1")) {
                        ErrorMsg = "E1 命令异常";
                    } else if (MessageStr.StartsWith("E2")) {
                        ErrorMsg = "E2 未登录程序";
                    } else if (MessageStr.StartsWith("E5")) {
                        ErrorMsg = "E5 单元错误";
                    } else {
                        ErrorMsg = MessageStr.Trim();
                    }
                } else {
                    if (MessageStr.StartsWith("OK")) {
                        return;
                    }
                    // Tokens must all be integers; doubled spaces or non-numeric text make
                    // int.Parse throw.
                    foreach (string item in MessageStr.Split(" ".ToCharArray())) {
                        Data.Add(int.Parse(item));
                    }
                }
            } else {
                ErrorMsg = "收到的数据为空";
            }
        }
    }
}
