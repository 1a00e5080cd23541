/*
 * Keeps the MELLARIA_Info table of stations and refreshes their live status by polling each
 * station's web API for a fixed list of tags. A background task refreshes only while clients have
 * queried in the last minute. A query also refreshes directly when the last update is more than 5
 * seconds old. Each refresh reads all rows, asks every station in parallel, parses the ordered
 * reply into the model, and writes back only the status columns. The other public methods add,
 * edit and delete stations, build the query page, and export an RDP file.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.MellariaManagement.Helper;
using SCADA_DAQ.Plugin.MellariaManagement.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.MellariaManagement
{
    [DisplayName("Smdc管理服务")]
    public class MellariaManagementServer : BaseService
    {
        /// <summary>
        /// The shared database, used for the table binding, GetData, Update and Delete.
        /// </summary>
        BaseDB DAL;
        BaseTable MellariaInfo_Table;

        /// <summary>
        /// Starting at now lets the background task refresh for the first 60 seconds after
        /// construction, even before any query arrives.
        /// </summary>
        DateTime lastQueryTime = DateTime.UtcNow;
        /// <summary>
        /// Starting 10 minutes back makes the first GetMellariaInfos call see 600 seconds (more
        /// than 5) and refresh before it queries.
        /// </summary>
        DateTime lastUpdateTime = DateTime.UtcNow.AddMinutes(-10);

        /// <summary>
        /// Order matters: the reply values are read back by index, so adding or reordering a tag
        /// requires changing the indexes in UpdateMellariaInfo.
        /// </summary>
        List<string> tags = new List<string>()
        {
            "Tag.ProjectName" ,
            "Tag.MachineName" ,
            "Tag.StartTime" ,
            "Tag.RunningTime" ,
            "Tag.IOCount" ,
            "Tag.TagCount",
            "Tag.DeviceCount",
            "Tag.CPULoad",
            "Tag.ServiceMemory",
            "Tag.OSVersion",
            "Tag.SN",
            "Tag.AuthorizationStatus",
            "Tag.Version",
            "Tag.ProductType"
        };

        public MellariaManagementServer()
        {
            DAL = JalvevikCoreManage.AppRuntime.RuntimeInfo.GlobalDB as BaseDB;

            // Binds MELLARIA_Info with ID as its key. GetMellariaInfos hands this table to every
            // query as its source.
            MellariaInfo_Table = DAL.CreateTable("ID", "MELLARIA_Info");
        }

        public override bool Start()
        {
            CreateTask(() => 
            {
                // The body skips the refresh unless GetMellariaInfos ran within the last 60
                // seconds, so polling stops while no one is viewing the stations.
                if ((DateTime.UtcNow - lastQueryTime).TotalSeconds < 60)
                {
                    UpdateMellariaInfo();
                }
            }, 5000, 0, false, "更新SMDC信息");

            RpcService.GetInstance().Regiseter(this);

            return base.Start();
        }

        public override bool Stop()
        {
            return base.Stop();
        }

        /// <summary>
        /// 获取用户查询结果
        /// </summary>
        public QueryResult<MellariaInfoModel> GetMellariaInfos(MellariaInfoQueryModel query)
        {
            query.SourceTable = MellariaInfo_Table;
            lastQueryTime = DateTime.UtcNow;
            // Throttles refreshes. A call 3 seconds after the last update queries the stored
            // values, while a call after 7 seconds first polls all stations.
            if ((DateTime.UtcNow - lastUpdateTime).TotalSeconds > 5)
            {
                UpdateMellariaInfo();
            }
            var result = BaseQuery.GetQueryResult<MellariaInfoModel>(query);

            // Blocks the calling thread until the query task finishes, then returns its result
            // synchronously.
            result.Wait();

            return result.Result;
        }

        /// <summary>
        /// Smdc管理表格显示
        /// </summary>
        public CommonQueryPage GetMellariaManagementQueryPage()
        {
            var page = CommonQueryPage.CreatePage<MellariaInfoQueryModel, MellariaInfoModel>();
            page.PageConfig.PageTitle = "Smdc管理";
            page.PageConfig.CanAddNew = true;
            page.PageConfig.CanDelete = true;
            page.PageConfig.CanEdit = true;
            return page;
        }

        /// <summary>
        /// Returns whatever CommonHelper's add or edit call returns. If that call throws, it
        /// returns an ExecuteResult carrying the exception message.
        /// </summary>
        public object MellariaInfoHandler(MellariaInfoModel model)
        {
            try
            {
                if (model.RemotePort == 0)
                {
                    model.RemotePort = 3389;
                }
                if (string.IsNullOrEmpty(model.ID) || model.ID.Equals("0"))
                {//新增
                    return CommonHelper.AddSmdeInfo(model);
                }
                else//编辑
                {
                    return CommonHelper.EditSmdeInfo(model);
                }
            }
            catch (Exception ex)
            {
                return new ExecuteResult()
                {
                    IsSucceed = false,
                    ErrorMessage = ex.Message
                };
            }
        }
        /// <summary>
        /// 删除SMDC信息
        /// </summary>
        public RpcResponse<bool> DelMellariaInfo(MellariaInfoModel model)
        {
            var response = new RpcResponse<bool>();
            response.IsSucceed = true;
            try
            {
                // Deletes every row whose ID equals the model's ID. The response reports success
                // unless Delete throws.
                DAL.Delete<MellariaInfoModel>(t => t.ID == model.ID);
            }
            catch (Exception ex)
            {
                response.IsSucceed = false;
                response.Message = ex.Message;
            }
            return response;
        }

        public void UpdateMellariaInfo()
        {
            // Loads every station. A null result ends the refresh without touching lastUpdateTime.
            var manageds = DAL.GetData<MellariaInfoModel>();

            if (manageds == null)
            {
                return;
            }

            var tasks = new List<Task>();

            foreach (var item in manageds)
            {
                try
                {
                    var url = string.Format("http://{0}:{1}/dataService/webapi/Tag/ReadTags", item.IP, item.Port);

                    // Each foreach iteration has its own item variable, so each task updates only
                    // its own station.
                    var task = Task.Factory.StartNew(() =>
                    {
                        var client = new WebApiHelper(url);
                        client.Timeout = 2000;

                        var tags1 = tags.ToArray();

                        // The POST body is a list whose single element is the tag-name array. The
                        // reply values are read back in that array's order.
                        var param = new List<object>();
                        param.Add(tags1);

                        var rs = client.POST<List<object>>(param);
                        try
                        {
                        if (rs.IsSucceed)
                        {
                            var vals = rs.Data;

                            item.RunStatus = "运行中";
                            // Index positions match the tags list above; an exception while
                            // parsing marks this station as not running.
                            item.ProjectName = vals[0].ToString();
                            item.MachineName = vals[1].ToString();
                            item.StartTime = DateTime.Parse(vals[2].ToString());
                            var runTime = TimeSpan.FromSeconds(int.Parse(vals[3].ToString()));
                            item.RunningTime = $"{runTime.Days}天{runTime.Hours}小时{runTime.Minutes}分{runTime.Seconds}秒";
                            item.IOCount = int.Parse(vals[4].ToString());
                            item.TagCount = int.Parse(vals[5].ToString());
                            item.DeviceCount = int.Parse(vals[6].ToString());
                            item.CPULoad = Math.Round(decimal.Parse(vals[7].ToString()), 2);
                            item.ServiceMemory = Math.Round(decimal.Parse(vals[8].ToString()), 2);
                            item.OSVersion = vals[9].ToString();
                            item.SN = vals[10].ToString();
                            item.AuthorizationStatus = vals[11]?.ToString();
                            item.Version = vals[12]?.ToString();
                            item.ProductType = vals[13]?.ToString();
                            item.UpdateTime = DateTime.Now;
                        }
                        else
                        {
                            item.RunStatus = "未运行";
                        }
                        }
                        catch (Exception ex)
                        {
                            // Any parse failure, such as a short reply or unparsable text, marks
                            // only this station "未运行" and stamps UpdateTime. The other stations
                            // are unaffected.
                            Log.Error($"更新SMDC信息失败：{ex.Message}");
                            item.RunStatus = "未运行";
                            item.UpdateTime = DateTime.Now;
                        }

                        return item;
                    });

                    tasks.Add(task);
                }
                catch (Exception ex)
                {
                    // This outer catch covers building the URL and starting the task, not
                    // exceptions raised inside the task.
                    Log.Error($"更新SMDC信息失败：{ex.Message}");
                    item.RunStatus = "未运行";
                    item.UpdateTime = DateTime.Now;
                }
            }

            // Waits for every station's task so that the Update below writes the results of all
            // requests.
            Task.WaitAll(tasks.ToArray());

            lastUpdateTime = DateTime.UtcNow;

            // Writes only the listed status columns. IP, Port, RemotePort, UserName and PassWord
            // are never overwritten by a refresh.
            DAL.Update(manageds, t => new
            {
                t.RunStatus,
                t.ProjectName,
                t.MachineName,
                t.StartTime,
                t.RunningTime,
                t.IOCount,
                t.TagCount,
                t.DeviceCount,
                t.CPULoad ,
                 t.ServiceMemory,
                 t.OSVersion,
                 t.SN,
                 t.AuthorizationStatus,
                 t.Version,
                 t.ProductType,
                t.UpdateTime
            });
        }

        public string DownLoadRemoteRdp(MellariaInfoModel model)
        {
            var content=MstscHelper.GenerateRdpContent(model.IP, model.RemotePort, model.UserName, model.PassWord);
            // The RDP text is returned as Base64 of its UTF-8 bytes, so the caller decodes it back
            // to the file content.
            return Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(content));
        }
    }
}
