/*
 * Holds the editable settings of one mini board as change-notifying properties and converts them
 * to and from the MiniBoardConfig model. These settings are its identity, group, style, layout,
 * refresh cycle, password, linked machine and child items. Create builds an instance from a stored
 * config by calling Restore. Restore assigns each property through its setter, rebuilds the item
 * view models against the same DeviceCfgViewModel, points each item's Parent back here, and
 * finally clears the deleted/new/modified flags. The explicit cast goes the other way: it copies
 * the fields and casts the layout and each item. The layout is kept both as an object and as JSON
 * text, and the two setters keep these in step.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA.CommonLib;
using SCADA.CommonLib.Enums;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.MachineUI.ConfigView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard
{
    public class MiniBoardConfigViewModel : ObservableObject, IRegLinkConfig
    {
        /// <summary>
        /// Device configuration root that Restore hands to every item it creates. It is excluded
        /// from JSON.
        /// </summary>
        [JsonIgnore]
        public Config.DeviceCfgViewModel DeviceCfgRoot { get; set; }

        private bool _IsEnable = true;

        [AutoViewProperty("启用")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }
        /// <summary>
        /// Each new instance gets a fresh GUID, and the value is excluded from JSON. Restore
        /// overwrites it with the stored ID, so a persisted ID only travels through
        /// MiniBoardConfig.
        /// </summary>
        [JsonIgnore]
        public string ID { get; set; } = Guid.NewGuid().ToString();
        private string _GroupName = "默认组";

        [AutoViewProperty("分组")]
        public string GroupName
        {
            get { return _GroupName; }
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }

        private string _BoardID = "MiniBoard1";

        [AutoViewProperty("看板ID")]
        public string BoardID
        {
            get { return _BoardID; }
            set
            {
                if (value != _BoardID)
                {
                    _BoardID = value;
                    OnPropertyChanged(nameof(BoardID));
                }
            }
        }
        private string _BoardName = "看板";
        [AutoViewProperty("看板名称")]
        public string BoardName
        {
            get { return _BoardName; }
            set
            {
                if (value != _BoardName)
                {
                    _BoardName = value;
                    OnPropertyChanged(nameof(BoardName));
                }
            }
        }
        private BoardStyle _BoardStyle;
        [AutoViewProperty("看板样式")]
        public BoardStyle BoardStyle
        {
            get { return _BoardStyle; }
            set
            {
                if (value != _BoardStyle)
                {
                    _BoardStyle = value;
                    OnPropertyChanged(nameof(BoardStyle));
                }
            }
        }

        private string _BoardLayoutJson;
        [AutoViewProperty("看板布局")]
        public string BoardLayoutJson
        {
            get { return _BoardLayoutJson; }
            // Parses the text into the layout object, then re-serializes that object, so the
            // stored text is always the normalized form. Example: null or "" yields a new default
            // layout, and its serialized text replaces the empty value. Text that deserializes to
            // null keeps the previous layout and stores that layout's serialization instead. Any
            // exception is swallowed, leaving the raw text in the field, and the notification is
            // still raised.
            set
            {
                if (value != _BoardLayoutJson)
                {
                    _BoardLayoutJson = value;
                    try
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            _BoardLaytout = new BoardLayoutConfigViewModel();
                        }
                        else
                        {
                            var tmpConfig = JsonHelper.JsonDeserialize<BoardLayoutConfigViewModel>(value);
                            if (tmpConfig != null)
                            {
                                _BoardLaytout = tmpConfig;
                            }
                        }
                        _BoardLayoutJson = JsonHelper.JsonSerialize<BoardLayoutConfigViewModel>(BoardLaytout);
                    }
                    catch (Exception)
                    {
                    }
                    OnPropertyChanged(nameof(BoardLayoutJson));
                }
            }
        }
        private BoardLayoutConfigViewModel _BoardLaytout;
        /// <summary>
        /// Writes _BoardLayoutJson directly instead of going through BoardLayoutJson, so the parse
        /// step there is not re-entered. It then notifies both the text and the object.
        /// </summary>
        public BoardLayoutConfigViewModel BoardLaytout
        {
            get { return _BoardLaytout; }
            set
            {
                if (value != _BoardLaytout)
                {
                    _BoardLaytout = value;
                    _BoardLayoutJson = JsonHelper.JsonSerialize<BoardLayoutConfigViewModel>(_BoardLaytout);
                    OnPropertyChanged(nameof(BoardLayoutJson));
                    OnPropertyChanged(nameof(BoardLaytout));
                }
            }
        }
        private string _MachineId;
        [AutoViewProperty("设备")]
        public string MachineId
        {
            get { return _MachineId; }
            // Pushes the new ID to the ParentMachineId of each item currently in MiniBoardItems.
            // Restore sets MachineId before it replaces MiniBoardItems, so during Restore this
            // loop runs over the old collection.
            set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    foreach (var v in MiniBoardItems)
                    {
                        v.ParentMachineId = _MachineId;
                    }
                    OnPropertyChanged(nameof(MachineId));
                }
            }
        }
        private string _BoardDesc;

        [AutoViewProperty("看板描述")]
        public string BoardDesc
        {
            get { return _BoardDesc; }
            set
            {
                if (value != _BoardDesc)
                {
                    _BoardDesc = value;
                    OnPropertyChanged(nameof(BoardDesc));
                }
            }
        }



        /// <summary>
        /// Starts as an empty collection rather than null, so the MachineId setter can iterate it
        /// on a freshly constructed instance.
        /// </summary>
        private ObservableCollection<MiniBoardItemViewModel> _MiniBoardItems = new ObservableCollection<MiniBoardItemViewModel>();
        public ObservableCollection<MiniBoardItemViewModel> MiniBoardItems
        {
            get { return _MiniBoardItems; }
            set
            {
                if (value != _MiniBoardItems)
                {
                    _MiniBoardItems = value;
                    OnPropertyChanged(nameof(MiniBoardItems));
                }
            }
        }

        private string _BoardItemsStr;
        [AutoViewProperty("看板子项", Visibility = Visibility.Collapsed)]
        public string BoardItemsStr
        {
            // Each read serializes the current MiniBoardItems. The getter never returns the value
            // stored by the setter.
            get
            {
                return JsonHelper.JsonSerialize<ObservableCollection<MiniBoardItemViewModel>>(_MiniBoardItems);
            }
            set
            {
                if (value != _BoardItemsStr)
                {
                    _BoardItemsStr = value;
                    OnPropertyChanged(nameof(BoardItemsStr));
                }
            }
        }


        private string _Password;

        [AutoViewProperty("看板密码")]
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        private int _RefreshCycle = 1000;

        /// <summary>
        /// The default is 1000 ms. The Range attribute declares 100 to 60000, but the setter itself
        /// accepts any int.
        /// </summary>
        [AutoViewProperty("刷新周期(ms)")]
        [Range(100, 60000)]
        public int RefreshCycle
        {
            get
            {
                return _RefreshCycle;
            }
            set
            {
                if (value != _RefreshCycle)
                {
                    _RefreshCycle = value;
                    OnPropertyChanged(nameof(RefreshCycle));
                }
            }
        }

        private string _SubTitle;

        [AutoViewProperty("子标题")]
        public string SubTitle
        {
            get { return _SubTitle; }
            set
            {
                if (value != _SubTitle)
                {
                    _SubTitle = value;
                    OnPropertyChanged(nameof(SubTitle));
                }
            }
        }
        /// <summary>
        /// A null layout stays null, and otherwise it is converted with the layout's own explicit
        /// cast. A null item collection gives a null list, and each item is converted with
        /// MiniBoardItem's explicit cast.
        /// </summary>
        public static explicit operator MiniBoardConfig(MiniBoardConfigViewModel model)
        {
            MiniBoardConfig miniBoardConfig = new MiniBoardConfig
            {
                BoardDesc = model.BoardDesc,
                BoardID = model.BoardID,
                GroupName = model.GroupName,
                BoardName = model.BoardName,
                SubTitle = model.SubTitle,
                BoardStyle = model.BoardStyle,
                IsEnable = model.IsEnable,
                MachineId = model.MachineId,
                RefreshCycle = model.RefreshCycle,
            };
            miniBoardConfig.BoardLayout = model.BoardLaytout == null ? null : (BoardLayoutConfig)model.BoardLaytout;
            miniBoardConfig.ID = model.ID;
            miniBoardConfig.Password = model.Password;
            miniBoardConfig.MiniBoardItems = model.MiniBoardItems?.Select(t => (MiniBoardItem)t).ToList();
            return miniBoardConfig;
        }
        public static MiniBoardConfigViewModel Create(Config.DeviceCfgViewModel deviceCfg, MiniBoardConfig miniBoardConfig)
        {
            // DeviceCfgRoot is set in the initializer before Restore runs, because Restore passes
            // it to each MiniBoardItemViewModel.Create.
            MiniBoardConfigViewModel m = new MiniBoardConfigViewModel { DeviceCfgRoot = deviceCfg };
            m.Restore(miniBoardConfig);
            return m;
        }
        internal void Restore(MiniBoardConfig miniBoardConfig)
        {
            BoardDesc = miniBoardConfig.BoardDesc;
            BoardID = miniBoardConfig.BoardID;
            GroupName = miniBoardConfig.GroupName;
            BoardName = miniBoardConfig.BoardName;
            SubTitle = miniBoardConfig.SubTitle;
            BoardStyle = miniBoardConfig.BoardStyle;
            MachineId = miniBoardConfig.MachineId;
            RefreshCycle = miniBoardConfig.RefreshCycle;
            // Goes through the BoardLaytout setter, so _BoardLayoutJson is regenerated from the
            // restored layout as well.
            BoardLaytout = BoardLayoutConfigViewModel.Create(miniBoardConfig.BoardLayout);
            ID = miniBoardConfig.ID;
            IsEnable = miniBoardConfig.IsEnable;
            Password = miniBoardConfig.Password;
            // A null item list in the config becomes an empty collection, not null.
            MiniBoardItems = new ObservableCollection<MiniBoardItemViewModel>(miniBoardConfig.MiniBoardItems?.Select(t => MiniBoardItemViewModel.Create(DeviceCfgRoot, t)) ?? new List<MiniBoardItemViewModel>());
            foreach (var v1 in MiniBoardItems)
            {
                // Each item's Parent is set after the collection is built, so every restored item
                // refers back to this board.
                v1.Parent = this;
            }
            // The flags are cleared only after all assignments above, so the restored object
            // starts out as neither new nor modified.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }


    }
}
