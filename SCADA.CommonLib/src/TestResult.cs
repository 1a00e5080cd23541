/*
 * Test verdicts: Null (0) means not yet judged, then OK (1) and NG (2).
 */
namespace SCADA.CommonLib
{
    public enum TestResult
    {
        [EnumDisplay("未判定")]
        Null,
        [EnumDisplay("OK")]
        OK,
        [EnumDisplay("NG")]
        NG
    }
}
