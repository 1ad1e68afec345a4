/*
 * Polls one Delta PLC through the HslCommunication DeltaSerialOverTcp client over a TCP pipe,
 * following the same per-tag flow as the DeltaTcpNet driver. BulkInit stores the device, sets the
 * station and PLC series, and attaches a persistent TCP pipe. It must run before Connect, Close or
 * BulkReadDevice, because all three use the client or the device it saves. BulkReadDevice writes
 * each tag's typed result into the tag's own OperateResult and updates its timestamp and good or
 * bad counter. The static BrowserItem is separate: it lists the tags of an Allen-Bradley
 * controller at a given host and port as PSBrowseItem entries.
 */
using System;
using System.Collections.Generic;

using IxbeVex;
using HslCommunication;
using HslCommunication.ModBus;
using HslCommunication.Profinet.Delta;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;

namespace RealDriver.Delta
{
	public class RealDriverPLCDeltaSerialOverTcp : RealDriverBase
	{
		public static int OneBulkMaxBytes = 100;

		/// <summary>
		/// Built in BulkInit. Connect and Close use it directly, and the tag reads reach it through
		/// InnerDriverBase.
		/// </summary>
		DeltaSerialOverTcp InnerDriver;

		List<MyReadPair> AllReadList;


		MyDevicePLCDeltaSerialOverTcp myDevice;

		/// <summary>
		/// Configuration only; always returns true, and a bad address surfaces later in Connect or
		/// in the reads. A device of any type other than MyDevicePLCDeltaSerialOverTcp makes the
		/// as-cast null, and the Station assignment then throws.
		/// </summary>
		public override bool BulkInit(MyDevice device)
		{
			myDevice = device as MyDevicePLCDeltaSerialOverTcp;
			InnerDriver = new DeltaSerialOverTcp();
			InnerDriver.Station = myDevice.Station;
			InnerDriver.Series = myDevice.PlcType;
			var pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);

			// Timeouts are in milliseconds, so each connect or per-tag reply may wait up to 5
			// seconds.
			pipeTcpNet.ConnectTimeOut = 5000;
			pipeTcpNet.ReceiveTimeOut = 5000;
			pipeTcpNet.SleepTime = 0;
			pipeTcpNet.SocketKeepAliveTime = -1;
			pipeTcpNet.IsPersistentConnection = true;

			InnerDriver.CommunicationPipe = pipeTcpNet;
			// Without this, the inherited InnerDriverBase used by BulkReadDevice would not reach
			// this client.
			InnerDriverBase = InnerDriver;

			return true;
		}
		/// <summary>
		/// One library call per tag. A failure sets ErrorCode to -1 and increments BadTimes but
		/// keeps the previous Content, so Content is only meaningful while ErrorCode is 0.
		/// </summary>
		public override bool BulkReadDevice()
		{
			foreach (var group in myDevice.GroupList.Values)
			{
				foreach (var tag in group.TagList.Values)
				{
					// Taken once per tag, before its read. When replies are slow, consecutive tags
					// can carry different seconds.
					var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


					switch (tag.DataType)
					{
						case DataType.Bool:
							{
								OperateResult<bool> fvalue = null;
								// The tag's Value must be an OperateResult<bool> here. Any other
								// type makes fvalue null, the assignments throw, and the poll ends
								// for all later tags.
								fvalue = tag.Value as OperateResult<bool>;
								var rr = InnerDriverBase.ReadBool(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.Byte:
							{
								OperateResult<byte> fvalue = null;
								fvalue = tag.Value as OperateResult<byte>;
								// Reads one unit and keeps only its low byte.
								var rr = InnerDriverBase.Read(tag.AddrValue, 1);
								if (rr.IsSuccess)
								{
									// Keeps element 1 of the raw reply and drops element 0, which
									// requires a reply of at least two bytes.
									fvalue.Content = rr.Content[1];
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.SByte:
							{
								OperateResult<sbyte> fvalue = null;
								fvalue = tag.Value as OperateResult<sbyte>;
								var rr = InnerDriverBase.Read(tag.AddrValue, 1);
								if (rr.IsSuccess)
								{
									// Same byte as the Byte case, reinterpreted as signed, so 200
									// becomes -56.
									fvalue.Content = (sbyte)rr.Content[1];
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.Int16:
							{
								OperateResult<short> fvalue = null;
								fvalue = tag.Value as OperateResult<short>;
								var rr = InnerDriverBase.ReadInt16(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.UInt16:
							{
								OperateResult<ushort> fvalue = null;
								fvalue = tag.Value as OperateResult<ushort>;
								var rr = InnerDriverBase.ReadUInt16(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;

									// Only this case stores the library message. The other types
									// keep whatever Message already held.
									fvalue.Message = rr.Message;

								}
							}
							break;

						case DataType.Int32:
							{
								OperateResult<int> fvalue = null;
								fvalue = tag.Value as OperateResult<int>;
								var rr = InnerDriverBase.ReadInt32(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.UInt32:
							{
								OperateResult<uint> fvalue = null;
								fvalue = tag.Value as OperateResult<uint>;
								var rr = InnerDriverBase.ReadUInt32(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.Int64:
							{
								OperateResult<long> fvalue = null;
								fvalue = tag.Value as OperateResult<long>;
								var rr = InnerDriverBase.ReadInt64(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.UInt64:
							{
								OperateResult<ulong> fvalue = null;
								fvalue = tag.Value as OperateResult<ulong>;
								var rr = InnerDriverBase.ReadUInt64(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.Float32:
							{
								OperateResult<float> fvalue = null;
								fvalue = tag.Value as OperateResult<float>;

								var rr = InnerDriverBase.ReadFloat(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.Double64:
							{
								OperateResult<double> fvalue = null;
								fvalue = tag.Value as OperateResult<double>;

								var rr = InnerDriverBase.ReadDouble(tag.AddrValue);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
						case DataType.String:
							{
								OperateResult<string> fvalue = null;
								fvalue = tag.Value as OperateResult<string>;

								// Every string tag is requested with a length of 1, whatever its
								// configuration.
								var rr = InnerDriverBase.ReadString(tag.AddrValue, 1);
								if (rr.IsSuccess)
								{
									fvalue.Content = rr.Content;
									fvalue.ErrorCode = 0;
									tag.UpdateTime = time;
									tag.GoodTimes++;
								}
								else
								{
									fvalue.ErrorCode = -1;
									tag.UpdateTime = time;
									tag.BadTimes++;
								}
							}
							break;
					}
				}
			}

			//check value ok,not check tag ok
			foreach (var group in myDevice.GroupList.Values)
			{
				foreach (var tag in group.TagList.Values)
				{
					// Returns true as soon as any tag holds ErrorCode 0, so one good tag is
					// enough. The result is false only when all tags are bad or there are none.
					if (tag.Value.ErrorCode == 0)
						return true;
				}
			}

			return false;
		}
		public override bool Close()
		{
			// Returns the outcome of ConnectClose as a bool and logs it.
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
			// Opens the connection explicitly. The log line includes the device's IP and port, so
			// a failure can be traced to a specific PLC.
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
		/// Independent of any instance: it opens its own connection, so it can run before BulkInit.
		/// It returns null when enumeration fails and an empty list when the controller reports no
		/// tags. Otherwise it returns one entry per tag, in reply order, holding the tag's name and
		/// type text.
		/// </summary>
		public static List<PSBrowseItem> BrowserItem(string node, int port)
		{
			AllenBradleyNet plc = new AllenBradleyNet();
			// Slot 0 is used for every browse.
			plc.Slot = 0;

			var pipeTcpNet = new PipeTcpNet(node, port);
			pipeTcpNet.ConnectTimeOut = 5000;
			// The receive wait here is up to 10 seconds, twice the 5 seconds used for polling.
			pipeTcpNet.ReceiveTimeOut = 10000;
			plc.CommunicationPipe = pipeTcpNet;

			var rr = plc.TagEnumerator();
			if (!rr.IsSuccess)
				return null;

			AbTagItem[] tagItems = rr.Content;

			List<PSBrowseItem> mylist = new List<PSBrowseItem>();

			foreach (var tagItem in tagItems)
			{
				PSBrowseItem item = new PSBrowseItem();
				item.Name = tagItem.Name;
				item.DataType = tagItem.GetTypeText();
				mylist.Add(item);
			}
			return mylist;


		}
	}

}
