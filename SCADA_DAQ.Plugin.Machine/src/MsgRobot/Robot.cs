/*
 * Sends a text message through a chat-robot webhook, picking the WeCom, FeiShu or DingDing payload
 * from RobotConfig.RobotType. Both public SendMsg overloads end in one of three private senders.
 * Each sender builds its platform's JSON message, POSTs it to WebHookUrl through WebApiHelper, and
 * turns the transport result and the platform's errcode into a MsgSendResult. The first overload
 * takes mention strings directly. The second expands user and group accounts into users, drops
 * duplicate names and takes each user's ID for the target platform. An unknown robot type returns
 * a failed result without sending anything.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.MsgRobot.DingDing;
using SCADA_DAQ.Plugin.Machine.MsgRobot.FeiShu;
using SCADA_DAQ.Plugin.Machine.MsgRobot.WeCom;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot
{
    public class Robot
    {
        public static MsgSendResult SendMsg(RobotConfig config, string txt, List<string> mentionedMobileList = null)
        {
            // Without a list from the caller the robot's own 消息提醒 list is mentioned.
            mentionedMobileList = mentionedMobileList ?? config.MentionedMobileList;
            // The list may still be null if the config has none. In that case WeCom sends a null
            // mention list, DingDing leaves At unset, and FeiShu sends the text unchanged.
            switch (config.RobotType)
            {
                case RobotType.WeCom:
                    return WeComSendText(config, txt, mentionedMobileList);
                case RobotType.FeiShu:
                    return FieShuSendText(config, txt, mentionedMobileList);
                case RobotType.DingDing:
                    return DingSendText(config, txt, mentionedMobileList);
                default:
                    return new MsgSendResult()
                    {
                        IsSucceed = false,
                        Errmsg = "机器人类型错误",
                    };
            }
        }
        public static MsgSendResult SendMsg(RobotConfig config, string txt, List<BaseAccount> accounts)
        {
            // Groups are flattened into their member users. A user reached both directly and
            // through a group is kept once, by Name, and the first occurrence wins. For example,
            // [A, group{A, B}] gives [A, A, B] and then [A, B].
            List<AccountInfoConfig> total = new List<AccountInfoConfig>();
            foreach (var account in accounts)
            {
                total.AddRange(GetAccounts(account));
            }
            //去重
            total = total.ToLookup(t => t.Name).Select(t => t.First()).ToList();
            // A user with no ID for this platform contributes a null entry. DingDing filters nulls
            // out, FeiShu skips null or empty entries, and WeCom passes them on as they are.
            List<string> mentionedMobileList = new List<string>();
            switch (config.RobotType)
            {
                case RobotType.DingDing:
                    mentionedMobileList.AddRange(total.Select(t => t.DingDingID));
                    return DingSendText(config, txt, mentionedMobileList);
                case RobotType.WeCom:
                    mentionedMobileList.AddRange(total.Select(t => t.WxID));
                    return WeComSendText(config, txt, mentionedMobileList);
                case RobotType.FeiShu:
                    mentionedMobileList.AddRange(total.Select(t => t.FeiShuID));
                    return FieShuSendText(config, txt, mentionedMobileList);
                default:
                    return new MsgSendResult()
                    {
                        IsSucceed = false,
                        Errmsg = "机器人类型错误",
                    };
            }

        }

        /// <summary>
        /// Relies on AccountType matching the runtime type: a User must be an AccountInfoConfig,
        /// and any other type is read as an AccountGroupConfig whose Accounts list is returned
        /// directly.
        /// </summary>
        private static List<AccountInfoConfig> GetAccounts(BaseAccount account)
        {
            if (account.AccountType == AccountType.User)
            {

                return new List<AccountInfoConfig>() { account as AccountInfoConfig };

            }
            else
            {
                return (account as AccountGroupConfig).Accounts;
            }
        }
        private static MsgSendResult WeComSendText(RobotConfig confg, string txt, List<string> mentionedMobileList = null)
        {
            var webApi = new WebApiHelper(confg.WebHookUrl);
            var res = webApi.POST<WeComRsp>(new WeComTxtMsg()
            {
                Text = new WeComText()
                {
                    Content = txt,
                    MentionedMobileList = mentionedMobileList,
                },

            });
            // res.IsSucceed only reports that the HTTP exchange worked. The platform can still
            // reject the message, which shows up as a nonzero errcode in res.Data.
            if (res.IsSucceed)
            {
                return new MsgSendResult()
                {
                    IsSucceed = res.Data.Errcode == 0, //errcode不为0表示异常

                    Errcode = res.Data.Errcode,
                    Errmsg = res.Data.Errmsg ?? "",
                };
            }
            else
            {
                // On transport failure only the error text is filled in, and Errcode keeps its
                // default.
                return new MsgSendResult()
                {
                    IsSucceed = false,
                    Errmsg = $"{res.Error}",
                };
            }
        }

        private static MsgSendResult DingSendText(RobotConfig confg, string text, List<string> mentionedMobileList)
        {
            var webApi = new WebApiHelper(confg.WebHookUrl);
            DingTxtMsg msg = new DingTxtMsg()
            {
                Text = new DingText()
                {
                    Content = text,
                }
            };
            // Entries are matched without regard to case. For example, ["u1", "@All", null] gives
            // AtMobiles ["u1"] and IsAtAll true. AtMobiles drops only an exact "@all", while
            // IsAtAll is set by any entry containing "@all". An empty list still sends an At with
            // no mobiles and IsAtAll false.
            if (mentionedMobileList is not null)
            {
                msg.At = new At()
                {
                    //@人
                    AtMobiles = mentionedMobileList.Where(t => t != null && t.ToLower() != "@all").ToList(),
                    IsAtAll = mentionedMobileList.Exists(t => t?.ToLower()?.Contains("@all") ?? false),
                };
            }
            var res = webApi.POST<DingRsp>(msg);
            if (res.IsSucceed)
            {
                return new MsgSendResult()
                {
                    IsSucceed = res.Data.Errcode == 0, //errcode不为0表示异常

                    Errcode = res.Data.Errcode,
                    Errmsg = res.Data.Errmsg ?? "",
                };
            }
            else
            {
                return new MsgSendResult()
                {
                    IsSucceed = false,
                    Errmsg = $"{res.Error}",
                };
            }
        }

        private static MsgSendResult FieShuSendText(RobotConfig confg, string text, List<string> mentionedMobileList)
        {
            var webApi = new WebApiHelper(confg.WebHookUrl);
            // FeiShu mentions go inside the text as <at> tags, placed on a new line after the
            // message. For example, "Alarm" with ["ou_1", "@all"] becomes "Alarm", a newline, then
            // <at user_id="ou_1"></at><at user_id="all">所有人</at>. A null or empty list leaves the
            // text without the extra newline.
            if (mentionedMobileList is not null && mentionedMobileList.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder(text);
                stringBuilder.AppendLine("");

                if (mentionedMobileList is not null)
                {
                    foreach (var s in mentionedMobileList)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            if (s.ToLower().Contains("@all"))
                            {
                                stringBuilder.Append("<at user_id=\"all\">所有人</at>");
                            }
                            else
                            {
                                stringBuilder.Append("<at user_id=\"" + s + "\"></at>");
                            }
                        }
                    }
                }
                text = stringBuilder.ToString();
            }

            var res = webApi.POST<FeiShuRsp>(new FeiShuTxtMsg()
            {
                Content = new Content()
                {
                    Text = text,
                }
            });
            // The JSON code field stands in for errcode here, and 0 means the platform accepted
            // the message.
            if (res.IsSucceed)
            {
                return new MsgSendResult()
                {
                    IsSucceed = res.Data.Errcode == 0, //errcode不为0表示异常
                    Errcode = res.Data.Errcode,
                    Errmsg = res.Data.Errmsg ?? "",
                };
            }
            else
            {
                return new MsgSendResult()
                {
                    IsSucceed = false,
                    Errmsg = $"{res.Error}",
                };
            }
        }
    }
}
