/*
 * Reads tags from an Omron Host Link device reached over TCP. BulkInit must run first: it copies
 * the device's unit addressing and data format into a new OmronHostLinkOverTcp, attaches a
 * persistent TCP pipe to the device's IP and port, and stores the driver as both InnerDriver and
 * InnerDriverBase. Connect and Close open and close that connection. BulkReadDevice polls every
 * tag of every group, one read at a time, and writes each value or error code into the tag's
 * OperateResult along with its counters and timestamp.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using System;
using System.Collections.Generic;

namespace RealDriver.PLCOmron
{
	public class RealDrivePLCOmronHostLinkOverTcp : RealDriverBase
	{
		private OmronHostLinkOverTcp? InnerDriver;
		private List<MyReadPair>? AllReadList;
		public static int OneBulkMaxBytes = 100;
		private MyDevicePLCOmronHostLinkOverTcp? myDevice;
		public override bool BulkInit(MyDevice device)
		{
			// The device must be a MyDevicePLCOmronHostLinkOverTcp; any other type leaves myDevice
			// null, and the property reads below throw a NullReferenceException.
			myDevice = device as MyDevicePLCOmronHostLinkOverTcp;

			OmronHostLinkOverTcp omronHostLink = new OmronHostLinkOverTcp();

			/*根据需要直接设置UnitNumber 、 SID 、 DA2 、 SA2 属性值。*/
			omronHostLink.UnitNumber = myDevice.UnitNumber;
			omronHostLink.SID = myDevice.SID;
			omronHostLink.DA2 = myDevice.DA2;
			omronHostLink.SA2 = myDevice.SA2;

			/*根据需要设置数据读取的高低位和高低字*/
			omronHostLink.ByteTransform.DataFormat = myDevice.DataFormat; //如果时欧姆龙的PLC,这一句可以不添加


			PipeTcpNet pipe = new PipeTcpNet(myDevice.IP, myDevice.Port);
			pipe.ConnectTimeOut = 5000; //连接超时 单位毫秒
			pipe.ReceiveTimeOut = 5000; //收到超时时间
			pipe.SleepTime = 0;//发送后延时时间,用于短信猫等设备
			pipe.SocketKeepAliveTime = -1;//连接保活心跳包检测时间，单位秒，-1为禁用状态
			pipe.IsPersistentConnection = true;//长连接
			

			omronHostLink.CommunicationPipe = pipe;


			InnerDriver = omronHostLink;
			// BulkReadDevice reads through InnerDriverBase, while Connect and Close use
			// InnerDriver; both refer to this same object.
			InnerDriverBase = omronHostLink;

			return true;
		}



		public override bool BulkReadDevice()
		{

			foreach (var group in myDevice.GroupList.Values)
			{
				foreach (var tag in group.TagList.Values)
				{
					// The timestamp is taken for each tag as local wall-clock text. It is stamped
					// whether or not the read succeeds, so a failed tag still shows when it was
					// last tried.
					var UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

					// Each case sends one request for one tag, so a device with 50 tags costs 50
					// round trips per poll. Types outside these cases are left untouched, keeping
					// their previous value and counters.
					switch (tag.DataType)
					{
						case DataType.Bool:
							{
								// The tag's Value must already hold an OperateResult of the
								// matching type. Otherwise the cast gives null and the assignment
								// throws out of this method, abandoning the rest of the poll.
								var tagValue = tag.Value as OperateResult<bool>;
								var retM = InnerDriverBase!.ReadBool(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue!.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									// On failure the previous Content is kept and only ErrorCode
									// marks it stale. GoodTimes and BadTimes together count every
									// attempt.
									tagValue!.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;
							}
							break;
						case DataType.Byte:
							{
								var tagValue = tag.Value as OperateResult<byte>;
								// Read returns a byte array; only its second (low) byte is kept.
								var retM = InnerDriverBase!.Read(tag.AddrValue, 1);

								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content[1];
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;
							}
							break;
						case DataType.SByte:
							{
								var tagValue = tag.Value as OperateResult<sbyte>;
								var retM = InnerDriverBase!.Read(tag.AddrValue, 1);
								if (retM.IsSuccess)
								{
									// The unchecked cast reinterprets the byte, so 200 (0xC8)
									// becomes -56.
									tagValue.Content = (sbyte)retM.Content[1];
									tagValue.ErrorCode = 0;

									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;
							}
							break;
						case DataType.Int16:
							{
								var tagValue = tag.Value as OperateResult<Int16>;
								var retM = InnerDriverBase!.ReadInt16(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;
							}
							break;

						case DataType.UInt16:
							{
								var tagValue = tag.Value as OperateResult<UInt16>;
								var retM = InnerDriverBase!.ReadUInt16(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
									// UInt16 is the only case that copies the library's failure
									// message onto the tag.
									tagValue.Message = retM.Message;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;

						case DataType.Int32:
							{
								var tagValue = tag.Value as OperateResult<Int32>;
								var retM = InnerDriverBase!.ReadInt32(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;

						case DataType.UInt32:
							{
								var tagValue = tag.Value as OperateResult<UInt32>;
								var retM = InnerDriverBase!.ReadUInt32(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;
						case DataType.Int64:
							{
								var tagValue = tag.Value as OperateResult<Int64>;
								var retM = InnerDriverBase!.ReadInt64(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;
						case DataType.UInt64:
							{
								var tagValue = tag.Value as OperateResult<UInt64>;
								var retM = InnerDriverBase!.ReadUInt64(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;

						case DataType.Float32:
							{
								var tagValue = tag.Value as OperateResult<float>;
								var retM = InnerDriverBase!.ReadFloat(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;
						case DataType.Double64:
							{
								var tagValue = tag.Value as OperateResult<double>;
								var retM = InnerDriverBase!.ReadDouble(tag.AddrValue);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;

							}
							break;
						case DataType.String:
							{
								var tagValue = tag.Value as OperateResult<string>;


								// The length argument is fixed at 1 for every string tag, whatever
								// the tag's configuration.
								var retM = InnerDriverBase!.ReadString(tag.AddrValue, 1);
								if (retM.IsSuccess)
								{
									tagValue.Content = retM.Content;
									tagValue.ErrorCode = 0;
									tag.GoodTimes += 1;
								}
								else
								{
									tagValue.ErrorCode = -1;
									tag.BadTimes += 1;
								}
								tag.UpdateTime = UpdateTime;
							}
							break;


						default:
							break;
					}

				}
			}




			// The poll counts as successful if any tag has ErrorCode 0. With 10 tags where 9 fail
			// and 1 succeeds this returns true; a device with no tags, or where every tag failed,
			// returns false. Tags of unhandled types are also checked here, using whatever
			// ErrorCode they already held.
			foreach (var group in myDevice.GroupList.Values)
			{
				foreach (var tag in group.TagList.Values)
				{
					if (tag.Value.ErrorCode == 0)
					{
						return true;
					}
				}
			}

			return false;
		}


		public override bool Close()
		{

			// Close and Connect both turn the library result into a bool and log it; neither
			// retries.
			var ret = InnerDriver.ConnectClose();
			if (ret.IsSuccess)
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
			var ret = InnerDriver.ConnectServer();
			if (ret.IsSuccess)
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

	}
}
