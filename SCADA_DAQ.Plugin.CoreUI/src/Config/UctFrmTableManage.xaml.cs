/*
 * Maintains the Sys_TableManage column registry and the table and view comments of the database.
 * The page shows registry rows in a grid beside a tree of tables, views and a stored-procedure
 * node; clicks in the tree set the grid filter, and double-clicks edit a comment. The toolbar's
 * refresh button runs SQLUpDate on a background task. For a SQLite helper, that task calls
 * SQLiteUpdate to reconcile Sys_Table_Comment and Sys_TableManage with the live schema. Query
 * reloads the registry sorted by table and show order.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.MSSql;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Config
{
    /// <summary>
    /// UctFrmTableManage.xaml 的交互逻辑
    /// </summary>
    [UctMenu("表格管理",Icon ="表格")]
    public partial class UctFrmTableManage : BaseUctFrm
    {
        /// <summary>
        /// Keys of application-level Styles whose TargetType is DataGridCell. They are collected
        /// once in the constructor and exposed as a dependency property so XAML can bind to them.
        /// </summary>
        public List<string> ResourceKey
        {
            get { return (List<string>)GetValue(ResourceKeyProperty); }
            set { SetValue(ResourceKeyProperty, value); }
        }
        public static readonly DependencyProperty ResourceKeyProperty =
    DependencyProperty.Register("ResourceKey", typeof(List<string>), typeof(UctFrmTableManage), new PropertyMetadata(new List<string>()));
        public UctFrmTableManage()
        {
            InitializeComponent();
            ToolBar.Items.Add(new ToolBarButton()
            {
                ButtonKind = ButtonKind.Refresh,
                Title = "更新",
                Command = new DelegateCommand(o =>
                {
                    SQLUpDate();
                })
            });
            // Env is not touched at design time, so the designer can render the page without a
            // data layer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DG_TableColumnInfo.SourceTable = Env.Sys_TableManage;
            }
            List<string>  ResourceKeyList= new List<string>();
            foreach (var item in Application.Current.Resources.Keys)
            {
                var obj = Application.Current.Resources[item];
                // Keeps a resource only if it is exactly a Style targeting DataGridCell. Other
                // resources, and Styles for other targets, are skipped.
                if (obj?.GetType() == typeof(Style) && ((Style)obj).TargetType == typeof(DataGridCell))
                {
                    ResourceKeyList.Add((string)item);
                }
            }
            ResourceKey = ResourceKeyList;
            // Tree roots are the tables node, the views node and a stored-procedure node with no
            // children or commands. Each child's Item holds the schema object it was built from.
            var tree = new List<MyTreeModel>()
            {
                new MyTreeModel()
                {
                    CanChecked=false,
                    Name="表",
                   Icon=new MahApps.Metro.IconPacks.PackIconMaterial()
                   {
                        Kind=MahApps.Metro.IconPacks.PackIconMaterialKind.Table,
                       Opacity=0.7
                   },
                    ClickCommand=new DelegateCommand(s =>
                    {
                        // Clicking a root clears the filter under Like, which shows every registry
                        // row again.
                        DG_TableColumnInfo.FilterString = "";
                        DG_TableColumnInfo.FilterModel=SCADA.CommonLib.QueryOperator.Like;
                    }),
                    Children=new System.Collections.ObjectModel.ObservableCollection<MyTreeModel>(Env.DAL.GetTables().Select(t =>
                    {
                        return new MyTreeModel()
                        {
                            Name = t.Name + "(" + t.Description + ")",
                            Item=t,
                            CanChecked=false,
                            Icon = new MahApps.Metro.IconPacks.PackIconMaterial()
                            {
                                Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.Table,
                                Opacity = 0.7
                            },
                            ClickCommand=new DelegateCommand(s =>
                            {
                                // Clicking a table shows only rows whose table name equals it
                                // exactly, unlike the root's Like filter.
                                DG_TableColumnInfo.FilterString =t.Name;
                                DG_TableColumnInfo.FilterModel = SCADA.CommonLib.QueryOperator.Equal;
                            }),
                            DoubleClickCommand = new DelegateCommand(s =>
                            {
                                // Edits a JSON copy, so the tree item keeps its old description if
                                // the dialog is cancelled or the update fails.
                                var mtabInfo = JsonHelper.JsonClone(t);
                                var uct = new AutoView(mtabInfo);
                                ShowChildWindow(uct, "修改表注释", () =>
                                {
                                    // The description is copied back and the node label rebuilt
                                    // only when the database update reports success. The command
                                    // parameter s is the clicked node itself.
                                    if ((bool)Env.DAL.UpdateTableComment(mtabInfo.Name, mtabInfo.Description))
                                    {
                                        t.Description= mtabInfo.Description;
                                        ((MyTreeModel)s).Name = t.Name + "(" + t.Description + ")";
                                        return true;
                                    }

                                    return false;
                                });
                            })
                        };
                    }).ToList())
                },
                new MyTreeModel()
                {
                    Icon=new MahApps.Metro.IconPacks.PackIconMaterial()
                    {
                        Kind=MahApps.Metro.IconPacks.PackIconMaterialKind.TableOfContents,
                       Opacity=0.7
                    },
                    Name="视图",
                    ClickCommand=new DelegateCommand(s =>
                    {
                        DG_TableColumnInfo.FilterString = "";
                        DG_TableColumnInfo.FilterModel=SCADA.CommonLib.QueryOperator.Like;
                    }),
                    Children=new System.Collections.ObjectModel.ObservableCollection<MyTreeModel>(Env.DAL.GetViews().Select(t =>
                    {
                        return new MyTreeModel()
                        {
                            Name = t.Name + "(" + t.Description + ")",
                            Item=t,
                            CanChecked=false,
                            Icon = new MahApps.Metro.IconPacks.PackIconMaterial()
                            {
                                Kind = MahApps.Metro.IconPacks.PackIconMaterialKind.TableOfContents,
                                Opacity = 0.7
                            },
                            ClickCommand=new DelegateCommand(s =>
                            {
                                DG_TableColumnInfo.FilterString = t.Name;
                                DG_TableColumnInfo.FilterModel=SCADA.CommonLib.QueryOperator.Equal;
                            }),
                            DoubleClickCommand = new DelegateCommand(s =>
                            {
                                var mtabInfo = JsonHelper.JsonClone(t);
                                var uct = new AutoView(mtabInfo);
                                ShowChildWindow(uct, "修改视图注释", () =>
                                {
                                    // Views go through the same UpdateTableComment call as tables.
                                    if ((bool)Env.DAL.UpdateTableComment(mtabInfo.Name, mtabInfo.Description))
                                    {
                                        t.Description = mtabInfo.Description;
                                        ((MyTreeModel)s).Name = t.Name + "(" + t.Description + ")";
                                        return true;
                                    }

                                    return false;
                                });
                            })
                        };
                    }).ToList())
                },
                new MyTreeModel()
                {
                    Name="存储过程"
                }
            };
            TreeObjects.ItemsSource = tree;
        }
        void SQLUpDate()
        {
            // The busy animation is shown before the work starts. It is hidden through the
            // Dispatcher because the task body runs on a pool thread.
            AnimationConfig?.Show();
            Task.Factory.StartNew(() =>
            {
                // If Env.DAL is not a BaseDB, the cast gives null, db?.SO is null and no sync
                // runs; the animation is still hidden.
                var db = Env.DAL as BaseDB;
                // Only SQLite is synchronised; a SQL Server database passes through with no
                // change. The engine is told by its helper: Env.DAL is the DILDBV1 wrapper.
                if (db is SQLDB)
                {
                }
                else if (db?.SO is SQLiteHelper)
                {
                    SQLiteUpdate();
                }
                Dispatcher.Invoke(() =>
                 {
                     AnimationConfig?.Hide();
                 });
            });

        }
        void SQLiteUpdate()
        {
            // Live schema: every column of every table, followed by every view column.
            var cols = Env.DAL.GetTableColumns();
            cols.AddRange(Env.DAL.GetViewColumns());
            // Snapshot of the registry taken before any change; both loops below read this copy.
            var colsData = Env.Sys_TableManage.GetData();
            List<UpdateItem[]> list = new List<UpdateItem[]>();
            List<UpdateItem[]> wheres = new List<UpdateItem[]>();
            List<UpdateItem[]> sets = new List<UpdateItem[]>();
            // The first statement adds a Sys_Table_Comment row for each sqlite_master entry not
            // yet listed by name. The second removes rows whose name no longer exists in
            // sqlite_master.
            Env.DAL.ExecuteNonQuery("INSERT INTO Sys_Table_Comment (Type_Str,TableName_Str)select type, name from sqlite_master WHERE name not in(select TableName_Str from Sys_Table_Comment);DELETE FROM Sys_Table_Comment where not EXISTS(select 1 from sqlite_master where sqlite_master.name = Sys_Table_Comment.TableName_Str)");

            foreach (DataRow item in colsData.Rows)
            {
                string oldTabName = Convert.ToString(item["TableName_Str"]);
                string oldColName = Convert.ToString(item["ColumnName_Str"]);

                // A registry row survives only if some live column has the same table and column
                // name. For example, after column Speed is dropped from table Line1, the row
                // Line1/Speed is deleted. Single quotes are doubled, so a name like a'b becomes
                // the literal 'a''b'.
                if (cols.Where(t => t.TableName == oldTabName && t.ColumnName == oldColName).Count() <= 0)
                {
                    Env.Sys_TableManage.Delete($"TableName_Str='{oldTabName.Replace("'", "''")}' and ColumnName_Str='{oldColName.Replace("'", "''")}'");
                }
            }
            foreach (var item in cols)
            {
                // Existing rows are matched by the full name Table.Column, e.g. Line1.Speed,
                // through DataTable.Select on the snapshot, with quotes doubled the same way.
                string colfull = item.TableName + "." + item.ColumnName;
                var odw = $"ColumnFullName_Str='{colfull.Replace("'", "''")}'";
                if (colsData.Select(odw)?.Length > 0)
                {
                    // For a known column, only DataType_Str and Type_Str are refreshed, both to
                    // the live data type. Comments and flags stored in the row are left as they
                    // are.
                    wheres.Add(new UpdateItem[] {
                        new UpdateItem("TableName_Str",item.TableName),
                        new UpdateItem("ColumnName_Str",item.ColumnName),
                    });
                    sets.Add(new UpdateItem[]{
                        new UpdateItem("DataType_Str", item.DataType),
                        new UpdateItem("Type_Str", item.DataType),
                    });
                }
                else
                {
                    // A new column gets empty comments, both type columns set to its data type,
                    // and default flags: enabled, active, read-only, not shown, not visible, not
                    // phantom and not a user column.
                    list.Add(new UpdateItem[]{
                            new UpdateItem("TableName_Str",item.TableName),
                            new UpdateItem("TableComment_Str",""),
                            new UpdateItem("ColumnName_Str",item.ColumnName),
                            new UpdateItem("ColumnFullName_Str",colfull),
                            new UpdateItem("ColumnComment_Str",""),
                            new UpdateItem("DataType_Str", item.DataType),
                            new UpdateItem("Type_Str", item.DataType),
                            new UpdateItem("IsEnable_Bit", true),
new UpdateItem("IsActive_Bit", true),
                            new UpdateItem("IsPhantom_Bit",false),
                            new UpdateItem("IsShow_Bit", false),
                            new UpdateItem("IsVisibility_Bit", false),                            
                            new UpdateItem("IsReadOnly_Bit", true),
                            new UpdateItem("IsUserColumn_Bit", false),
                        });
                }
            }
            // Updates and inserts are sent as two batches after the scan. wheres and sets are
            // paired by index, so the two lists must keep the same length and order.
            Env.Sys_TableManage.Update(wheres, sets);
            Env.Sys_TableManage.Insert(list);
        }
        protected override Task Query()
        {
            
           // Rows are sorted by table name, then by ShowQuence_Int within a table.
           var dt= Env.Sys_TableManage.GetData("1=1 order by TableName_Str,ShowQuence_Int ");
            // The same DataTable is assigned to SmartGrid.ControlTable and bound to the grid.
            SmartGrid.ControlTable = dt;
            DG_TableColumnInfo.DataSource = dt;
            return Task.CompletedTask;
        }
    }
}
