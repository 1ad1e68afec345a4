/*
 * Holds the one setting an OPC UA client device adds, the server endpoint URI, which defaults to
 * the local machine on port 4840.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// OPC UA客户端设备参数：服务器地址
    /// </summary>
    public class MyDeviceOpcUaClient : MyDevice
    {
        [Category("设备参数"), DisplayName("服务器地址"), Description("OPC UA服务器地址")]
        public string Uri { get; set; } = "opc.tcp://127.0.0.1:4840";
    }
}
