/*
 * Models the driver level between a box and its channels and derives the channel kind from the
 * selected driver type. FactoryProduct sets the name, the parent and an empty channel map. Clone
 * copies the driver and re-clones each channel under the copy, and each channel in turn re-clones
 * its devices, so one call copies the whole subtree below. GetBox and GetFullName read the single
 * parent link.
 */
using IxbeVex.Utils;
using System.Collections.Concurrent;
using System.Xml.Serialization;
namespace IxbeVex
{
    public class MyDriver : MyObject
    {
        public string Brand { get; set; }


        public DriverType DriverType { get; set; }  //选择驱动
        /// <summary>
        /// Always derived from DriverType. The serial types (Modbus RTU/ASCII and every *_Serial
        /// type, not *_Serial_OverTcp) give a serial channel; every other type gets a network one.
        /// </summary>
        public ChannelType ChannelType
        {
            get
            {

                switch (DriverType)
                {
                    case DriverType.ModbusRtu:
                    case DriverType.ModbusAscii:
                    case DriverType.PLC_Omron_HostLink_Serial:
                    case DriverType.PLC_Inovance_Serial:
                    case DriverType.PLC_Delta_Serial:
                    case DriverType.PLC_XinJE_Serial:
                    case DriverType.PLC_MegMeet_Serial:
                    case DriverType.PLC_Invt_Serial:
                    case DriverType.PLC_WeCon_Serial:
                    case DriverType.PLC_Vigor_Serial:
                    case DriverType.PLC_Fuji_SPB_Serial:
                    case DriverType.PLC_Fatek_Serial:
                    case DriverType.PLC_Keyence_Nano_Ascii_Serial:
                    case DriverType.PLC_Panasonic_Mewtocol_Serial:
                    case DriverType.PLC_Melsec_A3C_Serial:
                    case DriverType.PLC_Melsec_FX_Serial:
                        return ChannelType.Com;//串口
                    default:
                        return ChannelType.Net;
                }


            }
            // Assigned values are discarded, so reads always recompute from DriverType.
            set
            {

                //暂时没有实际作用
            }
        }



        /// <summary>
        /// Channels keyed by channel name; FactoryProduct and Clone each assign a fresh dictionary.
        /// </summary>
        public ConcurrentDictionary<string, MyChannel> ChannelList { get; set; }
        public static MyDriver FactoryProduct(MyObject parent, string name)
        {
            var driver = new MyDriver();

            driver.Name = name;
            driver.MyParent = parent;
            driver.ChannelList = new ConcurrentDictionary<string, MyChannel>();
            return driver;
        }
        public MyDriver Clone(MyObject newParent)
        {
            // Overwriting the parent and channel map after the reflective copy makes each child
            // channel, and through MyChannel.Clone each device, point at the new driver.
            var newMyDriver = (MyDriver)DeepCopy.DeepCopyWithReflect(this);
            newMyDriver.MyParent = newParent;

            newMyDriver.ChannelList = new ConcurrentDictionary<string, MyChannel>();
            //下层channel
            foreach (var chan1 in this.ChannelList.Values)
            {


                var chan2 = chan1.Clone(newMyDriver);
                // TryAdd drops a cloned channel whose Name is already present.
                newMyDriver.ChannelList.TryAdd(chan2.Name, chan2);
            }
            return newMyDriver;
        }
        public override MyBox GetBox()
        {
            MyBox box = null;

            if (this.MyParent is MyBox)
            {
                box = (MyBox)this.MyParent;
            }
            return box;

        }
        public string GetFullName()
        {
            // Example: box "B1" and driver "Drv" give "B1.Drv"; a null parent throws.
            string fullName = this.MyParent.Name + "." + this.Name;
            return fullName;
        }
        /// <summary>
        /// Returns null for an unknown name; a null name throws ArgumentNullException.
        /// </summary>
        public MyChannel GetChannel(string channelName)
        {
            MyChannel channel = null;


            // 尝试从你的ConcurrentDictionary中获取一个 MyChannel 对象  
            bool success = this.ChannelList.TryGetValue(channelName, out channel);


            if (!success)
            {

                channel = null;



            }

            return channel;

        }
    }
}
