/*
 * Gives device drivers a shared base that turns register names into register areas, groups the
 * registers wanted into contiguous read packages, and copies each package's raw read results into
 * the RegInfo objects callers hold. OnBeforeScan builds ListenRanges and a per-area address index
 * from the listened registers. OnScan then reads ListenRanges package by package through the
 * abstract ReadNReg, counts failures, marks registers Bad and toggles a heartbeat register.
 * ListenRanges is assigned only in OnBeforeScan, so OnBeforeScan must run before OnScan. On the
 * write side, text or values are turned into per-register values using the annotation's scale,
 * offset, view type and byte order.
 */
using SCADA.Comm;
using SCADA.Drive.Siemens.S7Comm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SCADA.Drive
{
    [DisplayColumn("TargetDevice")]
    public abstract class BaseProtocol : RealDevcie
    {
        /// <summary>
        /// Maps each area name to every RegArea with that name. GetRegArea and GetRegAreas build it
        /// from RegAreas on their first call and never rebuild it, so areas added to RegAreas later
        /// are not seen. One name can map to several areas, such as a bit area and a word area.
        /// </summary>
        protected System.Linq.ILookup<string, RegArea> RegAreasDic;

        /// <summary>
        /// The protocol-specific read. It receives a "start~end" range string, as built by
        /// ReadNReg(string, int), and returns the read registers keyed by name. Callers treat a
        /// null result or a short one as a failed read.
        /// </summary>
        public abstract Dictionary<string, RegInfo> ReadNReg(string regNameRange);

        public int PackageCount
        {
            get
            {
                // Before OnBeforeScan has built any packages this reports 1; after that it is the
                // number of read packages.
                if (ListenRanges != null)
                    return ListenRanges.Count;
                return 1;
            }
        }

        [Obsolete]
        public void SetRegAnnotation(XElement node)
        {
            if (node != null)
            {
                foreach (var item in node.Descendants("Annotation").ToList())
                {
                    RegAnnotation annotation = new RegAnnotation()
                    {
                        RegName = item.Attribute("RegName")?.Value ?? "",
                        Annotation = item.Attribute("Annotation")?.Value ?? "",
                        Variable = item.Attribute("Variable")?.Value ?? "",
                        Scale = string.IsNullOrEmpty(item.Attribute("Scale")?.Value) ? 1 : double.Parse(item.Attribute("Scale").Value),
                        Offset = string.IsNullOrEmpty(item.Attribute("Offset")?.Value) ? 0 : double.Parse(item.Attribute("Offset").Value),
                        Unit = item.Attribute("Unit")?.Value ?? ""
                    };
                    if (!RegAnnotations.ContainsKey(annotation.RegName))
                        RegAnnotations.Add(annotation.RegName, annotation);
                    if (!VariableInfos.ContainsKey(annotation.Variable))
                        VariableInfos.Add(annotation.Variable, annotation);
                }
            }
        }

        public string RangeDesc
        {
            get
            {
                // Produces one line per area, joined with CRLF, made of the area's name followed
                // by its description.
                return string.Join("\r\n", RegAreas?.Select(t => t.AreaName + ":(" + t.AreaDescription));
            }
        }

        protected BaseProtocol() { }
        /// <summary>
        /// The integer address is stored as given in DeviceAddress.
        /// </summary>
        protected BaseProtocol(IComm commWay, int address) : this()
        {
            Comm = commWay;
            DeviceAddress = address;
        }
        protected BaseProtocol(IComm commWay, string address) : this()
        {
            Comm = commWay;
            int id;
            // If the address text is not a number, TryParse leaves id at 0. For example, "12"
            // gives DeviceAddress 12 and "abc" gives 0.
            int.TryParse(address, out id);
            DeviceAddress = id;
        }

        public override RegArea GetRegArea(string regName)
        {
            // A variable alias from VariableInfos is first swapped for the register name it
            // annotates, so aliases and real names resolve to the same area.
            if (VariableInfos.TryGetValue(regName, out var regInfo))
            {
                regName = regInfo.RegName;
            }
            string areaName = AreaParse(regName);

            if (RegAreasDic == null)
                RegAreasDic = RegAreas.ToLookup(t => t.AreaName, t => t);
            if (RegAreasDic.Contains(areaName))
            {
                // When only one area has this name it is returned whatever form the register name
                // has. For example, an area name with both a bit area and a word area falls
                // through to the dot test below.
                if (RegAreasDic[areaName].Count() == 1)//只有一个的时候不需要检查
                    return RegAreasDic[areaName].FirstOrDefault();
                RegArea area = null;
                // A name containing '.' is treated as a bit address and gets the Bit-typed area.
                // Any other name gets the first area that is not Bit-typed.
                if (regName.Contains('.'))
                    area = RegAreasDic[areaName].Where(t => t.RegDataType == RegDataType.Bit).FirstOrDefault();
                else
                    area = RegAreasDic[areaName].Where(t => t.RegDataType != RegDataType.Bit).FirstOrDefault();
                if (area != null)
                    return area;
            }
            // This exception is thrown both when the name is unknown and when no area of the
            // required Bit or non-Bit kind exists.
            throw new NullReferenceException(string.Format("{0}  {1}:{2} 指定的区域不存在,请检查设备的监听范围", GetType(), areaName, regName));
        }


        /// <summary>
        /// Unlike GetRegArea, this does not run AreaParse, so the (alias-resolved) argument must
        /// already be an area name. It returns every area sharing that name.
        /// </summary>
        internal virtual IEnumerable<RegArea> GetRegAreas(string regName)
        {
            if (VariableInfos.TryGetValue(regName, out RegAnnotation regInfo))
            {
                regName = regInfo.RegName;
            }
            if (RegAreasDic == null)
                RegAreasDic = RegAreas.ToLookup(t => t.AreaName, t => t);
            if (RegAreasDic.Contains(regName) && RegAreasDic[regName].FirstOrDefault() != null)
                return RegAreasDic[regName];
            else
                throw new NullReferenceException(string.Format("{0}  {1} 指定的区域不存在", GetType(), regName));
        }

        public virtual Dictionary<string, RegInfo> ReadMulReg(string regNames)
        {
            // RegGroupSplit breaks the combined name text into individual name or range entries,
            // and the IEnumerable overload then reads them.
            return ReadMulReg(RegGroupSplit(regNames));
        }

        private Dictionary<string, RegInfo> realScanReg { get; set; } = new Dictionary<string, RegInfo>();

        public virtual Dictionary<string, RegInfo> ReadMulReg(IEnumerable<string> regNames)
        {
            // Each entry is expanded by GetRegisters into single registers. A register named twice
            // keeps only the last RegInfo seen.
            Dictionary<string, RegInfo> regsDic = new Dictionary<string, RegInfo>();
            foreach (var item in regNames)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    foreach (var reg in GetRegisters(item))
                    {
                        regsDic[reg.Key] = reg.Value;
                    }
                }
            }
            // GetRegsRange packs the registers into as few contiguous reads as the area limits
            // allow.
            var Packs = GetRegsRange(regsDic);
            Dictionary<string, RegInfo> tmpReadReg = new Dictionary<string, RegInfo>();
            foreach (var item in Packs)
            {
                var rtnV = ReadNReg(item.StartReg, item.ReadLength);
                // A short read counts as a failure. For example, a package with ReadLength 10 that
                // gets back 8 entries marks its own Regs Bad, and the whole call returns null,
                // discarding packages already read.
                if (rtnV == null || rtnV.Count < item.ReadLength)
                {
                    item.Regs.ForEach(t => t.State = RegState.Bad);
                    return null;
                }
                UpdatePackage(item, rtnV);
            }
            // Only each package's Regs are returned. ChildRegs are updated by UpdatePackage but do
            // not appear in this dictionary.
            Packs.ForEach(t => t.Regs.ForEach(p => tmpReadReg.Add(p.RegName, p)));
            return tmpReadReg;
        }

        /// <summary>
        /// Copies one package's fresh read results into its registers, first the Regs list and then
        /// the ChildRegs list. Each register is matched to the entry for its ParentReg name in
        /// regInfos; a register whose parent is missing from the result is left unchanged. Child
        /// registers get values derived from the parent word. A register that is its own parent, or
        /// is shown as a string, takes the parent's data directly; a string may also gather several
        /// consecutive entries.
        /// </summary>
        private void UpdatePackage(ListenPackage item, Dictionary<string, RegInfo> regInfos)
        {
            List<List<RegInfo>> all_regs = new List<List<RegInfo>>();
            all_regs.Add(item.Regs);
            all_regs.Add(item.ChildRegs);
            var readTime = DateTime.Now;
            foreach (var regs in all_regs)
            {
                if (regs == null || regs.Count <= 0) continue;
                foreach (var reg in regs)
                {
                    if (regInfos.TryGetValue(reg.ParentReg.RegName, out RegInfo parentInfo))
                    {
                        // This branch handles child registers, meaning a different name from the
                        // parent and not a string view. Their value is computed from the parent's
                        // value and copied in through a temporary RegInfo, so the existing RegInfo
                        // instance is kept.
                        if (!(reg.ParentReg.RegName == reg.RegName || reg.Comment.ViewType == RegViewType.String))
                        {
                            var parentReg = parentInfo;
                            reg.ParentReg.Value = parentReg.Value;
                            if (reg.RegArea.RegDataType == RegDataType.Bit)
                            {
                                // The bit index is the address modulo the parent data type's bit
                                // count. For example, with a 16-bit parent and address 19 the
                                // shift is 3, so a parent value of 0x0008 gives 1.
                                var tmpReg = new RegInfo(reg.Protocol, reg.RegName, reg.RegArea, reg.Address) { Value = (parentReg.Value >> (reg.Address % (int)reg.RegArea.ParentRegArea.RegDataType)) & 0x1, LastUpdateTime = readTime };
                                UpdateReg(tmpReg, reg);
                            }
                            else if (reg.RegArea.RegDataType == RegDataType.Word)
                            {
                                var tmpReg = new RegInfo(reg.Protocol, reg.RegName, reg.RegArea, reg.Address) { Short = parentReg.Short, Value = parentReg.UShort, LastUpdateTime = readTime };
                                UpdateReg(tmpReg, reg);
                            }
                            else if (reg.RegArea.RegDataType == RegDataType.DoubleWord)
                            {
                                // Child types other than Bit, Word and DoubleWord fall through all
                                // three tests and are not updated.
                                var tmpReg = new RegInfo(reg.Protocol, reg.RegName, reg.RegArea, reg.Address) { Int32 = parentReg.Int32, Float = parentReg.Float, Value = parentReg.Int32, LastUpdateTime = readTime };
                                UpdateReg(tmpReg, reg);
                            }
                        }
                        else
                        {

                            RegInfo tmpRef = parentInfo;
                            if (reg.Comment.ViewType == RegViewType.String)
                            {
                                // StringLength is nullable. A null length gives 0 here, so it
                                // never passes the multi-register test and is decoded from the
                                // single parent register below.
                                int viewLen = reg.Comment.StringLength * 8 ?? 0;
                                if (viewLen > (int)reg.RegArea.AddressWidth)
                                {
                                    // Later registers of the string are found by the parent's
                                    // position in the read result's enumeration order. The result
                                    // must therefore list registers in address order for the
                                    // following entries to be the next addresses.
                                    var keys = regInfos.Values.ToList();

                                    int index = keys.IndexOf(tmpRef);
                                    //S1200为特殊字符串 特殊解析
                                    if (this is S7_1200 && reg.RegArea.AreaName == "DTL")
                                    {
                                        List<byte> bytes = new List<byte>();
                                        for (int i = 0; i < 12; i++)
                                        {
                                            // The byte positions used below refer to the
                                            // concatenation of these 12 entries' OriginalBytes.
                                            bytes.AddRange(keys[index + i].OriginalBytes);
                                        }
                                        //单独解析

                                        DateTime dateTime = new DateTime((bytes[0] << 8) + bytes[1],
                                              (int)bytes[2], (int)bytes[3], (int)bytes[5], (int)bytes[6], (int)bytes[7], (int)(BitConverter.ToUInt32(bytes.Skip(8).Reverse().ToArray(), 0) / 1000000));
                                        // The year comes from bytes 0 and 1, high byte first.
                                        // Month, day, hour, minute and second come from bytes 2,
                                        // 3, 5, 6 and 7, with byte 4 unused. Bytes 8–11 are
                                        // reversed, read as UInt32 and divided by 1,000,000 to
                                        // give the millisecond argument. Values outside DateTime's
                                        // ranges make the constructor throw.
                                        reg.StringValue = dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                        tmpRef.LastUpdateTime = readTime;
                                        UpdateReg(tmpRef, reg);
                                        continue;
                                    }

                                    // readLen is the number of characters one register holds: its
                                    // byte count, or its width divided by 16 for ASCII_16, one
                                    // character per 16-bit register. For example, StringLength 10
                                    // in a 16-bit area gives readLen 2 and readCount 5.
                                    int readLen = (int)item.RegArea.AddressWidth / 8;
                                    if (reg.Comment.StringEncoding == StringEncoding.ASCII_16)
                                    {
                                        readLen = (int)item.RegArea.AddressWidth / 16;
                                    }
                                    double readCount = Math.Ceiling(reg.Comment.StringLength.Value * 1.0 / readLen);
                                    //S1200的字符串为两字节  2字节字符串+字符串正文内容
                                    if (this is S7_1200)
                                    {
                                        // For S7_1200 the index steps past the parent entry.
                                        // readCount is then replaced by the value of the next
                                        // entry, so the number of registers copied comes from the
                                        // device data rather than the configured length.
                                        index++;
                                        readCount = keys[index].Value.Value;
                                        index++;
                                    }

                                    List<byte> buffer = new List<byte>();
                                    // The upper bound stops the loop at the end of the read result
                                    // even if readCount asks for more registers.
                                    for (int i = 0; i < Math.Min(readCount, keys.Count - index); i++)
                                    {
                                        var srcReg = keys[index + i];
                                        List<byte> tmpbytes = srcReg.OriginalBytes.ToList();
                                        if ((reg.RegArea.RegDataType == RegDataType.Word) && reg.Comment.StringEncoding == StringEncoding.ASCII_16)
                                        {
                                            // With ASCII_16 in a Word area only the low byte of
                                            // each register's value is used, one character per
                                            // register.
                                            buffer.Add((byte)(srcReg.Value & 0xFF));
                                            continue;
                                        }
                                        // The two reversals combine. In an AB area with
                                        // ByteSequence 0 the bytes are reversed once; in an AB
                                        // area where the annotation asks for a different order
                                        // they are reversed twice, which keeps the original order.
                                        // In a BA area the bytes are reversed only when the
                                        // annotation's order differs.
                                        if (reg.Comment.ByteSequence != 0 && reg.Comment.ByteSequence != (int)reg.RegArea.TowByteSeq)
                                            tmpbytes.Reverse();
                                        if (reg.RegArea.TowByteSeq == TowByteSeq.AB)
                                        {
                                            tmpbytes.Reverse();
                                            buffer.AddRange(tmpbytes);
                                        }
                                        else
                                        {
                                            buffer.AddRange(tmpbytes);
                                        }
                                    }
                                    var endecoding = reg.GetEncoding();
                                    // Decoding stops at the first zero byte, so zero padding after
                                    // the text is dropped.
                                    reg.StringValue = reg.GetEncoding().GetString(buffer.TakeWhile(t => t != 0).ToArray());
                                    tmpRef.LastUpdateTime = readTime;
                                    UpdateReg(tmpRef, reg);
                                    continue;
                                }
                            }
                            if (reg.Comment.ViewType == RegViewType.String)
                            {
                                // A string that fits in one register is decoded from the parent's
                                // full OriginalBytes, with no zero trimming.
                                reg.ASCII = tmpRef.ASCII;
                                reg.StringValue = reg.GetEncoding().GetString(tmpRef.OriginalBytes);
                            }
                            tmpRef.LastUpdateTime = readTime;
                            UpdateReg(tmpRef, reg);
                        }
                    }
                }
            }
        }

        public override Dictionary<string, RegInfo> ReadMulReg(params string[] regNames)
        {
            // This params form forwards to the IEnumerable overload.
            return ReadMulReg(regNames.ToList());
        }

        protected void UpdateReg(RegInfo src, RegInfo dts)
        {
            // The destination RegInfo is updated in place through Copy, so objects already held by
            // ListenReg or callers see the new data.
            dts.Copy(src);
        }

        /// <summary>
        /// 获取可最优化读取的地址范围
        /// </summary>
        /// <param name="regs"></param>
        /// <returns></returns>
        protected override List<ListenPackage> GetRegsRange(Dictionary<string, RegInfo> regs)
        {
            // Only IO registers that have an area are packed. They are grouped by parent area plus
            // Extend, so registers with different Extend values never share a read.
            var regsGroup = regs.Values.Where(t => t.RegArea != null && t.RegKind == RegKind.IO).ToLookup(t => new GroupKey<RegArea, object>(t.RegArea?.ParentRegArea, t.Extend));
            List<ListenPackage> ranges = new List<ListenPackage>();
            foreach (var group in regsGroup)
            {
                var regList = group.OrderBy(t => t.ParentReg.Address).ToList();
                foreach (var reg in regList)
                {
                    // lastLen is the number of parent-area registers the value occupies. Areas
                    // narrower than 8 bits keep 1. For example, a Float in a 16-bit area gives 4/2
                    // = 2, and a string of length 5 there gives (5+1)/2 = 3.
                    int lastLen = 1;
                    if ((int)reg.ParentReg.RegArea.AddressWidth >= 8)
                    {
                        int bl = (int)reg.ParentReg.RegArea.AddressWidth / 8;
                        if (reg.ParentReg.Comment.ViewType == RegViewType.String)
                        {
                            lastLen = (reg.Comment.StringLength.Value + bl - 1) / bl;
                            //S1200的字符串为两字节  2字节字符串+字符串正文内容
                            if (this is S7_1200)
                                lastLen += 2;
                        }
                        else if (reg.Comment.ViewType == RegViewType.Double || reg.Comment.ViewType == RegViewType.Long || reg.Comment.ViewType == RegViewType.ULong)
                        {
                            lastLen = 8 / bl;
                        }
                        else if (reg.Comment.ViewType == RegViewType.Float || reg.Comment.ViewType == RegViewType.Int32 || reg.Comment.ViewType == RegViewType.UInt32)
                        {
                            lastLen = 4 / bl;
                        }
                        else if (reg.Comment.ViewType == RegViewType.Short || reg.Comment.ViewType == RegViewType.UShort)
                        {
                            lastLen = 2 / bl;
                        }
                        else if (reg.Comment.ViewType == RegViewType.Default && reg.ParentReg.RegArea.AddressWidth != reg.RegArea.AddressWidth)
                        {
                            // For a Default view whose own area is wider than its parent area, the
                            // count is the width ratio; for example, a 32-bit value over 16-bit
                            // parent registers gives 2.
                            if ((int)reg.ParentReg.RegArea.AddressWidth < (int)reg.RegArea.AddressWidth)
                                lastLen = ((int)reg.RegArea.AddressWidth) / ((int)reg.ParentReg.RegArea.AddressWidth);
                            else
                                lastLen = 1;
                        }
                    }
                    int maxLength = reg.RegArea.ParentRegArea.OnceReadCnt;
                    // A register joins an existing package only if the whole span still fits in
                    // OnceReadCnt and the gap from the package's last register is at most a third
                    // of it. For example, with OnceReadCnt 120, a package at 100–130 accepts a
                    // Float at 160 (span 60 ≤ 118, gap 30 ≤ 40) but not a register at 180 (gap
                    // 50).
                    int maxSpaceLength = reg.RegArea.ParentRegArea.OnceReadCnt / 3;
                    var rangInfo = ranges.Where(t =>
                          t.RegArea.ParentRegArea == reg.RegArea.ParentRegArea
                          && ((t.Regs.First().Extend == null && reg.Extend == null) || (t.Regs.First().Extend?.Equals(reg.Extend) == true))
                          && reg.ParentReg.Address - t.Regs.First().ParentReg.Address <= maxLength - lastLen
                          && reg.ParentReg.Address - t.Regs.Last().ParentReg.Address <= maxSpaceLength
                          ).FirstOrDefault();

                    if (rangInfo == null)
                    {
                        rangInfo = new ListenPackage()
                        {
                            StartReg = reg.ParentReg.RegName,
                            RegArea = reg.RegArea.ParentRegArea,
                            ContinuousNG = 0,
                            Regs = new List<RegInfo>(),
                            ChildRegs = new List<RegInfo>()
                        };

                        ranges.Add(rangInfo);
                    }
                    // A register in the parent area itself is read directly. A child register
                    // instead makes sure its parent register is in Regs, added once per name, and
                    // is itself kept in ChildRegs for UpdatePackage to derive.
                    if (reg.RegArea.AreaName == reg.RegArea.ParentRegArea.AreaName)
                    {
                        rangInfo.Regs.Add(reg);
                    }
                    else
                    {
                        if (!rangInfo.Regs.Exists(t => t.RegName == reg.ParentReg.RegName))
                            rangInfo.Regs.Add(reg.ParentReg);
                        rangInfo.ChildRegs.Add(reg);
                    }
                    // The length is taken from the current register's lastLen, since registers
                    // arrive in ascending parent address. For example, a first address of 100, a
                    // last of 130 and lastLen 2 give ReadLength 32.
                    rangInfo.ReadLength = rangInfo.Regs.Last().ParentReg.Address + lastLen - rangInfo.Regs.First().ParentReg.Address;
                }
            }
            return ranges;
        }

        public override bool OnBeforeScan(List<string> regNames)
        {
            // Collects every requested register name and its variable alias. Listened registers
            // missing from this set are dropped further down.
            Dictionary<string, string> allRegNames = new Dictionary<string, string>();
            foreach (var item in regNames)
            {
                foreach (var reg in GetRegisters(item))
                {
                    AddVarToListenReg(reg.Key, reg.Value);
                    allRegNames[reg.Value.RegName] = reg.Value.RegName;
                    if (reg.Value.Comment.Variable != null)
                        allRegNames[reg.Value.Comment.Variable] = reg.Value.Comment.Variable;
                }
            }
            foreach (var item in VariableInfos)
            {
                // Aliases from VariableInfos whose real register is listened are added as extra
                // keys that point to the same RegInfo.
                if (!ListenReg.ContainsKey(item.Key) && ListenReg.TryGetValue(item.Value.RegName, out RegInfo reg))
                    ListenReg.Add(item.Key, reg);
            }
            // If regNames expands to no registers, nothing is removed and the existing listen set
            // stays in place.
            if (allRegNames.Count > 0)
            {
                var removeRegs = ListenReg.Where(x => !allRegNames.ContainsKey(x.Key)).ToList();
                foreach (var item in removeRegs)
                {
                    RemoveListenReg(item.Key);
                }
            }

            // Only entries whose key equals the register's own name are packed, so alias keys do
            // not cause the same register to be read twice.
            ListenRanges = GetRegsRange(ListenReg.Where(t => t.Key == t.Value.RegName).ToDictionary(t => t.Key, t => t.Value));
            OnPropertyChanged("PackageCount");
            // Builds, for each area, a map from address to RegInfo. Registers without an area are
            // skipped, and when two entries share an address the first one is kept.
            var regGroup = ListenReg.Values.ToLookup(t => t.RegArea, t => new KeyValuePair<int, RegInfo>(t.Address, t));
            ListeRegAreaGroup.Clear();
            foreach (var item in regGroup)
            {
                if (item.Key == null)
                    continue;
                var tmpDic = new Dictionary<int, RegInfo>();
                foreach (var reg in item)
                {
                    if (!tmpDic.ContainsKey(reg.Key))
                    {
                        tmpDic.Add(reg.Key, reg.Value);
                    }
                }
                ListeRegAreaGroup.Add(item.Key, tmpDic);
            }
            // heartReg is set only when the heartbeat name is found among the listened registers;
            // otherwise it keeps any earlier value.
            if (!string.IsNullOrEmpty(HeartHeatRegName) && ListenReg.TryGetValue(HeartHeatRegName, out RegInfo heart))
                heartReg = heart;
            return true;
        }

        /// <summary>
        /// Counts heartbeat toggles. Its parity chooses between ResetBit and SetBit when heartReg
        /// is null.
        /// </summary>
        private int JumpIndex { get; set; }

        private RegInfo heartReg { get; set; }

        /// <summary>
        /// UTC time of the last heartbeat toggle, compared against a 3-second interval in OnScan.
        /// </summary>
        private DateTime lastJumpHeart { get; set; } = DateTime.UtcNow;

        protected List<ListenPackage> ListenRanges { get; set; }
        /// <summary>
        /// Per-area index from address to RegInfo, rebuilt by OnBeforeScan.
        /// </summary>
        private Dictionary<RegArea, Dictionary<int, RegInfo>> ListeRegAreaGroup = new Dictionary<RegArea, Dictionary<int, RegInfo>>();


        protected override bool OnScan()
        {
            // 模拟模式不访问设备: the registers keep the values written to them.
            if (Simulated)
            {
                return true;
            }
            // Packages are read only while the communication channel reports Good; otherwise every
            // package is counted as failed below.
            if (Comm?.State == CommWayState.Good)
            {
                foreach (var package in ListenRanges)
                {
                    bool isSuccess = false;
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    package.LastScanTime = DateTime.Now;
                    try
                    {
                        if (!string.IsNullOrEmpty(package.StartReg))
                        {
                            var rtnV = ReadNReg(package.StartReg, package.ReadLength);
                            // If scanning has stopped or the channel was disposed during the read,
                            // the method returns at once and the remaining packages are skipped.
                            if (!IsBeginScan || Comm.IsDisposed) return true;
                            if (rtnV == null || rtnV.Count <= 0)
                            {
                                // ReadNGCnt stops growing at 20, while the package's own
                                // ContinuousNG keeps counting.
                                if (ReadNGCnt < 20)
                                    ReadNGCnt += 1;
                                package.ContinuousNG += 1;
                            }
                            else
                            {
                                ReadCount += 1;
                                isSuccess = true;
                                // A ReadNGCntOut of 0 is raised to 10 on the first successful
                                // read.
                                if (ReadNGCntOut == 0)
                                {
                                    ReadNGCntOut = 10;
                                }
                                package.ContinuousNG = 0;
                                ReadNGCnt = 0;
                                // This is a reference comparison, so UpdatePackage runs whenever
                                // ReadNReg returns a new dictionary instance. Only when the same
                                // instance comes back are just the timestamps refreshed.
                                if (rtnV != package.LastDataDic)
                                {
                                    UpdatePackage(package, rtnV);
                                    package.LastDataDic = rtnV;
                                }
                                else//如果一样 则更新时间
                                {
                                    var readTime = DateTime.Now;
                                    foreach (var reg in package.Regs)
                                    {
                                        reg.LastUpdateTime = readTime;
                                    }
                                    foreach (var reg in package.ChildRegs)
                                    {
                                        reg.LastUpdateTime = readTime;
                                    }
                                }
                            }
                        }
                        // Equality fires only on the failure that reaches ReadNGCntOut. For
                        // example, with 10 the tenth consecutive failure marks the package's Regs
                        // Bad, and later failures do not mark them again.
                        if (package.ContinuousNG == ReadNGCntOut)
                        {
                            package.Regs.ForEach(t => t.State = RegState.Bad);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one package is logged and marks that package's
                        // registers Bad in ListenReg, and the loop then continues with the next
                        // package.
                        ScadaExtersion.PrintDebugLine(string.Format("{0} 获取数据时发生错误,错误信息是\r\n {1}", package.PackageName, ex));
                        package.ErrorMsg = ex.ToString();
                        package.Regs.ForEach(t => { if (ListenReg.TryGetValue(t.RegName, out RegInfo reg)) reg.State = RegState.Bad; });
                    }
                    finally
                    {
                        // ScanPeriod records how long this package took in milliseconds, including
                        // failed reads.
                        watch.Stop();
                        package.ScanPeriod = (int)watch.ElapsedMilliseconds;
                    }
                    package.IsGood = isSuccess;

                    if (!IsBeginScan || Comm.IsDisposed) return true;
                    // While the connection is not Connected the loop waits PollRate between
                    // packages.
                    if (Comm.ConnectState != ConnectStates.Connected)
                    {
                        Thread.Sleep(PollRate);
                    }
                }
                // The scan counts as good only if every package read succeeded on this pass; a
                // package with an empty StartReg is never counted as good.
                var allGood = !ListenRanges.Exists(t => t.IsGood == false);
                if (allGood && !string.IsNullOrEmpty(HeartHeatRegName))
                {
                    // The heartbeat is toggled at most once every 3 seconds, and only after a
                    // fully good pass.
                    if ((DateTime.UtcNow - lastJumpHeart).TotalSeconds > 3)
                    {
                        lastJumpHeart = DateTime.UtcNow;
                        ExecuteResult<bool> result;
                        if (heartReg != null)
                        {
                            // A listened heartbeat register is flipped in place; otherwise the
                            // named bit is alternately reset and set by JumpIndex parity.
                            result = heartReg.Reverse();
                        }
                        else if (JumpIndex % 2 == 0)
                            result = ResetBit(HeartHeatRegName);
                        else
                            result = SetBit(HeartHeatRegName);
                        JumpIndex++;
                        if (!result)
                            ReadNGCnt++;

                    }
                }

                return allGood;
            }
            else
            {
                // With the channel not Good, every package's ContinuousNG rises by one, and
                // registers are marked Bad when it reaches ReadNGCntOut.
                ReadNGCnt++;
                foreach (var reg in ListenRanges)
                {
                    reg.ContinuousNG += 1;
                    if (reg.ContinuousNG == ReadNGCntOut)
                    {
                        reg.Regs.ForEach(t =>
                        {
                            if (ListenReg.TryGetValue(t.RegName, out RegInfo regs))
                            {
                                regs.State = RegState.Bad;
                            }
                        });
                    }
                    else if (reg.ContinuousNG == 0)
                    {
                        reg.Regs.ForEach(t =>
                        {
                            if (ListenReg.TryGetValue(t.RegName, out RegInfo regs))
                            {
                                regs.State = RegState.Good;
                            }
                        });
                    }
                }
            }
            // Both the disconnected path and any path that leaves the Good branch without
            // returning report a failed scan.
            return false;
        }

        /// <summary>
        /// Protocol-specific send of a built command; its reply's ErrorMsg decides the result of
        /// SendWriteCmd.
        /// </summary>
        protected abstract BaseMessage SendCmd(BaseCmd cmd);

        protected ExecuteResult<bool> SendWriteCmd(BaseCmd cmd)
        {
            // IsSucceed is always true here. ReturnValue is true when the reply has no error
            // message, and the reply text is passed on as ErrorMessage.
            var result = SendCmd(cmd);
            return new ExecuteResult<bool>()
            {
                IsSucceed = true,
                ReturnValue = string.IsNullOrEmpty(result.ErrorMsg),
                ErrorMessage = result.ErrorMsg
            };
        }

        public ExecuteResult<bool?> ReadBit(string regName)
        {
            var area = GetRegArea(regName.AreaParse());
            // Registers whose area is not bit-addressed are rejected without touching the device.
            if (area.AddressWidth != AddressWidth.AddressLayoutBit)
            {
                return new ExecuteResult<bool?>()
                {
                    IsSucceed = false,
                    ErrorMessage = area.AreaName + "区,不支持位读"
                };
            }
            var rlst = ReadReg(regName);
            // The result is true when the register reads as 1.
            return (rlst == 1);
        }

        public Task<ExecuteResult<bool?>> AsyncReadBit(string regName)
        {
            // Runs the blocking ReadBit on a task created by Task.Factory.StartNew.
            return Task.Factory.StartNew(new Func<ExecuteResult<bool?>>(() => ReadBit(regName)));
        }

        public Task<ExecuteResult<int?>> AsyncReadReg(string regName)
        {
            // Runs the blocking ReadReg on a task created by Task.Factory.StartNew.
            return Task.Factory.StartNew(new Func<ExecuteResult<int?>>(() => ReadReg(regName)));
        }

        protected BaseCmd GetBufferCmd(string cmdKey)
        {
            // Returns the cached command for the key, or null when none is stored.
            if (CmdBuffer.TryGetValue(cmdKey, out BaseCmd cmd))
                return cmd;
            return null;
        }

        public override List<object> GetWriteByte(RegInfo reg, Encoding encoding, string writeStr)
        {
            RegAnnotation _RegAnnotation = reg.Comment;
            // For Default view the scale and offset are undone before rounding. Scale below 1
            // multiplies by 1/Scale and above 1 divides; for example, Scale 0.1, Offset 0 and
            // "12.3" give 123. A Scale of exactly 1, or null, takes the text as is and ignores
            // Offset.
            if (_RegAnnotation.ViewType == RegViewType.Default)
            {
                double srcVal, sVal;
                if (_RegAnnotation.Scale < 1)
                {
                    srcVal = (double.Parse(writeStr) - _RegAnnotation.Offset.Value) * (1 / _RegAnnotation.Scale.Value);
                    sVal = srcVal;
                }
                else if (_RegAnnotation.Scale > 1)
                {
                    srcVal = (double.Parse(writeStr) - _RegAnnotation.Offset.Value) / _RegAnnotation.Scale.Value;
                    sVal = srcVal;
                }
                else
                {
                    srcVal = double.Parse(writeStr);
                    sVal = srcVal;
                }

                int val = (int)Math.Round(sVal);
                if (reg.RegArea.RegDataType == RegDataType.Bit)
                    return new List<object>() { (byte)(val == 0 ? 0 : 1) };
                if (reg.RegArea.RegDataType == RegDataType.Byte)
                    return new List<object> { (byte)val };
                // The value is kept as the 16-bit pattern of a short, so -1 becomes 65535.
                if (reg.RegArea.RegDataType == RegDataType.Word)
                    return new List<object> { BitConverter.ToUInt16(BitConverter.GetBytes((short)val), 0) };
                // The value is kept as the 32-bit pattern of an int, so negative values become
                // large unsigned numbers.
                if (reg.RegArea.RegDataType == RegDataType.DoubleWord)
                    return new List<object> { BitConverter.ToUInt32(BitConverter.GetBytes(val), 0) };
            }
            else
            {
                int bl = 1;
                if (reg.RegArea != null)
                {
                    // bl is the register width in bytes, passed to the byte-swap helpers. It stays
                    // 1 when the register has no area.
                    bl = (int)reg.RegArea.AddressWidth / 8;
                }
                double val = 0;
                // Float and Double keep fractions after undoing offset and scale; other numeric
                // types are rounded. Text that is not a number leaves val at 0.
                if (RegViewType.String != _RegAnnotation.ViewType && double.TryParse(writeStr, out double tmpV))
                {
                    if (_RegAnnotation.ViewType == RegViewType.Float || _RegAnnotation.ViewType == RegViewType.Double)
                    {
                        val = (tmpV - _RegAnnotation.Offset.Value) / _RegAnnotation.Scale.Value;
                    }
                    else
                    {
                        val = Math.Round((tmpV - _RegAnnotation.Offset.Value) / _RegAnnotation.Scale.Value);
                    }
                }

                switch (_RegAnnotation.ViewType)
                {
                    case RegViewType.Short:
                        short tmpVal = 0;
                        // Bytes are swapped only for Modbus registers whose annotation names a
                        // non-zero byte order different from the area's. The same rule repeats
                        // below with the four-byte and eight-byte orders.
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.TowByteSeq && reg.IsModbus)
                            tmpVal = BitConverter.ToInt16((BitConverter.GetBytes((short)val)).TowByteSwap(bl), 0);
                        else
                            tmpVal = (short)val;
                        return new List<object>() { tmpVal };
                    case RegViewType.UShort:
                        ushort tmpVal7 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.TowByteSeq && reg.IsModbus)
                            tmpVal7 = BitConverter.ToUInt16((BitConverter.GetBytes((UInt16)val)).TowByteSwap(bl), 0);
                        else
                            tmpVal7 = (ushort)val;
                        return new List<object>() { tmpVal7 };
                    case RegViewType.Int32:
                        int tmpVal2 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.FourByteSeq && reg.IsModbus)
                            tmpVal2 = BitConverter.ToInt32((BitConverter.GetBytes((int)val)).FourByteSwap(bl), 0);
                        else
                            tmpVal2 = (int)val;
                        return new List<object>() { tmpVal2 };
                    case RegViewType.UInt32:
                        uint tmpVal3 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int?)reg.RegArea?.FourByteSeq && reg.IsModbus)
                            tmpVal3 = BitConverter.ToUInt32((BitConverter.GetBytes((uint)val)).FourByteSwap(bl), 0);
                        else
                            tmpVal3 = (uint)val;
                        return new List<object>() { tmpVal3 };
                    case RegViewType.Float:
                        float tmpVal4 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.FourByteSeq && reg.IsModbus)
                            tmpVal4 = BitConverter.ToSingle((BitConverter.GetBytes((float)val)).FourByteSwap(bl), 0);
                        else
                            tmpVal4 = (float)val;
                        return new List<object>() { tmpVal4 };
                    case RegViewType.Long:
                        long tmpVal5 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.OCTByteSeq && reg.IsModbus)
                            tmpVal5 = BitConverter.ToInt64((BitConverter.GetBytes((Int64)val)).OCTByteSwap(bl), 0);
                        else
                            tmpVal5 = (Int64)val;
                        return new List<object>() { tmpVal5 };
                    case RegViewType.ULong:
                        ulong tmpVal6 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.OCTByteSeq && reg.IsModbus)
                            tmpVal6 = BitConverter.ToUInt64((BitConverter.GetBytes((UInt64)val)).OCTByteSwap(bl), 0);
                        else
                            tmpVal6 = (UInt64)val;
                        return new List<object>() { tmpVal6 };
                    case RegViewType.Double:
                        double tmpVal8 = 0;
                        if (_RegAnnotation.ByteSequence != 0 && _RegAnnotation.ByteSequence != (int)reg.RegArea.OCTByteSeq && reg.IsModbus)
                            tmpVal8 = BitConverter.ToDouble((BitConverter.GetBytes((double)val)).OCTByteSwap(bl), 0);
                        else
                            tmpVal8 = (double)val;
                        return new List<object> { tmpVal8 };
                    case RegViewType.String:

                        // The text is encoded, cut to StringLength bytes and copied into a
                        // zero-filled buffer. A StringLength of 1 or less uses the data type's
                        // byte count instead. The decoded result therefore carries trailing '\0'
                        // characters up to that size.
                        var tmpBytes = reg.GetEncoding().GetBytes(writeStr).Take(_RegAnnotation.StringLength.Value).ToArray();
                        var targeBytes = new Byte[_RegAnnotation.StringLength.Value <= 1 ? (int)reg.RegArea.RegDataType / 8 : _RegAnnotation.StringLength.Value];
                        Array.Copy(tmpBytes, targeBytes, tmpBytes.Length);
                        return new List<object> { reg.GetEncoding().GetString(targeBytes) };
                }
            }
            // Default-view registers of other data types fall through to this empty list.
            return new List<object>();
        }

        public Task<ExecuteResult<Dictionary<string, RegInfo>>> AsyncReadMulReg(string regNameRange)
        {
            return Task.Factory.StartNew(() =>
            {
                // ReturnValue is null when any package read fails in ReadMulReg.
                return new ExecuteResult<Dictionary<string, RegInfo>>() { ReturnValue = ReadMulReg(regNameRange) };
            });
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            // The "start~end" text for each start name and length pair is cached, so the area
            // lookup and address formatting happen only on the first request.
            var keyName = string.Format("{0}_{1}", regName, length);
            if (!RegLenRegRangeName.TryGetValue(keyName, out string regNameRange))
            {
                var areaInfo = GetRegArea(regName.AreaParse());
                // The end address is the start address plus length minus one, written in the
                // area's address format; for example, a start at 100 with length 10 ends at 109.
                regNameRange = regName + "~" + TagExtersion.IntToAddr(regName.AddrParse(areaInfo.AddressType) + length - 1, areaInfo.AddressType);
                RegLenRegRangeName.TryAdd(keyName, regNameRange);
            }
            return ReadNReg(regNameRange);
        }

        public ExecuteResult<string> ReadString(string regName, int length, Encoding encoding = null)
        {
            var dic = GetRegisters(regName);
            if (dic.Count > 0)
            {
                var frist = dic.FirstOrDefault();
                if (frist.Value.RegArea.AddressWidth == AddressWidth.AddressLayoutBit)
                {
                    return new ExecuteResult<string>()
                    {
                        IsSucceed = false,
                        ErrorMessage = regName + " 是位寄存器不支持字符串读取"
                    };
                }
                frist = dic.First();
                int bytesCount = (int)frist.Value.RegArea.RegDataType / 8;
                // The register count rounds up, so 5 characters in a 16-bit area read 3 registers.
                int length2 = (int)Math.Ceiling(length * 1.0 / bytesCount);
                var rlst = ReadNReg(regName, length2);
                List<byte> bytes = new List<byte>();
                if (rlst?.Count > 0)
                {
                    foreach (var info in rlst.Values)
                    {
                        // Only the low bytesCount bytes of each value's BitConverter bytes are
                        // kept, in machine byte order.
                        bytes.AddRange(System.BitConverter.GetBytes(info.Value.Value).Take(bytesCount));
                    }
                    if (encoding == null)
                        return Encoding.UTF8.GetString(bytes.ToArray(), 0, length);
                    return encoding.GetString(bytes.ToArray(), 0, length);
                }
                else
                {
                    return new ExecuteResult<string>()
                    {
                        IsSucceed = false,
                        ErrorMessage = regName + "读取时没有返回数据"
                    };
                }
            }
            else
            {
                return new ExecuteResult<string>()
                {
                    IsSucceed = false,
                    ErrorMessage = regName + " 寄存器地址格式不正确"
                };
            }
        }

        public ExecuteResult<bool> WriteReg(string regName, string str, Encoding encoding = null)
        {
            var dic = GetRegisters(regName);
            if (dic.Count > 0)
            {
                RegInfo reg;
                var frist = dic.FirstOrDefault();
                reg = frist.Value;
                if (reg.RegArea.AddressWidth == AddressWidth.AddressLayoutBit)
                {
                    return new ExecuteResult<bool>()
                    {
                        IsSucceed = false,
                        ErrorMessage = regName + " 是位寄存器不支持字符串写入"
                    };
                }
                // The chunk size is the register's byte count, or its width divided by 16 for
                // ASCII_16. It is applied to characters of str, so "ABCDE" in a 16-bit area
                // becomes "AB", "CD" and "E".
                int bytesCount = (int)reg.RegArea.RegDataType / 8;
                if (reg.Comment.StringEncoding == StringEncoding.ASCII_16)
                {
                    bytesCount = (int)reg.RegArea.RegDataType / 16;
                }
                List<string> tmpInt = new List<string>();
                for (int i = 0; i < str.Length; i += bytesCount)
                {
                    if (str.Length - i > bytesCount)
                        tmpInt.Add(str.Substring(i, bytesCount));
                    else
                        tmpInt.Add(str.Substring(i));
                }
                // Each chunk is turned into an int by CharToInt and written through the int-array
                // WriteReg overload.
                return WriteReg(regName, tmpInt.Select(t => t.CharToInt()).ToArray());
            }
            return new ExecuteResult<bool>()
            {
                IsSucceed = false,
                ErrorMessage = regName + " 寄存器地址格式不正确"
            };
        }

        public virtual Task<ExecuteResult<bool>> AsyncWriteObject(string regName, Encoding encoding, params object[] objs)
        {
            return Task.Factory.StartNew(() =>
            {
                // Runs WriteObject on a task created by Task.Factory.StartNew.
                return WriteObject(regName, encoding, objs);
            });
        }

        public override List<int> GetWriteByte(RegInfo firstReg, Encoding encoding, object[] objs)
        {
            encoding = encoding ?? Encoding.UTF8;
            // regLen is the number of bytes one register takes: the data type's byte count, width
            // divided by 16 for ASCII_16, and 1 for Bit areas.
            int regLen = (int)firstReg.RegArea.RegDataType / 8;
            if (firstReg.Comment.StringEncoding == StringEncoding.ASCII_16)
            {
                regLen = (int)firstReg.RegArea.RegDataType / 16;
            }
            if (firstReg.RegArea.RegDataType == RegDataType.Bit)
            {
                regLen = 1;
            }
            List<int> allBytes = new List<int>();

            foreach (var obj in objs)
            {
                // Encoded text is cut into regLen-byte chunks. Each chunk is placed in a
                // zero-padded 4-byte buffer and read as one Int32 register value.
                if (obj is string)
                {
                    string str = obj as string;
                    var bytes = encoding.GetBytes(str);
                    List<int> tmpInt2 = new List<int>();
                    for (int i = 0; i < bytes.Length; i += regLen)
                    {
                        byte[] data = new byte[4];
                        if (regLen == 2)
                        {
                            // For 2-byte registers, ByteSequence 1 keeps byte order and other
                            // non-zero values reverse it. ByteSequence 0 follows the area: BA
                            // keeps the order and any other order reverses the pair.
                            if (firstReg.Comment.ByteSequence == 0)
                            {
                                if (firstReg.RegArea.TowByteSeq == TowByteSeq.BA)
                                    Array.Copy(bytes, i, data, 0, Math.Min(regLen, bytes.Length - i));
                                else
                                {
                                    var tmp = bytes.Skip(i).Take(regLen).Reverse().ToArray();
                                    Array.Copy(tmp, 0, data, 0, tmp.Length);
                                }
                            }
                            else if (firstReg.Comment.ByteSequence == 1)
                            {
                                Array.Copy(bytes, i, data, 0, Math.Min(regLen, bytes.Length - i));
                            }
                            else
                            {
                                var tmp = bytes.Skip(i).Take(regLen).Reverse().ToArray();
                                Array.Copy(tmp, 0, data, 0, tmp.Length);
                            }
                        }
                        else//单次就要全部写入
                        {
                            Array.Copy(bytes, i, data, 0, Math.Min(regLen, bytes.Length - i));
                        }
                        tmpInt2.Add(BitConverter.ToInt32(data, 0));
                    }
                    allBytes.AddRange(tmpInt2);
                }
                else if (obj is bool)
                {
                    var val = (bool)obj;
                    // A bool becomes a single register value of 1 or 0.
                    allBytes.Add(val ? 1 : 0);
                }
                else
                {
                    byte[] bytes = new byte[0];
                    if (obj is byte)
                    {
                        byte val = (byte)obj;
                        bytes = new[] { val };
                    }
                    else if (obj is sbyte)
                    {
                        sbyte val = (sbyte)obj;
                        bytes = new[] { (Byte)val };
                    }
                    else if (obj is Int16)
                    {
                        Int16 val = (Int16)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is UInt16)
                    {
                        UInt16 val = (UInt16)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is Int32)
                    {
                        Int32 val = (Int32)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is UInt32)
                    {
                        UInt32 val = (UInt32)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is Int64)
                    {
                        Int64 val = (Int64)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is UInt64)
                    {
                        UInt64 val = (UInt64)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is float)
                    {
                        float val = (float)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is Double)
                    {
                        double val = (double)obj;
                        bytes = BitConverter.GetBytes(val);
                    }
                    else if (obj is IList list)
                    {
                        // Each list element is converted on its own through this method. The bytes
                        // array stays empty, so the loop below then adds nothing more.
                        foreach (var tobj in list)
                        {
                            allBytes.AddRange(GetWriteByte(firstReg, encoding, new object[] { tobj }));
                        }
                    }
                    else
                    {
                        // Any other type, such as decimal or char, ends the whole conversion with
                        // an exception.
                        throw new Exception(string.Format("不支持此类型数据{0}", obj.GetType()));
                    }
                    List<int> tmpInt2 = new List<int>();
                    for (int i = 0; i < bytes.Length; i += regLen)
                    {
                        // Each chunk is zero-padded to 4 bytes before being read as an Int32. For
                        // example, an Int32 in a 16-bit area yields two register values, low half
                        // first in machine byte order.
                        var data = bytes.Skip(i).Take(regLen).ToList();
                        if (regLen == 2
                            && firstReg.RegArea.ASCIITowByteSeq == TowByteSeq.BA
                            && CodeType == SCADA.CodeType.ASCII)
                        {
                            // In ASCII code mode with a BA area order for 2-byte registers, the
                            // bytes within each register are swapped.
                            data.Reverse();
                        }
                        for (int j = data.Count; j < 4; j++)
                        {
                            data.Add(0);
                        }
                        tmpInt2.Add(BitConverter.ToInt32(data.ToArray(), 0));
                    }
                    // An ABCD area puts the value's register words in reverse order, so the high
                    // half of a multi-register number comes first.
                    if (firstReg.RegArea.FourByteSeq == FourByteSeq.ABCD)
                        tmpInt2.Reverse();
                    allBytes.AddRange(tmpInt2);
                }
            }
            return allBytes;
        }

        protected virtual Dictionary<string, RegInfo> LoadRegs(RegRange regRange, RegArea regArea, BaseMessage message)
        {
            Dictionary<string, RegInfo> rtnVal = new Dictionary<string, RegInfo>();
            // A reply with an error message yields an empty dictionary rather than an exception.
            if (string.IsNullOrEmpty(message.ErrorMsg))
            {
                if (regArea.RegDataType == RegDataType.Bit)
                {
                    // Bit data starts at the 16-aligned address at or below Min. For example, Min
                    // 21 and Max 35 give ind 16, so Data[5..19] fill addresses 21–35; the loop
                    // also stops at the end of Data.
                    int ind = regRange.Min - regRange.Min % 16;
                    for (int i = regRange.Min - ind; i < Math.Min(message.Data.Count, regRange.Max - ind + 1); i++)
                    {
                        var regAddress = ind + i;
                        var info = new RegInfo(this, TagExtersion.IntToAddr(regAddress, regArea), regArea, regAddress)
                        {
                            Value = message.Data[i],
                        };
                        rtnVal.Add(info.RegName, info);
                    }
                }
                else
                {
                    // Word-type data is indexed from Min, for RangeLength entries or as many as
                    // Data holds, whichever is smaller.
                    for (int i = 0; i < Math.Min(message.Data.Count, regRange.RangeLength); i++)
                    {
                        var newRegAddress = regRange.Min + i;
                        var info = new RegInfo(this, RegNameFormat(regArea, newRegAddress), regArea, newRegAddress)
                        {
                            Value = message.Data[i],
                        };
                        // Short is filled only for data types no wider than Word. Int32 and Int64
                        // are read at the same index, so those arrays must be at least as long as
                        // the entries used.
                        if ((int)regArea.RegDataType <= (int)RegDataType.Word)
                            info.Short = message.Short[i];
                        info.Int32 = message.Int32[i];
                        info.Int64 = message.Int64[i];
                        rtnVal.Add(info.RegName, info);
                    }
                }
            }
            return rtnVal;
        }
    }
}
