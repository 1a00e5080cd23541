/*
 * Describes one block of consecutive registers read together, with its register lists, scan
 * period, last scan time, latest values and error text. The scan and status properties call
 * OnPropertyChanged from the base class only when the assigned value differs from the stored one,
 * so writing back an unchanged value sends no notification.
 */
using System;
using System.Collections.Generic;

namespace SCADA.Drive
{
    public class ListenPackage : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// 包名
        /// </summary>
        public string PackageName => $"{StartReg},{ReadLength}";
        /// <summary>
        /// IsGood and ContinuousNG are plain auto-properties, so changing them raises no
        /// property-change notification.
        /// </summary>
        public bool IsGood { get; set; }
        /// <summary>
        /// 包起始位置
        /// </summary>
        public string StartReg { get; set; }
        /// <summary>
        /// 寄存器区域
        /// </summary>
        public RegArea RegArea { get; set; }
        /// <summary>
        /// 包长度
        /// </summary>
        public int ReadLength { get; set; }
        /// <summary>
        /// 此包连续读取失败的次数
        /// </summary>
        public int ContinuousNG { get; set; }
        /// <summary>
        /// 寄存器
        /// </summary>
        public List<RegInfo> Regs { get; set; }
        /// <summary>
        /// 对于可以再次分解得包而言，如01##这样得包
        /// ChildRegs包含了其下100，200，300这样的包
        /// </summary>
        public List<RegInfo> ChildRegs { get; set; }
        /// <summary>
        /// 扫描周期ms
        /// </summary>
        private int _ScanPrireo;
        public int ScanPeriod
        {
            get
            {
                return _ScanPrireo;
            }
            set
            {
                if (value != _ScanPrireo)
                {
                    _ScanPrireo = value;
                    OnPropertyChanged(nameof(ScanPeriod));
                }
            }
        }
        /// <summary>
        /// 最后一次扫描时间
        /// </summary>
        private DateTime _LastScanTime;
        public DateTime LastScanTime
        {
            get
            {
                return _LastScanTime;
            }
            set
            {
                // DateTime equality compares ticks only, so a value that differs just in Kind
                // counts as unchanged and is not stored.
                if (value != _LastScanTime)
                {
                    _LastScanTime = value;
                    OnPropertyChanged(nameof(LastScanTime));
                }
            }
        }
        /// <summary>
        /// 最后一次扫描数据
        /// </summary>
        private Dictionary<string, RegInfo> _LastDataDic;
        public Dictionary<string, RegInfo> LastDataDic
        {
            get
            {
                return _LastDataDic;
            }
            set
            {
                // Comparison is by reference: assigning a new dictionary with identical contents
                // still notifies, while adding or replacing entries in the current dictionary
                // notifies nothing.
                if (value != _LastDataDic)
                {
                    _LastDataDic = value;
                    OnPropertyChanged(nameof(LastDataDic));
                }
            }
        }
        /// <summary>
        /// 错误信息
        /// </summary>
        private string _ErrorMsg;
        public string ErrorMsg
        {
            get
            {
                return _ErrorMsg;
            }
            set
            {
                if (value != _ErrorMsg)
                {
                    _ErrorMsg = value;
                    OnPropertyChanged(nameof(ErrorMsg));
                }
            }
        }
        public override string ToString()
        {
            // PackageName is built on each read, so it always matches the current fields; with
            // StartReg "D100" and ReadLength 10 the result is "D100,10,<area>,D100,10", repeating
            // the start and length after the area.
            return $"{PackageName},{RegArea},{StartReg},{ReadLength}";
        }
    }
}
