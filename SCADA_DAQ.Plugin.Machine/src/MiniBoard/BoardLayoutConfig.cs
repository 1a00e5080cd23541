/*
 * Holds grid settings for a board and turns them into an inline CSS declaration string through
 * ToString. The JSON attributes skip null items and leave out members equal to their type's
 * default (0 or null) when serializing. ToString always writes display:grid and both gaps, then
 * adds what BoardLayout selects: auto-fit columns bounded by MinWidth and MaxWidth, a fixed Rows
 * by Cols matrix, or the raw CssStyle text.
 */
using Newtonsoft.Json;
using System.Text;

namespace SCADA_DAQ.Plugin.Machine.MiniBoard
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BoardLayoutConfig
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Rows { get; set; } = 1;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Cols { get; set; } = 1;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string RowGap { get; set; } = "6px";
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ColumnGap { get; set; } = "6px";

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MinWidth { get; set; } = "300px";
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MaxWidth { get; set; } = "1fr";
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public BoardLayout BoardLayout { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CssStyle { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Padding { get; set; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new();
            stringBuilder.Append($" display:grid;");
            stringBuilder.Append($" grid-row-gap: {RowGap};");
            stringBuilder.Append($" grid-column-gap: {ColumnGap};");
            // A BoardLayout value with no case here yields only the display and gap declarations.
            switch (BoardLayout)
            {
                case BoardLayout.Auto:
                    // With the defaults this gives repeat(auto-fit, minmax(300px, 1fr)): as many
                    // columns of at least 300px as fit the width, each stretched to share the
                    // space left over.
                    stringBuilder.Append($" grid-template-columns: repeat(auto-fit, minmax({MinWidth}, {MaxWidth}));");
                    break;
                case BoardLayout.Matrix:
                    stringBuilder.Append($" widht:100%;");
                    stringBuilder.Append($" height:100%;");
                    // A Rows or Cols of 0 or less falls back to 1. For example, Rows=0 and Cols=3
                    // gives one row track and three column tracks.
                    stringBuilder.Append($" grid-template-rows: repeat({(Rows > 0 ? Rows : 1)}, 1fr);");
                    stringBuilder.Append($" overflow: hidden;");
                    // Any item beyond Rows times Cols goes into an implicit row of zero height,
                    // and overflow: hidden keeps it out of view.
                    stringBuilder.Append($" grid-auto-rows: 0;");
                    stringBuilder.Append($" grid-template-columns: repeat({(Cols > 0 ? Cols : 1)}, 1fr);");
                    break;
                case BoardLayout.Css:
                    // CssStyle is added as it stands, with no separator in front; a null value
                    // adds nothing.
                    stringBuilder.Append(CssStyle);
                    break;
                default:
                    break;
            }




            return stringBuilder.ToString();
        }
    }
}
