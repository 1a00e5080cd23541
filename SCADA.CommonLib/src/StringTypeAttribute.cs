/*
 * Validation attribute that checks a string against every check flagged in its StringType value
 * and stops at the first one that fails. IsValid walks all values of the StringType enum in
 * declaration order and runs the matching StringHelper, File or Directory test for each flag that
 * is set. On a failure it stores a message naming the value in ErrorMessage and returns false.
 * Null, empty and non-string values pass unless IsNotNullOrEmpty is set.
 */
using SCADA.CommonLib.Helper;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace SCADA.CommonLib
{
    /// <summary>
    /// AllowMultiple lets one property carry several instances, each with its own StringType set.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true)]
    public class StringTypeAttribute : ValidationAttribute
    {
        public StringType StringType { get; set; }
        
        public StringTypeAttribute(StringType stringType = StringType.None)
        {
            StringType = stringType;
        }

        public override bool IsValid(object value)
        {
            // Only non-empty strings are checked flag by flag. Null, empty and non-string values
            // fall through to the required check below.
            if (value is string stringVal && !string.IsNullOrEmpty(stringVal))
            {
                // Order follows the enum's declared values. When several flags fail, the message
                // comes from the first of them in that order.
                foreach (StringType itemStringType in System.Enum.GetValues(typeof(StringType)))
                {
                    // Any enum member whose bits are all contained in StringType matches here.
                    // Members with no case below fall to default and pass.
                    if (StringType.HasFlag(itemStringType))
                    {
                        bool result = true;
                        switch (itemStringType)
                        {
                            case StringType.IsNotNullOrEmpty:
                                result = StringHelper.IsNotNullOrEmpty(stringVal);
                                if (!result)
                                {
                                    // ErrorMessage is instance state on the attribute, so each
                                    // failure overwrites the previous message.
                                    ErrorMessage = $"{value} 不能为空";
                                }
                                break;
                            case StringType.IsNumeric:
                                result = StringHelper.IsNumeric(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 必须是数值";
                                }
                                break;
                            case StringType.IsInt:
                                result = StringHelper.IsInt(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 必须是整数";
                                }
                                break;
                            case StringType.IsTel:
                                result = StringHelper.IsTel(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 电话号码不合法";
                                }
                                break;
                            case StringType.IsEmail:
                                result = StringHelper.IsEmail(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} Email地址不合法";
                                }
                                break;
                            case StringType.IsIP:
                                result = StringHelper.IsIP(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} IP地址不合法";
                                }
                                break;
                            case StringType.IsPort:
                                result = StringHelper.IsPort(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 端口不合法";
                                }
                                break;
                            case StringType.IsChineseChar:
                                result = StringHelper.IsChineseChar(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 不全部是中文";
                                }
                                break;
                            case StringType.IsContainChineseChar:
                                result = StringHelper.IsContainChineseChar(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 不包括中文";
                                }
                                break;
                            case StringType.IsNoChineseChar:
                                // The inverse of IsContainChineseChar: the string fails if it
                                // contains any Chinese character.
                                result = !StringHelper.IsContainChineseChar(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 含有中文";
                                }
                                break;
                            case StringType.IsDateTime:
                                result = StringHelper.IsDate(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 不是有效的日期";
                                }
                                break;
                            case StringType.IsFilePath:
                                // Checks the file system at validation time. A relative path
                                // resolves against the current working directory, and the result
                                // can change between calls.
                                result = File.Exists(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 文件不存在";
                                }
                                break;
                            case StringType.IsFolder:
                                // Also a live file-system check, with the same dependence on the
                                // current directory as the file case.
                                result = Directory.Exists(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 目录不存在";
                                }
                                break;
                            case StringType.IsUrl:
                                result = StringHelper.IsUrl(stringVal);
                                if (!result)
                                {
                                    ErrorMessage = $"{value} 不是有效的Url";
                                }
                                break;
                            default:
                                break;
                        }

                        // The first failing flag ends validation and leaves its message in
                        // ErrorMessage.
                        if (!result)
                        {
                            return result;
                        }
                    }
                }
                return true;
            }

            // Reached for null, empty or non-string values. With IsNotNullOrEmpty set, a null
            // value fails, and the message begins with the empty interpolation of null.
            if (StringType.HasFlag(StringType.IsNotNullOrEmpty))
            {
                ErrorMessage = $"{value} 不能为空";
                return false;
            }
            // Otherwise such values pass, including a non-string like 5 under IsNumeric.
            return true;
        }

    }
}
