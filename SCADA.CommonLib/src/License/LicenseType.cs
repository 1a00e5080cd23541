/*
 * License states with explicit values 0 to 3 that stay fixed under reordering.
 */
using System.Security.Cryptography;

namespace SCADA.CommonLib.License
{
    public enum LicenseType
    {
        NoLicense = 0,//过期
        TempLicense = 1,//临时
        Permanentlicense = 2,//永久
        DelayVerify = 3//校验错误
    }
}
