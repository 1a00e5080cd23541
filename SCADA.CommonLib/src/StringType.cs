/*
 * Flags for checks a string value may be required to pass. Each check is its own bit, from 1 << 0
 * to 1 << 19, so several can be combined, and None (0) means no check. A set of checks is tested
 * by masking against these bits, so the values must stay unique powers of two.
 */
using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 预设字符串类型
    /// </summary>

    [Flags]
    public enum StringType
    {
        [EnumDisplay("无限制")]
        None = 0,
        [EnumDisplay("不为空")]
        IsNotNullOrEmpty = 1 << 0,
        [EnumDisplay("数值类型")]
        IsNumeric = 1 << 1,
        [EnumDisplay("整数类型")]
        IsInt = 1 << 2,
        [EnumDisplay("电话号码")]
        IsTel = 1 << 3,
        [EnumDisplay("电子邮箱")]
        IsEmail = 1 << 4,
        [EnumDisplay("IP地址")]
        IsIP = 1 << 5,
        [EnumDisplay("端口")]
        IsPort = 1 << 6,
        /// <summary>
        /// This flag and the next two are independent bits, so the type itself allows combining
        /// them.
        /// </summary>
        [EnumDisplay("全是中文")]
        IsChineseChar = 1 << 7,
        [EnumDisplay("含有中文")]
        IsContainChineseChar = 1 << 8,
        [EnumDisplay("不含中文")]
        IsNoChineseChar = 1 << 9,
        [EnumDisplay("身份证号")]
        IsIDCard = 1 << 10,
        [EnumDisplay("文件")]
        IsDateTime = 1 << 11,
        [EnumDisplay("文件")]
        IsFilePath = 1 << 12,
        [EnumDisplay("目录")]
        IsFolder = 1 << 13,
        [EnumDisplay("串口")]
        IsComPort = 1 << 14,
        [EnumDisplay("网卡")]
        IsNetCard = 1 << 15,
        [EnumDisplay("限定的")]
        IsLimited = 1 << 16,
        [EnumDisplay("打印机")]
        IsPrinter = 1 << 17,
        [EnumDisplay("波特率")]
        IsBaudRate = 1 << 18,

        /// <summary>
        /// IsUrl is bit 19, value 524288, the highest flag, so every combination fits below 1
        /// &lt;&lt; 20.
        /// </summary>
        [EnumDisplay("URL")]
        IsUrl = 1 << 19,

    }
}
