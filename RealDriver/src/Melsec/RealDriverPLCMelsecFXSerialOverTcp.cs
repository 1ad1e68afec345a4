/*
 * Reads a Melsec FX device over TCP through MelsecFxSerialOverTcp, one request per tag. BulkInit
 * copies the device's version and GOT flags onto a new client, attaches a persistent TCP pipe, and
 * exposes the client as InnerDriverBase. BulkReadDevice uses InnerDriverBase for every read. It
 * walks every group and tag, picks the typed read from the tag's DataType, and writes the result
 * into the OperateResult object already stored in the tag. Each handled tag also gets a timestamp
 * and a good or bad counter bump. Connect and Close open and close the TCP link, and a static
 * helper lists tags from an Allen-Bradley endpoint.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecFXSerialOverTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        MelsecFxSerialOverTcp InnerDriver;

        List<MyReadPair> AllReadList;

        MyDevicePLCMelsecFXSerialOverTcp myDevice;
        public override bool BulkInit(MyDevice device)
        {
            // The as cast yields null for any other device type, and the next property access
            // throws a NullReferenceException, so callers must pass a
            // MyDevicePLCMelsecFXSerialOverTcp.
            myDevice = device as MyDevicePLCMelsecFXSerialOverTcp;

            // A new client is created on each call, so calling BulkInit again replaces the client
            // that Connect, Close and BulkReadDevice act on.
            InnerDriver = new MelsecFxSerialOverTcp();
            InnerDriver.IsNewVersion = myDevice.IsNewVersion;
            InnerDriver.UseGOT = myDevice.UseGOT;
            // The pipe keeps its socket between requests, allows five seconds to connect or
            // receive, and adds no sleep between exchanges; Connect opens it explicitly.
            PipeTcpNet pcp = new PipeTcpNet(myDevice.IP, myDevice.Port)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 5000,
                SleepTime = 0,
                SocketKeepAliveTime = -1,//socket keep alive, default 60s, -1 :not SetKeepAliveValues
                IsPersistentConnection = true
            };

            InnerDriver.CommunicationPipe = pcp;

            // BulkReadDevice issues all reads through InnerDriverBase, so it relies on this
            // assignment.
            InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// Tags are read one request each, in group order then tag order. No exception is caught
        /// here, so a throwing read or a mismatched Value ends the pass early. The result is true
        /// when at least one tag ends with ErrorCode 0, and false otherwise.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var item in group.TagList.Values)
                {
                    // The stamp is taken per tag from the local clock, so tags read later in a
                    // slow pass get later stamps. It is written on success and on failure alike,
                    // so UpdateTime marks the last attempt, not the last good value.
                    string strtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Data types without a case here are skipped; their Value, UpdateTime and
                    // counters keep whatever they held before this pass.
                    switch (item.DataType)
                    {
                        case DataType.Bool:

                            // item.Value must already hold an OperateResult whose type matches
                            // DataType; otherwise the as cast yields null and the assignment below
                            // throws. The tag's own object is updated in place, so every holder of
                            // that reference sees the new value.
                            var vbool = item.Value as OperateResult<bool>;
                            var vboolret = InnerDriverBase.ReadBool(item.AddrValue);
                            if (vboolret.IsSuccess)
                            {
                                vbool.Content = vboolret.Content;
                                vbool.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                // On failure Content keeps its last good value and only ErrorCode
                                // -1 marks it stale. As in every case except UInt16, the read's
                                // Message is not copied.
                                vbool.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.Byte:

                            var vbyteu = item.Value as OperateResult<byte>;
                            // Byte tags use the raw Read with length 1 and keep only the first
                            // returned byte; any further bytes in the result are ignored.
                            var vbyteuret = InnerDriverBase.Read(item.AddrValue, 1);
                            if (vbyteuret.IsSuccess)
                            {
                                vbyteu.Content = vbyteuret.Content[0];
                                vbyteu.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vbyteu.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.SByte:

                            // Signed bytes go through the same raw one-unit Read as Byte and keep
                            // only its first byte.
                            var vbytes = item.Value as OperateResult<sbyte>;
                            var vbytesret = InnerDriverBase.Read(item.AddrValue, 1);
                            if (vbytesret.IsSuccess)
                            {
                                // In the default unchecked context the cast keeps the bit pattern,
                                // so a raw byte of 200 becomes -56 while 100 stays 100.
                                vbytes.Content = (sbyte)vbytesret.Content[0];
                                vbytes.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vbytes.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.Int16:

                            var vints = item.Value as OperateResult<Int16>;
                            // From Int16 on, the client's typed readers take the address directly,
                            // so register count and byte order come from the library, not from
                            // this code.
                            var vintsret = InnerDriverBase.ReadInt16(item.AddrValue);
                            if (vintsret.IsSuccess)
                            {
                                vints.Content = vintsret.Content;
                                vints.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vints.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.UInt16:

                            var vintu = item.Value as OperateResult<UInt16>;
                            var vinturet = InnerDriverBase.ReadUInt16(item.AddrValue);
                            if (vinturet.IsSuccess)
                            {
                                vintu.Content = vinturet.Content;
                                vintu.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vintu.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                                // UInt16 is the only case that copies the read's Message into the
                                // tag, so only these tags carry the failure reason; other cases
                                // leave Message as it was.
                                vintu.Message = vinturet.Message;
                            }
                            break;
                        case DataType.Int32:

                            var vdwords = item.Value as OperateResult<Int32>;
                            var vdwordsret = InnerDriverBase.ReadInt32(item.AddrValue);
                            if (vdwordsret.IsSuccess)
                            {
                                vdwords.Content = vdwordsret.Content;
                                vdwords.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vdwords.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.UInt32:

                            var vdwordu = item.Value as OperateResult<UInt32>;
                            var vdwordur = InnerDriverBase.ReadUInt32(item.AddrValue);
                            if (vdwordur.IsSuccess)
                            {
                                vdwordu.Content = vdwordur.Content;
                                vdwordu.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vdwordu.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.Int64:

                            var vdwordsLs = item.Value as OperateResult<Int64>;
                            // The 64-bit cases follow the same pattern; a failed read leaves the
                            // previous 64-bit Content in place.
                            var vdwordsLr = InnerDriverBase.ReadInt64(item.AddrValue);
                            if (vdwordsLr.IsSuccess)
                            {
                                vdwordsLs.Content = vdwordsLr.Content;
                                vdwordsLs.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vdwordsLs.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.UInt64:

                            var vuwA = item.Value as OperateResult<ulong>;
                            var vdwordAr = InnerDriverBase.ReadUInt64(item.AddrValue);
                            if (vdwordAr.IsSuccess)
                            {
                                vuwA.Content = vdwordAr.Content;
                                vuwA.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vuwA.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.Float32:

                            var vfloat = item.Value as OperateResult<float>;
                            // Float and double tags follow the same pattern; Content keeps its
                            // last good value when the read fails.
                            var vfloatr = InnerDriverBase.ReadFloat(item.AddrValue);
                            if (vfloatr.IsSuccess)
                            {
                                vfloat.Content = vfloatr.Content;
                                vfloat.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vfloat.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.Double64:

                            var vdouble = item.Value as OperateResult<double>;
                            var vdoubler = InnerDriverBase.ReadDouble(item.AddrValue);
                            if (vdoubler.IsSuccess)
                            {
                                vdouble.Content = vdoubler.Content;
                                vdouble.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vdouble.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                        case DataType.String:

                            var vstr = item.Value as OperateResult<String>;
                            // The length passed to ReadString is fixed at 1 for every string tag,
                            // whatever the tag's configured size. A successful result replaces
                            // Content whole.
                            var vstrr = InnerDriverBase.ReadString(item.AddrValue, 1);
                            if (vstrr.IsSuccess)
                            {
                                vstr.Content = vstrr.Content;
                                vstr.ErrorCode = 0;
                                item.UpdateTime = strtime;
                                item.GoodTimes++;
                            }
                            else
                            {
                                vstr.ErrorCode = -1;
                                item.UpdateTime = strtime;
                                item.BadTimes++;
                            }
                            break;
                    }
                }
            }

            // A second pass over the same tags returns true as soon as any tag has ErrorCode 0.
            // For example, three tags where two fail and one succeeds give true. All failing, or
            // no groups or tags at all, give false. A tag with an unhandled DataType counts with
            // whatever ErrorCode it kept from earlier.
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var item in group.TagList.Values)
                {
                    if (item.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        public override bool Close()
        {
            // Relies on BulkInit having set InnerDriver; only the close outcome is reported, not
            // its message.
            if (InnerDriver.ConnectClose().IsSuccess)
            {
                MyLogger.Info($"ConnectClose success-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectClose failed-----------");
                return false;
            }
        }

        public override bool Connect()
        {
            // Opens the persistent pipe set up in BulkInit and logs the IP and port either way;
            // callers get only a bool, not the library's message.
            if (InnerDriver.ConnectServer().IsSuccess)
            {
                MyLogger.Info($"ConnectServer success  {myDevice.IP}:{myDevice.Port}-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{myDevice.Port}-----------");
                return false;
            }
        }

        /// <summary>
        /// Independent of BulkInit, this builds a throwaway AllenBradleyNet client at slot 0 with
        /// its own pipe. It returns null when tag enumeration fails, and otherwise one PSBrowseItem
        /// with name and type text per tag. An empty enumeration gives an empty list.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            var af = new HslCommunication.Profinet.AllenBradley.AllenBradleyNet
            {
                Slot = 0,
            };
            af.CommunicationPipe = new PipeTcpNet(node, port)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000,
            };
            var or = af.TagEnumerator();
            if (!or.IsSuccess)
            {
                return null;
            }
            var tags = or.Content;
            List<PSBrowseItem> outList = new();
            foreach (var tag in tags)
            {
                PSBrowseItem b = new();

                b.Name = tag.Name;
                b.DataType = tag.GetTypeText();

                outList.Add(b);
            }

            return outList;
        }
    }



}
