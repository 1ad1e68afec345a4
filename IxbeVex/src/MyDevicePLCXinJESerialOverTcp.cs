/*
 * Describes a networked XinJE-series PLC. The auto-properties hold IP, port, station, series, two
 * flags and byte order, and carry the attributes a property grid uses to group and label them.
 * GetDeviceAddressExamples returns a fixed table of address samples. The static
 * GetPlcTypeFromString parses a name into InovanceSeries and logs and falls back on failure. The
 * class stores values without checking them, so any setting can change at any time without
 * affecting the others.
 */
using HslCommunication.Core;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.XINJE;
using System;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// Derives from MyDevice and overrides its address-example method. PlcType starts as
    /// default(XinJESeries), both flags start false, and the other properties start at their
    /// initializers.
    /// </summary>
    public class MyDevicePLCXinJESerialOverTcp : MyDevice
    {
        /// <summary>
        /// All properties share the "设备参数" category, so a property grid lists them together.
        /// DisplayName gives the label used there.
        /// </summary>
        [Category("设备参数"), DisplayName("PlcType")]
        public XinJESeries PlcType { get; set; }
        /// <summary>
        /// Only stored here; no member of this class reads it. A property grid shows the
        /// Description text as help for the flag.
        /// </summary>
        [Category("设备参数"), DisplayName("AddressStartWithZero")]
        [Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; }

        /// <summary>
        /// 字符串是否按照字来反转
        /// </summary>
        [Category("设备参数"), DisplayName("IsStringReverse")]
        [Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; }

        /// <summary>
        /// IP 地址
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.189";

        /// <summary>
        /// 端口号
        /// </summary>
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;

        /// <summary>
        /// 站号
        /// </summary>
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 1;

        /// <summary>
        /// 数据高低位转换
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public DataFormat DataFormat { get; set; } = DataFormat.CDAB;


        /// <summary>
        /// Builds a new array and new row objects on each call, so a caller that edits the result
        /// does not alter later calls.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            // The samples split into two sections. Each section is opened by a Header row that
            // names the series it covers and leaves the other fields empty or false. In every
            // other row exactly one of bool_read and bool_write is true: relays, coils, timers and
            // counters use bool_read, and registers use bool_write. T100 and C100 appear once for
            // the bit and once for the value. Each section ends with the "s=2;" sample, whose
            // remark says a station number can be set per address.
            return new DeviceAddressExample[] {
                new DeviceAddressExample("XC1/XC2/XC3/XC5/XCM/XCC","", bool_read:false,bool_write:false,"",Header:true),
                new DeviceAddressExample("M100", "内部继电器", bool_read: true,bool_write:false,"M0-M7999 M8000-M8511"),
                new DeviceAddressExample("S100", "流程继电器", bool_read: true,bool_write:false,"S0-S1023"),
                new DeviceAddressExample("T100", "定时器", bool_read: true,bool_write:false,"T0-T618" + "  bool读写"),
                new DeviceAddressExample("C100", "计数器", bool_read: true,bool_write:false, "C0-C634" + "  bool读写"),
                new DeviceAddressExample("X10.7", "输入线圈", bool_read: true,bool_write:false, "X0-X1037 或者X0.0-X103.7, 八进制"),
                new DeviceAddressExample("Y10.7", "输出线圈", bool_read: true,bool_write:false, "Y0-Y1037 或者Y0.0-Y103.7, 八进制"),
                new DeviceAddressExample("D100", "数据寄存器", bool_read: false,bool_write:true, "D0-D8511"),
                new DeviceAddressExample("F100", "Flash寄存器",bool_read: false,bool_write:true, "F0-F5000" + ";" + "F8000-F8511"),
                new DeviceAddressExample("E100", "扩展内部寄存器",bool_read: false,bool_write:true, "E0-E36863"),
                new DeviceAddressExample("T100", "定时器值",bool_read: false,bool_write:true, "T0-T618"),
                new DeviceAddressExample("C100", "计数器值",bool_read: false,bool_write:true, "C0-C634"),
                new DeviceAddressExample("s=2;D100", "数据寄存器",bool_read: false,bool_write:true, "地址支持额外指定站号信息"),

                new DeviceAddressExample("XD/XL","", bool_read:false,bool_write:false,"",Header:true),
                new DeviceAddressExample("M100", "内部继电器", bool_read: true, bool_write:false,"M0-M7999"),
                new DeviceAddressExample("X10.7", "输入线圈", bool_read: true, bool_write:false,"8进制地址，也可以带小数点表示，范围 X0-X77(本体),X10000-X11177"),
                new DeviceAddressExample("Y10.7", "输出线圈", bool_read: true, bool_write:false,"8进制地址，也可以带小数点表示，Y0-Y77(本体),Y10000-Y11177"),
                new DeviceAddressExample("S100", "流程继电器", bool_read: true, bool_write:false,"范围: S0~S1023"),
                new DeviceAddressExample("SM100", "特殊继电器", bool_read: true, bool_write:false,"范围: SM0~SM2047"),
                new DeviceAddressExample("T100", "定时器", bool_read: true, bool_write:false,"范围: T0~T575"),
                new DeviceAddressExample("C100", "计数器", bool_read: true, bool_write:false,"范围: C0~C575"),
                new DeviceAddressExample("ET100", "精确定时器", bool_read: true, bool_write:false,"范围: ET0~ET31"),
                new DeviceAddressExample("SEM100", "顺序功能块专用指令", bool_read: true, bool_write:false,"范围: SEM0~SEM31"),
                new DeviceAddressExample("HM100", "内部继电器", bool_read: true, bool_write:false,"范围: HM0~HM959"),
                new DeviceAddressExample("HT100", "定时器", bool_read: true, bool_write:false,"范围: HT0~HT95"),
                new DeviceAddressExample("HC100", "计数器", bool_read: true, bool_write:false,"范围: HC0~HC95"),
                new DeviceAddressExample("HSC100", "高速计数器", bool_read: true, bool_write:false,"范围: HSC0~HSC31"),
                new DeviceAddressExample("D100", "数据寄存器", bool_read: false, bool_write:true,"一般范围: D0~D7999"),
                new DeviceAddressExample("ID0", "本体/扩展模块/扩展BD/扩展ED", bool_read: false, bool_write:true,"ID0~ID99（本体）" + "ID10X00(X为0 ~ 9表示10个模块)"),
                new DeviceAddressExample("QD0", "本体/扩展模块/扩展BD/扩展ED", bool_read: false,bool_write:true,"QD0~QD99（本体）" + "QD10X00(X为0 ~ 9表示10个模块)"),
                new DeviceAddressExample("SD0", "特殊寄存器", bool_read: false,bool_write:true,"一般范围: SD0~SD2047"),
                new DeviceAddressExample("TD0", "定时器当前值", bool_read: false,bool_write:true,"一般范围: TD0~TD575"),
                new DeviceAddressExample("CD0", "计数器当前值", bool_read: false,bool_write:true,"一般范围: CD0~CD575"),
                new DeviceAddressExample("ETD0", "精确定时器当前值", bool_read: false,bool_write:true,"一般范围: ETD0~ETD31"),
                new DeviceAddressExample("HD0", "数据寄存器", bool_read:false,bool_write:true,"一般范围: HD0~HD999"),
                new DeviceAddressExample("HSD0", "特殊用寄存器", bool_read:false,bool_write:true,"一般范围: HSD0~HSD499"),
                new DeviceAddressExample("HTD0", "定时器当前值", bool_read:false,bool_write:true,"一般范围: HTD0~HTD95"),
                new DeviceAddressExample("HCD0", "计数器当前值", bool_read:false,bool_write:true,"一般范围: HCD0~HCD95"),
                new DeviceAddressExample("HSCD0", "高速计数器当前值", bool_read:false,bool_write:true,"一般范围: HSCD0~HSCD31"),
                new DeviceAddressExample("FD0", "FlashROM寄存器", bool_read:false,bool_write:true,"一般范围: FD0~FD5119"),
                new DeviceAddressExample("SFD0", "特殊用FlashROM寄存器", bool_read:false,bool_write:true,"一般范围: SFD0~SFD1999"),
                new DeviceAddressExample("FSD0", "特殊保密寄存器", bool_read:false,bool_write:true,"一般范围: FSD0~FSD47"),
                new DeviceAddressExample("s=2;D100", "数据寄存器", bool_read:false, bool_write:true, "地址支持额外指定站号信息"),
            };
        }

        /// <summary>
        /// Converts a name into an InovanceSeries value. Exceptions from the parse are caught, so
        /// none reach the caller.
        /// </summary>
        public static InovanceSeries GetPlcTypeFromString(string type) {
            // Only the parse is inside the try, so the inner return is taken only on success.
            try {
                // ignoreCase is true, so any letter case of a member name matches. A numeric
                // string is also accepted and cast even when no member has that value.
                return (InovanceSeries)Enum.Parse(typeof(InovanceSeries), type, true);
            } catch (Exception ex) {
                // Null input gives ArgumentNullException, and empty, blank or unknown text gives
                // ArgumentException. In both cases only the message is logged before falling
                // through.
                MyLogger.Error(ex.Message);
            }
            // Reached only after a failed parse, so the caller cannot tell this AM from a
            // successful parse of "AM".
            return InovanceSeries.AM;
        }
    }
}
