/*
 * Adds, deletes and updates MellariaInfoModel rows through the shared BaseDB. Adding first checks
 * that no stored row has the same IP and Port, and throws when that check or the insert fails.
 * Deleting catches its errors into the returned ExecuteResult instead of throwing.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using System;

namespace SCADA_DAQ.Plugin.MellariaManagement.Helper
{
    internal static class CommonHelper
    {
        private static BaseDB DAL = Env.DAL as BaseDB;
        public static ExecuteResult AddSmdeInfo(MellariaInfoModel model)
        {
            // Clearing ID keeps a key set by the caller out of the insert.
            model.ID = null;
            model.IsNewItem=false;
            if (!UniqueValited(model, out var msg))
            {
                throw new Exception(msg);

            }
            var result = DAL.Insert<MellariaInfoModel>(model, null, null, "ID");
            if (!result.IsSucceed)
            {
                throw new Exception("SMDC信息添加失败：" + result.ErrorMessage?.ToString());

            }
            return result;

        }

        /// <summary>
        /// Returns false with a message when MELLARIA_Info already holds a row whose IP and Port
        /// both equal the model's; a row matching only one of them is not a duplicate.
        /// </summary>
        private static bool UniqueValited(MellariaInfoModel model, out string msg)
        {
            var result = DAL.CreateTable("ID", "MELLARIA_Info").Exist<MellariaInfoModel>(t => t.IP == model.IP && t.Port == model.Port);
            if (result)
            {
                msg = "该SMDC信息已存在";
                return false;
            }
            msg = "";
            return true;
        }

        public static ExecuteResult DelSmdeInfo(MellariaInfoModel model)
        {
            ExecuteResult result = new ExecuteResult() { IsSucceed = true };
            try
            {
                // Deletes by ID only; no other field of the model is used.
                DAL.Delete<MellariaInfoModel>(t => t.ID == model.ID);
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        public static ExecuteResult EditSmdeInfo(MellariaInfoModel model)
        {
            return DAL.Update<MellariaInfoModel>(model, null, "ID");
        }
    }
}
