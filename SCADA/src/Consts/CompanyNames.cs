/*
 * Holds vendor display names, mostly a Chinese name with the English one in parentheses, plus a
 * rank table for ordering vendors in lists.
 */
using System.Collections.Generic;

namespace SCADA.Consts
{
    public static class CompanyNames
    {
        /// <summary>
        /// Each value is the display text itself and also the key used in CompanySortDic.
        /// </summary>
        public const string Modicon = "莫迪康(Modicon)";
        public const string Mitsubishi = "三菱电机(Mitsubishi)";
        public const string Siemens = "西门子(Siemens)";
        public const string Omron = "欧姆龙(Omron)";
        public const string Keyence = "基恩士(Keyence)";
        public const string Panasonic = "松下(Panasonic)";
        public const string Idec = "和泉(IDEC)";
        public const string Yaskawa = "安川电机(Yaskawa)";
        public const string Delta = "台达(Delta)";
        public const string Fatek = "永宏(FATEK)";
        public const string XinJie = "信捷(XINJIE)";
        public const string Inovance = "汇川(Inovance)";
        public const string Atlas = "阿特拉斯(Atlas)";
        public const string AB = "罗克韦尔(AllenBradley)";
        public const string Koyo = "光洋(Koyo)";
        public const string YingZhan = "上海英展";
        public const string OPC = "OPC";
        public const string ScanReader = "扫码枪(BarcodeScanner)";
        public const string Fanuc = "发那科(Fanuc)";
        public const string KuKa = "库卡(Kuka)";
        public const string Kawasaki = "库卡(Kawasaki)";
        public const string StateGrid = "国家电网";
        public const string ABB = "ABB";
        public const string Others = "Others";

        /// <summary>
        /// Lower ranks sort first, and Others is 100 so it comes last. KuKa, Kawasaki, StateGrid
        /// and ABB have no entry, so an indexer lookup of them throws; use TryGetValue with a
        /// fallback rank.
        /// </summary>
        public static Dictionary<string, int> CompanySortDic { get; set; } = new Dictionary<string, int>
        {
            {Mitsubishi,1},
            {Siemens,2},
            {Omron,3},
            {Keyence,4},
            {Panasonic,5},
            {Delta,6},
            {Fatek,7},
            {XinJie,8},
            {Inovance,9},
            {Modicon,10},
            {Idec,11},
            {Yaskawa,12},
            {AB,13},
            {Koyo,14},
            {YingZhan,15},
            { OPC,16},
            { Atlas,17},
            { ScanReader,18},
            { Fanuc ,19},
            { Others ,100},
        };

    }
}
