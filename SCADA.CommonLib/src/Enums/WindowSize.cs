/*
 * Window size choices, each labelled through EnumDisplay; the labels from FHD onward state a fixed
 * resolution, while MaxSize and Normal carry none.
 */
namespace SCADA.CommonLib.Enums
{
    /// <summary>
    /// 窗口大小
    /// </summary>
    public enum WindowSize
    {
        [EnumDisplay("Maximize")]
        MaxSize=0,
        [EnumDisplay("Normal")]
        Normal=1,
        [EnumDisplay("FHD(1920x1080)")]
        FHD=2,
        [EnumDisplay("WXGA+(1440x900)")]
        WXGAPlus=3,
        [EnumDisplay("WXGA(1366x768)")]
        WXGA=4,
        [EnumDisplay("SXGA(1280x1024)")]
        SXGA=5,
        [EnumDisplay("XGA(1024x768)")]
        XGA=6,
        [EnumDisplay("2K(2560x1440)")]
        K_2=7,
        [EnumDisplay("4K(3840x2160)")]
        K_4=8,
        [EnumDisplay("8K(7680x4320)")]
        K_8=9,
    }
}
