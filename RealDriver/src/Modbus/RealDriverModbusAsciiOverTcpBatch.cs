/*
 * Reads one Modbus ASCII device reached over TCP, with ASCII frames carried on a persistent
 * socket. BulkInit builds the word (3X/4X) and bit (0X/1X) read lists from the device's tags and
 * logs each stage at debug level. It then creates the ModbusAsciiOverTcp instance with its TCP
 * pipe. Connect, Close and BulkReadDevice all use that instance, so BulkInit must run first.
 * Writes and address strings are routed by the Modbus area digit.
 */
using IxbeVex;
using HslCommunication.ModBus;
using HslCommunication;
using HslCommunication.Core.Pipe;

namespace RealDriver.Modbus
{
    /// <summary>
    /// 网口透传读取modbus ascii通信方式
    /// </summary>
    public class RealDriverModbusAsciiOverTcpBatch : RealDriverBase
    {
        /// <summary>
        /// 内部驱动
        ///</summary>
        ModbusAsciiOverTcp InnerDriver;

        //批量读取范围
        List<MyReadPair> AllReadListByte;
        List<MyReadPair> AllReadListBit;

        //设备配置内容
        private    MyDeviceModbusAsciiOverTcp myDevice;

        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDeviceModbusAsciiOverTcp;

            //从配置中获取读取范围
            var AddrTypeDict = ModbusWord.GetAllAddrTypeDict(device);

            // Each stage of the plan is logged as JSON at debug level: the ranges, the read list,
            // and the read list after its tags are filled in.
            MyLogger.Debug(AddrTypeDict.ToJsonString());

            //将读取范围转换为读取列表
            AllReadListByte = ModbusWord.GetAllReadList(AddrTypeDict);
            MyLogger.Debug(AllReadListByte.ToJsonString());
            //转换为标签列表，用于解包
            ModbusWord.FillAllReadList(AllReadListByte, device);
            MyLogger.Debug(AllReadListByte.ToJsonString());

            //从配置中获取读取范围
            var AddrTypeDictBit = ModbusBit.GetAllAddrTypeDict(device);

            MyLogger.Debug(AddrTypeDictBit.ToJsonString());

            //将读取范围转换为读取列表
            AllReadListBit = ModbusBit.GetAllReadList(AddrTypeDictBit);
            MyLogger.Debug(AllReadListBit.ToJsonString());
            //转换为标签列表，用于解包
            ModbusBit.FillAllReadList(AllReadListBit, device);
            MyLogger.Debug(AllReadListBit.ToJsonString());

            //Modbus Ascii over TCP模块
            ModbusAsciiOverTcp modbusAsciiOverTcp = new ModbusAsciiOverTcp();
            // Placeholder; BulkReadDevice sets the device's station before every read.
            modbusAsciiOverTcp.Station = 0x01;
            modbusAsciiOverTcp.AddressStartWithZero = false;
            modbusAsciiOverTcp.IsStringReverse = false;
            // Unlike the serial drivers, the word order is fixed once here from the device config
            // and is not reset on each read.
            modbusAsciiOverTcp.DataFormat = myDevice.DataFormat;
            modbusAsciiOverTcp.BroadcastStation = -1;

            InnerDriver = modbusAsciiOverTcp;

            var pipe = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Both timeouts are in milliseconds: 5 s to connect and 5 s to wait for a reply.
            pipe.ConnectTimeOut = 5000;
            pipe.ReceiveTimeOut = 5000;
            pipe.SleepTime = 0;
            pipe.SocketKeepAliveTime = -1;
            // One socket is kept open and reused across requests instead of reconnecting for each
            // one.
            pipe.IsPersistentConnection = true;

            modbusAsciiOverTcp.CommunicationPipe = pipe;

            this.InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// 批量读取所有变量
        /// </summary>
        /// <returns></returns>
        public override bool BulkReadDevice()
        {
            // Word ranges are read before bits. Returns true as soon as any tag has ErrorCode 0,
            // even if every other tag failed. An exception is logged by message and gives false,
            // as does a device with no tags.
            try
            {
                //设置对应设备站地址
                InnerDriver.Station = myDevice.Station;
                ModbusWord.BulkRead(AllReadListByte,   this);
                ModbusBit.BulkRead(AllReadListBit, this);

                //只要有一个标签读取成功 就返回成功
                foreach (var item in AllReadListByte)
                {
                    foreach (var mytag in item.TagList)
                    {
                        if (mytag.Value.ErrorCode == 0)
                        {
                            return true;
                        }
                    }
                }

                foreach (var item in AllReadListBit)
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
            catch (Exception ex)
            {
                MyLogger.Error($"BulkReadDevice exception {ex.Message}");
            }
            return false;
        }

        public override bool Connect()
        {
            // The library result is reduced to a bool; on failure only the endpoint is logged, not
            // the library's error text.
            OperateResult connect = InnerDriver.ConnectServer();

            if (connect.IsSuccess)
            {
                MyLogger.Info($"ConnectServer success {myDevice.IP}:{myDevice.Port}-----------" );

                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{myDevice.Port}-----------" );

                return false;
            }
        }

        public override bool Close()
        {
            // Unlike the serial drivers, this reports the outcome of closing instead of always
            // returning true.
            OperateResult connectClose = InnerDriver.ConnectClose();

            if (connectClose.IsSuccess)
            {
                MyLogger.Info($"ConnectClose success-----------" );

                return true;
            }
            else
            {
                MyLogger.Error($"ConnectClose failed-----------" );

                return false;
            }
        }

        /// <summary>
        /// Areas "0" and "1" go to the bit writer, and "3" and "4" go to the word writer. Only the
        /// word writer receives bitEnable and bitMask.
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
                        // Any other area, for example "2", yields a failed OperateResult with the
                        // not-supported message instead of null.
                        operateResult = new OperateResult(StringResources.Language.NotSupportedFunction);
                        break;
                    }
            }

            return operateResult;
        }


        /// <summary>
        /// Produces "x=&lt;function code&gt;;&lt;address&gt;" for the library.
        /// </summary>
        public override string BuildPLCAddress<T>(string addrType, T addrValue)
        {
            string standAddress = "";
            //组建标准bytes报文地址
            switch (addrType)
            {
                case "0":
                    standAddress = $"x=1;{addrValue}";
                    break;
                case "1":
                    standAddress = $"x=2;{addrValue}";
                    break;
                // Area 3 (input registers) maps to read function 4 and area 4 (holding registers)
                // to 3, while 0→1 and 1→2. Example: area "3" with value 7 gives "x=4;7". Unknown
                // areas return "".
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
