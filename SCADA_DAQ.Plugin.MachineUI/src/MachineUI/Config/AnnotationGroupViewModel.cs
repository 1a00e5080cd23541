/*
 * Wraps an annotation group for editing in the UI, with attributes that drive the generated edit
 * form, validation limits and XML attribute names. Each setter stores a value and raises
 * PropertyChanged only when the value differs. Create builds a view model from a domain group
 * through Restore, which copies the scalar fields, rebuilds the register annotation collection,
 * links each child back to this group and clears the edit flags. The explicit cast goes the other
 * way and converts each child back into a domain annotation. TotalCount and TagCount are computed
 * from RegAnnotations on every read and are re-announced whenever that collection changes.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    using DM = SCADA_DAQ.Plugin.Machine;


    public class AnnotationGroupViewModel : ObservableObject
    {
        /// <summary>
        /// Serialized under the XML attribute name GroupID; the generated form shows it read-only.
        /// </summary>
        int _ID;
        /// <summary>
        /// ID
        /// </summary>
        [AutoViewProperty(DisplayName = "ID", IsReadOnly = true, Icon = "OrderNumericAscending", DisplayIndex = 1)]
        [Required]
        [XmlAttribute(AttributeName = "GroupID")]
        public int ID
        {
            get { return this._ID; }
            set
            {
                if (value != this._ID)
                {
                    this._ID = value;
                    this.OnPropertyChanged("ID");
                }
            }
        }

        string _GroupName;
        /// <summary>
        /// 注释组名称
        /// </summary>
        [AutoViewProperty(DisplayName = "注释组名称", Icon = "FormTextbox", DisplayIndex = 2)]
        [StringLength(50, MinimumLength = 3)]
        [Required]
        public string GroupName
        {
            get { return this._GroupName; }
            set
            {
                if (value != this._GroupName)
                {
                    this._GroupName = value;
                    this.OnPropertyChanged("GroupName");
                }
            }
        }
        string _TargetDeviceID;
        /// <summary>
        /// 目标设备
        /// </summary>
        [AutoViewProperty(DisplayName = "目标设备", StringType = StringType.IsLimited
            , Icon = "TabletCellphone", DisplayIndex = 3)]
        [Required]
        [StringLength(100, MinimumLength = 1)]
        public string TargetDeviceID
        {
            get { return this._TargetDeviceID; }
            set
            {
                if (value != this._TargetDeviceID)
                {
                    this._TargetDeviceID = value;
                    this.OnPropertyChanged("TargetDeviceID");
                }
            }
        }
        string _Desc;
        /// <summary>
        /// 描述
        /// </summary>
        [AutoViewProperty(DisplayName = "描述", Icon = "CalendarTextOutline", DisplayIndex = 4)]
        [XmlAttribute(AttributeName = "GroupDesc")]
        public string Desc
        {
            get { return this._Desc; }
            set
            {
                if (value != this._Desc)
                {
                    this._Desc = value;
                    this.OnPropertyChanged("Desc");
                }
            }
        }
        /// <summary>
        /// Plain auto-property with no change notice; neither Restore nor the explicit cast touches
        /// it, so a view model from Create starts at 0.
        /// </summary>
        public int RefCount { get; set; }

        /// <summary>
        /// Defaults to the moment of construction, so a group built without Restore carries the
        /// current local time, including one from Create with a null argument.
        /// </summary>
        DateTime _CreateTime = DateTime.Now;
        public DateTime CreateTime
        {
            get { return this._CreateTime; }
            set
            {
                if (value != this._CreateTime)
                {
                    this._CreateTime = value;
                    this.OnPropertyChanged("CreateTime");
                }
            }
        }
        /// <summary>
        /// Public field that Restore replaces with a new collection; the count handler must be
        /// attached to whichever instance is current, and the constructor does this for the initial
        /// one.
        /// </summary>
        public ObservableCollection<RegAnnotationExViewModel> RegAnnotations = new ObservableCollection<RegAnnotationExViewModel>();

        public AnnotationGroupViewModel()
        {
            this.RegAnnotations.CollectionChanged += RegAnnotations_CollectionChanged;
        }

        private void RegAnnotations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or reset can change both counts, so both derived properties
            // are re-announced together.
            this.OnPropertyChanged("TagCount");
            this.OnPropertyChanged("TotalCount");
        }

        public int TotalCount
        {
            get { return this.RegAnnotations.Count(); }
        }
        public int TagCount
        {
            // Counts annotations whose register name differs from their variable; an entry with
            // RegName "D100" and Variable "Speed" counts, and one with both set to "D100" does
            // not.
            get { return this.RegAnnotations.Count(t => t.RegName != t.Variable); }
        }
        DateTime _LastEditTime;
        public DateTime LastEditTime
        {
            get { return this._LastEditTime; }
            set
            {
                if (value != this._LastEditTime)
                {
                    this._LastEditTime = value;
                    this.OnPropertyChanged("LastEditTime");
                }
            }
        }

        /// <summary>
        /// Builds a new domain group from the current values; each child goes through its own
        /// explicit cast, and the children land in a new List, so later adds or removes here do not
        /// reach the result.
        /// </summary>
        public static explicit operator DM.AnnotationGroup(AnnotationGroupViewModel viewModel)
        {
            return new DM.AnnotationGroup
            {
                ID = viewModel.ID,
                TargetDeviceID = viewModel.TargetDeviceID,
                GroupName = viewModel.GroupName,
                CreateTime = viewModel.CreateTime,
                Desc = viewModel.Desc,
                LastEditTime = viewModel.LastEditTime,
                RegAnnotations = viewModel.RegAnnotations.Select(t => (DM.RegAnnotationEx)t).ToList()
            };
        }
        /// <summary>
        /// Restore returns early on null, so Create(null) yields a blank view model with default
        /// values rather than throwing.
        /// </summary>
        public static AnnotationGroupViewModel Create(DM.AnnotationGroup annotation)
        {
            var viewModel = new AnnotationGroupViewModel();
            viewModel.Restore(annotation);
            return viewModel;
        }

        public void Restore(DM.AnnotationGroup annotation)
        {
            if (annotation == null)
                return;
            this.ID = annotation.ID;
            this.TargetDeviceID = annotation.TargetDeviceID;
            this.GroupName = annotation.GroupName;
            this.CreateTime = annotation.CreateTime;
            this.Desc = annotation.Desc;
            this.LastEditTime = annotation.LastEditTime;

            // Children are rebuilt through RegAnnotationExViewModel.Create, and the new collection
            // needs its own subscription so the counts keep updating after the swap.
            this.RegAnnotations = new ObservableCollection<RegAnnotationExViewModel>(annotation.RegAnnotations.Select(p => RegAnnotationExViewModel.Create(p)));
            this.RegAnnotations.CollectionChanged += RegAnnotations_CollectionChanged;

            foreach (var reg in this.RegAnnotations)
            {
                // Each child gets a back-reference to this group and is marked unmodified, so the
                // freshly loaded state does not count as an edit.
                reg.Parent = this;
                reg.IsModified = false;
            }

            // Set after all the copies above, so the group ends as a loaded item that is unedited,
            // not new and not deleted.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;

        }
    }
}
