using System;
using System.Collections.Generic;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine.MiniBoard;

namespace SCADA_DAQ.Plugin.Machine.DTO
{
    /// <summary>
    /// 简易看板数据
    /// </summary>
    public class MiniBoardDto
    {
        public string BoardId { get; set; }
        public string BoardName { get; set; }
        public string BoardDesc { get; set; }
        public string SubTitle { get; set; }
        public BoardStyle BoardStyle { get; set; }
        public string CssLayout { get; set; }
        public string MachineId { get; set; }
        public int RefreshCycle { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public Dictionary<string, MiniBoardItemDto> MiniBoardItems { get; set; }
    }

    public class MiniBoardItemDto
    {
        public string Title { get; set; }
        public string Desc { get; set; }
        public string Key { get; set; }
        public CardStyle BoardStyle { get; set; }
        public MiniBoardItemType MiniBoardItemType { get; set; }
        public MiniBoarItemDataDto Data { get; set; }
        public Dictionary<string, MiniBoarItemDataDto> Paras { get; set; }
    }

    /// <summary>
    /// 看板项的寄存器数据
    /// </summary>
    public class MiniBoarItemDataDto
    {
        public MiniBoarItemDataDto(RegInfo reg)
        {
            Variable = reg.Comment?.Variable;
            Annotation = reg.Comment?.Annotation;
            Unit = reg.Comment?.Unit;
            Reading = reg.Reading;
            Value = reg.ScaleValue;
            Quality = $"{reg.State}";
            TimeStamp = reg.LastUpdateTime;
        }
        public string Variable { get; set; }
        public string Annotation { get; set; }
        public string Unit { get; set; }
        public string Reading { get; set; }
        public double? Value { get; set; }
        public string Quality { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
