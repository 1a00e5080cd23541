/*
 * Account models: a shared base holds an enable flag, name, description, an AccountType and a GUID
 * string created per instance, and group and user subclasses set AccountType in their
 * constructors. A group records its members as IDs in AccountIDs. A user adds IDs for chat
 * platforms.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace SCADA_DAQ.Plugin.Machine.AccountManagement
{
    public class BaseAccount
    {
        public bool IsEnable { get; set; }
        [System.Text.Json.Serialization.JsonIgnore]
        public AccountType AccountType { get; set; }

        [AutoViewProperty("名称")]
        public string Name { get; set; }
        [AutoViewProperty("描述")]
        public string Desc { get; set; }

        /// <summary>
        /// A new GUID is made on every construction. Only System.Text.Json skips this property;
        /// Newtonsoft does not honour that attribute, so a Newtonsoft round trip still carries the
        /// ID.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string ID { get; set; } = Guid.NewGuid().ToString();
    }
    public enum AccountType
    {
        [EnumDisplay("用户组")]
        Group,
        [EnumDisplay("用户")]
        User,
    }
    public class AccountGroupConfig : BaseAccount
    {
        public AccountGroupConfig()
        {
            AccountType = AccountType.Group;
        }
        /// <summary>
        /// JsonIgnore here is the Newtonsoft alias, so membership is stored only through
        /// AccountIDs. After a Newtonsoft load this list holds just its empty default.
        /// </summary>
        [JsonIgnore]
        public List<AccountInfoConfig> Accounts { get; set; } = new List<AccountInfoConfig>();
        public List<string> AccountIDs { get; set; } = new List<string>();
    }

    public class AccountInfoConfig : BaseAccount
    {
        public AccountInfoConfig()
        {
            AccountType = AccountType.User;
        }
        [AutoViewProperty("企微ID")]
        public string WxID { get; set; }
        [AutoViewProperty("钉钉ID")]
        public string DingDingID { get; set; }
        [AutoViewProperty("飞书ID")]
        public string FeiShuID { get; set; }
        [JsonIgnore]
        public string DataType { get; set; }
    }
}
