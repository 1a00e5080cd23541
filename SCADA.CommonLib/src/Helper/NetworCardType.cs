using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SCADA.CommonLib.Helper
{
    /// <summary>  
    /// 网卡类型  
    /// </summary>  
    [Flags]
    public enum NetworCardType
    {
        /// <summary>  
        /// 未知  
        /// </summary>  
        None = 0,
        /// <summary>  
        /// 物理网卡  
        /// </summary>  
        PhysicsNetworkCard = 0x1,
        /// <summary>  
        /// 虚拟网卡  
        /// </summary>  
        VirtualNetworkCard = 0x2,
        /// <summary>  
        /// USB网卡/外置  
        /// </summary>  
        UsbNetworkCard = 0x4,
        /// <summary>  
        /// 蓝牙网络  
        /// </summary>  
        BluetoothNetworkCard = 0x8,
        /// <summary>  
        /// 宽带连接  
        /// </summary>  
        CableNetwork = 0x10,
        /// <summary>  
        /// WIFI无线网络  
        /// </summary>  
        Wifi = 0x20
    }
}
