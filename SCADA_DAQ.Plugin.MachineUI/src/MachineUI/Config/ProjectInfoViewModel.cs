using System;
using System.Collections.Generic;

using System.IO.Ports;
using SCADA.CommonLib;
using SCADA.CommonCtrl.Wpf;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfControl;
using System.Text.Json.Serialization;
using SCADA.CommonCtrl;
using SCADA_DAQ.Plugin.Machine;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 项目信息视图模型
    /// </summary>
    public class ProjectInfoViewModel:ObservableObject
    {
        /// <summary>
        /// Backing fields for the displayed metadata. Each setter raises PropertyChanged only when
        /// the value differs.
        /// </summary>
        private string projectName;
        private DateTime lastEditTime;
        private string modifyBy;
        private DateTime createTime;
        private string createBy;
        private string remark;
        private DelegateCommand _EditCommand;

        public ProjectInfoViewModel()
        {
            // The command can always execute, and its action forwards to OnEdit.
            EditCommand = new DelegateCommand(() =>
            {
                OnEdit();
            }, () => { return true; })
            { ButtonKind = ButtonKind.Edit };
        }

        /// <summary>
        /// Host window for the edit dialog. Nothing in this class assigns it, and OnEdit
        /// dereferences it, so editing throws NullReferenceException while it is null. The
        /// System.Text.Json JsonIgnore keeps it out of serialized project data.
        /// </summary>
        [JsonIgnore]
        public BaseUctFrm ParentWindow
        {
            get;
            set;
        }
        /// <summary>
        /// 项目名称
        /// </summary>
        [AutoViewProperty("项目", Icon = "Material.FormTextbox", ElementKind = AutoViewElementKind.TextBlock)]
        public string ProjectName
        {
            get { return projectName; }
            set
            {
                if (projectName != value)
                {
                    projectName = value;
                    this.OnPropertyChanged(nameof(ProjectName));
                }
            }
        }

        /// <summary>
        /// 最后一次修改日期
        /// </summary>
        [AutoViewProperty("修改", Icon = "Material.ClockOutline", ElementKind = AutoViewElementKind.TextBlock)]
        public DateTime LastEditTime
        {
            get { return lastEditTime; }
            set
            {
                if (lastEditTime != value)
                {
                    lastEditTime = value;
                    this.OnPropertyChanged(nameof(LastEditTime));
                }
            }
        }
        /// <summary>
        /// 最后一次编辑人
        /// </summary>
        [AutoViewProperty("修改者", Icon = "Material.AccountEditOutline", ElementKind = AutoViewElementKind.TextBlock)]
        public string ModifyBy
        {
            get { return modifyBy; }
            set
            {
                if (modifyBy != value)
                {
                    modifyBy = value;
                    this.OnPropertyChanged(nameof(ModifyBy));
                }
            }
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        [AutoViewProperty("创建时间", Icon = "Material.CalendarClock", ElementKind = AutoViewElementKind.TextBlock)]
        public DateTime CreateTime
        {
            get { return createTime; }
            set
            {
                if (createTime != value)
                {
                    createTime = value;
                    this.OnPropertyChanged(nameof(CreateTime));
                }
            }
        }
        /// <summary>
        /// 创建人
        /// </summary>
        [AutoViewProperty("创建者", Icon = "Material.AccountSettingsOutline", ElementKind = AutoViewElementKind.TextBlock)]
        public string CreateBy
        {
            get { return createBy; }
            set
            {
                if (createBy != value)
                {
                    createBy = value;
                    this.OnPropertyChanged(nameof(CreateBy));
                }
            }
        }

        /// <summary>
        /// 备注/描述
        /// </summary>
        [AutoViewProperty("备注", Icon = "Material.MapMarkerRadiusOutline", ElementKind = AutoViewElementKind.TextBlock)]
        public string Remark
        {
            get { return remark; }
            set
            {
                if (remark != value)
                {
                    remark = value;
                    this.OnPropertyChanged(nameof(Remark));
                }
            }
        }

        

        /// <summary>
        /// 编辑
        /// </summary>
        [AutoViewProperty]
        public DelegateCommand EditCommand
        {
            get { return _EditCommand; }
            set
            {
                if (value != _EditCommand)
                {
                    _EditCommand = value;
                    OnPropertyChanged(nameof(EditCommand));
                }

            }
        }

        private void OnEdit()
        {
            // The dialog receives these two wrappers, which start with copies of the current name
            // and remark. ProjectName and Remark themselves change only when the callback below
            // runs.
            AutoViewProperty<string> projNameProperty = new AutoViewProperty<string>()
            {
                DisplayName = "项目",
                Value = ProjectName
            };
            AutoViewProperty<string> projRemarkProperty = new AutoViewProperty<string>()
            {
                DisplayName = "备注",
                Value = Remark
            };
            // The callback given to ShowChildWindow writes both edited values back and returns
            // true. LastEditTime and ModifyBy are not updated by it.
            this.ParentWindow.ShowChildWindow(new AutoView(new List<AutoViewProperty>() { projNameProperty, projRemarkProperty},1,System.Windows.Controls.Orientation.Horizontal), "修改项目信息", () =>
            {
              this.ProjectName = projNameProperty.Value;
              this.Remark = projRemarkProperty.Value;
              return true;

            }
          );
        }

        /// <summary>
        /// Copies the six metadata fields into a new ProjectInfo; ParentWindow and EditCommand are
        /// not part of the model.
        /// </summary>
        public static explicit operator ProjectInfo(ProjectInfoViewModel viewModel)
        {
          return  new ProjectInfo()
          {
              CreateBy=viewModel.CreateBy,
              CreateTime=viewModel.CreateTime,
              LastEditTime=viewModel.LastEditTime,
              ModifyBy=viewModel.ModifyBy,
              ProjectName=viewModel.ProjectName,
              Remark=viewModel.Remark
          };
        }

      /// <summary>
      /// Inverse of the cast. The constructor already creates EditCommand, but the caller must
      /// still set ParentWindow before editing works.
      /// </summary>
      public static ProjectInfoViewModel Create(ProjectInfo model)
      {
        return new ProjectInfoViewModel()
        {
          CreateBy = model.CreateBy,
          CreateTime = model.CreateTime,
          LastEditTime = model.LastEditTime,
          ModifyBy = model.ModifyBy,
          ProjectName = model.ProjectName,
          Remark = model.Remark
        };
      }

    }

}
