using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace SCADA.SMT.NPM
{
    /// <summary>
    /// Row for the most recent reel on one feeder slot of mounting machine MCNo, keyed by the
    /// FAdd/FSAdd pair. All fields are plain auto-properties with no validation, so unset ints read
    /// as 0 and unset strings as null.
    /// </summary>
    public class MountLatestReel
    {
        /// <summary>
        /// Mounting machine management number. The same field appears in every message type in this
        /// file and identifies which machine a message belongs to.
        /// </summary>
        public int MCNo { get; set; }
        /// <summary>
        ///  1次元歩進エレメント付けBOXコード
        /// </summary>
        public string BLKCode { get; set; }
        /// <summary>
        /// 1次元歩進エレメント側付けBOXコードのシリアル番号
        /// </summary>
        public string BLKSerial { get; set; }
        /// <summary>
        /// NPMフィーダ先頭アドレス(フィーダ配置データ準拠)
        /// </summary>
        public int FAdd { get; set; }
        /// <summary>
        /// NPMフィーダサブアドレス(フィーダ配置データ準拠)
        /// </summary>
        public int FSAdd { get; set; }
        /// <summary>
        /// 装着部器具使用状態
        /// </summary>
        public int Use { get; set; }
        /// <summary>
        /// 前後部テープカッター情報
        /// </summary>
        public int PEStatus { get; set; }
        /// <summary>
        /// 前後部キャリアテープ状態
        /// </summary>
        public int PCStatus { get; set; }
        /// <summary>
        /// フィーダ残数
        /// </summary>
        public int Remain { get; set; }
        /// <summary>
        /// フィーダ初期値
        /// </summary>
        public int Init { get; set; }
        /// <summary>
        /// 部品名
        /// </summary>
        public string Parts { get; set; }
        /// <summary>
        /// ロットNO.＋部品箇所名
        /// </summary>
        public string Lot { get; set; }
        /// <summary>
        /// 部品納入メーカ
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// カスタムデータ
        /// </summary>
        public string Custom { get; set; }
        /// <summary>
        /// オペレーター名
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 部品リールID
        /// </summary>
        public string ReelID { get; set; }
    }

    /// <summary>
    /// Parts change event for one feeder slot. Date is carried as a string and is never parsed
    /// here, so its format is whatever the sender and receiver agree on.
    /// </summary>
    public class PartsEvent
    {
        #region 属性

        /// <summary>
        /// 変更日時
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 変更種類
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 装着機管理No
        /// </summary>
        public int MCNo { get; set; }

        /// <summary>
        /// NPMフィーダ先頭(フィーダ配置データ準拠)
        /// </summary>
        public int FAdd { get; set; }

        /// <summary>
        /// NPMフィーダサブアドレス(フィーダ配置データ準拠)
        /// </summary>
        public int FSAdd { get; set; }

        /// <summary>
        /// オペレーター名
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// 部品名
        /// </summary>
        public string Parts { get; set; }

        /// <summary>
        /// ロットNO.＋部品箇所名
        /// </summary>
        public string Lot { get; set; }

        /// <summary>
        /// 部品納入メーカ
        /// </summary>
        public string Vendor { get; set; }

        /// <summary>
        /// 部品リールID
        /// </summary>
        public string ReelID { get; set; }

        /// <summary>
        /// ランニングチップ数
        /// </summary>
        public int Chiplni { get; set; }

        /// <summary>
        /// フィーダ残数
        /// </summary>
        public int ChipRemain { get; set; }

        /// <summary>
        /// フィーダシリアル番号
        /// </summary>
        public string FeederSerial { get; set; }

        #endregion 属性
    }

    /// <summary>
    /// Request for production data from one machine. It carries only the request time and MCNo.
    /// </summary>
    public class ProductDataRequest
    {
        /// <summary>
        /// 要求日時
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 装着機管理No
        /// </summary>
        public int MCNo { get; set; }
    }

    /// <summary>
    /// Production data for one lane. Unlike the other messages, FAdd and FSAdd are strings here, so
    /// code copying between this type and the int-typed messages must convert them.
    /// </summary>
    public class ProductDataSend
    {
        /// <summary>
        ///  要求日時
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        ///  装着機管理No
        /// </summary>
        public int MCNo { get; set; }

        /// <summary>
        ///  LANE
        /// </summary>
        public int Lane { get; set; }
        /// <summary>
        /// 設備データファイル
        /// </summary>
        public string MjsFileName { get; set; }

        /// <summary>
        /// グループファイル名
        /// </summary>
        public string MjsGroupName { get; set; }

        /// <summary>
        /// 生産ロット名(=ファイル名)
        /// </summary>
        public string LotName { get; set; }

        /// <summary>
        ///  NPMフィーダ先頭アドレス(フィーダ配置データ準拠)
        /// </summary>
        public string FAdd { get; set; }

        /// <summary>
        ///  NPMフィーダサブアドレス(フィーダ配置データ準拠)
        /// </summary>
        public string FSAdd { get; set; }

        /// <summary>
        ///  部品名
        /// </summary>
        public string PartsName { get; set; }

        /// <summary>
        ///  ランニングチップ数
        /// </summary>
        public int Chiplni { get; set; }

        /// <summary>
        ///  フィーダ種類
        /// </summary>
        public int FdrType { get; set; }

        /// <summary>
        ///  フィーダ幅
        /// </summary>
        public int FdrWidth { get; set; }

        /// <summary>
        ///  送りピッチ
        /// </summary>
        public int FdrPitch { get; set; }
    }

    /// <summary>
    /// Production-start acknowledgement for one machine and lane.
    /// </summary>
    public class ProductionStartOK
    {
        /// <summary>
        ///  装着機管理No
        /// </summary>
        public int MCNo { get; set; }
        /// <summary>
        /// LANE
        /// </summary>
        public int Lane { get; set; }
    }

    /// <summary>
    /// Setup audit mode command. TransactionID is a string here but an int in Verification, so IDs
    /// cannot be passed between the two types without conversion.
    /// </summary>
    public class SetupAuditMode
    {
        /// <summary>
        /// トランザクションID
        /// </summary>
        public string TransactionID { get; set; }
        /// <summary>
        /// 変更日時
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 現物照合時モード情報.コマンド種類
        /// </summary>
        public int Mode { get; set; }
        /// <summary>
        /// 現物照合時モード情報.復旧要照合判定
        /// </summary>
        public int Recovery { get; set; }
        /// <summary>
        /// スロット装着条件/装着機.装着機管理No
        /// </summary>
        public int MCNo { get; set; }
        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.テーブル面（表、裏の面指定）
        /// </summary>
        public int TableSide { get; set; }
    }

    /// <summary>
    /// Reply to SetupAuditMode. It echoes the request fields and adds the feeder position
    /// FAdd/FSAdd.
    /// </summary>
    public class SetupAuditModeReply
    {
        /// <summary>
        /// トランザクションID
        /// </summary>
        public string TransactionID { get; set; }
        /// <summary>
        /// 変更日時
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 現物照合時モード情報.コマンド種類
        /// </summary>
        public int Mode { get; set; }
        /// <summary>
        /// 現物照合時モード情報.復旧要照合判定
        /// </summary>
        public int Recovery { get; set; }
        /// <summary>
        /// スロット装着条件/装着機.装着機管理No
        /// </summary>
        public int MCNo { get; set; }
        /// <summary>
        /// NPMフィーダ配置.テーブル面（表、裏の面指定）
        /// </summary>
        public int TableSide { get; set; }
        /// <summary>
        /// NPMフィーダ配置.NPMフィーダ先頭アドレス
        /// </summary>
        public int FAdd { get; set; }
        /// <summary>
        /// NPMフィーダ配置.NPMフィーダサブアドレス
        /// </summary>
        public int FSAdd { get; set; }
    }


    /// <summary>
    /// Setup-completion notice identified only by MCNo.
    /// </summary>
    public class SetupCompletion
    {
        /// <summary>
        ///  装着機管理No
        /// </summary>
        public int MCNo { get; set; }
    }

    /// <summary>
    /// Verification request for one feeder slot. TransactionID is an int here, whereas
    /// SetupAuditMode uses a string.
    /// </summary>
    public class Verification
    {
        /// <summary>
        /// トランザクションID
        /// </summary>
        public int TransactionID { get; set; }

        /// <summary>
        /// 変更日時
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 現物照合時モード情報.コマンド種類
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// 現物照合時モード情報.書き込みエリア指定
        /// </summary>
        public int WriteArea { get; set; }

        /// <summary>
        /// スロット装着条件/装着機.装着機管理No
        /// </summary>
        public int MCNo { get; set; }

        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.テーブル面（表、裏の面指定）
        /// </summary>
        public int TableSide { get; set; }

        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.先頭アドレス(FA基準)
        /// </summary>
        public int FAdd { get; set; }

        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.サブアドレス（FA基準）
        /// </summary>
        public int FSAdd { get; set; }

        /// <summary>
        /// オペレーター名
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.部品名
        /// </summary>
        public string Parts { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.ロットNo+部品箇所名
        /// </summary>
        public string Lot { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.部品納入メーカ
        /// </summary>
        public string Vendor { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.部品リールID
        /// </summary>
        public string ReelID { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.NPMフィーダShot＋ピッチ数
        /// </summary>
        public int ChipLni { get; set; }

        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.フィーダ残数
        /// </summary>
        public int ChipRemain { get; set; }
    }
    /// <summary>
    /// Reply to Verification. It echoes the slot position and adds FeederSerial and the judgement
    /// Result code.
    /// </summary>
    public class VerificationReply
    {
        /// <summary>
        /// トランザクションID
        /// </summary>
        public int TransactionID { get; set; }
        /// <summary>
        /// 変更日時
        /// </summary>
        public string Date { get; set; }
        /// <summary>
        /// 現物照合時モード情報.コマンド種類
        /// </summary>
        public int Mode { get; set; }
        /// <summary>
        /// 現物照合時モード情報.書き込みエリア指定
        /// </summary>
        public int WriteArea { get; set; }
        /// <summary>
        /// スロット装着条件/装着機.装着機管理No
        /// </summary>
        public int MCNo { get; set; }
        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.テーブル面（表、裏の面指定）
        /// </summary>
        public int TableSide { get; set; }
        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.先頭アドレス(FA基準)
        /// </summary>
        public int FAdd { get; set; }
        /// <summary>
        /// フィーダ位置情報（詳細情報はフィーダ配置データ項目参照）.サブアドレス（FA基準）
        /// </summary>
        public int FSAdd { get; set; }
        /// <summary>
        /// フィーダID情報（詳細情報はフィーダ配置データ項目参照）.フィーダシリアル番号
        /// </summary>
        public string FeederSerial { get; set; }
        /// <summary>
        /// 現物照合時結果結果コード.判定結果
        /// </summary>
        public int Result { get; set; }
    }
}
