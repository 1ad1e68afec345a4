/*
 * Holds the two settings a DDE client device adds to MyDevice, the server application name and the
 * topic, both starting as empty strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// DDE客户端设备参数：DDE服务器应用程序名和主题
    /// </summary>
    public class MyDeviceDdeClient : MyDevice
    {
        [Category("设备参数"), DisplayName("应用程序"), Description("DDE服务器的应用程序名，例如 Excel")]
        public string App { get; set; } = "";
        [Category("设备参数"), DisplayName("主题"), Description("DDE主题，例如 Sheet1")]
        public string Topic { get; set; } = "";
    }
}
