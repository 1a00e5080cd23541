/*
 * Types for service configuration and for the menu tree sent to a web front end. WebMenutItem is
 * one route node whose JsonProperty attributes fix the lower-case JSON keys, with child nodes
 * nested recursively under "children". WebMenuMeta holds the display, start-up and permission
 * flags under "meta". WebCommServiceConfig declares no settings of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Core.Service
{
    public class WebCommServiceConfig : ObservableObject
    {

    }

    public class WebMenutItem : ObservableObject
    {
        private string _Path;

        [JsonProperty("path")]
        public string Path
        {
            get { return _Path; }
            set
            {
                if (value != _Path)
                {
                    _Path = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _Component;

        /// <summary>
        /// Names the front-end view file to load; the watermark shows the expected form, a path
        /// under @/views ending in .vue.
        /// </summary>
        [AutoViewProperty("页面位置", WaterMark = "@/views/Customer/Customer.vue")]
        [JsonProperty("component")]
        public string Component
        {
            get { return _Component; }
            set
            {
                if (value != _Component)
                {
                    _Component = value;
                    OnPropertyChanged(nameof(Component));
                }
            }
        }

        private string _Redirect;

        [JsonProperty("redirect")]
        public string Redirect
        {
            get { return _Redirect; }
            set
            {
                if (value != _Redirect)
                {
                    _Redirect = value;
                    OnPropertyChanged(nameof(Redirect));
                }
            }
        }


        [JsonProperty("name")]
        public string Name { get; set; }


        /// <summary>
        /// Kept as a raw JSON object, so any set of route properties passes through without a typed
        /// model.
        /// </summary>
        [JsonProperty("props")]
        public JObject Props { get; set; }

        private WebMenuMeta _WebMenuMeta;

        [JsonProperty("meta")]
        public WebMenuMeta WebMenuMeta
        {
            get { return _WebMenuMeta; }
            set
            {
                if (value != _WebMenuMeta)
                {
                    _WebMenuMeta = value;
                    OnPropertyChanged(nameof(WebMenuMeta));
                }
            }
        }



        /// <summary>
        /// Each child is another WebMenutItem, so the tree can nest to any depth.
        /// </summary>
        [JsonProperty("children")]
        public List<WebMenutItem> Children { get; set; }


    }

    public class WebMenuMeta : ObservableObject
    {

        private bool _Hidden;

        [AutoViewProperty("隐藏")]
        [JsonProperty("hidden")]
        public bool Hidden
        {
            get { return _Hidden; }
            set
            {
                if (value != _Hidden)
                {
                    _Hidden = value;
                    OnPropertyChanged(nameof(Hidden));
                }
            }
        }




        /// <summary>
        /// Only Hidden raises change notifications here; AlwaysShow and the properties after it are
        /// plain properties, so bound views are not told when they change.
        /// </summary>
        [JsonProperty("alwaysShow")]
        public bool AlwaysShow { get; set; }

        [AutoViewProperty("标题")]
        [JsonProperty("title")]
        public string Title { get; set; }

        [AutoViewProperty("自动启动")]
        [JsonProperty("autoStart")]
        public bool AutoStart { get; set; }

        [AutoViewProperty("权限")]
        [JsonProperty("permission")]
        public List<string> Permission { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }


        [JsonProperty("affix")]
        public bool Affix { get; set; }
    }
}
