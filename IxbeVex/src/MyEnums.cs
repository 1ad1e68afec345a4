/*
 * Defines the enumerations shared by configuration and runtime code: point data types, driver and
 * channel kinds, notification and forwarding-service kinds, alarm message kinds, send methods and
 * statuses, and state-machine states. Most members take values from 0 in declaration order.
 * SendMethod and SendStatus start at 1 instead.
 */
namespace IxbeVex
{
    /// <summary>
    /// 点位数据类型。名称按原样写入 box 文件，加载时不区分大小写解析。
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Values run from Bool = 0 to String = 11 in declaration order. Reordering the members
        /// changes every numeric value after the moved one.
        /// </summary>
        Bool, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float32, Double64, String
    }

    /// <summary>
    /// 驱动类型，与 MyDevice.FactoryProduct、MyBox.LoadDevice/SaveDevice 的分支一一对应。
    /// </summary>
    public enum DriverType
    {
        /// <summary>
        /// DdeClient is 0 and each later member is one higher. A default-initialised DriverType
        /// field therefore reads as DdeClient.
        /// </summary>
        DdeClient, OpcDaClient, OpcUaClient,
        ModbusTcp, ModbusRtu, ModbusRtu_OverTcp, ModbusAscii, ModbusAscii_OverTcp,
        PLC_Siemens_S7NET, PLC_Siemens_S7NET200, PLC_Siemens_S7NET200Smart, PLC_AB_CIP,
        PLC_Omron_FinsTcp, PLC_Omron_FinsUdp,
        PLC_Inovance_Net, PLC_Inovance_Serial, PLC_Inovance_Serial_OverTcp,
        PLC_XinJE_Net, PLC_XinJE_Serial, PLC_XinJE_Serial_OverTcp,
        PLC_Delta_Net, PLC_Delta_Serial, PLC_Delta_Serial_OverTcp,
        PLC_Beckhoff_Ads, PLC_GE_SRTP, PLC_Toyota_ToyoPuc,
        PLC_Omron_HostLink_Serial, PLC_Omron_HostLink_Serial_OverTcp,
        PLC_MegMeet_Net, PLC_MegMeet_Serial, PLC_MegMeet_Serial_OverTcp,
        PLC_Invt_Net, PLC_Invt_Serial,
        PLC_WeCon_Net, PLC_WeCon_Serial,
        PLC_Vigor_Serial, PLC_Vigor_Serial_OverTcp,
        PLC_Fuji_SPH_NET, PLC_Fuji_SPB_Serial, PLC_Fuji_SPB_Serial_OverTcp,
        PLC_Fatek_Serial, PLC_Fatek_Serial_OverTcp,
        PLC_Yaskawa_Memobus_Tcp, PLC_Yaskawa_Memobus_Udp, PLC_Yokogawa_Link_Tcp,
        PLC_Keyence_MC3E_Binary_Tcp, PLC_Keyence_MC3E_Ascii_Tcp,
        PLC_Keyence_Nano_Ascii_Serial, PLC_Keyence_Nano_Ascii_Serial_OverTcp,
        PLC_Panasonic_MC3E_Binary_Tcp, PLC_Panasonic_Mewtocol_Serial, PLC_Panasonic_Mewtocol_Serial_OverTcp,
        PLC_Melsec_MC_Binary_Tcp, PLC_Melsec_MC_Binary_Udp, PLC_Melsec_MC_Ascii_Tcp, PLC_Melsec_MC_Ascii_Udp,
        PLC_Melsec_A1E_Binary_Tcp, PLC_Melsec_A1E_Ascii_Tcp,
        PLC_Melsec_A3C_Serial, PLC_Melsec_A3C_Serial_OverTcp,
        PLC_Melsec_FX_Serial, PLC_Melsec_FX_Serial_OverTcp,
    }

    /// <summary>
    /// 通道类型：串口或网络
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Com is 0, so an unset ChannelType field means serial.
        /// </summary>
        Com, Net
    }

    /// <summary>
    /// 通知方式
    /// </summary>
    public enum NotifyType
    {
        /// <summary>
        /// NotifyType and SendMethod list their channels in different orders, so casting one to the
        /// other mismatches them. For example, NotifyType.Email is 1, while SendMethod 1 is WeChat.
        /// </summary>
        Modem, Email, Wechat, WeCom, SP, Bot, Speech
    }

    /// <summary>
    /// 转发服务类型
    /// </summary>
    public enum ServerType
    {
        ModbusTcpServer, MQTTClient
    }

    /// <summary>
    /// 报警消息 / 恢复消息
    /// </summary>
    public enum AlmMsgType
    {
        /// <summary>
        /// Alm is 0 and Rst is 1.
        /// </summary>
        Alm, Rst
    }

    /// <summary>
    /// 发送方式，与用户和目标的 EnableXxx 开关对应。0 留作历史查询的“不过滤”。
    /// </summary>
    public enum SendMethod
    {
        /// <summary>
        /// Values go WeChat 1, WeCom 2, SMS 3, CALL 4, Speech 5, Bot 6, Email 7, SP 8.
        /// </summary>
        WeChat = 1, WeCom, SMS, CALL, Speech, Bot, Email, SP
    }

    /// <summary>
    /// 消息发送状态。0 留作历史查询的“不过滤”。
    /// </summary>
    public enum SendStatus
    {
        /// <summary>
        /// Values go NotSend 1, SEND_WAITING 2, SEND_DEQUEUED 3, SEND_SUCCESS 4, SEND_FAILED 5.
        /// </summary>
        NotSend = 1, SEND_WAITING, SEND_DEQUEUED, SEND_SUCCESS, SEND_FAILED
    }

    /// <summary>
    /// 状态机连接状态，各状态机各用其中一组名称
    /// </summary>
    public enum ENUM_STATUS_CONN
    {
        /// <summary>
        /// CONNECT is 0, so a default-initialised field starts as CONNECT. The values run up to
        /// ERROR = 14.
        /// </summary>
        CONNECT, CONNECTED, DISCONNECT, DISCONNECTED, RECONNECT,
        ENUM_STATUS_CONN_CONNECT, ENUM_STATUS_CONN_CONNECTING, ENUM_STATUS_CONN_DISCONNECTED,
        ENUM_STATUS_CONN_DISCONNECTING, ENUM_STATUS_CONN_RECONNECT,
        WORK, INIT, OFF, OFFLINE, ERROR
    }

    /// <summary>
    /// 状态机子状态。READ_POLL 为 0：Modbus 转发状态机从不设置子状态，靠默认值轮询。
    /// </summary>
    public enum ENUM_SUBSTATUS_CONN
    {
        /// <summary>
        /// WORK here is 2 and has no relation to ENUM_STATUS_CONN.WORK, which is 10.
        /// </summary>
        READ_POLL, NORMAL_WORK, WORK, ENUM_SUBSTATUS_CONN_WORKING
    }
}
