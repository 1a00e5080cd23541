/*
 * Discovers the machine's network adapters, serial ports and installed printers, and caches the
 * lists in static fields. Network data comes from NetworkInterface joined with each adapter's
 * Connection key in the Windows registry, whose PnpInstanceID prefix and MediaSubType classify the
 * card. GetNetworkCards builds the NetworkCard records that the IP and MAC filters then select
 * from. The cached properties fill their field on first read and keep it until a Refresh method
 * reassigns it. Serial ports come from a WMI query and printers from PrinterSettings; off Windows,
 * the network and COM lookups return empty collections.
 */
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System;
using System.Management;
using System.Linq;
using System.Drawing.Printing;
using System.Text.RegularExpressions;

namespace SCADA.CommonLib.Helper
{
    public class SystemHelper
    {
        private static IList<string> _physicsNetworkIp;

        private static IList<string> _physicsNetworkIpWithoutUsb;

        private static Dictionary<string, string> _comPorts;

        private static IList<string> _pirnters;

        /// <summary>
        /// Computed on first read only; the list does not follow adapter changes until
        /// RefreshNetWorkCard runs.
        /// </summary>
        public static IList<string> PhysicsNetworkIp => _physicsNetworkIp ?? (_physicsNetworkIp =
                                                            GetPhysicsNetworkCardIP());

        /// <summary>
        /// Calls with includeUsbCard false and onlyPhysics true, which selects PCI cards only, so a
        /// USB Ethernet adapter never appears here.
        /// </summary>
        public static IList<string> PhysicsNetworkIpWithoutUsb => _physicsNetworkIpWithoutUsb ?? (
                                                                      _physicsNetworkIpWithoutUsb =
                                                                          GetPhysicsNetworkCardIP(false));

        public static Dictionary<string, string> ComPorts => _comPorts ?? (_comPorts = GetComPort());

        public static IList<string> Printers => _pirnters ?? (_pirnters = GetPrinter());


        /// <summary>
        /// Rebuilds both IP caches, so the adapters are enumerated and the registry is read twice.
        /// </summary>
        public static void RefreshNetWorkCard()
        {
            _physicsNetworkIp = GetPhysicsNetworkCardIP();
            _physicsNetworkIpWithoutUsb = GetPhysicsNetworkCardIP(false);
        }

        public static void RefreshComPort()
        {
            _comPorts = GetComPort();
        }

        public static void RefreshPrinter()
        {
            _pirnters = GetPrinter();
        }


        /// <summary>
        /// Returns the NetworkInterface objects themselves rather than NetworkCard records. An
        /// adapter is kept only if its PnpInstanceID is longer than three characters, it passes the
        /// PCI/USB filter and it has at least one IPv4 address. Unlike GetNetworkCards, this
        /// applies no sorting.
        /// </summary>
        public static List<NetworkInterface> GetNetworkCard(bool includeUsbCard = true, bool onlyPhysics = true)
        {
            List<NetworkInterface> cNetCardList = new List<NetworkInterface>();
            NetworkInterface[] nicArr = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in nicArr)
            { 
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    
                    // The key sits under the network adapter device class GUID; adapters with no
                    // Connection subkey there open as null and are skipped.
                    string path = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(path, false);
                    if (rk != null)
                    {
                        string rk_PnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();     // 判断是否真实网卡
                        int rk_MediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));     // 判断是否WIFI 01为有线 02为无线
                        if (rk_PnpInstanceID.Length > 3)
                        {
                            // With onlyPhysics false, any adapter whose ID is long enough passes.
                            // Otherwise the ID must start with PCI, or with USB when
                            // includeUsbCard is true.
                            if (!onlyPhysics 
                                || (rk_PnpInstanceID.Substring(0, 3) == "PCI") 
                                || (includeUsbCard && (rk_PnpInstanceID.Substring(0, 3) == "USB")))
                            {
                                foreach (UnicastIPAddressInformation ipadd in adapter.GetIPProperties().UnicastAddresses)
                                {
                                    if (ipadd.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        // An adapter with several IPv4 addresses reaches this
                                        // point once per address; the Id check adds it only once.
                                        if (!cNetCardList.Any(t => t.Id == adapter.Id))
                                        {
                                            cNetCardList.Add(adapter);
                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return cNetCardList;
        }


        /// <summary>
        /// 获取物理网卡ip
        /// </summary>
        public static IList<string> GetPhysicsNetworkCardIP(bool includeUsbCard = true, bool onlyPhysics = true)
        {
            // The USB flag is set only for non-PCI IDs, so IsPhysicsNetworkCard holds for PCI
            // cards alone. This branch returns PCI and USB cards; the one at onlyPhysics without
            // USB returns PCI cards only.
            if (onlyPhysics)
            {
                if (includeUsbCard)
                {
                    return GetNetworkCards().Where(t => t.IsPhysicsNetworkCard || t.IsUsbCard).Select(t => t.IP).ToList();
                }
            }

            if (!onlyPhysics)
            {
                if (includeUsbCard)
                {
                    // Returns every classified card, including Bluetooth and virtual ones.
                    return GetNetworkCards().Select(t => t.IP).ToList();
                }
            }

            if (onlyPhysics && !includeUsbCard)
            {
                return GetNetworkCards().Where(t => t.IsPhysicsNetworkCard == onlyPhysics && t.IsUsbCard == includeUsbCard).Select(t => t.IP).ToList();
            }

            // Reached only when onlyPhysics and includeUsbCard are both false: every card except
            // USB ones, so Bluetooth and virtual cards stay in.
            return GetNetworkCards().Where(t => !t.IsUsbCard).Select(t => t.IP).ToList();
        }

        /// <summary>
        /// Builds one NetworkCard per adapter that has a registry Connection key and either a
        /// PnpInstanceID longer than three characters or MediaSubType 1, then sorts them. Only
        /// Type, IP and Mac are filled; Name, Desc and IsConnected stay unset.
        /// </summary>
        public static IList<NetworkCard> GetNetworkCards()
        {
            List<NetworkCard> cNetCardList = new List<NetworkCard>();
            NetworkInterface[] nicArr = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in nicArr)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    string path = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(path, false);
                    if (rk != null)
                    {
                        string rk_PnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();     // 判断是否真实网卡
                        string rk_Name = rk.GetValue("Name", "").ToString();
                        int rk_MediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));     // 判断是否WIFI 01为有线 02为无线
                        NetworCardType networCardType = NetworCardType.None;

                        // An adapter with a short or empty ID still enters this block when
                        // MediaSubType is 1; it then falls to the else branch and is marked
                        // virtual.
                        if (rk_PnpInstanceID.Length > 3 || rk_MediaSubType == 1)
                        {
                            // Exactly one of these four prefix branches runs, so every card
                            // entering this block gets one source flag.
                            if (rk_PnpInstanceID.StartsWith("PCI"))
                            {
                                networCardType |= NetworCardType.PhysicsNetworkCard;
                            }

                            else if (rk_PnpInstanceID.StartsWith("USB"))
                            {
                                networCardType |= NetworCardType.UsbNetworkCard;
                            }
                            else if (rk_PnpInstanceID.StartsWith("BTH"))
                            {
                                networCardType |= NetworCardType.BluetoothNetworkCard;
                            }
                            else
                            {
                                networCardType |= NetworCardType.VirtualNetworkCard;
                            }

                            // MediaSubType adds a second flag on top of the source flag. A value
                            // of 1 also sets VirtualNetworkCard, so a PCI card with subtype 1
                            // carries both PhysicsNetworkCard and VirtualNetworkCard. A value of 2
                            // adds Wifi.
                            if (rk_MediaSubType == 1)
                            {
                                networCardType |= NetworCardType.VirtualNetworkCard;
                            }
                            else if (rk_MediaSubType == 2)
                            {
                                networCardType |= NetworCardType.Wifi;
                            }
                        }
                        if (networCardType > 0)
                        {
                            UnicastIPAddressInformationCollection pools = adapter.GetIPProperties().UnicastAddresses;
                            var networkCard = new NetworkCard()
                            {
                                Type = networCardType,
                                IP = "127.0.0.1"
                            };
                            foreach (UnicastIPAddressInformation ipadd in pools)
                            {
                                if (ipadd.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    networkCard.IP = ipadd.Address.ToString();
                                }
                            }

                            var macArr = new List<string>();
                            // PhysicalAddress.ToString gives hex without separators, e.g.
                            // 001A2B3C4D5E, which the loop cuts into pairs and joins as
                            // 00:1A:2B:3C:4D:5E. An adapter with no physical address yields an
                            // empty Mac.
                            string macaddress = adapter.GetPhysicalAddress().ToString();
                            for (int i = 0; i < macaddress.Length; i = i + 2)
                            {
                                macArr.Add(macaddress.Substring(i, 2));
                            }

                            networkCard.Mac = string.Join(":", macArr);

                            cNetCardList.Add(networkCard);
                        }
                    }
                }
            }

            // Sort keys are 1 for wired PCI, 10 for PCI Wi-Fi and 100 for everything else. OrderBy
            // is stable, so equal keys keep enumeration order, and the first element is a wired
            // PCI card whenever one exists.
            cNetCardList = cNetCardList
                .OrderBy(t => !t.Type.HasFlag(NetworCardType.PhysicsNetworkCard) ? 100 : !t.Type.HasFlag(NetworCardType.Wifi) ? 1 : 10)
                .ToList();
            return cNetCardList;
        }

        /// <summary>
        /// Uses the same four-way selection as GetPhysicsNetworkCardIP but returns Mac strings.
        /// With both flags false it returns the MAC of every non-USB card.
        /// </summary>
        public static IList<string> GetNetworkCardMac(bool includeUsbCard = true, bool onlyPhysics = true)
        {
            if (onlyPhysics)
            {
                if (includeUsbCard)
                {
                    return GetNetworkCards().Where(t => t.IsPhysicsNetworkCard || t.IsUsbCard).Select(t => t.Mac).ToList();
                }
            }

            if (!onlyPhysics)
            {
                if (includeUsbCard)
                {
                    return GetNetworkCards().Select(t => t.Mac).ToList();
                }
            }

            if (onlyPhysics && !includeUsbCard)
            {
                return GetNetworkCards().Where(t => t.IsPhysicsNetworkCard == onlyPhysics && t.IsUsbCard == includeUsbCard).Select(t => t.Mac).ToList();
            }

            return GetNetworkCards().Where(t => !t.IsUsbCard).Select(t => t.Mac).ToList();
        }
        /// <summary>
        /// Maps each WMI Plug and Play device name containing COM to the port name extracted from
        /// it. For example, the key "USB Serial Device (COM3)" gets the value COM3.
        /// </summary>
        public static Dictionary<string, string> GetComPort()
        {
            var res = new Dictionary<string, string>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where Name like '%(COM%'"))
                {
                    foreach (var hardInfo in searcher.Get())
                    {
                        if (hardInfo.Properties["Name"].Value != null)
                        {
                            if (hardInfo.Properties["Name"].Value.ToString().Contains("COM"))
                            {
                                var com = hardInfo.Properties["Name"].Value.ToString();
                                // \b needs a non-word character before COM, so the parenthesis in
                                // (COM3) qualifies. \d* also lets a bare COM match, and names with
                                // no match are dropped.
                                Match match = Regex.Match(com, @"\bCOM\d*\b");
                                if (!string.IsNullOrEmpty(match.Value))
                                {
                                    // Dictionary.Add throws ArgumentException if two devices
                                    // report the same Name.
                                    res.Add(com, match.Value);
                                }
                            }
                        }
                    }

                    searcher.Dispose();
                }
            }

            return res;
        }



        /// <summary>
        /// Copies the PrinterSettings.InstalledPrinters names into a list in the order the
        /// collection yields them; no platform check is made here.
        /// </summary>
        public static IList<string> GetPrinter()
        {
            var list = new List<string>();
            foreach (string fPrinterName in PrinterSettings.InstalledPrinters)
            {
                list.Add(fPrinterName);
            }

            return list;
        }
    }

    /// <summary>
    /// Record filled by GetNetworkCards; Type is a flag set that the two computed properties below
    /// read.
    /// </summary>
    public class NetworkCard
    {
        public string Name { get; set; }
        public string Mac { get; set; }
        public string IP { get; set; }

        public NetworCardType Type { get; set; }


        public string Desc { get; set; }

        public bool IsConnected { get; set; }

        public bool IsUsbCard => Type.HasFlag(NetworCardType.UsbNetworkCard);
        /// <summary>
        /// Excludes any card that also has the USB flag, whereas the sort in GetNetworkCards tests
        /// the PCI flag directly.
        /// </summary>
        public bool IsPhysicsNetworkCard => Type.HasFlag(NetworCardType.PhysicsNetworkCard) && !Type.HasFlag(NetworCardType.UsbNetworkCard);
    }
}
