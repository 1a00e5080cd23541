/*
 * Wraps one webhook field for editing: a key, a description, and the register link or constant
 * value it sends, with conversion to and from the WebHookItem model. Until a key is typed, Key
 * shows the linked variable's name. The constructor subscribes to LinkReg so that edits to the
 * link refresh Key and LinkRegStr.
 */
using SCADA.CommonCtrl;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.WebHook;
using SCADA_DAQ.Plugin.MachineUI.ConfigView;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.Config.WebHook
{
  /// <summary>
  /// WebHook 参数视图模型
  /// </summary>
  public class WebHookItemViewModel: TranItemViewModel
  {
    public WebHookItemViewModel()
    {
      // Requires LinkReg to exist already when this constructor runs. Create fills this same
      // instance instead of replacing it.
      LinkReg.PropertyChanged += LinkReg_PropertyChanged;
    }

    /// <summary>
    /// 关键字
    /// </summary>
    [AutoViewProperty("Key")]
    [StringLength(128,MinimumLength =1)]
    public string Key
    {
      get
      {
        // A null or empty stored key falls back to LinkReg.Variable, so clearing the key shows the
        // variable name again. The setter compares against the stored key, not against this
        // fallback.
        if (!string.IsNullOrEmpty(_Key))
        {
          return _Key;

        }
        else
        {
          return LinkReg.Variable;
        }
      }
      set
      {
        if (value != _Key)
        {
          _Key = value;
          OnPropertyChanged(nameof(Key));
        }
      }
    }

    /// <summary>
    /// 描述
    /// </summary>
    [AutoViewProperty("描述")]
    public string Desc
    {
      get
      {
        return _Desc;
      }
      set
      {
        if (value != _Desc)
        {
          _Desc = value;
          OnPropertyChanged(nameof(Desc));
        }
      }
    }

    private void LinkReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      OnPropertyChanged(nameof(Key));
      OnPropertyChanged(nameof(LinkRegStr));

    }
    /// <summary>
    /// Writes the resolved Key, so an item with no typed key is saved with the variable name as its
    /// key. A new LinkReg is built, taking its MachineId from the view model.
    /// </summary>
    public static explicit operator WebHookItem(WebHookItemViewModel model)
    {
      return new WebHookItem()
      {
        Key=model.Key,
        Desc = model.Desc,
        MachineId = model.MachineId,
        LinkReg = new Machine.LinkReg()
        {
          MachineId = model.MachineId,
          Variable = model.LinkReg?.Variable,
          LinkProperty = model.LinkReg.LinkProperty
        },
        ConstValue=model.ConstValue
      };
    }

    public static WebHookItemViewModel Create(WebHookItem mappingItem)
    {
      // LinkReg = { ... } sets properties on the existing LinkReg rather than assigning a new one,
      // which keeps the constructor's subscription. IsNewItem and IsModified are assigned last, so
      // both end up false after the earlier assignments.
      return new WebHookItemViewModel()
      {
        Key=mappingItem.Key,
        Desc=mappingItem.Desc,
        MachineId = mappingItem.MachineId,
        ConstValue=mappingItem.ConstValue,
        LinkReg =
        {
          MachineId = mappingItem.LinkReg.MachineId,
          Variable = mappingItem.LinkReg.Variable,
          LinkProperty = mappingItem.LinkReg.LinkProperty
        },
        IsNewItem = false,
        IsModified = false
      };
    }


    /// <summary>
    /// A null or empty _Key makes Key fall back to the linked variable.
    /// </summary>
    private string _Key;
    private string _Desc;
  }

}
