using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    /// <summary>
    /// 看板上设备项的类型
    /// </summary>
    public enum MiniBoardItemType
    {
        /// <summary>
        /// None has no EnumDisplay attribute. Values are grouped in bands: 1 to 20 for general
        /// items and bars, 100s for electricity meters, 200s for gas meters, 300s for scales, 400s
        /// for thermometers and 500s for barometers. IEC102ElectricityMeter and
        /// IEC104ElectricityMeter take 102 and 104, the numbers in their names.
        /// </summary>
        None = 0,
        /// <summary>
        /// 普通设备
        /// </summary>
        [EnumDisplay("普通设备")]
        Device = 1,

        /// <summary>
        /// 扫码枪
        /// </summary>
        [EnumDisplay("普通设备")]
        BarcodeReader = 5, 

        /// <summary>
        /// 进度条
        /// </summary>
        [EnumDisplay("进度条")]
        PorgressBar = 10,

        /// <summary>
        /// 百分比
        /// </summary>
        [EnumDisplay("百分比")]
        PercentBar =20,

        /// <summary>
        /// 电表
        /// </summary>
        [EnumDisplay("普通电表")]
        ElectricityMeter=100,

        /// <summary>
        /// 三相电表
        /// </summary>
        [EnumDisplay("三相电表")]
        ThreePhaseElectricityMeter= 101,
        /// <summary>
        /// IEC102电表
        /// </summary>
        [EnumDisplay("电表(IEC102)")]
        IEC102ElectricityMeter = 102,

        /// <summary>
        /// IEC104电表
        /// </summary>
        [EnumDisplay("电表(IEC104)")]
        IEC104ElectricityMeter = 104,

        /// <summary>
        /// 气表
        /// </summary>
        [EnumDisplay("普通气表")]
        GasMeter = 201,

        /// <summary>
        /// 电子称
        /// </summary>
        [EnumDisplay("电子称")]
        Weighter=301,

        /// <summary>
        /// 电子称(带状态)
        /// </summary>
        [EnumDisplay("电子称(带状态)")]
        WeighterWithSate = 302,

        /// <summary>
        /// 温度计
        /// </summary>
        [EnumDisplay("温度计")]
        Thermometer=401,


        /// <summary>
        /// 气压表
        /// </summary>
        [EnumDisplay("气压表")]
        Barometer=501,
    }
}
