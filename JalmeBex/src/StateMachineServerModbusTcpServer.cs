/*
 * Publishes device tag values through a Modbus TCP server and passes Modbus client writes back to
 * the devices. Init creates the real server for the configured server type and bulk-maps its
 * addresses, registering handlers for writes to 0x coils and 4x registers. task_work then sets
 * WORK and calls Run about once a second; in WORK, Run copies each enabled tag with a good value
 * to its server address. A client write reaches a handler that checks read-only flags and address
 * type, builds a write tag for the device address and queues it on the device tag's state machine.
 */
using Newtonsoft.Json.Linq;
using Opc.Ua;
using IxbeVex;
using System;
using System.Diagnostics;
using System.Threading;

namespace JalmeBex
{
    /// <summary>
    /// Modbus Tcp Server (1.  server一定是我们自己的量所以存储为server 2.driver.drivertag是modbustcp设备的量，将这些量发布出去)
    /// 一个modbustcp实际运行操作 modbustcp设备的driver 、modbustcp的server
    /// </summary>
    public class StateMachineServerModbusTcpServer : StateMachineServerBase
    {

        

        public MyServerBase m_server = null;
        public MyServerBase GetSelf()
        {
            return m_server;
        }

        public override MyBox GetBox()
        {
            return m_server.GetBox();
        }




        /// <summary>
        /// Must succeed before task_work's loop starts, because it binds m_server and RealServer,
        /// which UpdateOutValue_Server and the write handlers use. Any exception, including one
        /// from BulkInit, is logged and returns false.
        /// </summary>
        public override bool Init(MyServerBase server, CancellationToken token)
        {
            try
            {
                m_server = server;
                this.m_token = token;


                //根据不同的server 类型生成不同的 真实服务端
                this.RealServer = MyDataSrc.NewRealServer(server.ServerType);
                // A server type the factory does not map leaves RealServer null; Init then fails
                // and task_work returns without starting the loop.
                if (RealServer == null)
                {
                    return false;
                }



     
                //打开modbustcp服务端需要批量映射地址
                this.RealServer.BulkInit(server, ModBusMonitorAddress_OnWrite_4X, ModBusMonitorAddress_OnWrite_0X<bool>);



            }
            catch (System.Exception ex)
            {
                MyLogger.Error(ex.Message);
                return false;
            }

            return true;
        }



        /// <summary>
        /// Drives the machine passed in: Init, Status and Run are called on statemachine, while the
        /// final Close uses this instance's RealServer. Blocks until the token is cancelled.
        /// </summary>
        public override void task_work(CancellationToken token, StateMachineServerBase statemachine, MyServerBase server)
        {
            MyLogger.Warn("start gateway:  device " + server.Name);
            bool bInited = false;
            Stopwatch sw = new Stopwatch();
            try
            {
                bInited = statemachine.Init(server, token);

                if (!bInited)
                {
                    return;
                }


                statemachine.Status = IxbeVex.ENUM_STATUS_CONN.WORK;


                statemachine.Enable = true;//此时 状态机其他线程可以工作了


                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        sw.Reset();
                        sw.Start();
                        //就绪后 业务线程
                        statemachine.Run();
                    }
                    catch (System.Exception ex)
                    {
                        MyLogger.Error(ex.Message);
                        if (ex.InnerException != null)
                        {
                            MyLogger.Error(ex.InnerException.ToString());
                        }
                        // This pause is measured by the stopwatch in finally, so no padding sleep
                        // follows it.
                        Thread.Sleep(1000);//避免发送消息太快
                    }
                    finally
                    {

                        sw.Stop();
                        // Pads each cycle to about 1000 ms: if Run took 200 ms the thread sleeps
                        // 800 ms; at 1000 ms or more nothing is added.
                        long waittime = 1000 - sw.ElapsedMilliseconds;
                        if (waittime > 0)
                        {
                            Thread.Sleep((int)waittime);
                        }
                        // The stopwatch stopped before the padding sleep, so this warning measures
                        // the work and any error pause, not the padding.
                        if (sw.ElapsedMilliseconds > 3000)
                        {
                            MyLogger.Warn($"{server.Name} cycle time too long : {sw.ElapsedMilliseconds} ms");
                        }
                    }
                }

                // Reached only when the loop ends by cancellation; the early return after a failed
                // Init skips it.
                RealServer.Close();
            }
            catch (System.Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
            finally
            {
                MyLogger.Warn("exit task driver:  device " + server.Name);
            }

            return;
        }


        public override bool Run()
        {
            // Only WORK does anything: each call pushes all tag values once. The other known
            // statuses do nothing and an unknown value is only logged; the result is always false
            // and task_work ignores it.
            switch (this.m_status)
            {
                /////////////// 检查是否超时 ///////////            
                case IxbeVex.ENUM_STATUS_CONN.WORK:
                    {
                        //1 更新状态机 
                        //不订阅tag的检查改值，push的方式更新状态机                          
                        UpdateOutValue_Server();
                    }
                    break;

                ////////////////// 等待连接状态机 ////////////
                case IxbeVex.ENUM_STATUS_CONN.INIT:
                    {
                        //连接过程是同步的 这里不用处理这个状态          
                    }
                    break;


                case IxbeVex.ENUM_STATUS_CONN.OFFLINE:
                    {
                        //网络异常后 回到初始状态
                    }
                    break;


                //////////////// 异常状态 ////////////////  
                case IxbeVex.ENUM_STATUS_CONN.OFF:
                    {
                        //同步操作不需要检查这些状态
                    }
                    break;

                case IxbeVex.ENUM_STATUS_CONN.ERROR:
                    {

                    }
                    break;

                default:
                    MyLogger.Error("ENUM_STATUS_CONN.default");
                    break;

            }

            return false;
        }

        /// <summary>
        /// Step keyed on the substatus: READ_POLL pushes values the same way as Run in WORK, and
        /// any other substatus is only logged. task_work does not call it.
        /// </summary>
        public override bool RunWork()
        {

            switch (m_substatus)
            {
                case IxbeVex.ENUM_SUBSTATUS_CONN.READ_POLL:
                    //采集数据
                    UpdateOutValue_Server();//整体读写
                    break;
                default:
                    MyLogger.Error("ENUM_SUBSTATUS_CONN.default");
                    break;
            }

            return true;
        }


        /// <summary>
        /// 把所有分组标签的当前值写到 modbustcp server
        /// </summary>
        /// <returns></returns>
        public override bool UpdateOutValue_Server()
        {
            // Returns true once the loop completes, even when some tags failed; false only when an
            // exception is thrown and logged.
            try
            {
                // Reaches the Modbus TCP real server through the server's own stateMachine, so
                // m_server must be a MyServerModbus whose machine is a
                // StateMachineServerModbusTcpServer.
                MyServerModbus server = this.m_server as MyServerModbus;
                StateMachineServerModbusTcpServer statemachine = server.stateMachine as StateMachineServerModbusTcpServer;
                RealServer.ModbusServer.RealServerModbusTcp realserver = statemachine.RealServer as RealServer.ModbusServer.RealServerModbusTcp;


                System.Diagnostics.Stopwatch sw = Stopwatch.StartNew();
                sw.Start();
                int ok = 0;
                int fail = 0;
                //遍历所有的分组标签
                foreach (MyServerGroup group in server.ServerGroupList.Values)
                {
                    foreach (MyServerTag stag in group.ServerTagList.Values)
                    {
                        MyTag mytag = stag.myTag;

                        // Skips tags with no bound device tag, a nonzero value error code or
                        // Enable off, and counts them as neither ok nor fail. Example: 10 tags, 2
                        // disabled and 1 failing write give ok = 7, fail = 1.
                        if (mytag != null && mytag.Value.ErrorCode == 0 && stag.Enable)
                        {
                            var result = realserver.Write2Server(mytag.DataType, mytag.Value, stag.ServerAddrType, stag.ServerAddrValue);

                            if (result != null && result.IsSuccess)
                            {
                                ok++;
                            }
                            else
                            {
                                fail++;
                                MyLogger.Error($"{mytag.Name} {mytag.AddrValue} 转发到 {stag.ServerAddrValue} 失败 : {result?.Message}");
                            }
                        }
                    }

                }


                // Summaries are logged only for nonzero counts, so a cycle in which every tag is
                // skipped logs nothing.
                if (ok > 0)
                {
                    MyLogger.Warn($"  {ok} 个tag转发到 modbustcp server 成功，耗费时间 {sw.ElapsedMilliseconds} ms");
                }
                if (fail > 0)
                {
                    MyLogger.Error($"  {fail} 个tag转发到 modbustcp server 失败");
                }


                return true;


            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }

            return false;

        }

        /// <summary>
        /// Handler for a client write to a mapped coil, with T bound to bool by Init. It refuses
        /// the write when the server or the server tag is read-only or the address type is not "0";
        /// otherwise it queues the write to the device and leaves the tag's value unchanged here.
        /// </summary>
        private void ModBusMonitorAddress_OnWrite_0X<T>(MonitorWriteAddress arg1, T arg2)
        {
            try
            {
                MyServerTag stag = arg1.myServerTag;
                if (stag == null)
                {
                    return;
                }
                if (stag.myTag == null)
                {
                    return;
                }
                if (m_server.ReadOnly || stag.ReadOnly)
                {
                    MyLogger.Error("0x write failed:  readonly : Writing data to the device has been disabled.\r\n");
                    return;
                }
                if (stag.ServerAddrType != "0")
                {
                    MyLogger.Error(" write failed:  addr type : Only 0x registers can be written.\r\n");
                    return;
                }

                MyTag tag = stag.myTag;

                // Read before queuing, only for the log line.
                string oldvalue = tag.GetValueContentAsString();

                //选用 MyDevice的IDevice
                StateMachineDataBase statemachine = (StateMachineDataBase)tag.GetStateMachine();

                //模拟写命令
                MyTag wtag = new MyTag();
                // A fresh tag carries the device address and data type, so the mission targets the
                // device address, not the server address; bit masking is off, so arg2 becomes the
                // whole value.
                wtag.DataType = stag.myTag.DataType;
                wtag.AddrType = stag.myTag.AddrType;
                wtag.AddrValue = stag.myTag.AddrValue;
                wtag.BitEnable = false;
                wtag.BitMask = 0;
                wtag.NewValue(arg2);//这个<T>直接拷贝出BIT OR的值
                Mission missionWriteTag = new Mission();
                missionWriteTag.WriteTag = wtag;
                missionWriteTag.Type = MissionType.WriteVaue;
                // The log reports EnqueueMission's result on the state machine that owns the
                // device tag.
                HslCommunication.OperateResult ret = statemachine.EnqueueMission(missionWriteTag);
                if (ret.IsSuccess)
                    MyLogger.Warn($"0x write succes: address={wtag.AddrValue}, datatype={wtag.DataType}, oldvalue={oldvalue}, newvalue={arg2}");
                else
                    MyLogger.Error($"0x write failed: address={wtag.AddrValue}, datatype={wtag.DataType}, oldvalue={oldvalue}, newvalue={arg2}");

            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
        }

        /// <summary>
        /// 问题是需要设备的drv 和driver变量
        /// 之前所以位写4X的地方都是
        /// </summary>
        private void ModBusMonitorAddress_OnWrite_4X(MonitorWriteAddress arg1, byte[] arg2)
        {
            // Handler for client writes to mapped holding registers: the same checks as the coil
            // handler, but the address type must be "4", and the raw register bytes are decoded
            // into the device tag's data type.
            try
            {
                MyServerTag stag = arg1.myServerTag;
                if (stag == null)
                {
                    return;
                }
                if (stag.myTag == null)
                {
                    return;
                }
                if (m_server.ReadOnly || stag.ReadOnly)
                {
                    MyLogger.Error("0x write failed:  readonly : Writing data to the device has been disabled.\r\n");
                    return;
                }
                if (stag.ServerAddrType != "4")
                {
                    MyLogger.Error(" write failed:  addr type : Only 4x registers can be written.\r\n");
                    return;
                }

                MyTag tag = stag.myTag;

                string oldvalue = tag.GetValueContentAsString();

                //选用 MyDevice的IDevice
                StateMachineDataBase statemachine = (StateMachineDataBase)tag.GetStateMachine();

                //模拟写命令
                MyTag wtag = new MyTag();
                // Unlike the coil handler, BitEnable and BitMask are copied from the device tag,
                // so the write carries the same bit configuration.
                wtag.DataType = stag.myTag.DataType;
                wtag.AddrType = stag.myTag.AddrType;
                wtag.AddrValue = stag.myTag.AddrValue;
                wtag.BitEnable = stag.myTag.BitEnable;//配置的byte，位掩码
                wtag.BitMask = stag.myTag.BitMask;
                // 客户端写入的寄存器按网关自己的字节序（发布数值所用的 DataFormat）解码，写设备时再由设备驱动编码
                wtag.NewValueFromArray(arg2, new HslCommunication.Core.ByteTransform { DataFormat = ((MyServerModbus)m_server).DataFormat });
                Mission missionWriteTag = new Mission();
                missionWriteTag.WriteTag = wtag;
                missionWriteTag.Type = MissionType.WriteVaue;
                HslCommunication.OperateResult ret = statemachine.EnqueueMission(missionWriteTag);
                if (ret.IsSuccess)
                    MyLogger.Warn($"0x write succes: address={wtag.AddrValue}, datatype={wtag.DataType}, oldvalue={oldvalue}, newvalue={arg2}");
                else
                    MyLogger.Error($"0x write failed: address={wtag.AddrValue}, datatype={wtag.DataType}, oldvalue={oldvalue}, newvalue={arg2}");

            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
        }
    }
}
