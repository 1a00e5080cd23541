/*
 * Declares an attribute that tags a communication protocol class with the name of the company it
 * belongs to, held in a settable Name.
 */
using System;

namespace SCADA.Attr
{
    /// <summary>
    /// 通讯协议的公司归属声明
    /// </summary>
    public class CompanyAttribute : Attribute
    {
        #region 构造函数

        public CompanyAttribute(string name)
        {
            Name = name;
        }
        #endregion

        #region 属性

        /// <summary>
        /// 公司名称
        /// </summary>
        public string Name { set; get; }
        #endregion
    }
}
