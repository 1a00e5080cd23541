using System;

namespace SCADA.CommonLib
{
    /// <summary>
    /// AllFile is 65535, covering bits 0 to 15, so it contains every other member. A member at bit
    /// 16 or above would fall outside it. Members combine, e.g. Csv | Excel07 = 272.
    /// </summary>
    [Flags]
    public enum FileType
    {
        [EnumDisplay("所有文件(*)")]
        AllFile = (1 << 16) - 1,
        /// <summary>
        /// 文本
        /// </summary>
        [EnumDisplay("文本文件(*.txt)")]
        Text = 1 << 1,
        /// <summary>
        /// 可执行文件
        /// </summary>
        [EnumDisplay("可执行文件(*.exe)")]
        exe = 1 << 2,
        /// <summary>
        /// 图片
        /// </summary>
        [EnumDisplay("图片文件(*.png|*.jpg)")]
        Image = 1 << 3,
        /// <summary>
        /// CSV
        /// </summary>
        [EnumDisplay("Csv文件(*.csv)")]
        Csv = 1 << 4,
        /// <summary>
        /// xml
        /// </summary>
        [EnumDisplay("xml文件(*.xml)")]
        Xml = 1 << 5,
        /// <summary>
        /// sqlite数据库
        /// </summary>
        [EnumDisplay("sqlitedb(*.db)")]
        db = 1 << 6,
        /// <summary>
        /// Excle
        /// </summary>
        [EnumDisplay("excle2007~2019(*.xlsx)")]
        Excel07 = 1 << 8,
        /// <summary>
        /// Excle
        /// </summary>
        [EnumDisplay("excle2000~2003(*.xls)")]
        Excel = 1 << 9,

        /// <summary>
        /// 标签
        /// </summary>
        [EnumDisplay("BarTender 文档(*.btw)")]
        Btw = 1 << 10,
        /// <summary>
        /// json文件
        /// </summary>
        [EnumDisplay("Json 文件(*.json)")]
        Json = 1 << 11,
        /// <summary>
        /// 代码文件
        /// </summary>
        [EnumDisplay("G代码文件(*.cnc|*.txt|*.cn)")]
        Cnc = 1 << 12,

    }
}
