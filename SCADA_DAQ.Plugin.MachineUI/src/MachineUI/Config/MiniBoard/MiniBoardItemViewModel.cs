/*
 * Edits one mini board card: its key, title, description, style, enable flag, data template and
 * the parameters that template needs. Parameters are held both as the Paras list and as the
 * ParasJson text, and each setter keeps the other in step; only ParasJson is serialized, since
 * Paras is ignored by Json. Choosing a template rebuilds the parameter list and keeps earlier
 * bindings by position. Each parameter is wired to DeviceCfgRoot and the card's machine id before
 * use.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using SCADA_DAQ.Plugin.Machine.HDAConfig;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using System.Linq;
using SCADA_DAQ.Plugin.MachineUI.ConfigView;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;

namespace SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard
{
    public class MiniBoardItemViewModel : TranItemViewModel
    {
        private bool _IsEnable=true;

        private CardStyle _BoardStyle;

        private MiniBoardItemType _MiniBoardItemType;

        private string _Key="Key1";
        private string _Title="Item1";
        private string _Desc="描述";
        List<MiniBoardItemParameterViewModel> _Paras = new List<MiniBoardItemParameterViewModel>();
        private string _ParasJson;

        /// <summary>
        /// Handed to every parameter this card builds or parses, so set it before MiniBoardItemType
        /// or ParasJson.
        /// </summary>
        [JsonIgnore]
        public DeviceCfgViewModel DeviceCfgRoot { get; set; }

        [AutoViewProperty("启用",DisplayIndex = 0)]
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


        [AutoViewProperty("Key",DisplayIndex = 0)]
        public string Key
        {
            get { return _Key; }
            set
            {
                if (value != _Key)
                {
                    _Key = value;
                    OnPropertyChanged(nameof(Key));
                }
            }
        }

        [AutoViewProperty("标题",DisplayIndex = 10)]
        public string Title
        {
            get { return _Title; }
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        [AutoViewProperty("描述",DisplayIndex = 11)]
        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged(nameof(Desc));
                }
            }
        }


        [AutoViewProperty("卡片样式",DisplayIndex =10)]
        public CardStyle BoardStyle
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

        [AutoViewProperty("数据模板")]
        public MiniBoardItemType MiniBoardItemType
        {
            get { return _MiniBoardItemType; }
            set
            {
                if (value != _MiniBoardItemType)
                {
                    _MiniBoardItemType = value;
                    // Builds the new template's parameters, then copies Variable and MachineId by
                    // position: three old parameters and a two-parameter template keep the first
                    // two bindings and drop the third.
                    var paras = MiniBoardItemParameterViewModel.CreateBoardItemParameters(_MiniBoardItemType).ToList();
                    if(paras != null && Paras!=null)
                    {
                        for(int i = 0; i < Math.Min(paras.Count,Paras.Count); i++)
                        {
                            paras[i].Variable= Paras[i].Variable;
                            paras[i].MachineId = Paras[i].MachineId;
                        }
                    }
                    foreach (var item in paras)
                    {
                        item.DeviceCfgRoot = DeviceCfgRoot;
                        // Each new parameter gets the device root and the card's resolved machine
                        // id before UpdateSource runs.
                        item.ParentMachineId = GetRealMachineId();
                        item.UpdateSource();
                    }
                    // The Paras setter also rewrites ParasJson.
                    Paras=paras;
                    OnPropertyChanged(nameof(MiniBoardItemType));
                }
            }
        }
        /// <summary>
        /// The setter parses the text, wires each parsed parameter and replaces the list; null or
        /// empty text clears it, a null parse keeps the old list, and the stored text is
        /// re-serialized from Paras, so it is the normalized form, not the input. If parsing
        /// throws, the previous list and text stay.
        /// </summary>
        public string ParasJson
        {
            get { return _ParasJson; }
            set
            {
                if (_ParasJson != value)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            _Paras = new List<MiniBoardItemParameterViewModel>();
                        }
                        else
                        {
                            var newParas = JsonHelper.JsonDeserialize<List<MiniBoardItemParameterViewModel>>(value);
                            if (newParas != null)
                            {
                                foreach (var item in newParas)
                                {
                                    item.DeviceCfgRoot = DeviceCfgRoot;
                                    item.ParentMachineId = GetRealMachineId();
                                    item.UpdateSource();
                                }
                                _Paras = newParas;
                            }
                        }
                        _ParasJson = JsonHelper.JsonSerialize(Paras);
                        OnPropertyChanged(nameof(ParasJson));
                    }catch(Exception)
                    {

                    }
                }
            }
        }

  
        /// <summary>
        /// Assigning a different list re-serializes it into _ParasJson so both forms match.
        /// </summary>
        [JsonIgnore]
        public List<MiniBoardItemParameterViewModel> Paras
        {
            get { return _Paras; }
            set
            {
                if (value != _Paras)
                {
                    _Paras = value;
                    _ParasJson = JsonHelper.JsonSerialize(Paras);
                    OnPropertyChanged(nameof(ParasJson));
                    OnPropertyChanged(nameof(Paras));
                }
            }
        }

        /// <summary>
        /// Each parameter converts through its own explicit operator and a null Paras stays null;
        /// LinkReg must be non-null.
        /// </summary>
        public static explicit operator MiniBoardItem(MiniBoardItemViewModel model)
        {
            var _boardItem = new MiniBoardItem()
            {
                LinkReg = new  Machine.LinkReg()
                {
                   MachineId=model.LinkReg?.MachineId,
                   Variable=model.LinkReg?.Variable,
                   LinkProperty=model.LinkReg.LinkProperty
                },
                Desc =model.Desc,
                Key=model.Key,
                MachineId=model.MachineId,
                BoardStyle=model.BoardStyle,
                IsEnable=model.IsEnable,
                Title=model.Title,
                MiniBoardItemType=model.MiniBoardItemType,
                ConstValue=model.ConstValue,
                Paras=model.Paras?.Select(t => (MiniBoardItemParameter)t).ToList(),
            };


            return _boardItem;

        }

        /// <summary>
        /// Initializer assignments run in order: DeviceCfgRoot, MachineId and ParentMachineId
        /// precede MiniBoardItemType, whose setter builds template parameters with them, and _Paras
        /// then replaces those with the stored parameters, bypassing the Paras setter.
        /// </summary>
        public static MiniBoardItemViewModel Create(DeviceCfgViewModel cfgViewModel,MiniBoardItem boardItem)
        {
            var boardItemModel = new MiniBoardItemViewModel()
            {
                DeviceCfgRoot=cfgViewModel,
                IsEnable=boardItem.IsEnable,
                Key=boardItem.Key,
                Desc=boardItem.Desc,
                MachineId=boardItem.MachineId,
                ParentMachineId=boardItem.ParentMachineId,
                MiniBoardItemType=boardItem.MiniBoardItemType,
                _Paras=boardItem.Paras.Select(t=> MiniBoardItemParameterViewModel.Create(cfgViewModel,t)).ToList()
            };

            foreach (var item in boardItemModel.Paras)
            {
                item.ParentMachineId = boardItemModel.GetRealMachineId();
                item.IsNewItem = false;
                item.IsModified = false;
            }

            boardItemModel.ConstValue=boardItem.ConstValue;
            // Runs the setter only when this text differs from what the template step left, and
            // then it parses the text into fresh wired parameter objects that replace _Paras.
            boardItemModel.ParasJson = JsonHelper.JsonSerialize(boardItemModel.Paras);

            boardItemModel.BoardStyle =boardItem.BoardStyle;
            boardItemModel.Title = boardItem.Title;

            // The register's machine id comes from the card's MachineId.
            boardItemModel.LinkReg.MachineId = boardItem.MachineId;
            boardItemModel.LinkReg.Variable = boardItem.LinkReg.Variable;
            boardItemModel.LinkReg.LinkProperty = boardItem.LinkReg.LinkProperty;
            // Cleared last so the loaded card starts with no pending edits.
            boardItemModel.IsNewItem = false;
            boardItemModel.IsModified = false;
            return boardItemModel;
        }
    }
}
