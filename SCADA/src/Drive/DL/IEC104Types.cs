namespace SCADA.Drive.DL
{
    /// <summary>
    /// IEC 60870-5-104 APCI 帧格式 (控制域第一个字节的低两位: I=x0, S=01, U=11)
    /// </summary>
    public enum IEC104FrameType
    {
        IFrame = 0,
        SFrame = 1,
        UFrame = 3,
    }

    /// <summary>
    /// IEC 60870-5-101/104 类型标识
    /// </summary>
    public enum IEC104TypeIds
    {
        M_SP_NA_1 = 1,
        M_SP_TA_1 = 2,
        M_DP_NA_1 = 3,
        M_DP_TA_1 = 4,
        M_ST_NA_1 = 5,
        M_ST_TA_1 = 6,
        M_BO_NA_1 = 7,
        M_BO_TA_1 = 8,
        M_ME_NA_1 = 9,
        M_ME_TA_1 = 10,
        M_ME_NB_1 = 11,
        M_ME_TB_1 = 12,
        M_ME_NC_1 = 13,
        M_ME_TC_1 = 14,
        M_IT_NA_1 = 15,
        M_IT_TA_1 = 16,
        M_EP_TA_1 = 17,
        M_EP_TB_1 = 18,
        M_EP_TC_1 = 19,
        M_PS_NA_1 = 20,
        M_ME_ND_1 = 21,
        M_SP_TB_1 = 30,
        M_DP_TB_1 = 31,
        M_ST_TB_1 = 32,
        M_BO_TB_1 = 33,
        M_ME_TD_1 = 34,
        M_ME_TE_1 = 35,
        M_ME_TF_1 = 36,
        M_IT_TB_1 = 37,
        C_SC_NA_1 = 45,
        C_DC_NA_1 = 46,
        C_SE_NA_1 = 48,
        C_SE_NC_1 = 50,
        M_EI_NA_1 = 70,
        C_IC_NA_1 = 100,
        C_CI_NA_1 = 101,
        C_CS_NA_1 = 103,
    }
}
