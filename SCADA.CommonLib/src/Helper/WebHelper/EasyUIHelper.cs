/*
 * Holds render-name string constants and the kinds of web input element, each enum member tagged
 * with a JsonProperty name.
 */
using System.Linq.Expressions;
using Newtonsoft.Json;
using SCADA.CommonLib.Helper;


namespace SCADA.CommonLib.Helper.WebHelper
{
    public static class RenderNames
    {
        public const string Default = "Default";
        public const string BoolRender = "USR-Bool";
        public const string TestResultRender = "USR-TestReult";
    }

    public enum WebElementKind
    {
        [JsonProperty(PropertyName = "input")]
        input = 0,
        [JsonProperty(PropertyName = "select")]
        select = 1,
        [JsonProperty(PropertyName = "date")]
        date=2,
        [JsonProperty(PropertyName = "datetime")]
        datetime=3,
        /// <summary>
        /// The tag here is camel-cased dateRange, while the member itself is all lower-case
        /// daterange.
        /// </summary>
        [JsonProperty(PropertyName = "dateRange")]
       daterange=4,
    }
   
   
}
