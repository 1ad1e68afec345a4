/*
 * Models the device level between a channel and its groups and creates the protocol-specific
 * device subclass for a driver type. FactoryProduct maps each DriverType to one subclass, then
 * sets the shared name, parent and an empty group map. Clone copies a device and re-clones each
 * group under the copy. CloneWithNewParent first rebuilds the channel, driver and box above it.
 * GetBox and GetFullName climb three MyParent links, so the device must sit under a channel, a
 * driver and a box in that order.
 */
using IxbeVex.Utils;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace IxbeVex
{
    public class MyDevice : MyObject
    {

        /// <summary>
        /// Untyped slot hidden from property grids; none of the methods here read or write it.
        /// </summary>
        [Browsable(false)]
        public object stateMachine;

        /// <summary>
        /// Groups keyed by group name; FactoryProduct and Clone each assign a fresh empty
        /// dictionary.
        /// </summary>
        [Browsable(false)]
        public ConcurrentDictionary<string, MyGroup> GroupList { get; set; }
        /// <summary>
        /// name defaults to null, so a caller that omits it gets a device with a null Name, and
        /// adding that device to a DeviceList by Name would throw ArgumentNullException.
        /// </summary>
        public static MyDevice FactoryProduct(DriverType driverType, MyObject parent, string name = null)
        {
            MyDevice device = null;
            // The same DriverType feeds MyDriver.ChannelType. For example, ModbusRtu gives a
            // MyDeviceModbusRtu under a MyChannelCom, while ModbusRtu_OverTcp gives a
            // MyDeviceModbusRtuOverTcp under a MyChannelNet.
            switch (driverType)
            {
                case DriverType.DdeClient:
                    device = new MyDeviceDdeClient();
                    break;
                case DriverType.OpcDaClient:
                    device = new MyDeviceOpcDaClient();
                    break;
                case DriverType.OpcUaClient:
                    device = new MyDeviceOpcUaClient();
                    break;

                case DriverType.ModbusTcp:
                    device = new MyDeviceModbusTcp();
                    break;
                case DriverType.ModbusRtu:
                    device = new MyDeviceModbusRtu();
                    break;


                case DriverType.ModbusRtu_OverTcp:
                    device = new MyDeviceModbusRtuOverTcp();
                    break;
                case DriverType.ModbusAscii:
                    device = new MyDeviceModbusAscii();
                    break;


                case DriverType.ModbusAscii_OverTcp:
                    device = new MyDeviceModbusAsciiOverTcp();
                    break;
                case DriverType.PLC_Siemens_S7NET:
                    device = new MyDevicePLCSiemensS7Net();
                    break;
                case DriverType.PLC_Siemens_S7NET200:
                    device = new MyDevicePLCSiemensS7Net200();
                    break;
                case DriverType.PLC_Siemens_S7NET200Smart:
                    device = new MyDevicePLCSiemensS7Net200Smart();
                    break;
                case DriverType.PLC_AB_CIP:
                    device = new MyDevicePLCABCIP();
                    break;

                case DriverType.PLC_Omron_FinsTcp:
                    device = new MyDevicePLCOmronFinsTcp();
                    break;
                case DriverType.PLC_Omron_FinsUdp:
                    device = new MyDevicePLCOmronFinsUdp();
                    break;
                case DriverType.PLC_Inovance_Net:
                    device = new MyDevicePLCInovanceNet();
                    break;
                case DriverType.PLC_Inovance_Serial:
                    device = new MyDevicePLCInovenceSerial();
                    break;
                case DriverType.PLC_Inovance_Serial_OverTcp:
                    device = new MyDevicePLCInovenceSerialOverTcp();
                    break;
                case DriverType.PLC_XinJE_Net:
                    device = new MyDevicePLCXinJENet();
                    break;
                case DriverType.PLC_XinJE_Serial:
                    device = new MyDevicePLCXinJESerial();
                    break;
                case DriverType.PLC_XinJE_Serial_OverTcp:
                    device = new MyDevicePLCXinJESerialOverTcp();
                    break;

                case DriverType.PLC_Delta_Net:
                    device = new MyDevicePLCDeltaNet();
                    break;
                case DriverType.PLC_Delta_Serial:
                    device = new MyDevicePLCDeltaSerial();
                    break;
                case DriverType.PLC_Delta_Serial_OverTcp:
                    device = new MyDevicePLCDeltaSerialOverTcp();
                    break;
                case DriverType.PLC_Beckhoff_Ads:
                    device = new MyDevicePLCBeckhoffAds();
                    break;
                case DriverType.PLC_GE_SRTP:
                    device = new MyDevicePLCGESRTP();
                    break;
                case DriverType.PLC_Toyota_ToyoPuc:
                    device = new MyDevicePLCToyotaToyoPuc();
                    break;
                case DriverType.PLC_Omron_HostLink_Serial:
                    device = new MyDevicePLCOmronHostLink();
                    break;
                case DriverType.PLC_Omron_HostLink_Serial_OverTcp:
                    device = new MyDevicePLCOmronHostLinkOverTcp();
                    break;
                case DriverType.PLC_MegMeet_Net:
                    device = new MyDevicePLCMegMeetNet();
                    break;
                case DriverType.PLC_MegMeet_Serial:
                    device = new MyDevicePLCMegMeetSerial();
                    break;
                case DriverType.PLC_MegMeet_Serial_OverTcp:
                    device = new MyDevicePLCMegMeetSerialOverTcp();
                    break;
                case DriverType.PLC_Invt_Net:
                    device = new MyDevicePLCInvtNet();
                    break;
                case DriverType.PLC_Invt_Serial:
                    device = new MyDevicePLCInvtSerial();
                    break;

                case DriverType.PLC_WeCon_Net:
                    device = new MyDevicePLCWeConNet();
                    break;
                case DriverType.PLC_WeCon_Serial:
                    device = new MyDevicePLCWeConSerial();
                    break;
                case DriverType.PLC_Vigor_Serial:
                    device = new MyDevicePLCVigorSerial();
                    break;
                case DriverType.PLC_Vigor_Serial_OverTcp:
                    device = new MyDevicePLCVigorSerialOverTcp();
                    break;

                case DriverType.PLC_Fuji_SPH_NET:
                    device = new MyDevicePLCFujiSPHNet();
                    break;
                case DriverType.PLC_Fuji_SPB_Serial:
                    device = new MyDevicePLCFujiSPBSerial();
                    break;
                case DriverType.PLC_Fuji_SPB_Serial_OverTcp:
                    device = new MyDevicePLCFujiSPBSerialOverTcp();
                    break;
                case DriverType.PLC_Fatek_Serial:
                    device = new MyDevicePLCFatekSerial();
                    break;
                case DriverType.PLC_Fatek_Serial_OverTcp:
                    device = new MyDevicePLCFatekSerialOverTcp();
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Tcp:
                    device = new MyDevicePLCYaskawaMemobusTcp();
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Udp:
                    device = new MyDevicePLCYaskawaMemobusUdp();
                    break;
                case DriverType.PLC_Yokogawa_Link_Tcp:
                    device = new MyDevicePLCYokogawaLinkTcp();
                    break;
                case DriverType.PLC_Keyence_MC3E_Binary_Tcp:
                    device = new MyDevicePLCKeyenceMC3EBinaryTcp();
                    break;
                case DriverType.PLC_Keyence_MC3E_Ascii_Tcp:
                    device = new MyDevicePLCKeyenceMC3EAsciiTcp();
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial:
                    device = new MyDevicePLCKeyenceNanoAsciiSerial();
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial_OverTcp:
                    device = new MyDevicePLCKeyenceNanoAsciiSerialOverTcp();
                    break;

                case DriverType.PLC_Panasonic_MC3E_Binary_Tcp:
                    device = new MyDevicePLCPanasonicMC3EBinaryTcp();
                    break;

                case DriverType.PLC_Panasonic_Mewtocol_Serial:
                    device = new MyDevicePLCPanasonicMewtocolSerial();
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial_OverTcp:
                    device = new MyDevicePLCPanasonicMewtocolSerialOverTcp();
                    break;

                case DriverType.PLC_Melsec_MC_Binary_Tcp:
                    device = new MyDevicePLCMelsecMCBinaryTcp();
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Udp:
                    device = new MyDevicePLCMelsecMCBinaryUdp();
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Tcp:
                    device = new MyDevicePLCMelsecMCAsciiTcp();
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Udp:
                    device = new MyDevicePLCMelsecMCAsciiUdp();
                    break;
                case DriverType.PLC_Melsec_A1E_Binary_Tcp:
                    device = new MyDevicePLCMelsecA1EBinaryTcp();
                    break;
                case DriverType.PLC_Melsec_A1E_Ascii_Tcp:
                    device = new MyDevicePLCMelsecA1EAsciiTcp();
                    break;
                case DriverType.PLC_Melsec_A3C_Serial:
                    device = new MyDevicePLCMelsecA3CSerial();
                    break;
                case DriverType.PLC_Melsec_A3C_Serial_OverTcp:
                    device = new MyDevicePLCMelsecA3CSerialOverTcp();
                    break;
                case DriverType.PLC_Melsec_FX_Serial:
                    device = new MyDevicePLCMelsecFXSerial();
                    break;
                case DriverType.PLC_Melsec_FX_Serial_OverTcp:
                    device = new MyDevicePLCMelsecFXSerialOverTcp();
                    break;

                default:
                    MyLogger.Error("unknown drivertype");
                    break;

            }



            // The shared set-up runs after the switch, so a new case only needs to construct its
            // subclass.
            device.Name = name;
            device.MyParent = parent;
            device.GroupList = new ConcurrentDictionary<string, MyGroup>();

            return device;
        }

        public MyDevice Clone(MyObject newParent)
        {
            // The copy's parent and group map are replaced next, and each group is cloned with the
            // copy as its parent, so the new subtree links back to the new device rather than the
            // original.
            var newMyDevice = (MyDevice)DeepCopy.DeepCopyWithReflect(this);
            newMyDevice.MyParent = newParent;

            newMyDevice.GroupList = new ConcurrentDictionary<string, MyGroup>();
            //下层group

            foreach (var device1 in this.GroupList.Values)
            {


                var device2 = (device1.Clone(newMyDevice)) as MyGroup;
                // Keyed by the clone's Name; TryAdd drops a duplicate name without error.
                newMyDevice.GroupList.TryAdd(device2.Name, device2);
            }
            return newMyDevice;
        }
        public MyDevice CloneWithNewParent()
        {
            var oldChannel = this.MyParent as MyChannel;
            MyChannel newChannel = null;

            // A parent that is not a MyChannelNet is taken as a MyChannelCom. The network branch
            // copies Name and Adapter, and the serial branch copies Name and Com; any other parent
            // type makes chCom null, and the initializer throws.
            if (this.MyParent is MyChannelNet)
            {
                var chNet = this.MyParent as MyChannelNet;
                newChannel = new MyChannelNet() { Name = chNet.Name, Adapter = chNet.Adapter };

                oldChannel = chNet;
            }
            else
            {
                var chCom = this.MyParent as MyChannelCom;
                newChannel = new MyChannelCom() { Name = chCom.Name, Com = chCom.Com };

                oldChannel = chCom;


            }


            // Requires the chain channel, driver, box. The rebuilt driver and box copy only the
            // listed properties, and none of the new channel, driver or box has its child
            // dictionary assigned, so nothing above the clone lists it.
            var oldDriver = oldChannel.MyParent as MyDriver;

            var newDriver = new MyDriver() { Name = oldDriver.Name, Brand = oldDriver.Brand, DriverType = oldDriver.DriverType };


            var oldBox = oldDriver.MyParent as MyBox;
            var newBox = new MyBox() { Name = oldBox.Name, IP = oldBox.IP, FileName = oldBox.FileName };
            // Parents are linked bottom-up before cloning, so the cloned device's GetBox and
            // GetFullName resolve through the new chain.
            newChannel.MyParent = newDriver;
            newDriver.MyParent = newBox;

            var cloned = (MyDevice)Clone(newChannel);

            return cloned;
        }
        public override MyBox GetBox()
        {
            MyBox box = null;

            // Null if the third link up is not a box; a missing link lower down throws instead.
            if (this.MyParent.MyParent.MyParent is MyBox)
            {
                box = (MyBox)this.MyParent.MyParent.MyParent;
            }
            return box;

        }
        public string GetFullName()
        {
            // Example: box "B1", driver "Drv", channel "Ch" and device "Dev" give "B1.Drv.Ch.Dev".
            string fullName = $"{this.MyParent.MyParent.MyParent.Name}.{this.MyParent.MyParent.Name}.{this.MyParent.Name}.{this.Name}";
            return fullName;
        }




        /// <summary>
        /// Returns null for an unknown name, since TryGetValue leaves the out value null on a miss;
        /// a null name throws ArgumentNullException.
        /// </summary>
        public MyGroup GetGroup(string groupName)
        {
            MyGroup group = null;


            // 尝试从你的ConcurrentDictionary中获取一个 MyGroup 对象  
            bool success = this.GroupList.TryGetValue(groupName, out group);


            if (!success)
            {

                group = null;



            }

            return group;

        }


        /// <summary>
        /// 返回设备地址示例
        /// </summary>
        /// <returns></returns>
        public virtual DeviceAddressExample[] GetDeviceAddressExamples()
        {
            // Array.Empty returns a shared zero-length instance, so the base result allocates
            // nothing; subclasses that override this return their own examples.
            DeviceAddressExample[] list = Array.Empty<DeviceAddressExample>();
            return list;
        }



    }
}
