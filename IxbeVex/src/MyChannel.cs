/*
 * Models the channel level of a box, driver, channel, device tree and adds helpers that list the
 * host's serial ports and network interfaces. FactoryProduct picks the serial or network subclass
 * from the parent driver's ChannelType and starts an empty device map. Clone copies the channel
 * and rebuilds that map by cloning each device against the copy. CloneWithNewParent first builds a
 * fresh driver and box, so the copy has a parent chain of its own. GetBox and GetFullName walk
 * MyParent upward, so they need the channel to sit under a driver that sits under a box.
 */
using IxbeVex.Utils;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO.Ports;

namespace IxbeVex
{
    public class MyChannel : MyObject
    {

        /// <summary>
        /// Untyped slot hidden from property grids; none of the methods here read or write it.
        /// </summary>
        [Browsable(false)]
        public object stateMachine;

        /// <summary>
        /// Devices keyed by device name. FactoryProduct and Clone each assign a new empty
        /// dictionary before anything is added.
        /// </summary>
        [Browsable(false)]
        public ConcurrentDictionary<string, MyDevice> DeviceList { get; set; }

        public static MyChannel FactoryProduct(MyObject parent, string name)
        {
            MyChannel channel = null;

            // A parent that is not a MyDriver yields null here, and the else branch then falls
            // back to a network channel.
            var channeltype = (parent as MyDriver)?.ChannelType;

            if (channeltype != null)
            {
                // Example: a driver with DriverType ModbusRtu reports ChannelType.Com and gets a
                // MyChannelCom; ModbusTcp reports Net and lands in default.
                switch (channeltype.Value)
                {
                    case ChannelType.Com:
                        channel = new MyChannelCom();
                        break;
                    default:
                        channel = new MyChannelNet();
                        break;
                }
            }else
            {
                channel = new MyChannelNet();
            }


            // The base fields are set after the subclass is chosen, so both branches share this
            // set-up.
            channel.Name = name;
            channel.MyParent = parent;
            channel.DeviceList = new ConcurrentDictionary<string, MyDevice>();
            return channel;
        }



        public MyChannel Clone(MyObject newParent)
        {
            // The copy's parent and device map are overwritten next, so each device below is
            // cloned against the new channel and links back to it, not to the original.
            var newMyChannel = (MyChannel)DeepCopy.DeepCopyWithReflect(this);
            newMyChannel.MyParent = newParent;
            //下层device
            newMyChannel.DeviceList = new ConcurrentDictionary<string, MyDevice>();
            foreach (var deca in this.DeviceList.Values)
            {
                var deca2 = deca.Clone(newMyChannel);
                // Keyed by the cloned device's Name; if two clones report the same name, TryAdd
                // keeps the first and drops the rest without error.
                newMyChannel.DeviceList.TryAdd(deca2.Name, deca2);
            }
            return newMyChannel;
        }

        public MyChannel CloneWithNewParent()
        {
            // Requires the channel to sit under a MyDriver that sits under a MyBox; otherwise the
            // property reads below throw NullReferenceException.
            var oldDriver = this.MyParent as MyDriver;


            // Only name, brand and driver type are carried over, and the new driver's ChannelList
            // is not assigned, so the clone links up to its new parents but is reached only
            // through the return value.
            var newDriver = new MyDriver() { Name = oldDriver.Name, Brand = oldDriver.Brand, DriverType = oldDriver.DriverType };


            var oldBox = oldDriver.MyParent as MyBox;
            var newBox = new MyBox() { Name = oldBox.Name, IP = oldBox.IP, FileName = oldBox.FileName };

            newDriver.MyParent = newBox;

            var cloned = Clone(newDriver);
           

            return cloned;
        }
        public override MyBox GetBox()
        {
            MyBox box = null;

            // Returns null when the grandparent is not a box; a channel with no parent throws here
            // instead.
            if (this.MyParent.MyParent is MyBox)
            {
                box = (MyBox)this.MyParent.MyParent;
            }
            return box;

        }
        public string GetFullName()
        {
            // Example: box "B1", driver "Drv" and channel "Ch" give "B1.Drv.Ch".
            string fullName = $"{this.MyParent.MyParent.Name}.{this.MyParent.Name}.{this.Name}";
            return fullName;
        }

        public static List<string> BrowserCom()
        {
            // When the platform reports no ports, the list stays empty, so callers get an empty
            // list, never null.
            string[] stringpors = SerialPort.GetPortNames();
            List<string> stringlist = new List<string>();
            if (stringpors.Length == 0)
            {
            }
            else
            {
                foreach (string str in stringpors)
                {
                    stringlist.Add(str);
                }
            }


            return stringlist;
        }


        /// <summary>
        /// Takes a snapshot of every network interface on the host; interfaces without IPv4
        /// addresses still appear, with an empty IPList.
        /// </summary>
        public static List<MyInterFace> BrowserAdapter()
        {
            List<MyInterFace> list = new List<MyInterFace>();

            NetworkInterface[] ifaceList = NetworkInterface.GetAllNetworkInterfaces();

            if (ifaceList.Length == 0)
            {
            }
            else
            {
                foreach (NetworkInterface item in ifaceList)
                {
                    MyInterFace e = new MyInterFace();

                    e.Name = item.Name;
                    e.Description = item.Description;
                    e.NetworkInterfaceType = item.NetworkInterfaceType.ToString();
                    // PhysicalAddress.ToString renders the hardware address as hex digits without
                    // separators.
                    e.Mac = item.GetPhysicalAddress().ToString();
                    e.OperationalStatus = item.OperationalStatus.ToString();
                    e.Name = item.Name;


                    e.IPList = new List<string>();
                    foreach (UnicastIPAddressInformation ipInfo in item.GetIPProperties().UnicastAddresses)
                    {


                        // Only IPv4 entries are kept; IPv6 unicast addresses are skipped.
                        if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            e.IPList.Add(ipInfo.Address.ToString());
                        }
                    }
                    list.Add(e);
                }
            }




            return list;


        }

        /// <summary>
        /// Returns null for an unknown name, since TryGetValue leaves the out value null on a miss;
        /// a null name makes the dictionary throw ArgumentNullException.
        /// </summary>
        public MyDevice GetDevice(string deviceName)
        {
            MyDevice device = null;


            // 尝试从你的ConcurrentDictionary中获取一个 MyDevice 对象  
            bool success = this.DeviceList.TryGetValue(deviceName, out device);


            if (!success)
            {

                device = null;



            }

            return device;

        }


        public MyDriver GetDriver()
        {
            // Null when the parent is not a MyDriver, which FactoryProduct allows for other
            // parents.
            return this.MyParent as MyDriver;
        }
    }




    /// <summary>
    /// Plain record filled by BrowserAdapter; the enum values are stored as their names through
    /// ToString.
    /// </summary>
    public class MyInterFace
    {
        public string Name;
        public string Description;
        public string NetworkInterfaceType;
        public string Mac;
        public string OperationalStatus;
        public List<string> IPList;
    }

}
