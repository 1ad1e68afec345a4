/*
 * Runs a Modbus TCP slave through HslCommunication's ModbusTcpServer, configured from a
 * MyServerModbus, and moves values between the program's tags and the server's coil and register
 * areas. BulkInit closes any earlier server, then configures and starts a new one. Unless the
 * station is read-only, it also puts write watches on coils (0X) and holding registers (4X) for
 * writable tags, so values written by clients reach the supplied callbacks. Write2Server goes the
 * other way: it routes a typed value by area code to Write0X1X or Write3X4X, which build an
 * "x=N;addr" address with BuildPLCAddress and store the value. InnerServer and myServer are set by
 * BulkInit, so it must run before any write.
 */
using System;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealServer.ModbusServer
{
    /// <summary>
    /// Modbus TCP form of RealServerBase: the area codes "0", "1", "3" and "4" stand for coils,
    /// discrete inputs, input registers and holding registers throughout this class.
    /// </summary>
    public class RealServerModbusTcp : RealServerBase
    {

        /// <summary>
        /// 服务端初始化的时候配置所有的地址和订阅
        /// </summary>
        public override bool BulkInit(MyServerBase server,
            Action<MonitorWriteAddress, byte[]> OnWrite_4X,
            Action<MonitorWriteAddress, bool> OnWrite_0X)
        {
            
            // If server is not a MyServerModbus, myServer becomes null, the first read of
            // myServer.Station below throws inside the try, and BulkInit logs the message and
            // returns false.
            myServer = server as MyServerModbus;
            try
            {
                //通过订阅来更新数据
                InnerServer?.ServerClose();
                // A fresh instance is built on every call, so calling BulkInit again drops the
                // previous server and all of its watches; the earlier instance is closed just
                // above before it is replaced.
                InnerServer = new ModbusTcpServer();
                InnerServer.EnableIPv6 = false;

                // Station number, byte order and address base come from the configuration; the
                // remaining options below are fixed for every station.
                InnerServer.Station = myServer.Station;
                InnerServer.StationDataIsolation = false;
                InnerServer.UseModbusRtuOverTcp = false;
                InnerServer.IsStringReverse = false;
                InnerServer.EnableWriteMaskCode = true;
                InnerServer.DataFormat = myServer.DataFormat;
                InnerServer.AddressStartWithZero = myServer.AddressStartWithZero;
                // TimeSpan.Parse of "01:00:00" gives one hour.
                InnerServer.ActiveTimeSpan =TimeSpan.Parse("01:00:00");
                InnerServer.EnableIPv6 = false;

                // Both handlers below have empty bodies, so received and sent frames are not
                // looked at.
                InnerServer.OnDataReceived += ModBusTcpServer_OnDataReceived;
                InnerServer.OnDataSend += ModbusServer_OnDataSend;

                // With EnableWrite off, the server itself refuses client writes, which is why no
                // write watches are needed for a read-only station.
                InnerServer.EnableWrite = !myServer.ReadOnly;

                // The server listens before the watches are attached, so a read-only station can
                // return right after this with a running server.
                InnerServer.ServerStart(myServer.Port);
                // Read-only stations end here with success and no watches.
                if (myServer.ReadOnly)
                {
                    return true;
                }
                // Every group and every tag in it is visited; only writable tags of area 0 or 4
                // with a numeric address end up watched.
                foreach (var serverGroup in myServer.ServerGroupList.Values)
                {
                    foreach (var tag in serverGroup.ServerTagList.Values)
                    {
                        // Tags marked read-only get no watch, so client writes to them reach no
                        // callback.
                        if (!tag.ReadOnly)
                        {
                            var monitor = new MonitorWriteAddress();
                            ushort serverAddr;
                            // Addresses that are not a whole number from 0 to 65535 (for example
                            // "abc", "-1" or "70000") are skipped without a log entry. A
                            // configured "0" in 1-based mode becomes offset 65535, because the
                            // subtraction below is cast back to ushort.
                            if (ushort.TryParse(tag.ServerAddrValue, out serverAddr))
                            {
                                // Unless the station counts from 0, tag addresses in the configuration
                                // count from 1, while the watch uses a 0-based offset: a configured
                                // "10" is watched at offset 9.
                                monitor.ServerAddress = myServer.AddressStartWithZero ? serverAddr : (ushort)(serverAddr - 1);
                                // The monitor carries its tag, so a callback shared by many
                                // addresses can still tell which tag a client wrote.
                                monitor.myServerTag = tag;

                                // Area codes other than the four below fall out of the switch with
                                // no watch and no log entry.
                                switch (tag.ServerAddrType)
                                {
                                    case "0":
                                        {

                                            // Coil watch: the caller's OnWrite_0X delegate is
                                            // added to this monitor's event, so every watched coil
                                            // calls the same callback, passing its own monitor and
                                            // the new bit value.
                                            InnerServer.AddSubcription_0X(monitor);
                                            monitor.OnWrite_0X += OnWrite_0X;
                                        }
                                        break;
                                    case "1":
                                        {

                                            // Discrete inputs cannot be written by Modbus clients,
                                            // so a writable tag here is only reported as an error.
                                            MyLogger.Error($"1X can not write value to input status ");
                                        }
                                        break;
                                    case "3":
                                        {

                                            // Input registers are likewise read-only to clients,
                                            // so nothing is watched.
                                            MyLogger.Error($"3X can not write value to input register ");
                                        }
                                        break;
                                    case "4":
                                        {

                                            // Holding-register watch: OnWrite_4X receives the
                                            // monitor and the written data as raw bytes, leaving
                                            // decoding to the callback.
                                            InnerServer.AddSubcription_4X(monitor);
                                            monitor.OnWrite_4X += OnWrite_4X;
                                        }
                                        break;
                                }
                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and reported as false. If it happens after
                // ServerStart, InnerServer stays running until Close is called.
                MyLogger.Error(ex.Message);
                return false;
            }
            return true;
        }

        public override bool Close()
        {
            // Null-safe, so Close can be called before BulkInit or more than once; it always
            // reports success.
            InnerServer?.ServerClose();
            return true;

        }

        /// <summary>
        /// The server is already listening once BulkInit has run, so this only reports success.
        /// </summary>
        public override bool Start()
        {
            return true;
        }

        /// <summary>
        /// Null until BulkInit runs; replaced on each BulkInit.
        /// </summary>
        public ModbusTcpServer? InnerServer;

        /// <summary>
        /// Set by BulkInit with an "as" cast, so it is null when BulkInit was given another server
        /// type.
        /// </summary>
        public MyServerModbus myServer;

        /// <summary>
        /// Hooked to OnDataSend in BulkInit; does nothing with the frame.
        /// </summary>
        private void ModbusServer_OnDataSend(object? sender, byte[] modbus)
        {


        }

        /// <summary>
        /// Hooked to OnDataReceived in BulkInit; does nothing with the frame.
        /// </summary>
        private void ModBusTcpServer_OnDataReceived(object? sender, HslCommunication.Core.Net.PipeSession source, byte[] modbus)
        {

        }

        /// <summary>
        /// Turns an area code and address into an HslCommunication address whose "x=" prefix is the
        /// Modbus read function code for that area: coils 1, discrete inputs 2, holding registers
        /// 3, input registers 4. For example ("4", 100) gives "x=3;100" and ("1", 7) gives "x=2;7".
        /// The address value is inserted as its ToString text with no base adjustment, and an
        /// unknown code returns an empty string.
        /// </summary>
        public override string BuildPLCAddress<T>(string addrType, T addrValue)
        {
            var result = "";
            switch (addrType)
            {
                case "0":
                    {
                        result = $"x=1;{addrValue}";
                    }
                    break;
                case "1":
                    {
                        result = $"x=2;{addrValue}";
                    }
                    break;
                case "3":
                    {
                        result = $"x=4;{addrValue}";
                    }
                    break;
                case "4":
                    {
                        result = $"x=3;{addrValue}";
                    }
                    break;
            }
            return result;
        }
        /// <summary>
        /// Routes a write by area code: bit areas (0 and 1) go to Write0X1X and register areas (3
        /// and 4) to Write3X4X, both on the server's own data store. Any other code returns a
        /// failed OperateResult carrying the library's not-supported text, without touching the
        /// server.
        /// </summary>
        public override HslCommunication.OperateResult Write2Server(DataType writeDataType, HslCommunication.OperateResult newValue, string addrType, string addrValue)
        {


            switch (addrType)
            {
                case "0":
                    {
                        // If BulkInit has not run, InnerServer is null, the write throws inside
                        // the helper's try, and the caller gets null back.
                        return Write0X1X(this.InnerServer, writeDataType, newValue, addrType, addrValue);
                    }
                case "1":
                    {
                        return Write0X1X(this.InnerServer, writeDataType, newValue, addrType, addrValue);
                    }
                case "3":
                    {
                        return Write3X4X(this.InnerServer, writeDataType, newValue, addrType, addrValue);
                    }
                case "4":
                    {
                        return Write3X4X(this.InnerServer, writeDataType, newValue, addrType, addrValue);
                    }
            }

            return new HslCommunication.OperateResult(HslCommunication.StringResources.Language.NotSupportedFunction);
        }

        /// <summary>
        /// Stores a value of any numeric type into one coil or discrete input by testing its sign:
        /// greater than zero writes true, zero or negative writes false, so -5 becomes false and
        /// 0.4f becomes true. The result is the library's OperateResult when a write happened, and
        /// null on a type mismatch, a string, an unknown type or an exception.
        /// </summary>
        HslCommunication.OperateResult Write0X1X(ModbusTcpServer InnerServer, DataType writeDataType, HslCommunication.OperateResult newValue, string addrType, string addrValue)
        {
            HslCommunication.OperateResult result = null;

            try
            {

                // Same code and address as the write target, e.g. ("0", "12") becomes "x=1;12".
                var address = BuildPLCAddress(addrType, addrValue);

                switch (writeDataType)
                {
                    case DataType.Bool:
                        {

                            // The pattern match needs the runtime type of newValue to be exactly
                            // the OperateResult<T> for the declared writeDataType; a mismatch is
                            // logged and result stays null.
                            if (newValue is HslCommunication.OperateResult<bool> newValue0)
                            {
                                result = InnerServer.Write(address, newValue0.Content);
                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.SByte:
                        {

                            if (newValue is HslCommunication.OperateResult<sbyte> newValue0)
                            {
                                // Sign test: any negative sbyte, like zero, writes false.
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Byte:
                        {

                            if (newValue is HslCommunication.OperateResult<byte> newValue0)
                            {
                                // A byte cannot be negative, so only 0 writes false.
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int16:
                        {

                            if (newValue is HslCommunication.OperateResult<short> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt16:
                        {

                            if (newValue is HslCommunication.OperateResult<ushort> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int32:
                        {

                            if (newValue is HslCommunication.OperateResult<int> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt32:
                        {

                            if (newValue is HslCommunication.OperateResult<uint> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int64:
                        {

                            if (newValue is HslCommunication.OperateResult<long> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt64:
                        {

                            if (newValue is HslCommunication.OperateResult<ulong> newValue0)
                            {
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Float32:
                        {

                            if (newValue is HslCommunication.OperateResult<float> newValue0)
                            {
                                // NaN is not greater than zero, so a NaN float writes false, as
                                // does -0.0.
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Double64:
                        {

                            if (newValue is HslCommunication.OperateResult<double> newValue0)
                            {
                                // Same rule for doubles: 1e-300 writes true and NaN writes false.
                                if (newValue0.Content > 0)
                                {
                                    result = InnerServer.Write(address, true);
                                }
                                else
                                {
                                    result = InnerServer.Write(address, false);
                                }
                            }
                            else
                            {
                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    // Text has no bit form here, so strings are only logged.
                    case DataType.String:
                        MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        break;
                    default:
                        MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from address building or the write leaves result null, which is
                // returned to the caller.
                MyLogger.Error(ex.Message);
            }

            return result;


        }
        /// <summary>
        /// Stores a typed value into registers at its own width: bool, sbyte, byte and short use
        /// one signed register, ushort one unsigned register, int, uint and float two registers,
        /// and long, ulong and double four. Multi-register values are laid out by the DataFormat
        /// set on the server in BulkInit. Like Write0X1X, it returns null when no write was made.
        /// </summary>
        HslCommunication.OperateResult Write3X4X(ModbusTcpServer InnerServer, DataType writeDataType, HslCommunication.OperateResult newValue, string addrType, string addrValue)
        {
            HslCommunication.OperateResult result = null;

            try
            {

                var address = BuildPLCAddress(addrType, addrValue);

                switch (writeDataType)
                {
                    case DataType.Bool:
                        {

                            if (newValue is HslCommunication.OperateResult<bool> newValue0)
                            {

                                // A bool becomes 1 or 0 in a single register.
                                if (newValue0.Content)
                                {
                                    result = InnerServer.Write(address, (short)1);
                                }
                                else
                                {

                                    result = InnerServer.Write(address, (short)0);
                                }

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.SByte:
                        {
                            if (newValue is HslCommunication.OperateResult<sbyte> newValue0)
                            {
                                // The cast keeps the sign: sbyte -1 becomes short -1, stored as
                                // 0xFFFF.
                                result = InnerServer.Write(address, (short)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Byte:
                        {
                            if (newValue is HslCommunication.OperateResult<byte> newValue0)
                            {

                                // A byte is widened without sign, so 200 is stored as 0x00C8.
                                result = InnerServer.Write(address, (short)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int16:
                        {
                            if (newValue is HslCommunication.OperateResult<short> newValue0)
                            {

                                result = InnerServer.Write(address, (short)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt16:
                        {
                            if (newValue is HslCommunication.OperateResult<ushort> newValue0)
                            {
                                // Kept unsigned, so 65535 fills one register as 0xFFFF instead of
                                // being read back as -1 through a short.
                                result = InnerServer.Write(address, (ushort)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int32:
                        {
                            if (newValue is HslCommunication.OperateResult<int> newValue0)
                            {
                                // Written as a 32-bit value over two consecutive registers
                                // starting at the address.
                                result = InnerServer.Write(address, (int)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt32:
                        {
                            if (newValue is HslCommunication.OperateResult<uint> newValue0)
                            {

                                // Unsigned 32-bit, also two registers; 4294967295 sets both to
                                // 0xFFFF.
                                result = InnerServer.Write(address, (uint)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Int64:
                        {
                            if (newValue is HslCommunication.OperateResult<long> newValue0)
                            {
                                // A 64-bit value takes four consecutive registers.
                                result = InnerServer.Write(address, newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.UInt64:
                        {
                            if (newValue is HslCommunication.OperateResult<ulong> newValue0)
                            {
                                result = InnerServer.Write(address, (ulong)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Float32:
                        {
                            if (newValue is HslCommunication.OperateResult<float> newValue0)
                            {
                                // IEEE 754 single precision across two registers; 1.0f is the bit
                                // pattern 0x3F800000.
                                result = InnerServer.Write(address, (float)newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    case DataType.Double64:
                        {
                            if (newValue is HslCommunication.OperateResult<double> newValue0)
                            {
                                // IEEE 754 double precision across four registers.
                                result = InnerServer.Write(address, newValue0.Content);

                            }
                            else
                            {

                                MyLogger.Error($"{writeDataType} 转换数据类型失败");
                            }
                        }
                        break;
                    // Strings are not written to registers either; only an error is logged.
                    case DataType.String:
                        MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        break;
                    default:
                        MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        break;
                }
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }

            // Null here means nothing was written; otherwise it is the library's result of the
            // single write above.
            return result;


        }
    }

}
