/*
 * Polls every Modbus RTU device configured on one serial channel through one shared port. BulkInit
 * converts each device's tags into word (3X/4X) and bit (0X/1X) read lists stored per device. It
 * also creates a single ModbusRtu instance on a serial pipe, which Connect later opens, so
 * BulkInit must run first. BulkReadChannel walks the devices in order and retargets that instance
 * to each device's station and word order before reading its lists. Writes and address strings are
 * dispatched by the Modbus area digit.
 */
using IxbeVex;
using HslCommunication.ModBus;
using HslCommunication.Core;
using HslCommunication;

namespace RealDriver.Modbus
{
    /// <summary>
    /// 串口读取modbus通信方式
    /// </summary>
    public class RealDriverModbusRtuBatch : RealDriverBase
    {
        /// <summary>
        /// 内部驱动
        ///</summary>
        ModbusRtu InnerDriver;

        /// <summary>
        /// 全部设备的读指令列表对
        /// </summary>
        private List<MyReadListPair> myReadListPairList;

        /// <summary>
        /// 串口配置
        /// </summary>
        private MyChannelCom myChannel;
        /// <summary>
        /// Configuration only; the port is not opened here. The list is recreated on each call, so
        /// calling BulkInit again discards the previous read plans.
        /// </summary>
        public override bool BulkInit(MyChannel channel)
        {
            myChannel = channel as MyChannelCom;
            myReadListPairList = new List<MyReadListPair>();
            foreach (var device in channel.DeviceList.Values)
            {
                //从配置中获取读取范围
                var AddrTypeDict = ModbusWord.GetAllAddrTypeDict(device);

                //将读取范围转换为读取列表
                var AllReadListByteList = ModbusWord.GetAllReadList(AddrTypeDict);

                //转换为标签列表，用于解包
                ModbusWord.FillAllReadList(AllReadListByteList, device);

                //从配置中获取读取范围
                var AddrTypeDictBit = ModbusBit.GetAllAddrTypeDict(device);

                //将读取范围转换为读取列表
                var AllReadListBitList = ModbusBit.GetAllReadList(AddrTypeDictBit);

                //转换为标签列表，用于解包
                ModbusBit.FillAllReadList(AllReadListBitList, device);

                // Storing each device beside its lists lets the poll switch the station and format
                // first and then read only that device's ranges.
                MyReadListPair myReadListPair = new MyReadListPair();
                myReadListPair.device = device;
                myReadListPair.AllReadListByteList = AllReadListByteList;
                myReadListPair.AllReadListBitList = AllReadListBitList;

                myReadListPairList.Add(myReadListPair);
            }

            //Modbus rtu模块
            ModbusRtu modbusRtu = new ModbusRtu();
            // With false, configured addresses are counted from 1, not 0.
            modbusRtu.AddressStartWithZero = false;
            modbusRtu.IsStringReverse = false;
            // This is only a starting value; each poll sets the device's own word order.
            modbusRtu.DataFormat = HslCommunication.Core.DataFormat.CDAB;
            // Starting value only; BulkReadChannel replaces it with each device's station.
            modbusRtu.Station = 0x01;
            // The CRC16 of each reply is checked.
            modbusRtu.Crc16CheckEnable = true;


            modbusRtu.IsClearCacheBeforeRead = false;
            // A reply carrying a station number other than the requested one is rejected, which
            // matters when several devices share the bus.
            modbusRtu.StationCheckMacth = true;
            modbusRtu.BroadcastStation = -1;

            InnerDriver = modbusRtu;

            // All devices on the channel share this one pipe, so they are polled sequentially,
            // never in parallel.
            var pipe = new HslCommunication.Core.Pipe.PipeSerialPort();
            pipe.SerialPortInni(myChannel.Com);
            pipe.RtsEnable = false;
            pipe.DtrEnable = false;
            pipe.SleepTime = 20;

            modbusRtu.CommunicationPipe = pipe;

            this.InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// 批量读取所有变量
        /// </summary>
        /// <returns></returns>
        public override bool BulkReadChannel()
        {
            // With no devices configured, the result is false. An exception while reading any
            // device skips the devices after it for this call; its message is logged and false is
            // returned.
            try
            {
                foreach (var myReadListPair in myReadListPairList)
                {
                    //设置对应设备站地址
                    var dvc = myReadListPair.device as MyDeviceModbusRtu;
                    // Both values must be set again for every device because the instance is
                    // shared. The pause follows every device, including the last, so a channel of
                    // 3 devices spends at least 3 s per poll.
                    InnerDriver.Station = dvc.Station;
                    InnerDriver.DataFormat = dvc.DataFormat;
                    ModbusWord.BulkRead(myReadListPair.AllReadListByteList, this);
                    ModbusBit.BulkRead(myReadListPair.AllReadListBitList, this);

                    //设备之间默认间隔1秒
                    System.Threading.Thread.Sleep(1000);
                }

                //检查是否有标签读取成功
                foreach (var myReadListPair in myReadListPairList)
                {
                    //只要有一个标签读取成功 就返回成功
                    foreach (var item in myReadListPair.AllReadListByteList)
                    {
                        // Any single tag with ErrorCode 0, on any device, makes the call true. For
                        // example, one good tag on the last device outweighs complete failure on
                        // all the others.
                        foreach (var mytag in item.TagList)
                        {
                            if (mytag.Value.ErrorCode == 0)
                            {
                                return true;
                            }
                        }
                    }

                    foreach (var item in myReadListPair.AllReadListBitList)
                    {
                        foreach (var mytag in item.TagList)
                        {
                            if (mytag.Value.ErrorCode == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyLogger.Error($"BulkReadDevice exception {ex.Message}");
            }

            return false;
        }


        public override bool Connect()
        {
            OperateResult open = InnerDriver.Open();

            if (open.IsSuccess)
            {
                MyLogger.Info("ConnectServer success " + myChannel.Com + "-----------");

                return true;
            }
            else
            {
                MyLogger.Error("ConnectServer failed " + myChannel.Com + "-----------");

                return false;
            }
        }

        public override bool Close()
        {
            // Always reports true, including when the driver was never created.
            InnerDriver?.Close();
            
            return true;
        }

        /// <summary>
        /// Coil and discrete-input areas "0" and "1" use the bit writer. Register areas "3" and "4"
        /// use the word writer, the only one given bitEnable and bitMask.
        /// </summary>
        public override OperateResult Write2Device(DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, ushort bitMask)
        {
            //开始按规则写入对应的数据
            OperateResult operateResult = null;
            switch (addrType)
            {
                case "0":
                    operateResult = ModbusBit.Write0X1X(this, writeDataType, newValue, addrType, addrValue);
                    break;

                case "1":
                    operateResult = ModbusBit.Write0X1X(this, writeDataType, newValue, addrType, addrValue);
                    break;
                case "3":
                    operateResult = ModbusWord.Write3X4X(this, writeDataType, newValue, addrType, addrValue, bitEnable, bitMask);
                    break;

                case "4":
                    operateResult = ModbusWord.Write3X4X(this, writeDataType, newValue, addrType, addrValue, bitEnable, bitMask);
                    break;

                default:
                    {
                        // Any other area string, for example "2", returns a failed OperateResult
                        // with the not-supported message instead of null.
                        operateResult = new OperateResult(StringResources.Language.NotSupportedFunction);
                        break;
                    }
            }

            return operateResult;
        }

        public override string BuildPLCAddress<T>(string addrType, T addrValue)
        {
            string standAddress = "";
            //组建标准bytes报文地址
            switch (addrType)
            {
                // x= carries the Modbus read function code: area 0→1, 1→2, 3→4 (input registers),
                // 4→3 (holding registers). Area "0" with value 12 gives "x=1;12". Unrecognised
                // areas return "".
                case "0":
                    standAddress = $"x=1;{addrValue}";
                    break;
                case "1":
                    standAddress = $"x=2;{addrValue}";
                    break;
                case "3":
                    standAddress = $"x=4;{addrValue}";
                    break;
                case "4":
                    standAddress = $"x=3;{addrValue}";
                    break;
                default:
                    break;
            }

            return standAddress;

        }
    }
}
