/*
 * Plain data types for a device discovery exchange: a request carries only a message id and type,
 * and a response adds one device's name, serial, addresses, mask, gateway and model. Message type
 * names and the listening port sit beside them as constants.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace IxbeVex
{
    //设备信息发现协议中的设备信息
    public class DCPTypeInfo
    {
        public const string MSG_TYPE_DCPREQUEST = "DCPRequest";
        public const string MSG_TYPE_DCPRESPONSE = "DCPResponse";
        public const int PORT = 11678; //DCP监听端口

        public string DeviceName { get; set; } = string.Empty;  //设备名称
        public string DeviceSn { get; set; } = string.Empty;    //设备序列号
        public string MacAddress { get; set; } = string.Empty;    //mac地址
        public string IpAddress { get; set; } = string.Empty;    //ip地址
        public string SubnetMask { get; set; } = string.Empty;    //子网掩码
        public string Gateway { get; set; } = string.Empty;    //网关
        public BoxType BoxType { get; set; }    //设备类型

        //重写ToString方法
        public override string ToString()
        {
            // Each of the three lines ends in a newline, so the text ends with one; DeviceSn is
            // left out.
            return $"设备: {DeviceName} ({BoxType})\n" +
                $"IP: {IpAddress}, MAC: {MacAddress}\n" +
                $"子网掩码: {SubnetMask}, 网关: {Gateway}\n";
        }
    }

    //回复设备信息
    public class DCPResponse
    {
        public string MSG_ID { get; set; } = string.Empty;
        public string MSG_TYPE { get; set; } = string.Empty;
        /// <summary>
        /// Not initialized, so this stays null until set, unlike the string properties, which start
        /// empty.
        /// </summary>
        public DCPTypeInfo DCPTypeInfo { get; set; }
    }

    //请求设备信息
    public class DCPRequest
    {
        public string MSG_ID { get; set; } = string.Empty;
        public string MSG_TYPE { get; set; } = string.Empty;
    }

 
    //设备类型
    public enum BoxType
    {
        /// <summary>
        /// Explicit values keep each model's number fixed if members are reordered.
        /// </summary>
        Virtual = 0,
        PS101 = 1,
        PS102 = 2,
    }


    /// <summary>
    /// Both fields are public and stay null until assigned.
    /// </summary>
    public class IPInfo
    {
        public IPAddress iPAddress;
        public NetworkInterface ni;
    }


    public class MyAddrType
    {
        public string DisplayText { get; set; }
        public string ValueMember { get; set; }

        public object ExtraInfo { get; set; }
    }

}
