/*
 * Polls a PLC over TCP with HslCommunication's MelsecA1EAsciiNet client and stores each tag's
 * latest value and status on the tag itself. BulkInit must run first. It wires the client to a
 * persistent TCP pipe built from the device's IP and Port, and publishes it both as InnerDriver
 * and as the inherited InnerDriverBase. Connect and Close open and close that connection through
 * InnerDriver. BulkReadDevice reads every tag of every group one at a time through
 * InnerDriverBase, picking the read call from the tag's DataType, and reports the device good when
 * at least one tag's last stored result succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Address;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;

namespace RealDriver.Melsec
{
    /// <summary>
    /// Inherits InnerDriverBase and the overridden lifecycle from RealDriverBase; BulkInit has to
    /// come before Connect, BulkReadDevice and Close, since all three dereference what it creates.
    /// </summary>
    public class RealDriverPLCMelsecA1EAsciiTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// Typed client created in BulkInit; Connect and Close call it directly, so calling either
        /// before BulkInit throws NullReferenceException.
        /// </summary>
        private MelsecA1EAsciiNet InnerDriver;
        private List<MyReadPair> AllReadList;

        /// <summary>
        /// Device settings taken from the MyDevice passed to BulkInit: IP and Port give the
        /// endpoint, and GroupList supplies the tags that BulkReadDevice polls.
        /// </summary>
        private MyDevicePLCMelsecA1EAsciiTcp myDevice;

        /// <summary>
        /// Only builds and configures the client and its pipe; no connection is opened here, that
        /// is left to Connect. Returns true whenever it gets past the pipe setup.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            // The as-cast yields null for any other MyDevice subtype, and the later read of
            // myDevice.IP then throws NullReferenceException rather than this method returning
            // false.
            myDevice = device as MyDevicePLCMelsecA1EAsciiTcp;


            InnerDriver = new MelsecA1EAsciiNet();

            // Connect and receive timeouts are both 5000, and IsPersistentConnection keeps one
            // socket open across requests instead of reopening it for each tag read.
            PipeTcpNet net=new PipeTcpNet(myDevice.IP,myDevice.Port);
            net.ConnectTimeOut = 5000;
            net.ReceiveTimeOut = 5000;
            net.SleepTime = 0;
            net.SocketKeepAliveTime = -1;
            net.IsPersistentConnection = true;

            InnerDriver.CommunicationPipe = net;

            // BulkReadDevice reads through InnerDriverBase cast back to MelsecA1EAsciiNet, so both
            // fields must refer to this one client for reads to use the connection that Connect
            // opened.
            InnerDriverBase = InnerDriver;


            return true;
        }


        /// <summary>
        /// Issues one request per tag and writes the outcome into the OperateResult already held in
        /// myTag.Value rather than replacing it. ErrorCode 0 marks success and -1 failure,
        /// UpdateTime is stamped in both cases, and GoodTimes or BadTimes counts the outcome. A
        /// failed read leaves the previous Content in place, so consumers must check ErrorCode
        /// before trusting the value.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (MyGroup myGroup in myDevice.GroupList.Values)
            {
                foreach (MyTag myTag in myGroup.TagList.Values)
                {
                    // Taken per tag, so in a slow pass later tags get later stamps; the format is
                    // fixed-width 24-hour local time.
                    string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A tag whose DataType has no case here gets no request, and its Value,
                    // UpdateTime and counters stay as they were.
                    switch (myTag.DataType)
                    {
                        case  DataType.Bool:
                            {
                                // myTag.Value must already hold an OperateResult whose type
                                // matches DataType; otherwise the as-cast gives null and the first
                                // assignment to result throws.
                                OperateResult<bool> result = myTag.Value as OperateResult<bool>;
                                OperateResult<bool> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadBool(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {


                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;


                                }
                            }
                            break;
                        case  DataType.Byte:

                            {
                                OperateResult<byte> result = myTag.Value as OperateResult<byte>;
                                // Read with length 1 returns a byte array, and only its first
                                // element is kept as the tag value.
                                OperateResult<byte[]> readResult = (InnerDriverBase as MelsecA1EAsciiNet).Read(myTag.AddrValue, 1);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content[0];

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }

                            }
                            break;
                        case DataType.SByte:

                            {
                                OperateResult<sbyte> result = myTag.Value as OperateResult<sbyte>;
                                OperateResult<byte[]> readResult = (InnerDriverBase as MelsecA1EAsciiNet).Read(myTag.AddrValue, 1);
                                if (readResult.IsSuccess)
                                {
                                    // The cast reinterprets the byte's bits, so a raw 200 becomes
                                    // -56 (200 - 256), while 0 to 127 pass through unchanged.
                                    result.Content = (sbyte)readResult.Content[0];

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }

                            }
                            break;
                        case  DataType.Int16:
                            {
                                OperateResult<Int16> result = myTag.Value as OperateResult<Int16>;

                                OperateResult<Int16> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadInt16(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;
                        case  DataType.UInt16:
                            {
                                OperateResult<UInt16> result = myTag.Value as OperateResult<UInt16>;
                                OperateResult<UInt16> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadUInt16(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;
                                    // Only this UInt16 branch copies the library's failure Message
                                    // onto the tag; every other type records just ErrorCode -1.
                                    result.Message = readResult.Message;
                                }

                            }
                            break;
                        case  DataType.Int32:
                            {
                                OperateResult<Int32> result = myTag.Value as OperateResult<Int32>;
                                OperateResult<Int32> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadInt32(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;
                        case  DataType.UInt32:
                            {
                                OperateResult<UInt32> result = myTag.Value as OperateResult<UInt32>;
                                OperateResult<UInt32> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadUInt32(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;
                        case  DataType.Int64:
                            {
                                OperateResult<Int64> result = myTag.Value as OperateResult<Int64>;
                                OperateResult<Int64> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadInt64(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;
                        case  DataType.UInt64:
                            {
                                OperateResult<UInt64> result = myTag.Value as OperateResult<UInt64>;
                                OperateResult<UInt64> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadUInt64(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;
                        case  DataType.Float32:
                            {
                                OperateResult<float> result = myTag.Value as OperateResult<float>;
                                OperateResult<float> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadFloat(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }

                            break;
                        case  DataType.Double64:
                            {
                                OperateResult<double> result = myTag.Value as OperateResult<double>;
                                OperateResult<double> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadDouble(myTag.AddrValue);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }
                            }
                            break;

                        case  DataType.String:
                            {
                                OperateResult<string> result = myTag.Value as OperateResult<string>;
                                // ReadString is given the fixed length 1, so the tag's
                                // configuration does not decide how much text is fetched.
                                OperateResult<string> readResult = (InnerDriverBase as MelsecA1EAsciiNet).ReadString(myTag.AddrValue, 1);
                                if (readResult.IsSuccess)
                                {
                                    result.Content = readResult.Content;

                                    result.ErrorCode = 0;
                                    myTag.UpdateTime = nowTime;
                                    myTag.GoodTimes++;
                                }
                                else
                                {

                                    result.ErrorCode = -1;
                                    myTag.UpdateTime = nowTime;
                                    myTag.BadTimes++;

                                }

                            }
                            break;
                    }





                }


            }


            //整个设备有一个Good 就是Good
            foreach (MyGroup myGroup in myDevice.GroupList.Values)
            {
                // The result is decided only after every tag has been read, so one failing tag
                // never cuts the pass short.
                foreach (MyTag myTag in myGroup.TagList.Values)
                {
                    // Returns at the first tag holding ErrorCode 0, and that includes tags skipped
                    // by the switch above. For example, 1 success among 50 tags gives true.
                    if (myTag.Value.ErrorCode == 0)
                    {
                        return true;
                    }

                }


            }


            // Reached only when no tag holds ErrorCode 0, which also covers a device with no
            // groups or no tags.
            return false;
        }

        /// <summary>
        /// Closes the connection through InnerDriver and turns the library's success flag into the
        /// return value, logging either outcome.
        /// </summary>
        public override bool Close()
        {
            if (InnerDriver.ConnectClose().IsSuccess)
            {
                MyLogger.Info("ConnectClose success-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectClose failed-----------");
                return false;
            }
        }

        /// <summary>
        /// Opens the TCP connection to myDevice's IP and Port and turns the library's result into a
        /// bool, logging the endpoint in both cases.
        /// </summary>
        public override bool Connect()
        {
            if (InnerDriver.ConnectServer().IsSuccess)
            {
                MyLogger.Info($"ConnectServer success  {myDevice.IP}:{(myDevice).Port}-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{(myDevice).Port}-----------");
                return false;
            }
        }
    }
}
