/*
 * Hosts an MQTT server whose connection check accepts one fixed user name and password, and
 * exposes every public static method marked HslMqttApi as an RPC call once Start registers the
 * class. Those calls read shared state held on Program: they walk the box, driver, channel, device
 * and group dictionaries to return tag values as JSON, and they return system tags, notify
 * messages and history query results. SetBoxFile checks an uploaded configuration file, replaces
 * the file on disk, then restarts the data source and the sync client so the new file takes
 * effect. Writes and browse requests for a device are wrapped in Mission objects and queued on
 * that device's state machine, and PostAlmMsg routes incoming alarm messages to a notifier queue
 * chosen by their send method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HslCommunication.MQTT;
using System.Security.Cryptography;
using HslCommunication.Reflection;
using IxbeVex;
using HslCommunication;
using RealDriver.OpcDaClient;
using RealDriver.OpcUaClient;
using RealDriver.PLC.AB;
using Opc.Ua;
using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace JalmeBex
{
    public class MyMqttServer
    {
        /// <summary>
        /// Created by Start and null until then, which is why Stop uses a null-conditional call.
        /// </summary>
        private MqttServer ?mqttServer;

        public void Start(int port)
        {
            try
            {
                mqttServer = new MqttServer(); //  null 表示非加密,后面参数二选一，秘密的话使用秘钥对

                // Handlers are attached before ServerStart so that every connection, including the
                // first, passes through the credential check.
                mqttServer.ClientVerification += MqttServer_ClientVerification;

                mqttServer.OnClientConnected += MqttServer_OnClientConnected;
                mqttServer.OnClientDisConnected += MqttServer_OnClientDisConnected;

                mqttServer.ServerStart(port);

                // Registers the HslMqttApi methods of this type as RPC topics under the class
                // name; MyMqttSyncClient calls "MyMqttServer/PostAlmMsg" through this
                // registration. Because the methods are static, no instance state is shared with
                // them.
                mqttServer.RegisterMqttRpcApi(typeof(MyMqttServer));


                MyLogger.Warn($"监听{port}成功");
            }
            catch (Exception ex)
            {
                // Any failure while creating, hooking or starting the server is only logged. The
                // caller is not told, and mqttServer may then hold a server that is not listening.
                MyLogger.Error($"监听{port}失败: {ex.Message}");
            }
        }

        private void MqttServer_OnClientDisConnected(MqttSession session)
        {
        }

        private void MqttServer_OnClientConnected(MqttSession session)
        {
        }

        public void Stop()
        {
            // Does nothing if Start never created a server.
            mqttServer?.ServerClose();
        }


        /// <summary>
        /// 客户端的连接验证事件，可以对客户端的用户名及密码进行验证，如果需要对用户名及密码加密，可以自行设置。
        /// </summary>
        /// <param name="mqttSession">会话</param>
        /// <param name="clientId">客户端的ID</param>
        /// <param name="userName">用户名</param>
        /// <param name="passwrod">密码</param>
        /// <returns>是否成功连接</returns>
        private static int MqttServer_ClientVerification(MqttSession mqttSession, string clientId, string userName, string passwrod)
        {// return_code = 0  succeed

            //判断用户名和密码是否正确，如果不正确，则会返回错误码，拒绝连接.
            MyLogger.Warn($"mqtt client connected, IP: {mqttSession.EndPoint.Address}, id: {clientId}");

            // Both values use exact, case-sensitive string equality, and clientId plays no part in
            // the decision.
            if (userName == "admin" && passwrod == "MQTT_PASSWORD_PLACEHOLDER")
            {
                return 0;
            }

            // Any non-zero code refuses the connection; in MQTT 3.1.1, 4 is the return code for a
            // bad user name or password.
            return 4;
        }



        /// <summary>
        /// Result codes: -1 for an MD5 or box-type mismatch, -2 when the file cannot be written, -3
        /// for any other exception, and 0 on success with Data set to the box SN. The file is
        /// always written to MyConfig.filePathName.
        /// </summary>
        [HslMqttApi]
        public static MyResponse SetBoxFile(string filename, string filecontent, string md5string, BoxType boxtype)
        {
            MyResponse rep = new();

            try
            {
                string filePathName = MyConfig.filePathName;

                MyLogger.Info($"SetBoxFile {filePathName}");

                //计算MD5
                string md51 = "";
                // Hashes the ASCII bytes of the content and renders them as 32 lowercase hex
                // characters; for example, "abc" gives 900150983cd24fb0d6963f7d28e17f72. ASCII
                // encoding turns non-ASCII characters into '?', so the sender must hash the
                // content the same way.
                using (MD5 md5 = MD5.Create())
                {
                    byte[] data = Encoding.ASCII.GetBytes(filecontent);
                    byte[] hash = md5.ComputeHash(data);
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    md51 = sb.ToString();
                }
                // The comparison is case-sensitive, so a sender whose digest is in uppercase hex
                // is rejected with -1.
                if (md51 != md5string)
                {
                    MyLogger.Error($"update failed md5 calc failed");
                    rep.Code = -1;
                    rep.Msg = "md5 calc failed";
                    return rep;
                }

                //检查型号
                if (boxtype != Program.GetDefaultBox().BoxType)
                {
                    MyLogger.Error("box型号不匹配");
                    rep.Code = -1;
                    rep.Msg = "box型号不匹配";
                    return rep;
                }
                //写文件
                if (File.Exists(filePathName))
                {
                    // Keeps the previous file under a backup name ending in a 14-digit
                    // yyyyMMddHHmmss suffix. If a backup with that name already exists, File.Move
                    // throws and the outer catch returns -3.
                    File.Move(filePathName, filePathName + "-" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                }

                try
                {
                    // If this write fails after the move above, the previous content remains only
                    // under its backup name.
                    File.WriteAllText(filePathName, filecontent);
                    MyLogger.Info($"{filePathName} file write success ");
                }
                catch (Exception ex)
                {
                    MyLogger.Error($"file write failed " + ex.Message);
                    rep.Code = -2;
                    rep.Msg = "file write failed " + ex.Message;
                    return rep;
                }


                //update memory file
                MyLogger.Info($"starting reload ");
                // Stop must run before Start so that the data source rebuilds its boxes from the
                // newly written file.
                Program._myDataSrc?.Stop();
                Program._myDataSrc?.Start();
                // Runs after the reload so that the box name comes from the new configuration.
                Program.UpdateBoxName();

                // Reconnects the sync client to the notify address on fixed port 18833; its Start
                // closes any existing connection first.
                Program._myMqttSyncClient?.Start(Program.GetNotifyIp(), 18833);

                MyLogger.Info($"finish reload ");
                //back to status ok
                rep.Code = 0;
                // The SN is read after the reload, so it reflects the new file.
                rep.Data = Program.GetDefaultBox().SN;
                return rep;
            }
            catch (Exception ex)
            {
                MyLogger.Error("SetBoxFile " + ex.Message);
                rep.Code = -3;
                rep.Msg = ex.Message;
                return rep;
            }
        }


        [HslMqttApi]
        public static string GetBoxFile(string filename)
        {
            // An empty string is returned both when the file is missing and when reading fails, so
            // a caller cannot tell these cases apart from an empty file.
            MyLogger.Info($"GetBoxFile {MyConfig.filePathName}");

            if (File.Exists(MyConfig.filePathName) == false)
            {
                return "";
            }

            try
            {
                string filecontent = File.ReadAllText(MyConfig.filePathName);
                return filecontent;
            }
            catch (Exception ex)
            {
                MyLogger.Error($"file write failed " + ex.Message);
                return "";
            }
        }


        /// <summary>
        /// Runs "reboot" through /bin/bash -c, so it needs a Linux host with bash. WaitForExit
        /// blocks this RPC call until the command returns.
        /// </summary>
        [HslMqttApi]
        public static void Reboot(int a, int b)
        {
            MyLogger.Error($"Reboot");
            string command = "reboot";

            var process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = "/bin/bash";
            process.StartInfo.Arguments = $"-c \"{command} \"";
            process.Start();
            process.WaitForExit();
        }

        [HslMqttApi]
        public static string GetIOData(string boxName, string driverName, string channelName, string deviceName, string groupName, List<string> tagNameList)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool exist = false;
            MyBox? myBox;
            // Each level of the lookup chain returns a plain error message instead of JSON when a
            // name is missing, so callers must be able to recognise a non-JSON reply.
            exist = Program._myDataSrc.BoxList.TryGetValue(boxName, out myBox);

            if (exist == false)
            {
                string logmsg = $"the request boxName {boxName} is not found, self boxName is {Program._boxName} ";
                MyLogger.Error(logmsg);

                return logmsg;
            }


            MyDriver? myDriver1;
            exist = myBox.DriverList.TryGetValue(driverName, out myDriver1);
            if (exist == false)
            {
                string logmsg = $"the request driverName {driverName} is not found";
                MyLogger.Error(logmsg);
                return logmsg;
            }

            MyChannel? myChannel;
            exist = myDriver1.ChannelList.TryGetValue(channelName, out myChannel);
            if (exist == false)
            {
                string logmsg = $"the request channelName {channelName} is not found";
                MyLogger.Error(logmsg);
                return logmsg;
            }

            MyDevice? myDevice;
            exist = myChannel.DeviceList.TryGetValue(deviceName, out myDevice);
            if (exist == false)
            {
                string logmsg = $"the request deviceName {deviceName} is not found";
                MyLogger.Error(logmsg);
                return logmsg;
            }

            MyGroup? myGroup;
            exist = myDevice.GroupList.TryGetValue(groupName, out myGroup);
            if (exist == false)
            {
                string logmsg = $"the request groupName {groupName} is not found";
                MyLogger.Error(logmsg);
                return logmsg;
            }


            JObject jo = new JObject();

            // Only tags that have a value and whose name is in tagNameList are added. For example,
            // with the list ["T1","T2"] and a group holding T1=5, T2=null and T3=7, only T1 is
            // added. Contains is a linear search over the list.
            foreach (MyTag myTag in myGroup.TagList.Values)
            {
                if (myTag.Value != null && tagNameList.Contains(myTag.Name))
                {
                    myTag.AddToJsonObject(jo);
                }
            }
            string str_json = jo.ToString();

            sw.Stop();

            return str_json;
        }


        /// <summary>
        /// 以MQTT　RPC协议提供访问
        /// </summary>
        /// <returns>系统基础信息的json字符串</returns>
        [HslMqttApi]
        public static string GetSysData(string boxName)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool exist = false;
            MyBox? myBox;
            exist = Program._myDataSrc.BoxList.TryGetValue(boxName, out myBox);

            if (exist == false)
            {
                string logmsg = $"the request boxName {boxName} is not found, self boxName is {Program._boxName} ";
                MyLogger.Error(logmsg);
                return logmsg;
            }


            JObject jo = new JObject();
            // Returns all system tags of the named box that have a non-null value; no name filter
            // applies here.
            foreach (MyTag myTag in myBox.mySysTagGroup.TagList.Values)
            {
                if (myTag.Value != null)
                {
                    myTag.AddToJsonObject(jo);
                }
            }

            string str_json = jo.ToString();

            sw.Stop();


            return str_json;
        }


        /// <summary>
        /// 以MQTT　RPC协议提供历史消息访问
        /// </summary>
        /// <param name="tmStart">开始时间,格式为 yyyy-M-dd-HH-mm-ss</param>
        /// <param name="tmStop">结束时间,格式为 yyyy-M-dd-HH-mm-ss</param>
        /// <param name="content">消息内容关键字过滤</param>
        /// <param name="src">消息来源关键字过滤</param>
        /// <param name="dst">目标关键字过滤</param>
        /// <param name="dstUserName">目标用户名称</param>
        /// <param name="msgid"> 消息唯一键</param>
        /// <param name="sendstatus">消息发送状态</param>
        /// <param name="sendmethod">消息发送方式</param>
        /// <returns></returns>
        [HslMqttApi]
        public static string GetHisoryData(string boxName, string tmStart, string tmStop, string content, string src, string dst, string dstUserName, string msgid, SendStatus sendstatus, SendMethod sendmethod)
        {
            // Filtering is done by HistoryEF.QueryHistory. A null result returns "", while an
            // empty list returns the text of an empty JSON object.
            List<MyMsgMsg>? ms = HistoryEF.QueryHistory(boxName, tmStart, tmStop, content, src, dst, dstUserName, msgid, sendstatus, sendmethod);

            if (ms == null)
            {
                return "";
            }

            JObject jo = new JObject();

            foreach (MyMsgMsg myMsg in ms)
            {
                myMsg.AddToJsonObject(jo);
            }

            string str_json = jo.ToString();
            return str_json;

        }




        /// <summary>
        /// 给客户端使用，获取Notify的数据,返回值为json
        /// </summary>
        /// <param name="boxName"></param>
        /// <param name="notify"></param>
        /// <returns></returns>
        [HslMqttApi]
        public static string GetNotifyData(string boxName, string notify)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool exist = false;


            MyBox? myBox;
            exist = Program._myDataSrc.BoxList.TryGetValue(boxName, out myBox);

            if (exist == false)
            {
                string logmsg = $"the request boxName {boxName} is not found, self boxName is {Program._boxName} ";
                MyLogger.Error(logmsg);

                return logmsg;
            }


            MyNotify? o;
            // The notify is looked up by name within the box named in the request, and all its
            // messages are serialised into one JSON object.
            exist = myBox.myNotifyList.NotifyList.TryGetValue(notify, out o);


            if (exist == false)
            {
                string logmsg = $"the request notify {notify} is not found ";
                MyLogger.Error(logmsg);
                return logmsg;
            }

            JObject jo = new JObject();
            foreach (MyMsgMsg myMsg in o.MsgList.Values)
            {
                myMsg.AddToJsonObject(jo);
            }

            string str_json = jo.ToString();

            sw.Stop();

            return str_json;
        }


        /// <summary>
        /// 以MQTT　RPC协议提供访问
        /// </summary>
        /// <param name="boxName">采集对象名称</param>
        /// <returns>采集对象的SN码</returns>
        [HslMqttApi]
        public static string GetSN(string boxName)
        {
            //before open the session
            MyLogger.Info($"receive GetSN: {boxName}");

            // Only the default box is checked, not BoxList. Every failure returns "-1", so a real
            // SN of "-1" could not be distinguished from an error.
            MyBox? box = Program.GetDefaultBox();
            if (box == null)
            {
                MyLogger.Error("the box is null");
                return "-1";
            }

            //check name 
            if (box.Name != boxName)
            {
                MyLogger.Error("boxName is dismatch, refused service");
                return "-1";
            }

            if (box.SN == null)
            {
                MyLogger.Error("the box SN is null");
                return "-1";
            }

            return box.SN;
        }

        [HslMqttApi]
        public static List<SoftwareLicensing.LicenseInfoBase>? GetLicense(string boxName)
        {
            MyLogger.Info($"receive GetLicense: {boxName}");
            // boxName is only logged; the license list is the same whichever box is named.
            return Xyz.Instance.LicenseInfoList;
        }


        /// <summary>
        /// 发送报警信息
        /// </summary>
        /// <param name="jsonString">json string</param>
        /// <returns></returns>
        [HslMqttApi]
        public static string PostAlmMsg(string jsonString)
        {
            // Returns "-1" when parsing yields null or the target user is unknown, and "1"
            // otherwise; MyMqttSyncClient treats only "1" as success.
            MyLogger.Warn($"receive PostAlmMsg: {jsonString}");

            // Malformed JSON makes DeserializeObject throw out of this method instead of producing
            // "-1".
            MyMsgMsg? rcvMsg = JsonConvert.DeserializeObject<MyMsgMsg>(jsonString);

            if (rcvMsg == null)
            {
                MyLogger.Error($"ParseMsg error");
                return "-1";
            }

            MyBox? box = Program.GetDefaultBox();

            if (rcvMsg.DstUserName != null)
            {
                // A message with no DstUserName skips the user check entirely.
                bool exist = box.myAllUserGroup.UserList.ContainsKey(rcvMsg.DstUserName);
                if (exist == false)
                {
                    MyLogger.Error($"not found {rcvMsg.DstUserName} in userlist");
                    return "-1";
                }


            }


            MyLogger.Info($"receive PostAlmMsg MsgId is : {rcvMsg.MsgId}");
            // SMS and CALL both go to the modem queue. A send method outside these branches, or a
            // notifier whose Instance is null, still leads to a reply of "1" without the message
            // being queued.
            if (rcvMsg.SendMethod == SendMethod.WeChat)
            {
                StateMachineNotifyWeChat.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.WeCom)
            {
                StateMachineNotifyWeCom.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.SMS)
            {
                StateMachineNotifyModem.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.CALL)
            {
                StateMachineNotifyModem.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.Speech)
            {
                StateMachineNotifySpeech.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.Bot)
            {
                StateMachineNotifyBot.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.Email)
            {
                StateMachineNotifyEmail.Instance?.Enqueue(rcvMsg);
            }
            else if (rcvMsg.SendMethod == SendMethod.SP)
            {
                StateMachineNotifySP.Instance?.Enqueue(rcvMsg);
            }

            return "1"; //return code
        }





        /// <summary>
        /// 报文要求无参数，且不需要权限验证
        /// </summary>
        /// <returns></returns>
        [HslMqttApi]
        public static List<string> BrowserCom()
        {
            // Pass-through to MyChannel's enumeration, with no box lookup or parameters.
            return MyChannel.BrowserCom();
        }


        /// <summary>
        /// 报文要求无参数，且不需要权限验证
        /// </summary>
        /// <returns></returns>
        [HslMqttApi]
        public static List<MyInterFace> BrowserAdapter()
        {
            return MyChannel.BrowserAdapter();
        }

        /// <summary>
        /// 以MQTT RPC 方式提供给客户端使用
        /// </summary>
        /// <param name="driverName"></param>
        /// <param name="channelName"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        [HslMqttApi]
        public static List<string> BrowserABPLCItem(string driverName, string channelName, string deviceName)
        {


            MyBox? box1 = Program.GetDefaultBox();
            if (box1 == null) return new List<string>();

            // Any missing level in the driver, channel and device chain returns an empty list, the
            // same reply as a browse that finds nothing.
            MyDevice? myDevice = box1.GetDriver(driverName)?.GetChannel(channelName)?.GetDevice(deviceName);
            if (myDevice == null)
            {
                return new List<string>();
            }


            StateMachineDataBase sm = myDevice.stateMachine as StateMachineDataBase;
            Mission item_mission = new Mission();
            item_mission.Type = MissionType.BrowseItem;
            // The browse is queued on the device's state machine. Names are returned only when the
            // returned OperateResult carries a List of PSBrowseItem and reports success.
            OperateResult ret = sm.EnqueueMission(item_mission);

            item_mission.Result = true;

            if (ret is OperateResult<List<PSBrowseItem>> items && items.IsSuccess)
            {
                return items.Content.Select(item => item.Name).ToList();
            }
            return new List<string>();
        }


        /// <summary>
        /// 以MQTT RPC 方式提供给客户端使用
        /// </summary>
        [HslMqttApi]
        public static bool WriteValue<T>(string driverName, string channelName, string deviceName, string groupName, string tagName, DataType dataType, string newValue)
        {


            MyBox? box1 = Program.GetDefaultBox();
            if (box1 == null) return false;

            // Returns false for a missing box, device, group or tag, for a type mismatch, and for
            // a value that cannot be parsed.
            MyDevice? myDevice = box1.GetDriver(driverName)?.GetChannel(channelName)?.GetDevice(deviceName);
            if (myDevice == null)
            {
                return false;
            }

            //check tag exist
            MyTag? myTag = myDevice.GetGroup(groupName)?.GetTag(tagName);
            if (myTag == null) return false;

            // The requested dataType must match the tag's configured type exactly; no conversion
            // between types is attempted.
            if (myTag.DataType != dataType)
            {
                return false;
            }

            StateMachineDataBase sm = myTag.GetStateMachine() as StateMachineDataBase;
            Mission write_mission = new Mission();
            write_mission.Type = MissionType.WriteVaue;

            //构造一个临时类，用来做从字符型转化成实数
            MyTag strTag = MyTag.FactoryProduct(dataType);
            strTag.DataType = dataType;
            strTag.AddrType = myTag.AddrType;
            strTag.AddrValue = myTag.AddrValue;
            if (strTag.GetValueContentFromString(newValue) == false)
            {
                return false;
            }

            write_mission.WriteTag = strTag;
            // true means the write was queued, not that the device accepted it.
            sm.EnqueueMission(write_mission);

            return true;
        }


        /// <summary>
        /// 以MQTT RPC 方式提供给客户端使用
        /// </summary>
        /// <param name="driverType"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="ProgID"></param>
        /// <returns></returns>
        [HslMqttApi]
        public static List<PSBrowseItem>? BrowseItem(DriverType driverType, string host, int port, string ProgID)
        {
            // Only OPC DA and AB CIP are browsed here; OPC UA clients use BrowserOpcUaItem, and
            // every other driver type returns null.
            switch (driverType)
            {
                case DriverType.OpcDaClient:
                    return RealDriverOpcDaClient.BrowseItem(host, ProgID);

                case DriverType.PLC_AB_CIP:
                    return RealDriverPLCAB.BrowserItem(host, port);

                case DriverType.OpcUaClient:
                default:
                    return null;
            }

        }


        [HslMqttApi]
        public static List<string> BrowserOpcDaServer(string node)
        {
            // Direct pass-through to the OPC DA driver's server listing for the given node.
            return RealDriverOpcDaClient.BrowserOpcDaServer(node);
        }


        [HslMqttApi]
        public static ReferenceDescription[] BrowserOpcUaItem(string uri, NodeId nodeid)
        {
            // Browses the references of nodeid on the OPC UA server at uri.
            return RealDriverOpcUaClient.BrowserOpcUaItem(uri, nodeid);
        }

        [HslMqttApi]
        public static List<string>? BrowserOpcUaServer(string node)
        {
            return RealDriverOpcUaClient.BrowserOpcUaServer(node);
        }


        [HslMqttApi]
        public static DataValue[] ReadNodes(string uri, NodeId[] nodeIds)
        {
            // Pass-through to the OPC UA driver, which reads the given nodes from the server at
            // uri.
            return RealDriverOpcUaClient.ReadNodes(uri, nodeIds);
        }


        [HslMqttApi]
        public static DataValue[] ReadOneNode5Attr(string uri, NodeId[] nodeIds)
        {
            return RealDriverOpcUaClient.ReadOneNode5Attr(uri, nodeIds);
        }

    }
}
