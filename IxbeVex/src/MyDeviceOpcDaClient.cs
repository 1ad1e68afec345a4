/*
 * Holds where to reach an OPC DA server: the node, given as a computer name or IP, and the server
 * ProgID, both empty until set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// OPC DA客户端设备参数：节点和服务器ProgID
    /// </summary>
    public class MyDeviceOpcDaClient : MyDevice
    {
        [Category("设备参数"), DisplayName("节点"), Description("OPC服务器所在的计算机名或IP")]
        public string Node { get; set; } = "";
        [Category("设备参数"), DisplayName("ProgID"), Description("OPC服务器的ProgID")]
        public string ProgID { get; set; } = "";
    }
}
