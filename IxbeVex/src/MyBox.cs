/*
 * Keeps one box's configuration tree and moves it between memory and an XML project file.
 * FactoryProduct builds a default box and Clone copies a box under a new parent. SaveBox writes a
 * project element that holds one BoxList with one Box, and that Box holds the driver, user,
 * user-group, system-tag, notification and forwarding-server sections. LoadBox rebuilds a box from
 * a file path or from XML text. Loading runs in a fixed order because later sections look up
 * earlier ones by name: users before user groups, user groups before tag alarms, and drivers and
 * system tags before ProcessSysTagGroup and the forwarding servers. The Load methods read
 * attributes through the GetXElementAttribute overloads, which turn a missing or unparsable value
 * into a logged default, so every attribute name a Save method writes must match the name its Load
 * counterpart reads.
 */
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using IxbeVex.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace IxbeVex
{
    /// <summary>
    /// Name, Enable and MyParent come from MyObject. Together with IP, NotifyIP and SN they are the
    /// box's own attributes on the Box element, while each collection below is written as a child
    /// section of that element.
    /// </summary>
    public class MyBox : MyObject
    {
        /// <summary>
        /// Written as the SN attribute of Box and also copied into the system tag named $sn
        /// (matched ignoring case) by LoadSysTagGroup, so LoadBox must set it before that loader
        /// runs.
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 盒子型号，运行时由硬件信息设置，不保存
        /// </summary>
        public BoxType BoxType { get; set; }

        /// <summary>
        /// Holds only a file name, without a directory. LoadBox sets it from Path.GetFileName of
        /// the loaded path, which is empty when the box came from XML text, and SaveBox writes to
        /// MyConfig.dir joined with it.
        /// </summary>
        public string FileName { get; set; }
        public string IP { get; set; } = "127.0.0.1";

        /// <summary>
        /// Follows the same rule as IP: it is saved and loaded as the NotifyIP attribute, and an
        /// absent attribute loads as an empty string rather than this default.
        /// </summary>
        public string NotifyIP { get; set; } = "127.0.0.1";

        /// <summary>
        /// Typed as object and never written by SaveBox or read by LoadBox, so its value exists
        /// only in memory.
        /// </summary>
        public object CommMqttClient { get; set; }


        /// <summary>
        /// Has no initializer. Only FactoryProduct, Clone and LoadBox create the dictionary, so a
        /// box made with new MyBox() alone has a null list, and GetDriver or ProcessSysTagGroup on
        /// such a box throws. Keys are driver names, and TryAdd rejects a second driver with a name
        /// that is already present.
        /// </summary>
        [XmlIgnore] public ConcurrentDictionary<string, MyDriver> DriverList { get; set; }

        /// <summary>
        /// These five initializers create objects that have no parent box. FactoryProduct, Clone
        /// and LoadBox replace every one of them with an instance built with this box as parent.
        /// </summary>
        public MyAllUserGroup myAllUserGroup { get; set; } = new MyAllUserGroup();
        public MyUserGroupList myUserGroupList { get; set; } = new MyUserGroupList();
        public MySysTagGroup mySysTagGroup { get; set; } = new MySysTagGroup();
        public MyNotifyList myNotifyList { get; set; } = new MyNotifyList();
        public MyServerList myServerList { get; set; } = new MyServerList();

        /// <summary>
        /// A box returns itself here instead of asking its parent, which makes it the answer for
        /// anything below it that asks for its box.
        /// </summary>
        public override MyBox GetBox()
        {
            return this;
        }

        /// <summary>
        /// Builds the default configuration of a new box: an empty driver list, empty user lists, a
        /// system tag group from FactoryProductSysTag, one entry for each of the seven notification
        /// kinds and one entry for each of the two forwarding-server kinds. Modem and both servers
        /// are switched off after creation. The other notification entries keep whatever Enable
        /// value MyNotify.FactoryProduct gives them.
        /// </summary>
        public static MyBox FactoryProduct(MyObject parent, string name)
        {
            MyBox result = new MyBox();
            result.Name = name;
            result.MyParent = parent;
            // Created here because DriverList has no initializer; Clone and LoadBox do the same.
            result.DriverList = new ConcurrentDictionary<string, MyDriver>();

            // The default lists get this box as parent and fixed names. LoadUserList and
            // LoadUserGroupList give the lists they load the same names.
            result.myAllUserGroup = MyAllUserGroup.FactoryProduct(result, "用户列表");
            result.myUserGroupList = MyUserGroupList.FactoryProduct(result, "用户组列表");
            // Uses FactoryProductSysTag. LoadSysTagGroup uses MySysTagGroup.FactoryProduct
            // instead, so a new box and a loaded box build this group through different factories.
            result.mySysTagGroup = MySysTagGroup.FactoryProductSysTag(result, "SysTagGroup");

            result.myNotifyList = MyNotifyList.FactoryProduct(result, "通知方式");
            // Each notify object is created with the notify list as parent and then added under
            // its own Name. If two objects carried the same Name, the later TryAdd would return
            // false and that object would not be stored.
            MyNotify translation_WeChat = MyNotify.FactoryProduct(NotifyType.Wechat, result.myNotifyList, "WeChat");
            MyNotify translation_WeCom = MyNotify.FactoryProduct(NotifyType.WeCom, result.myNotifyList, "WeCom");
            MyNotify translation_Modem = MyNotify.FactoryProduct(NotifyType.Modem, result.myNotifyList, "Modem");
            // Modem is the only notification entry this factory turns off.
            translation_Modem.Enable = false;
            MyNotify translation_Speech = MyNotify.FactoryProduct(NotifyType.Speech, result.myNotifyList, "Speech");
            MyNotify translation_Bot = MyNotify.FactoryProduct(NotifyType.Bot, result.myNotifyList, "Bot");
            MyNotify translation_Email = MyNotify.FactoryProduct(NotifyType.Email, result.myNotifyList, "Email");
            MyNotify translation_SP = MyNotify.FactoryProduct(NotifyType.SP, result.myNotifyList, "SP");

            // A ConcurrentDictionary does not keep insertion order, so SaveNotifyList may write
            // these entries in any order. LoadNotifyList does not depend on that order.
            result.myNotifyList.NotifyList.TryAdd(translation_WeChat.Name, translation_WeChat);
            result.myNotifyList.NotifyList.TryAdd(translation_WeCom.Name, translation_WeCom);
            result.myNotifyList.NotifyList.TryAdd(translation_Modem.Name, translation_Modem);
            result.myNotifyList.NotifyList.TryAdd(translation_Speech.Name, translation_Speech);
            result.myNotifyList.NotifyList.TryAdd(translation_Bot.Name, translation_Bot);
            result.myNotifyList.NotifyList.TryAdd(translation_Email.Name, translation_Email);
            result.myNotifyList.NotifyList.TryAdd(translation_SP.Name, translation_SP);

            // Uses the same list name that LoadServerList keeps when the file's ServerList has no
            // Name attribute.
            result.myServerList = MyServerList.FactoryProduct(result, "转发服务");
            // Both forwarding servers are added first and disabled afterwards. The dictionary
            // holds the same object reference, so the later Enable = false still applies to the
            // stored entry.
            MyServerBase translation_modbusTcpServer = MyServerBase.FactoryProduct(ServerType.ModbusTcpServer, result.myServerList, "ModbusTcpServer");
            result.myServerList.ServerList.TryAdd(translation_modbusTcpServer.Name, translation_modbusTcpServer);
            translation_modbusTcpServer.Enable=false;
            MyServerBase translation_MQTTClient = MyServerBase.FactoryProduct(ServerType.MQTTClient, result.myServerList, "MQTTClient");
            result.myServerList.ServerList.TryAdd(translation_MQTTClient.Name, translation_MQTTClient);
            translation_MQTTClient.Enable = false;
            return result;
        }

        /// <summary>
        /// Copies the whole box under newParent. The object returned by DeepCopyWithReflect is only
        /// a starting point: its parent and every child collection are then replaced, each rebuilt
        /// by that child's own Clone with the new box as parent, so parent links in the copy lead
        /// to the copy.
        /// </summary>
        public MyBox Clone(MyObject newParent)
        {
            MyBox newObj = (MyBox)DeepCopy.DeepCopyWithReflect(this);

            //拷贝完后，直接设置parent, 设置Driver的父对象
            newObj.MyParent = newParent;
            // A fresh dictionary is filled with driver clones keyed by each clone's Name, so the
            // drivers keep their names in the copy.
            newObj.DriverList = new ConcurrentDictionary<string, MyDriver>();
            foreach (MyDriver item in this.DriverList.Values)
            {
                // item.Clone receives newObj, so the cloned driver is already a child of the new
                // box before it is stored.
                MyDriver newItem = item.Clone(newObj);
                newObj.DriverList.TryAdd(newItem.Name, newItem);
            }

            //定义新对象的 userlist
            newObj.myAllUserGroup = this.myAllUserGroup.Clone(newObj);
            newObj.myUserGroupList = this.myUserGroupList.Clone(newObj);
            // The result of Clone is cast to MySysTagGroup; any other runtime type would make this
            // cast throw InvalidCastException.
            newObj.mySysTagGroup = (MySysTagGroup)this.mySysTagGroup.Clone(newObj);

            newObj.myNotifyList = this.myNotifyList.Clone(newObj);
            newObj.myServerList = this.myServerList.Clone(newObj);
            return newObj;
        }


        #region 保存 与 加载


        /// <summary>
        /// Writes one alarm as an element named by alarmtype (AlarmHH, AlarmH, AlarmL, AlarmLL or
        /// AlarmEQ as called in this class), with its settings as attributes and one Dest child for
        /// each destination. The caller must already have an element open, because this element
        /// becomes its child. The attribute names match the ones LoadTagAlarm reads, and
        /// ReSendIntVal is stored under the shorter name ReSend.
        /// </summary>
        public static void SaveTagAlarm(XmlTextWriter myXml, MyAlarm alarm, string alarmtype)
        {
            myXml.WriteStartElement(alarmtype);
            myXml.WriteAttributeString("Name", alarm.Name);
            // bool.ToString gives True or False, which bool.Parse in the loader accepts in any
            // letter case, so the flags survive a save and reload.
            myXml.WriteAttributeString("Enable", alarm.Enable.ToString());
            myXml.WriteAttributeString("SV", alarm.SV);
            myXml.WriteAttributeString("Comment", alarm.Comment);

            myXml.WriteAttributeString("AlmMsgEnable", alarm.AlmMsgEnable.ToString());
            myXml.WriteAttributeString("AlmExp", alarm.AlmExp);
            myXml.WriteAttributeString("AlmContent", alarm.AlmContent);

            myXml.WriteAttributeString("RstMsgEnable", alarm.RstMsgEnable.ToString());
            myXml.WriteAttributeString("RstExp", alarm.RstExp);
            myXml.WriteAttributeString("RstContent", alarm.RstContent);

            myXml.WriteAttributeString("ReSendEnable", alarm.ReSendEnable.ToString());
            myXml.WriteAttributeString("ReSend", alarm.ReSendIntVal.ToString());

            // Skips empty slots and destinations with no user group. The Dests written here are
            // read back from index 0 in file order, so gaps in DestArray close up after a save and
            // reload: a single Dest stored at index 2 comes back at index 0.
            foreach (MyDest mydest in alarm.DestArray)
            {
                if (mydest != null)
                {
                    if (mydest.UserGroup != null)
                    {
                        myXml.WriteStartElement("Dest");
                        // LoadTagAlarm ignores this Name attribute and rebuilds the Dest name as
                        // the alarm name plus _DEST.
                        myXml.WriteAttributeString("Name", mydest.Name);
                        // Only the group's Name is stored; LoadTagAlarm finds the MyUserGroup
                        // object again by that name in the box's user group list.
                        myXml.WriteAttributeString("UserGroup", mydest.UserGroup.Name);
                        myXml.WriteAttributeString("AlmMsgDelay", mydest.AlmMsgDelay.ToString());
                        myXml.WriteAttributeString("RstMsgDelay", mydest.RstMsgDelay.ToString());
                        myXml.WriteAttributeString("EnableCall", mydest.EnableCall.ToString());
                        myXml.WriteAttributeString("EnableSMS", mydest.EnableSMS.ToString());
                        myXml.WriteAttributeString("EnableEmail", mydest.EnableEmail.ToString());
                        myXml.WriteAttributeString("EnableWeChat", mydest.EnableWeChat.ToString());
                        myXml.WriteAttributeString("EnableWeCom", mydest.EnableWeCom.ToString());
                        myXml.WriteAttributeString("EnableBot", mydest.EnableBot.ToString());
                        myXml.WriteAttributeString("EnableSpeech", mydest.EnableSpeech.ToString());
                        myXml.WriteAttributeString("EnableSP", mydest.EnableSP.ToString());
                        myXml.WriteEndElement();
                    }
                }
            }

            myXml.WriteEndElement();
        }


        /// <summary>
        /// Fills an existing alarm object in place from the children of element_tag that are named
        /// alarmtype, and returns nothing. When no such child exists, the alarm keeps all its
        /// current values, including its old Name. When several exist, each one overwrites the
        /// fields again and refills DestArray from index 0, so the last element wins.
        /// </summary>
        public static void LoadTagAlarm(XElement element_tag
                                       , MyTag tag
                                       , MyAlarm alarm
                                       , string alarmtype
                                       , string alarmName
                                       , MyUserGroupList myUserGroupList)
        {
            // Logs the alarm's Name as it was before this call, because the Name is only replaced
            // inside the loop.
            MyLogger.Info($"load alarm {alarm.Name}");

            foreach (XElement element_alarm in from p in element_tag.Elements(alarmtype)
                                               select p)
            {
                // The alarm name comes from alarmName, not from the file's Name attribute. Callers
                // pass the tag name plus a suffix, so a tag named Temp gets Temp_HH for its
                // AlarmHH element.
                alarm.Name = alarmName;
                alarm.Enable = GetXElementAttribute(element_alarm, "Enable", false);
                alarm.SV = GetXElementAttribute(element_alarm, "SV", "");
                alarm.Comment = GetXElementAttribute(element_alarm, "Comment", "");

                alarm.AlmMsgEnable = GetXElementAttribute(element_alarm, "AlmMsgEnable", false);
                alarm.AlmExp = GetXElementAttribute(element_alarm, "AlmExp", "");
                alarm.AlmContent = GetXElementAttribute(element_alarm, "AlmContent", "");

                alarm.RstMsgEnable = GetXElementAttribute(element_alarm, "RstMsgEnable", false);
                alarm.RstExp = GetXElementAttribute(element_alarm, "RstExp", "");
                alarm.RstContent = GetXElementAttribute(element_alarm, "RstContent", "");

                alarm.ReSendEnable = GetXElementAttribute(element_alarm, "ReSendEnable", false);
                // ReSend falls back to 60 when it is absent or not an integer; SaveTagAlarm writes
                // ReSendIntVal under this attribute name.
                alarm.ReSendIntVal = GetXElementAttribute(element_alarm, "ReSend", 60);

                IEnumerable<XElement> element_dests = from p in element_alarm.Elements("Dest")
                                                      select p;
                int cnt_dest = 0;
                // Only the Dest children of this one alarm element are read, so Dests of different
                // alarm types never mix.
                foreach (XElement element_dest in element_dests)
                {
                    // Each Dest becomes a new MyDest created with a null parent; it is linked to
                    // the alarm only through DestArray.
                    MyDest mydest = MyDest.FactoryProduct(null);

                    string sUserGroup = GetXElementAttribute(element_dest, "UserGroup", "");
                    // This lookup needs the user groups to be loaded already, which is why LoadBox
                    // loads them before the system tags and drivers. If the name is not in
                    // myUserGroupList, UserGroup is not assigned here but the Dest is still
                    // stored. SaveTagAlarm writes only Dests whose UserGroup is not null.
                    if (myUserGroupList.UserGroupList.TryGetValue(sUserGroup, out MyUserGroup user))
                    {
                        mydest.UserGroup = user;
                    }

                    mydest.Name = alarm.Name + "_DEST";
                    // Both delays default to 30 when they are absent or unparsable.
                    mydest.AlmMsgDelay = GetXElementAttribute(element_dest, "AlmMsgDelay", 30);
                    mydest.RstMsgDelay = GetXElementAttribute(element_dest, "RstMsgDelay", 30);
                    mydest.EnableCall = GetXElementAttribute(element_dest, "EnableCall", false);
                    mydest.EnableSMS = GetXElementAttribute(element_dest, "EnableSMS", false);
                    mydest.EnableEmail = GetXElementAttribute(element_dest, "EnableEmail", false);
                    mydest.EnableWeChat = GetXElementAttribute(element_dest, "EnableWeChat", false);
                    mydest.EnableWeCom = GetXElementAttribute(element_dest, "EnableWeCom", false);
                    mydest.EnableBot = GetXElementAttribute(element_dest, "EnableBot", false);
                    mydest.EnableSpeech = GetXElementAttribute(element_dest, "EnableSpeech", false);
                    mydest.EnableSP = GetXElementAttribute(element_dest, "EnableSP", false);

                    // The running delay counters are not part of the file, so every load starts
                    // them at 0.
                    mydest.AlmMsgDelayCur = 0;
                    mydest.RstMsgDelayCur = 0;
                    //设置值
                    alarm.DestArray[cnt_dest] = mydest;
                    // cnt_dest restarts at 0 for each alarm element, so a Dest's slot is its
                    // position among that element's Dest children. A Dest beyond the length of
                    // DestArray throws IndexOutOfRangeException out of this method.
                    cnt_dest++;
                }
            }


        }


        /// <summary>
        /// Builds a fresh notification list from the first NotifyList element anywhere in the
        /// project. A missing section gives an empty list. Each Notify entry is parsed inside its
        /// own try, so a bad entry is logged and skipped while the rest still load.
        /// </summary>
        public static MyNotifyList LoadNotifyList(MyBox box, string filename_prj)
        {
            MyNotifyList result = MyNotifyList.FactoryProduct(box, "通知方式");

            // Descendants searches the whole document, so the section is found wherever it sits,
            // not only under Box.
            XElement element_Notify = LoadXml(filename_prj)
                                                .Root
                                                .Descendants("NotifyList")
                                                .FirstOrDefault();

            // A missing section is not treated as an error. The list comes back empty, so a loaded
            // box then has no notification entries, whereas FactoryProduct creates all seven.
            if (element_Notify == null)
            {
                return result;
            }

            IEnumerable<XElement> element_notifys = from p in element_Notify.Elements("Notify")
                                                    select p;
            if (element_notifys == null)
            {
                return result;
            }

            foreach (XElement element_notify in element_notifys)
            {
                try
                {
                    // The Name attribute is used only for the log message. Each case below creates
                    // its object with a fixed name, so editing Name in the file has no effect on
                    // the loaded entry.
                    string name = GetXElementAttribute(element_notify, "Name", "");
                    MyLogger.Info($"load notify {name}");
                    string sNotifyType = GetXElementAttribute(element_notify, "NotifyType", "");
                    // Enum.Parse with ignoreCase accepts both Email and email. An empty or unknown
                    // name throws ArgumentException, which the catch below logs before moving to
                    // the next entry. A numeric string also parses, and a value that matches none
                    // of the cases is skipped without any log message.
                    NotifyType notifyType = (NotifyType)Enum.Parse(typeof(NotifyType), sNotifyType, true);

                    switch (notifyType)
                    {
                        case NotifyType.Modem:
                            // The cast expects MyNotify.FactoryProduct to return a MyModem for
                            // NotifyType.Modem; any other type throws InvalidCastException into
                            // the per-entry catch. Baudrate defaults to 115200 and ReTryTimes to 0
                            // when they are missing.
                            MyModem modem = (MyModem)MyNotify.FactoryProduct(NotifyType.Modem, result, "Modem");
                            modem.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            modem.Com = GetXElementAttribute(element_notify, "Com", "");
                            modem.Baudrate = GetXElementAttribute(element_notify, "Baudrate", 115200);
                            modem.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);

                            // TryAdd keys by Name, so if a second Modem entry in the file produces
                            // the same key, it is dropped and the first one is kept.
                            result.NotifyList.TryAdd(modem.Name, modem);
                            break;
                        case NotifyType.Email:
                            MyEmail email = (MyEmail)MyNotify.FactoryProduct(NotifyType.Email, result, "Email");
                            email.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            email.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);
                            // Unlike the other kinds, Email fields fall back to the values the
                            // factory already put on the object, so a missing attribute keeps that
                            // value instead of clearing it.
                            email.Host = GetXElementAttribute(element_notify, "Host", email.Host);
                            email.Port = GetXElementAttribute(element_notify, "Port", email.Port);
                            email.UserName = GetXElementAttribute(element_notify, "UserName", email.UserName);
                            email.UserEmail = GetXElementAttribute(element_notify, "UserEmail", email.UserEmail);
                            email.UserPassword = GetXElementAttribute(element_notify, "UserPassword", email.UserPassword);
                            email.Subject = GetXElementAttribute(element_notify, "Subject", email.Subject);

                            result.NotifyList.TryAdd(email.Name, email);
                            break;
                        case NotifyType.Wechat:
                            // Some attribute names differ from the property names they fill, e.g.
                            // AppID fills sAppID; SaveNotifyList writes the same attribute names.
                            // All four strings default to empty.
                            MyWeChat wechat = (MyWeChat)MyNotify.FactoryProduct(NotifyType.Wechat, result, "WeChat");
                            wechat.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            wechat.sAppID = GetXElementAttribute(element_notify, "AppID", "");
                            wechat.sSecret = GetXElementAttribute(element_notify, "Secret", "");
                            wechat.sWxTokenUrl = GetXElementAttribute(element_notify, "WxTokenUrl", "");
                            wechat.sWxPostUrl = GetXElementAttribute(element_notify, "WxPostUrl", "");
                            wechat.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);


                            result.NotifyList.TryAdd(wechat.Name, wechat);
                            break;
                        case NotifyType.WeCom:
                            MyWeCom wecom = (MyWeCom)MyNotify.FactoryProduct(NotifyType.WeCom, result, "WeCom");
                            wecom.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            wecom.sCorpID = GetXElementAttribute(element_notify, "CorpID", "");
                            wecom.sSecret = GetXElementAttribute(element_notify, "Secret", "");
                            wecom.sAgentID = GetXElementAttribute(element_notify, "AgentID", "");
                            wecom.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);

                            // These assignments write static members of WeChatCommonPara, which
                            // belong to that type rather than to this box. Whichever WeCom entry
                            // is loaded last, from any box, decides the CorpId, CorpSecret and
                            // AgentId held there.
                            Notify.WeCom.Model.WeChatCommonPara.CorpId = wecom.sCorpID;
                            Notify.WeCom.Model.WeChatCommonPara.CorpSecret = wecom.sSecret;
                            Notify.WeCom.Model.WeChatCommonPara.AgentId = wecom.sAgentID;

                            result.NotifyList.TryAdd(wecom.Name, wecom);
                            break;
                        case NotifyType.SP:
                            MySP sp = (MySP)MyNotify.FactoryProduct(NotifyType.SP, result, "SP");
                            sp.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            sp.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);

                            sp.Brand = GetXElementAttribute(element_notify, "Brand", "");
                            // Only Endpoint keeps the factory value when its attribute is absent;
                            // the other SP strings become empty.
                            sp.Endpoint = GetXElementAttribute(element_notify, "Endpoint", sp.Endpoint);
                            sp.AccessKeyId = GetXElementAttribute(element_notify, "AccessKeyId", "");
                            sp.AccessKeySecret = GetXElementAttribute(element_notify, "AccessKeySecret", "");
                            sp.SignName = GetXElementAttribute(element_notify, "SignName", "");
                            sp.TemplateCode = GetXElementAttribute(element_notify, "TemplateCode", "");
                            sp.TemplateParam = GetXElementAttribute(element_notify, "TemplateParam", "");


                            result.NotifyList.TryAdd(sp.Name, sp);
                            break;
                        case NotifyType.Bot:
                            // Bot and Speech entries keep only Enable and ReTryTimes in the file.
                            MyBot bot = (MyBot)MyNotify.FactoryProduct(NotifyType.Bot, result, "Bot");
                            bot.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            bot.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);

                            result.NotifyList.TryAdd(bot.Name, bot);
                            break;
                        case NotifyType.Speech:
                            MySpeech speech = (MySpeech)MyNotify.FactoryProduct(NotifyType.Speech, result, "Speech");
                            speech.Enable = GetXElementAttribute(element_notify, "Enable", false);
                            speech.ReTryTimes = GetXElementAttribute(element_notify, "ReTryTimes", 0);

                            result.NotifyList.TryAdd(speech.Name, speech);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged. The entry is left out, and loading continues
                    // with the next Notify element.
                    MyLogger.Error($"load notify error " + filename_prj + " " + e.Message);
                }
            }
            return result;
        }


        /// <summary>
        /// Writes a NotifyList element with one Notify child per entry, using the attribute names
        /// that LoadNotifyList reads. An empty list writes no section at all, and LoadNotifyList
        /// also turns a missing section into an empty list. The Name attribute is a fixed string
        /// for each kind, not the object's Name.
        /// </summary>
        public static void SaveNotifyList(MyBox box, XmlTextWriter myXml)
        {
            if (box.myNotifyList.NotifyList.Count == 0)
            {
                return;
            }

            myXml.WriteStartElement("NotifyList");
            myXml.WriteAttributeString("Name", box.myNotifyList.Name);
            foreach (MyNotify item in box.myNotifyList.NotifyList.Values)
            {

                // The switch picks the subclass from NotifyType, so NotifyType must match the
                // object's class. If it does not, the as-cast yields null and the first member
                // access throws out of SaveNotifyList and SaveBox. A NotifyType with no case here
                // writes no element for that entry.
                switch (item.NotifyType)
                {
                    case NotifyType.Modem:
                        MyModem modem = item as MyModem;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "Modem");
                        myXml.WriteAttributeString("Enable", modem.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", modem.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", modem.ReTryTimes.ToString());
                        myXml.WriteAttributeString("Com", modem.Com);
                        myXml.WriteAttributeString("Baudrate", modem.Baudrate.ToString());
                        myXml.WriteEndElement();
                        break;
                    case NotifyType.Email:
                        MyEmail email = item as MyEmail;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "Email");
                        myXml.WriteAttributeString("Enable", email.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", email.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", email.ReTryTimes.ToString());
                        myXml.WriteAttributeString("Host", email.Host);
                        myXml.WriteAttributeString("Port", email.Port.ToString());
                        myXml.WriteAttributeString("UserName", email.UserName);
                        myXml.WriteAttributeString("UserEmail", email.UserEmail);
                        myXml.WriteAttributeString("UserPassword", email.UserPassword);
                        myXml.WriteAttributeString("Subject", email.Subject);
                        myXml.WriteEndElement();
                        break;
                    case NotifyType.Wechat:
                        MyWeChat wx = item as MyWeChat;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "WeChat");
                        myXml.WriteAttributeString("Enable", wx.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", wx.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", wx.ReTryTimes.ToString());

                        myXml.WriteAttributeString("AppID", wx.sAppID);
                        myXml.WriteAttributeString("Secret", wx.sSecret);
                        myXml.WriteAttributeString("WxTokenUrl", wx.sWxTokenUrl);
                        myXml.WriteAttributeString("WxPostUrl", wx.sWxPostUrl);

                        myXml.WriteEndElement();
                        break;

                    case NotifyType.WeCom:
                        MyWeCom wecom = item as MyWeCom;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "WeCom");
                        myXml.WriteAttributeString("Enable", wecom.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", wecom.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", wecom.ReTryTimes.ToString());

                        myXml.WriteAttributeString("CorpID", wecom.sCorpID);
                        myXml.WriteAttributeString("Secret", wecom.sSecret);
                        myXml.WriteAttributeString("AgentID", wecom.sAgentID);

                        myXml.WriteEndElement();
                        break;
                    case NotifyType.SP:
                        MySP sp = item as MySP;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "SP");
                        myXml.WriteAttributeString("Enable", sp.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", sp.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", sp.ReTryTimes.ToString());

                        myXml.WriteAttributeString("Brand", sp.Brand);
                        myXml.WriteAttributeString("Endpoint", sp.Endpoint);
                        myXml.WriteAttributeString("AccessKeyId", sp.AccessKeyId);
                        myXml.WriteAttributeString("AccessKeySecret", sp.AccessKeySecret);
                        myXml.WriteAttributeString("SignName", sp.SignName);
                        myXml.WriteAttributeString("TemplateCode", sp.TemplateCode);
                        myXml.WriteAttributeString("TemplateParam", sp.TemplateParam);

                        myXml.WriteEndElement();
                        break;
                    case NotifyType.Bot:
                        MyBot bot = item as MyBot;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "Bot");
                        myXml.WriteAttributeString("Enable", bot.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", bot.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", bot.ReTryTimes.ToString());

                        myXml.WriteEndElement();
                        break;
                    case NotifyType.Speech:
                        MySpeech speech = item as MySpeech;
                        myXml.WriteStartElement("Notify");
                        myXml.WriteAttributeString("Name", "Speech");
                        myXml.WriteAttributeString("Enable", speech.Enable.ToString());
                        myXml.WriteAttributeString("NotifyType", speech.NotifyType.ToString());
                        myXml.WriteAttributeString("ReTryTimes", speech.ReTryTimes.ToString());

                        myXml.WriteEndElement();
                        break;
                }
            }

            // Closes NotifyList. Each case above closes its own Notify element, so the nesting
            // stays balanced.
            myXml.WriteEndElement();
        }




        /// <summary>
        /// Returns a box built from the first Box element under the first BoxList, or null.
        /// fileFullPath takes precedence, and content is used only when fileFullPath is the empty
        /// string. callBy is passed on to the user and driver loaders, where any value other than
        /// IDE enforces the licensed user and tag limits.
        /// </summary>
        public static MyBox LoadBox(string fileFullPath, string content, SoftwareLicensing.LicenseType callBy)
        {
            // Any exception that reaches this catch ends the load, and the method returns null for
            // the whole box. Errors inside a single driver, notify entry or server entry are
            // caught lower down and only skip that entry. The section loaders below read the
            // file again on their own, or parse content again when the path is empty.
            string source = fileFullPath != "" ? fileFullPath : content;
            try
            {
                XDocument xDoc = null;
                // Only the empty string selects content. A null path fails this test, so
                // XDocument.Load receives null and throws, and the catch then returns null.
                if (fileFullPath != "")
                {
                    xDoc = XDocument.Load(fileFullPath);
                }
                else
                {
                    xDoc = XDocument.Load(new StringReader(content));
                }

                // If the document has no BoxList, FirstOrDefault gives null and the Elements call
                // throws NullReferenceException, which the catch turns into a null result.
                IEnumerable<XElement> element_Boxs = from p in xDoc.Root
                                                              .Descendants("BoxList")
                                                              .FirstOrDefault()
                                                              .Elements("Box")
                                                     select p;

                if (element_Boxs == null)
                {
                    return null;
                }

                // The return inside the loop means only the first Box is loaded. An empty BoxList
                // skips the loop, and the method returns null.
                foreach (XElement element_box in element_Boxs)
                {
                    MyBox mybox = new MyBox();
                    mybox.Name = GetXElementAttribute(element_box, "Name", "");
                    // When the box comes from XML text, fileFullPath is empty and this log message
                    // shows no path.
                    MyLogger.Info($"load box {mybox.Name} from {fileFullPath}");
                    mybox.Enable = GetXElementAttribute(element_box, "Enable", false);
                    mybox.IP = GetXElementAttribute(element_box, "IP", "");
                    mybox.NotifyIP = GetXElementAttribute(element_box, "NotifyIP", "");
                    // SN has to be assigned before LoadSysTagGroup runs, because that loader
                    // copies it into the $sn system tag.
                    mybox.SN = GetXElementAttribute(element_box, "SN", "");
                    mybox.DriverList = new ConcurrentDictionary<string, MyDriver>();
                    // For XML given as content the path is empty, so FileName becomes empty too.
                    mybox.FileName = Path.GetFileName(fileFullPath);

                    // Users come first because LoadUserGroupList resolves group members against
                    // this list by name. A missing UserList, UserGroupList or SysTagGroup element
                    // throws inside its loader and so fails the whole box, while a missing
                    // NotifyList only gives an empty list.
                    mybox.myAllUserGroup = MyBox.LoadUserList(mybox, source, callBy);
                    // Groups hold the MyUser objects found in myAllUserGroup, so the group list
                    // and the all-users list share user instances.
                    mybox.myUserGroupList = MyBox.LoadUserGroupList(mybox, mybox.myAllUserGroup, source);
                    mybox.myNotifyList = LoadNotifyList(mybox, source);
                    // System tags load after user groups because their alarm destinations look up
                    // groups by name.
                    mybox.mySysTagGroup = MyBox.LoadSysTagGroup(mybox, source, mybox.myUserGroupList);

                    // Drivers come after the system tag group and the user groups. element_box
                    // supplies the Driver children directly, so this step does not re-read the
                    // source.
                    MyBox.LoadDrivers(mybox, element_box, mybox.myUserGroupList, mybox.mySysTagGroup, callBy);
                    // Must run after the drivers are loaded. It adds a CommStatus system tag for
                    // each loaded device and removes CommStatus tags that no longer match a
                    // device.
                    mybox.ProcessSysTagGroup();
                    // Servers load last because their groups and tags are resolved by name against
                    // the drivers and system tags already in this box.
                    mybox.myServerList = MyBox.LoadServerList(mybox, source);


                    return mybox;
                }
            }
            catch (Exception e)
            {
                MyLogger.Error("load box faield " + fileFullPath + " " + e.Message);
            }

            return null;
        }


        /// <summary>
        /// Writes the whole box to MyConfig.dir joined with FileName, replacing any file already
        /// there. The layout is project, then BoxList, then Box, with every section as a child of
        /// Box. There is no try block: an exception from any writer call leaves this method, and
        /// true is returned only after the document has been closed.
        /// </summary>
        public static bool SaveBox(MyBox box)
        {
            MyLogger.Info($"save box {box.SN}");
            string fileFullPath = Path.Combine(MyConfig.dir, box.FileName);
            // With a null encoding, XmlTextWriter writes its default UTF-8 output.
            XmlTextWriter myXml = new XmlTextWriter(fileFullPath, null);
            myXml.Formatting = System.Xml.Formatting.Indented;
            // The false argument marks the XML declaration as standalone=no.
            myXml.WriteStartDocument(false);
            // The loaders search with Descendants and never check the root element's name. BoxList
            // and Box are where LoadBox, GetBoxName and SetBoxName look for the box.
            myXml.WriteStartElement("project");
            // No loader here reads this comment node.
            myXml.WriteComment("记录用户的信息");

            //box list
            myXml.WriteStartElement("BoxList");

            //box
            myXml.WriteStartElement("Box");
            // The Box attributes must be written before SaveDrivers adds child elements, because
            // an XML writer cannot add attributes to an element once content has been written into
            // it.
            myXml.WriteAttributeString("Name", box.Name);
            myXml.WriteAttributeString("Enable", box.Enable.ToString());
            myXml.WriteAttributeString("IP", box.IP);
            myXml.WriteAttributeString("NotifyIP", box.NotifyIP);
            myXml.WriteAttributeString("SN", box.SN);

            // Drivers are written as direct Driver children of Box, which is where LoadDrivers
            // looks for them. The other sections are found on load by searching the whole
            // document, so their order here can change freely.
            SaveDrivers(box, myXml);
            SaveUserList(box, myXml);
            SaveUserGroupList(box, myXml);
            SaveSysTagGroup(box, myXml);
            SaveNotifyList(box, myXml);
            SaveServerList(box, myXml);

            // These three calls close Box, BoxList and project, in that order.
            myXml.WriteEndElement();
            myXml.WriteEndElement();

            myXml.WriteEndElement();
            myXml.Flush();
            myXml.Close();
            return true;
        }



        /// <summary>
        /// 各段加载器读取工程：filename_prj 是文件路径，或以 '&lt;' 开头的工程内容本身
        /// </summary>
        private static XDocument LoadXml(string filename_prj)
        {
            // TrimStart lets leading whitespace come before the '<' of inline XML. Any argument
            // that starts with '<' after trimming is parsed as XML text, never opened as a file.
            return filename_prj.TrimStart().StartsWith("<") ? XDocument.Parse(filename_prj) : XDocument.Load(filename_prj);
        }

        /// <summary>
        /// 获取 string
        /// </summary>
        public static string GetXElementAttribute(XElement element, string field, string defaultvalue)
        {
            try
            {
                return element.Attribute(field).Value;
            }
            catch (Exception e)
            {
                MyLogger.Error($"load {field} error: {e.Message} ,use default value: {defaultvalue}");
                return defaultvalue;
            }
        }

        /// <summary>
        /// 获取 bool
        /// </summary>
        public static bool GetXElementAttribute(XElement element, string field, bool defaultvalue)
        {
            try
            {
                return bool.Parse(element.Attribute(field).Value);
            }
            catch (Exception e)
            {
                MyLogger.Error($"load {field} error: {e.Message} ,use default value: {defaultvalue}");
                return defaultvalue;
            }
        }

        /// <summary>
        /// 获取 int
        /// </summary>
        public static int GetXElementAttribute(XElement element, string field, int defaultvalue)
        {
            try
            {
                return int.Parse(element.Attribute(field).Value);
            }
            catch (Exception e)
            {
                MyLogger.Error($"load {field} error: {e.Message} ,use default value: {defaultvalue}");
                return defaultvalue;
            }
        }

        /// <summary>
        /// 加载 Driver
        /// </summary>
        public static void LoadDrivers(MyBox box
                                    , XElement element_box
                                    , MyUserGroupList myUserGroupList
                                    , MySysTagGroup mySysTagGroup
                                    , SoftwareLicensing.LicenseType callBy)
        {
            //加载每一个device
            IEnumerable<XElement> element_drivers = from p in element_box.Elements("Driver")
                                                    select p;

            foreach (XElement element_driver in element_drivers)
            {
                try
                {
                    string driverName = GetXElementAttribute(element_driver, "Name", "");
                    MyLogger.Info($"load driver {driverName}");
                    bool enable = GetXElementAttribute(element_driver, "Enable", false);
                    string sDriverType = GetXElementAttribute(element_driver, "DriverType", "");
                    // An empty or unknown DriverType throws here, before the driver is created, so
                    // the whole driver is skipped with a log message.
                    DriverType driverType = (DriverType)Enum.Parse(typeof(DriverType), sDriverType, true);

                    // The driver is added before its channels are read. A later failure inside it
                    // therefore still leaves the driver, and everything loaded for it so far, in
                    // the box.
                    MyDriver driver = MyDriver.FactoryProduct(box, driverName);
                    driver.Enable = enable;
                    driver.DriverType = driverType;

                    // A duplicate driver name makes TryAdd return false. The channels below are
                    // then attached to a driver object that is not in DriverList.
                    box.DriverList.TryAdd(driver.Name, driver);

                    //加载每一个 channel
                    IEnumerable<XElement> element_channels = from p in element_driver.Elements("Channel")
                                                             select p;
                    foreach (XElement element_channel in element_channels)
                    {
                        // Channel names key driver.ChannelList. A repeated name keeps the first
                        // channel, and the devices of the later one go into a channel object that
                        // is not stored.
                        string channelName = GetXElementAttribute(element_channel, "Name", "");
                        MyLogger.Info($"load channel {channelName}");

                        MyChannel channel = null;
                        // The channel subclass follows driver.ChannelType, which this loader does
                        // not set. The Channel element supplies only Name, Enable and the Adapter
                        // or Com attribute.
                        switch (driver.ChannelType)
                        {
                            case ChannelType.Net:
                                MyChannelNet channelNet = (MyChannelNet)MyChannel.FactoryProduct(driver, channelName);
                                channelNet.Adapter = GetXElementAttribute(element_channel, "Adapter", "");
                                channel = channelNet;
                                break;
                            case ChannelType.Com:
                                MyChannelCom channelCom = (MyChannelCom)MyChannel.FactoryProduct(driver, channelName);
                                channelCom.Com = GetXElementAttribute(element_channel, "Com", "");
                                channel = channelCom;
                                break;
                            // For any other channel type no channel is created, and the Device
                            // children of this Channel element are skipped.
                            default:
                                MyLogger.Error($"加载 {driver.ChannelType.ToString()} 出错");
                                break;
                        }

                        if (channel != null)
                        {
                            // Channel Enable defaults to false when it is missing, as do the group
                            // and tag Enable flags below.
                            channel.Enable = GetXElementAttribute(element_channel, "Enable", false);
                            driver.ChannelList.TryAdd(channel.Name, channel);

                            //加载每一个 device
                            IEnumerable<XElement> element_devices = from p in element_channel.Elements("Device")
                                                                    select p;
                            foreach (XElement element_device in element_devices)
                            {
                                // LoadDevice returns null for a driver type it has no case for.
                                // Such a device is not added, but its Group children are still
                                // visited below, and MyGroup.FactoryProduct then receives null as
                                // the device.
                                MyDevice device = LoadDevice(driver.DriverType, channel, element_device);
                                if (device != null)
                                {
                                    // Devices are keyed by name within their channel, so a
                                    // repeated name keeps only the first device.
                                    channel.DeviceList.TryAdd(device.Name, device);
                                }

                                //加载每一个 group
                                IEnumerable<XElement> element_groups = from p in element_device.Elements("Group")
                                                                       select p;
                                foreach (XElement element_group in element_groups)
                                {
                                    string groupName = GetXElementAttribute(element_group, "Name", "");
                                    MyLogger.Info($"load group {groupName}");
                                    // Groups are keyed by name within their device. A repeated
                                    // name is not stored, and the tags this loop then reads go
                                    // into the unstored group object.
                                    MyGroup group = MyGroup.FactoryProduct(device, groupName);
                                    group.Enable = GetXElementAttribute(element_group, "Enable", false);
                                    device.GroupList.TryAdd(group.Name, group);

                                    IEnumerable<XElement> element_tags = from p in element_group.Elements("Tag")
                                                                         select p;
                                    foreach (XElement element_tag in element_tags)
                                    {
                                        string sDataType = GetXElementAttribute(element_tag, "DataType", "");
                                        string tagName = GetXElementAttribute(element_tag, "Name", "");
                                        MyLogger.Info($"load tag {tagName}");
                                        // The DataType text is converted before the tag is
                                        // created, because MyTag.FactoryProduct takes the data
                                        // type as an argument.
                                        DataType dataType = DataTypeHelper.GetDataTypeFromString(sDataType);
                                        //新建 tag ，并加入 group
                                        MyTag tag = MyTag.FactoryProduct(group, tagName, dataType);

                                        // Outside the IDE, each tag is checked against the
                                        // licensed point count before its attributes are read. For
                                        // example, if GetTagCountWithoutSysTag returns 100 and
                                        // GetValidMaxPoint also returns 100, then 100 >= 100 and
                                        // the check breaks out.
                                        if (callBy != SoftwareLicensing.LicenseType.IDE)
                                        {
                                            int tagcnt = MyConfig.GetTagCountWithoutSysTag(box);
                                            int validPoint = Xyz.Instance.GetValidMaxPoint();
                                            if (tagcnt >= validPoint)
                                            {
                                                MyLogger.Error($"当前标签点数 {tagcnt} 超出授权点数({validPoint})");
                                                // break leaves only this group's tag loop, so the
                                                // current tag and the rest of this group are not
                                                // added. Each later group runs the same check on its
                                                // first tag and stops again while the count stays at
                                                // the limit.
                                                break;
                                            }
                                        }

                                        // AddrType defaults to the text uint16, while Text0 and
                                        // Text1 below default to 0 and 1.
                                        tag.AddrType = GetXElementAttribute(element_tag, "AddrType", "uint16");
                                        tag.AddrValue = GetXElementAttribute(element_tag, "AddrValue", "");
                                        tag.Enable = GetXElementAttribute(element_tag, "Enable", false);
                                        tag.AlarmFromScada = GetXElementAttribute(element_tag, "AlarmFromScada", false);
                                        tag.Deadband = GetXElementAttribute(element_tag, "Deadband", "");

                                        tag.Comment = GetXElementAttribute(element_tag, "Comment", "");
                                        tag.Text0 = GetXElementAttribute(element_tag, "Text0", "0");
                                        tag.Text1 = GetXElementAttribute(element_tag, "Text1", "1");

                                        // Tags are keyed by name within their group, so a
                                        // duplicate is not stored.
                                        group.TagList.TryAdd(tag.Name, tag);

                                        // The initial value comes from the tag's own NewValue. It
                                        // is set after the tag is stored and before its alarms are
                                        // read.
                                        tag.Value = tag.NewValue();
                                        //装载该tag的限值
                                        MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmHH, "AlarmHH", tag.Name + "_HH", myUserGroupList);
                                        MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmH, "AlarmH", tag.Name + "_H", myUserGroupList);
                                        MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmL, "AlarmL", tag.Name + "_L", myUserGroupList);
                                        MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmLL, "AlarmLL", tag.Name + "_LL", myUserGroupList);
                                        MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmEQ, "AlarmEQ", tag.Name + "_EQ", myUserGroupList);

                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the next Driver element is processed after
                    // it.
                    MyLogger.Error($"LoadDrivers {box.Name} faield  {ex.Message}");

                }
            }

        }



        /// <summary>
        /// Writes each driver as a Driver element directly inside the open Box element. It nests
        /// Channel, Device, Group and Tag the same way LoadDrivers reads them, and writes the five
        /// alarms of each tag through SaveTagAlarm.
        /// </summary>
        public static void SaveDrivers(MyBox box, XmlTextWriter myXml)
        {
            foreach (MyDriver driver in box.DriverList.Values)
            {
                myXml.WriteStartElement("Driver");
                myXml.WriteAttributeString("Name", driver.Name);
                myXml.WriteAttributeString("Enable", driver.Enable.ToString());
                myXml.WriteAttributeString("DriverType", driver.DriverType.ToString());
                //保存每一个 channel
                foreach (MyChannel channel in driver.ChannelList.Values)
                {
                    myXml.WriteStartElement("Channel");
                    myXml.WriteAttributeString("Name", channel.Name);
                    myXml.WriteAttributeString("Enable", channel.Enable.ToString());
                    // The channel attribute depends on driver.ChannelType, as in LoadDrivers. If
                    // the channel is not of the matching subclass, the as-cast gives null and ?.
                    // passes null on instead of throwing.
                    switch (driver.ChannelType)
                    {
                        case ChannelType.Net:
                            myXml.WriteAttributeString("Adapter", (channel as MyChannelNet)?.Adapter.ToString());
                            break;
                        case ChannelType.Com:
                            myXml.WriteAttributeString("Com", (channel as MyChannelCom)?.Com);
                            break;
                        default:
                            MyLogger.Error($"保存 {driver.ChannelType.ToString()} 出错");
                            // For an unsupported channel type, the Channel element is closed at
                            // once and its devices are not written, which keeps the element
                            // nesting balanced.
                            myXml.WriteEndElement();
                            continue;
                    }

                    foreach (MyDevice device in channel.DeviceList.Values)
                    {
                        // SaveDevice writes only attributes, so it must run right after
                        // WriteStartElement and before any Group child is written.
                        myXml.WriteStartElement("Device");
                        SaveDevice(device, myXml);

                        //遍历保存每一个group
                        foreach (MyGroup group in device.GroupList.Values)
                        {
                            // Name and Enable are the only group attributes LoadDrivers reads
                            // back.
                            myXml.WriteStartElement("Group");
                            myXml.WriteAttributeString("Name", group.Name);
                            myXml.WriteAttributeString("Enable", group.Enable.ToString());

                            //遍历保存每一个tag
                            foreach (MyTag tag in group.TagList.Values)
                            {
                                myXml.WriteStartElement("Tag");
                                myXml.WriteAttributeString("Name", tag.Name);
                                // DataType is written with ToString and read back through
                                // DataTypeHelper.GetDataTypeFromString, so both must agree on the
                                // text form.
                                myXml.WriteAttributeString("DataType", tag.DataType.ToString());

                                myXml.WriteAttributeString("AddrType", tag.AddrType);
                                myXml.WriteAttributeString("AddrValue", tag.AddrValue);
                                myXml.WriteAttributeString("Comment", tag.Comment);

                                myXml.WriteAttributeString("Text0", tag.Text0);
                                myXml.WriteAttributeString("Text1", tag.Text1);

                                myXml.WriteAttributeString("Enable", tag.Enable.ToString());
                                myXml.WriteAttributeString("AlarmFromScada", tag.AlarmFromScada.ToString());
                                // Deadband is kept as a string both here and in the loader.
                                myXml.WriteAttributeString("Deadband", tag.Deadband);
                                //保存 限值
                                MyBox.SaveTagAlarm(myXml, tag.AlarmHH, "AlarmHH");
                                MyBox.SaveTagAlarm(myXml, tag.AlarmH, "AlarmH");
                                MyBox.SaveTagAlarm(myXml, tag.AlarmL, "AlarmL");
                                MyBox.SaveTagAlarm(myXml, tag.AlarmLL, "AlarmLL");
                                MyBox.SaveTagAlarm(myXml, tag.AlarmEQ, "AlarmEQ");

                                // This call and the WriteEndElement calls after it close Tag,
                                // Group, Device, Channel and Driver, in that order.
                                myXml.WriteEndElement();
                            }

                            myXml.WriteEndElement();
                        }
                        myXml.WriteEndElement();
                    }
                    myXml.WriteEndElement();
                }

                myXml.WriteEndElement();
            }
        }



        /// <summary>
        /// 装载设备
        /// </summary>
        public static MyDevice LoadDevice(DriverType driverType
                                         , MyChannel channel
                                         , XElement element_device)
        {
            MyDevice device = null;
            switch (driverType)
            {
                // DDE devices keep App and Topic strings, both defaulting to empty.
                case DriverType.DdeClient:
                    // Each case casts the factory result to the subclass it expects. If
                    // MyDevice.FactoryProduct returned another class, the cast throws
                    // InvalidCastException, which reaches the per-driver catch in LoadDrivers.
                    MyDeviceDdeClient mydev_ddeclient = (MyDeviceDdeClient)MyDevice.FactoryProduct(driverType, channel);
                    mydev_ddeclient.App = GetXElementAttribute(element_device, "App", "");
                    mydev_ddeclient.Topic = GetXElementAttribute(element_device, "Topic", "");
                    device = mydev_ddeclient;
                    break;
                case DriverType.OpcDaClient:
                    // OPC DA devices keep Node and ProgID strings, both defaulting to empty.
                    MyDeviceOpcDaClient mydev_opcda = (MyDeviceOpcDaClient)MyDevice.FactoryProduct(driverType, channel);
                    mydev_opcda.Node = GetXElementAttribute(element_device, "Node", "");
                    mydev_opcda.ProgID = GetXElementAttribute(element_device, "ProgID", "");
                    device = mydev_opcda;
                    break;
                case DriverType.OpcUaClient:
                    // OPC UA devices keep only a Uri besides Name and Enable.
                    MyDeviceOpcUaClient mydev_opcua = (MyDeviceOpcUaClient)MyDevice.FactoryProduct(driverType, channel);
                    mydev_opcua.Uri = GetXElementAttribute(element_device, "Uri", "");
                    device = mydev_opcua;
                    break;
                case DriverType.ModbusTcp:
                    MyDeviceModbusTcp mydev_modbustcp = (MyDeviceModbusTcp)MyDevice.FactoryProduct(driverType, channel);
                    // For Modbus TCP, Port defaults to 502 and Station to 1 when they are absent.
                    mydev_modbustcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_modbustcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    // Station is read as an int and cast to byte, so only values from 0 to 255
                    // come through unchanged.
                    mydev_modbustcp.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_mustcp = GetXElementAttribute(element_device, "DataFormat", "");
                    // An empty DataFormat string is passed to DataTypeHelper as it is, and that
                    // helper decides what it maps to.
                    mydev_modbustcp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_mustcp);
                    mydev_modbustcp.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_modbustcp.IsCheckMessageId = GetXElementAttribute(element_device, "IsCheckMessageId", false);
                    mydev_modbustcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_modbustcp;
                    break;
                case DriverType.ModbusRtu:
                    // Serial Modbus RTU reads no IP or Port; Station, DataFormat and the two flags
                    // are all it keeps from the element.
                    MyDeviceModbusRtu mydev_modbusrtu = (MyDeviceModbusRtu)MyDevice.FactoryProduct(driverType, channel);
                    mydev_modbusrtu.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_mdrtu = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_modbusrtu.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_mdrtu);
                    mydev_modbusrtu.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_modbusrtu.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_modbusrtu;
                    break;
                case DriverType.ModbusRtu_OverTcp:
                    // The OverTcp variant reads the serial fields plus IP and Port, with Port
                    // defaulting to 502.
                    MyDeviceModbusRtuOverTcp mydev_modbusrtuovertcp = (MyDeviceModbusRtuOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_modbusrtuovertcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_modbusrtuovertcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_modbusrtuovertcp.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_mdrtuot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_modbusrtuovertcp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_mdrtuot);
                    mydev_modbusrtuovertcp.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_modbusrtuovertcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_modbusrtuovertcp;
                    break;
                case DriverType.ModbusAscii:
                    MyDeviceModbusAscii mydev_modbusascii = (MyDeviceModbusAscii)MyDevice.FactoryProduct(driverType, channel);
                    mydev_modbusascii.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_mdas = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_modbusascii.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_mdas);
                    mydev_modbusascii.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_modbusascii.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_modbusascii;
                    break;
                case DriverType.ModbusAscii_OverTcp:
                    MyDeviceModbusAsciiOverTcp mydev_modbusasciiovertcp = (MyDeviceModbusAsciiOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_modbusasciiovertcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_modbusasciiovertcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_modbusasciiovertcp.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_mdasot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_modbusasciiovertcp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_mdasot);
                    mydev_modbusasciiovertcp.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_modbusasciiovertcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_modbusasciiovertcp;
                    break;
                case DriverType.PLC_Siemens_S7NET:
                    MyDevicePLCSiemensS7Net mydev_s7net = (MyDevicePLCSiemensS7Net)MyDevice.FactoryProduct(driverType, channel);
                    mydev_s7net.IP = GetXElementAttribute(element_device, "IP", "");
                    // Rack and Slot default to 0, and Port defaults to 102.
                    mydev_s7net.Port = GetXElementAttribute(element_device, "Port", 102);
                    mydev_s7net.Rack = (byte)GetXElementAttribute(element_device, "Rack", 0);
                    mydev_s7net.Slot = (byte)GetXElementAttribute(element_device, "Slot", 0);

                    string sPlcType_s7 = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_s7net.PlcType = MyDevicePLCSiemensS7Net.GetPlcTypeFromString(sPlcType_s7);
                    device = mydev_s7net;
                    break;
                case DriverType.PLC_Siemens_S7NET200:
                    MyDevicePLCSiemensS7Net200 mydev_s7net200 = (MyDevicePLCSiemensS7Net200)MyDevice.FactoryProduct(driverType, channel);
                    mydev_s7net200.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_s7net200.Port = GetXElementAttribute(element_device, "Port", 102);
                    // Both TSAP values are read as int and use the same default.
                    mydev_s7net200.LocalTSAP = GetXElementAttribute(element_device, "LocalTSAP", 0x4D57);
                    mydev_s7net200.DestTSAP = GetXElementAttribute(element_device, "DestTSAP", 0x4D57);
                    string sPlcType_s7net200 = GetXElementAttribute(element_device, "PlcType", "");
                    // The S7-200 and 200 Smart cases both parse PlcType with the helper of
                    // MyDevicePLCSiemensS7Net.
                    mydev_s7net200.PlcType = MyDevicePLCSiemensS7Net.GetPlcTypeFromString(sPlcType_s7net200);
                    device = mydev_s7net200;
                    break;
                case DriverType.PLC_Siemens_S7NET200Smart:
                    MyDevicePLCSiemensS7Net200Smart mydev_s7net200smart = (MyDevicePLCSiemensS7Net200Smart)MyDevice.FactoryProduct(driverType, channel);
                    mydev_s7net200smart.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_s7net200smart.Port = GetXElementAttribute(element_device, "Port", 102);

                    string sPlcType_s7net200smart = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_s7net200smart.PlcType = MyDevicePLCSiemensS7Net.GetPlcTypeFromString(sPlcType_s7net200smart);
                    device = mydev_s7net200smart;
                    break;
                case DriverType.PLC_AB_CIP:
                    MyDevicePLCABCIP mydev_abcip = (MyDevicePLCABCIP)MyDevice.FactoryProduct(driverType, channel);
                    mydev_abcip.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_abcip.Port = GetXElementAttribute(element_device, "Port", 9600);
                    // Slot stays an int here, without the byte cast used for the Siemens Slot.
                    mydev_abcip.Slot = GetXElementAttribute(element_device, "Slot", 1);
                    device = mydev_abcip;
                    break;
                case DriverType.PLC_Omron_FinsTcp:
                    MyDevicePLCOmronFinsTcp mydev_omrontcp = (MyDevicePLCOmronFinsTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_omrontcp.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_omrontcp.Port = GetXElementAttribute(element_device, "Port", 9600);

                    mydev_omrontcp.DA2 = (byte)GetXElementAttribute(element_device, "DA2", 1);
                    string sDataFormat_omrontcp = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_omrontcp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_omrontcp);

                    string sPlcType_omrontcp = GetXElementAttribute(element_device, "PlcType", "");
                    // The FINS UDP case below uses the same MyDevicePLCOmronFinsTcp helper to
                    // parse PlcType.
                    mydev_omrontcp.PlcType = MyDevicePLCOmronFinsTcp.GetPlcTypeFromString(sPlcType_omrontcp);

                    mydev_omrontcp.ReceiveUntilEmpty = GetXElementAttribute(element_device, "ReceiveUntilEmpty", false);
                    mydev_omrontcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_omrontcp;
                    break;
                case DriverType.PLC_Omron_FinsUdp:
                    MyDevicePLCOmronFinsUdp mydev_omronudp = (MyDevicePLCOmronFinsUdp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_omronudp.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_omronudp.Port = GetXElementAttribute(element_device, "Port", 9600);

                    // The FINS UDP addressing bytes default to SA1 1, GCT 2, DA1 0 and SID 0.
                    mydev_omronudp.SA1 = (byte)GetXElementAttribute(element_device, "SA1", 1);
                    mydev_omronudp.GCT = (byte)GetXElementAttribute(element_device, "GCT", 2);
                    mydev_omronudp.DA1 = (byte)GetXElementAttribute(element_device, "DA1", 0);
                    mydev_omronudp.SID = (byte)GetXElementAttribute(element_device, "SID", 0);
                    string sDataFormat_omronudp = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_omronudp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_omronudp);

                    string sPlcType_omronudp = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_omronudp.PlcType = MyDevicePLCOmronFinsTcp.GetPlcTypeFromString(sPlcType_omronudp);

                    mydev_omronudp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_omronudp;
                    break;
                case DriverType.PLC_Omron_HostLink_Serial:
                    MyDevicePLCOmronHostLink mydev_omronserial = (MyDevicePLCOmronHostLink)MyDevice.FactoryProduct(driverType, channel);
                    // The serial HostLink case has no IP or Port. The OverTcp variant below reads
                    // the same fields plus IP and Port, with Port defaulting to 502.
                    string sDataFormat_omronserial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_omronserial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_omronserial);
                    mydev_omronserial.UnitNumber = (byte)GetXElementAttribute(element_device, "UnitNumber", 0);
                    mydev_omronserial.SID = (byte)GetXElementAttribute(element_device, "SID", 0);
                    mydev_omronserial.DA2 = (byte)GetXElementAttribute(element_device, "DA2", 0);
                    mydev_omronserial.SA2 = (byte)GetXElementAttribute(element_device, "SA2", 0);
                    device = mydev_omronserial;
                    break;
                case DriverType.PLC_Omron_HostLink_Serial_OverTcp:
                    MyDevicePLCOmronHostLinkOverTcp mydev_omronserialot = (MyDevicePLCOmronHostLinkOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_omronserialot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_omronserialot.Port = GetXElementAttribute(element_device, "Port", 502);

                    string sDataFormat_omserialot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_omronserialot.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_omserialot);
                    mydev_omronserialot.UnitNumber = (byte)GetXElementAttribute(element_device, "UnitNumber", 0);
                    mydev_omronserialot.SID = (byte)GetXElementAttribute(element_device, "SID", 0);
                    mydev_omronserialot.DA2 = (byte)GetXElementAttribute(element_device, "DA2", 0);
                    mydev_omronserialot.SA2 = (byte)GetXElementAttribute(element_device, "SA2", 0);
                    device = mydev_omronserialot;
                    break;
                case DriverType.PLC_Inovance_Net:
                    // The Inovance, XinJE and Delta network cases parse PlcType with their own
                    // class's GetPlcTypeFromString. The serial and OverTcp variants of each brand
                    // share the serial class's helper.
                    MyDevicePLCInovanceNet mydev_induinoNet = (MyDevicePLCInovanceNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_induinoNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_induinoNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_induinoNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    string sPlcType_induinoNet = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_induinoNet.PlcType = MyDevicePLCInovanceNet.GetPlcTypeFromString(sPlcType_induinoNet);

                    string sDataFormat_induinoNet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_induinoNet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_induinoNet);
                    mydev_induinoNet.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_induinoNet.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_induinoNet;
                    break;
                case DriverType.PLC_Inovance_Serial:
                    MyDevicePLCInovenceSerial mydev_induinoSerial = (MyDevicePLCInovenceSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_induinoSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_induinoSerial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_induinoSerial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_induinoSerial);

                    string sPlcType_induinoSerial = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_induinoSerial.PlcType = MyDevicePLCInovenceSerial.GetPlcTypeFromString(sPlcType_induinoSerial);

                    mydev_induinoSerial.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_induinoSerial.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_induinoSerial;
                    break;
                case DriverType.PLC_Inovance_Serial_OverTcp:
                    MyDevicePLCInovenceSerialOverTcp mydev_induinoSerial_ot = (MyDevicePLCInovenceSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_induinoSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_induinoSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_induinoSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_induinoSerial_ot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_induinoSerial_ot.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_induinoSerial_ot);

                    string sPlcType_induinoSerial_ot = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_induinoSerial_ot.PlcType = MyDevicePLCInovenceSerial.GetPlcTypeFromString(sPlcType_induinoSerial_ot);

                    mydev_induinoSerial_ot.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_induinoSerial_ot.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_induinoSerial_ot;
                    break;
                case DriverType.PLC_XinJE_Net:
                    MyDevicePLCXinJENet mydev_XinJENet = (MyDevicePLCXinJENet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_XinJENet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_XinJENet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_XinJENet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sPlcType_XinJENet = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_XinJENet.PlcType = MyDevicePLCXinJENet.GetPlcTypeFromString(sPlcType_XinJENet);

                    string sDataFormat_XinJENet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_XinJENet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_XinJENet);

                    mydev_XinJENet.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_XinJENet.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_XinJENet;
                    break;
                case DriverType.PLC_XinJE_Serial:
                    MyDevicePLCXinJESerial mydev_XinJESerial = (MyDevicePLCXinJESerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_XinJESerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sPlcType_XinJESerial = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_XinJESerial.PlcType = MyDevicePLCXinJESerial.GetPlcTypeFromString(sPlcType_XinJESerial);

                    string sDataFormat_XinJESerial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_XinJESerial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_XinJESerial);

                    mydev_XinJESerial.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_XinJESerial.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_XinJESerial;
                    break;
                case DriverType.PLC_XinJE_Serial_OverTcp:
                    MyDevicePLCXinJESerialOverTcp mydev_XinJESerial_ot = (MyDevicePLCXinJESerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_XinJESerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_XinJESerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_XinJESerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sPlcType_XinJESerial_ot = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_XinJESerial_ot.PlcType = MyDevicePLCXinJESerial.GetPlcTypeFromString(sPlcType_XinJESerial_ot);

                    string sDataFormat_XinJESerial_ot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_XinJESerial_ot.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_XinJESerial_ot);

                    mydev_XinJESerial_ot.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    mydev_XinJESerial_ot.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    device = mydev_XinJESerial_ot;
                    break;
                // Delta devices keep only IP, Port, Station and PlcType, with no DataFormat or
                // flags.
                case DriverType.PLC_Delta_Net:
                    MyDevicePLCDeltaNet mydev_deltaNet = (MyDevicePLCDeltaNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_deltaNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_deltaNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_deltaNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sPlcType_deltaNet = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_deltaNet.PlcType = MyDevicePLCDeltaNet.GetPlcTypeFromString(sPlcType_deltaNet);

                    device = mydev_deltaNet;
                    break;
                case DriverType.PLC_Delta_Serial:
                    MyDevicePLCDeltaSerial mydev_deltaSerial = (MyDevicePLCDeltaSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_deltaSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    string sPlcType_deltaSerial = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_deltaSerial.PlcType = MyDevicePLCDeltaSerial.GetPlcTypeFromString(sPlcType_deltaSerial);

                    device = mydev_deltaSerial;
                    break;
                case DriverType.PLC_Delta_Serial_OverTcp:
                    MyDevicePLCDeltaSerialOverTcp mydev_deltaSerial_ot = (MyDevicePLCDeltaSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_deltaSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_deltaSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_deltaSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sPlcType_deltaSerial_ot = GetXElementAttribute(element_device, "PlcType", "");
                    mydev_deltaSerial_ot.PlcType = MyDevicePLCDeltaSerial.GetPlcTypeFromString(sPlcType_deltaSerial_ot);

                    device = mydev_deltaSerial_ot;
                    break;
                case DriverType.PLC_Beckhoff_Ads:
                    MyDevicePLCBeckhoffAds mydev_beckhoffAds = (MyDevicePLCBeckhoffAds)MyDevice.FactoryProduct(driverType, channel);
                    mydev_beckhoffAds.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_beckhoffAds.Port = GetXElementAttribute(element_device, "Port", 48898);
                    // Beckhoff ADS defaults Port to 48898 and both flags to false.
                    mydev_beckhoffAds.UseAutoAmsNetID = GetXElementAttribute(element_device, "UseAutoAmsNetID", false);
                    mydev_beckhoffAds.UseTagCache = GetXElementAttribute(element_device, "UseTagCache", false);
                    device = mydev_beckhoffAds;
                    break;
                case DriverType.PLC_GE_SRTP:
                    MyDevicePLCGESRTP mydev_gesrtp = (MyDevicePLCGESRTP)MyDevice.FactoryProduct(driverType, channel);
                    mydev_gesrtp.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_gesrtp.Port = GetXElementAttribute(element_device, "Port", 18245);
                    device = mydev_gesrtp;
                    break;
                case DriverType.PLC_Toyota_ToyoPuc:
                    MyDevicePLCToyotaToyoPuc mydev_Toyota = (MyDevicePLCToyotaToyoPuc)MyDevice.FactoryProduct(driverType, channel);
                    mydev_Toyota.IP = GetXElementAttribute(element_device, "IP", "127.0.0.1");
                    mydev_Toyota.Port = GetXElementAttribute(element_device, "Port", 6000);
                    device = mydev_Toyota;
                    break;
                // The MegMeet, Invt and WeCon cases read the same set of fields: Station,
                // DataFormat and the two address and string flags, plus IP and Port for the
                // network variants.
                case DriverType.PLC_MegMeet_Net:
                    MyDevicePLCMegMeetNet mydev_MegMeetNet = (MyDevicePLCMegMeetNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MegMeetNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MegMeetNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MegMeetNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_MegMeetNet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_MegMeetNet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_MegMeetNet);
                    mydev_MegMeetNet.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_MegMeetNet.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MegMeetNet;
                    break;
                case DriverType.PLC_MegMeet_Serial:
                    MyDevicePLCMegMeetSerial mydev_MegMeetSerial = (MyDevicePLCMegMeetSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MegMeetSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_MegMeetSerial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_MegMeetSerial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_MegMeetSerial);
                    mydev_MegMeetSerial.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_MegMeetSerial.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MegMeetSerial;
                    break;
                case DriverType.PLC_MegMeet_Serial_OverTcp:
                    MyDevicePLCMegMeetSerialOverTcp mydev_MegMeetSerial_ot = (MyDevicePLCMegMeetSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MegMeetSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MegMeetSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MegMeetSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_MegMeetSerial_ot = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_MegMeetSerial_ot.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_MegMeetSerial_ot);
                    mydev_MegMeetSerial_ot.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_MegMeetSerial_ot.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MegMeetSerial_ot;
                    break;
                case DriverType.PLC_Invt_Net:
                    MyDevicePLCInvtNet mydev_InvtNet = (MyDevicePLCInvtNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_InvtNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_InvtNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_InvtNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_InvtNet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_InvtNet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_InvtNet);
                    mydev_InvtNet.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_InvtNet.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_InvtNet;
                    break;
                case DriverType.PLC_Invt_Serial:
                    MyDevicePLCInvtSerial mydev_InvtSerial = (MyDevicePLCInvtSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_InvtSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_InvtSerial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_InvtSerial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_InvtSerial);
                    mydev_InvtSerial.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_InvtSerial.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_InvtSerial;
                    break;
                case DriverType.PLC_WeCon_Net:
                    MyDevicePLCWeConNet mydev_WeConNet = (MyDevicePLCWeConNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_WeConNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_WeConNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_WeConNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_WeConNet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_WeConNet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_WeConNet);
                    mydev_WeConNet.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_WeConNet.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_WeConNet;
                    break;
                case DriverType.PLC_WeCon_Serial:
                    MyDevicePLCWeConSerial mydev_WeConSerial = (MyDevicePLCWeConSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_WeConSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_WeConSerial = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_WeConSerial.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_WeConSerial);
                    mydev_WeConSerial.AddressStartWithZero = GetXElementAttribute(element_device, "AddressStartWithZero", false);
                    mydev_WeConSerial.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_WeConSerial;
                    break;
                // Vigor, Fuji SPB, Fatek and Panasonic Mewtocol serial devices keep only Station;
                // their OverTcp variants add IP and Port.
                case DriverType.PLC_Vigor_Serial:
                    MyDevicePLCVigorSerial mydev_VigorSerial = (MyDevicePLCVigorSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_VigorSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_VigorSerial;
                    break;
                case DriverType.PLC_Vigor_Serial_OverTcp:
                    MyDevicePLCVigorSerialOverTcp mydev_VigorSerial_ot = (MyDevicePLCVigorSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_VigorSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_VigorSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_VigorSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_VigorSerial_ot;
                    break;
                case DriverType.PLC_Fuji_SPH_NET:
                    MyDevicePLCFujiSPHNet mydev_FujiSPHNet = (MyDevicePLCFujiSPHNet)MyDevice.FactoryProduct(driverType, channel);
                    mydev_FujiSPHNet.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_FujiSPHNet.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_FujiSPHNet.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sDataFormat_FujiSPHNet = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_FujiSPHNet.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_FujiSPHNet);
                    device = mydev_FujiSPHNet;
                    break;
                case DriverType.PLC_Fuji_SPB_Serial:
                    MyDevicePLCFujiSPBSerial mydev_FujiSPBSerial = (MyDevicePLCFujiSPBSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_FujiSPBSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_FujiSPBSerial;
                    break;
                case DriverType.PLC_Fuji_SPB_Serial_OverTcp:
                    MyDevicePLCFujiSPBSerialOverTcp mydev_FujiSPBSerial_ot = (MyDevicePLCFujiSPBSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_FujiSPBSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_FujiSPBSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_FujiSPBSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_FujiSPBSerial_ot;
                    break;
                case DriverType.PLC_Fatek_Serial:
                    MyDevicePLCFatekSerial mydev_FatekSerial = (MyDevicePLCFatekSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_FatekSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_FatekSerial;
                    break;
                case DriverType.PLC_Fatek_Serial_OverTcp:
                    MyDevicePLCFatekSerialOverTcp mydev_FatekSerial_ot = (MyDevicePLCFatekSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_FatekSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_FatekSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_FatekSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_FatekSerial_ot;
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Tcp:
                    MyDevicePLCYaskawaMemobusTcp mydev_YaskawaMemobusTcp = (MyDevicePLCYaskawaMemobusTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_YaskawaMemobusTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_YaskawaMemobusTcp.Port = GetXElementAttribute(element_device, "Port", 502);

                    string sDataFormat_YaskawaMemobusTcp = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_YaskawaMemobusTcp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_YaskawaMemobusTcp);
                    // CpuFrom defaults to 1 and CpuTo to 2, and both are cast to byte.
                    mydev_YaskawaMemobusTcp.CpuFrom = (byte)GetXElementAttribute(element_device, "CpuFrom", 1);
                    mydev_YaskawaMemobusTcp.CpuTo = (byte)GetXElementAttribute(element_device, "CpuTo", 2);
                    device = mydev_YaskawaMemobusTcp;
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Udp:
                    MyDevicePLCYaskawaMemobusUdp mydev_YaskawaMemobusUdp = (MyDevicePLCYaskawaMemobusUdp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_YaskawaMemobusUdp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_YaskawaMemobusUdp.Port = GetXElementAttribute(element_device, "Port", 502);

                    string sDataFormat_YaskawaMemobusUdp = GetXElementAttribute(element_device, "DataFormat", "");
                    mydev_YaskawaMemobusUdp.DataFormat = DataTypeHelper.GetDataFormatFromString(sDataFormat_YaskawaMemobusUdp);
                    mydev_YaskawaMemobusUdp.CpuFrom = (byte)GetXElementAttribute(element_device, "CpuFrom", 1);
                    mydev_YaskawaMemobusUdp.CpuTo = (byte)GetXElementAttribute(element_device, "CpuTo", 2);
                    device = mydev_YaskawaMemobusUdp;
                    break;
                case DriverType.PLC_Yokogawa_Link_Tcp:
                    MyDevicePLCYokogawaLinkTcp mydev_YokogawaLinkTcp = (MyDevicePLCYokogawaLinkTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_YokogawaLinkTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_YokogawaLinkTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    // CpuNumber defaults to 1 and is cast to byte.
                    mydev_YokogawaLinkTcp.CpuNumber = (byte)GetXElementAttribute(element_device, "CpuNumber", 1);
                    device = mydev_YokogawaLinkTcp;
                    break;
                case DriverType.PLC_Keyence_MC3E_Binary_Tcp:
                    MyDevicePLCKeyenceMC3EBinaryTcp mydev_KeyenceMC3EBinaryTcp = (MyDevicePLCKeyenceMC3EBinaryTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_KeyenceMC3EBinaryTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_KeyenceMC3EBinaryTcp.Port = GetXElementAttribute(element_device, "Port", 6000);
                    // The Keyence binary case defaults Port to 6000, while the Keyence ASCII case
                    // below defaults it to 502.
                    mydev_KeyenceMC3EBinaryTcp.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_KeyenceMC3EBinaryTcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_KeyenceMC3EBinaryTcp;
                    break;
                case DriverType.PLC_Keyence_MC3E_Ascii_Tcp:
                    MyDevicePLCKeyenceMC3EAsciiTcp mydev_KeyenceMC3EAsciiTcp = (MyDevicePLCKeyenceMC3EAsciiTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_KeyenceMC3EAsciiTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_KeyenceMC3EAsciiTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_KeyenceMC3EAsciiTcp.EnableWriteBitToWordRegister= GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_KeyenceMC3EAsciiTcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_KeyenceMC3EAsciiTcp;
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial:
                    MyDevicePLCKeyenceNanoAsciiSerial mydev_KeyenceNanoAsciiSerial = (MyDevicePLCKeyenceNanoAsciiSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_KeyenceNanoAsciiSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    // UseStation defaults to false, while Station defaults to 1.
                    mydev_KeyenceNanoAsciiSerial.UseStation = GetXElementAttribute(element_device, "UseStation", false);
                    device = mydev_KeyenceNanoAsciiSerial;
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial_OverTcp:
                    MyDevicePLCKeyenceNanoAsciiSerialOverTcp mydev_KeyenceNanoAsciiSerial_ot = (MyDevicePLCKeyenceNanoAsciiSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_KeyenceNanoAsciiSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_KeyenceNanoAsciiSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_KeyenceNanoAsciiSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    mydev_KeyenceNanoAsciiSerial_ot.UseStation = GetXElementAttribute(element_device, "UseStation", false);
                    device = mydev_KeyenceNanoAsciiSerial_ot;
                    break;
                case DriverType.PLC_Panasonic_MC3E_Binary_Tcp:
                    MyDevicePLCPanasonicMC3EBinaryTcp mydev_PanasonicMC3EBinaryTcp = (MyDevicePLCPanasonicMC3EBinaryTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_PanasonicMC3EBinaryTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_PanasonicMC3EBinaryTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    device = mydev_PanasonicMC3EBinaryTcp;
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial:
                    MyDevicePLCPanasonicMewtocolSerial mydev_PanasonicMewtocolSerial = (MyDevicePLCPanasonicMewtocolSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_PanasonicMewtocolSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_PanasonicMewtocolSerial;
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial_OverTcp:
                    MyDevicePLCPanasonicMewtocolSerialOverTcp mydev_PanasonicMewtocolSerial_ot = (MyDevicePLCPanasonicMewtocolSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_PanasonicMewtocolSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_PanasonicMewtocolSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_PanasonicMewtocolSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);
                    device = mydev_PanasonicMewtocolSerial_ot;
                    break;
                // The Melsec MC cases all default Port to 502 and read the bit-to-word and
                // string-reverse flags.
                case DriverType.PLC_Melsec_MC_Binary_Tcp:
                    MyDevicePLCMelsecMCBinaryTcp mydev_MelsecMCBinaryTcp = (MyDevicePLCMelsecMCBinaryTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecMCBinaryTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecMCBinaryTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecMCBinaryTcp.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_MelsecMCBinaryTcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MelsecMCBinaryTcp;
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Udp:
                    MyDevicePLCMelsecMCBinaryUdp mydev_MelsecMCBinaryUdp = (MyDevicePLCMelsecMCBinaryUdp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecMCBinaryUdp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecMCBinaryUdp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecMCBinaryUdp.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_MelsecMCBinaryUdp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MelsecMCBinaryUdp;
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Tcp:
                    MyDevicePLCMelsecMCAsciiTcp mydev_MelsecMCAsciiTcp = (MyDevicePLCMelsecMCAsciiTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecMCAsciiTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecMCAsciiTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecMCAsciiTcp.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_MelsecMCAsciiTcp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MelsecMCAsciiTcp;
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Udp:
                    MyDevicePLCMelsecMCAsciiUdp mydev_MelsecMCAsciiUdp = (MyDevicePLCMelsecMCAsciiUdp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecMCAsciiUdp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecMCAsciiUdp.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecMCAsciiUdp.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    mydev_MelsecMCAsciiUdp.IsStringReverse = GetXElementAttribute(element_device, "IsStringReverse", false);
                    device = mydev_MelsecMCAsciiUdp;
                    break;
                // A1E devices keep only IP and Port.
                case DriverType.PLC_Melsec_A1E_Binary_Tcp:
                    MyDevicePLCMelsecA1EBinaryTcp mydev_MelsecA1EBinaryTcp = (MyDevicePLCMelsecA1EBinaryTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecA1EBinaryTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecA1EBinaryTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    device = mydev_MelsecA1EBinaryTcp;
                    break;
                case DriverType.PLC_Melsec_A1E_Ascii_Tcp:
                    MyDevicePLCMelsecA1EAsciiTcp mydev_MelsecA1EAsciiTcp = (MyDevicePLCMelsecA1EAsciiTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecA1EAsciiTcp.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecA1EAsciiTcp.Port = GetXElementAttribute(element_device, "Port", 502);
                    device = mydev_MelsecA1EAsciiTcp;
                    break;
                case DriverType.PLC_Melsec_A3C_Serial:
                    MyDevicePLCMelsecA3CSerial mydev_MelsecA3CSerial = (MyDevicePLCMelsecA3CSerial)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecA3CSerial.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sFormat_MelsecA3CSerial = GetXElementAttribute(element_device, "Format", "");
                    // Format is read as a string with an empty default and then parsed with
                    // int.Parse rather than through the int overload. A missing or non-numeric
                    // Format therefore throws FormatException, which ends the current driver in
                    // the catch of LoadDrivers and leaves its earlier channels and devices loaded.
                    mydev_MelsecA3CSerial.Format = int.Parse(sFormat_MelsecA3CSerial);

                    mydev_MelsecA3CSerial.SumCheck = GetXElementAttribute(element_device, "SumCheck", false);
                    mydev_MelsecA3CSerial.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    device = mydev_MelsecA3CSerial;
                    break;
                case DriverType.PLC_Melsec_A3C_Serial_OverTcp:
                    MyDevicePLCMelsecA3CSerialOverTcp mydev_MelsecA3CSerial_ot = (MyDevicePLCMelsecA3CSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecA3CSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecA3CSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecA3CSerial_ot.Station = (byte)GetXElementAttribute(element_device, "Station", 1);

                    string sFormat_MelsecA3CSerial_ot = GetXElementAttribute(element_device, "Format", "");
                    mydev_MelsecA3CSerial_ot.Format = int.Parse(sFormat_MelsecA3CSerial_ot);

                    mydev_MelsecA3CSerial_ot.SumCheck = GetXElementAttribute(element_device, "SumCheck", false);
                    mydev_MelsecA3CSerial_ot.EnableWriteBitToWordRegister = GetXElementAttribute(element_device, "EnableWriteBitToWordRegister", false);
                    device = mydev_MelsecA3CSerial_ot;
                    break;
                case DriverType.PLC_Melsec_FX_Serial:
                    MyDevicePLCMelsecFXSerial mydev_MelsecFXSerial = (MyDevicePLCMelsecFXSerial)MyDevice.FactoryProduct(driverType, channel);
                    // Both FX flags default to true, unlike the flags of the other device types.
                    mydev_MelsecFXSerial.IsNewVersion = GetXElementAttribute(element_device, "IsNewVersion", true);
                    mydev_MelsecFXSerial.AutoChangeBaudRate = GetXElementAttribute(element_device, "AutoChangeBaudRate", true);
                    device = mydev_MelsecFXSerial;
                    break;
                case DriverType.PLC_Melsec_FX_Serial_OverTcp:
                    MyDevicePLCMelsecFXSerialOverTcp mydev_MelsecFXSerial_ot = (MyDevicePLCMelsecFXSerialOverTcp)MyDevice.FactoryProduct(driverType, channel);
                    mydev_MelsecFXSerial_ot.IP = GetXElementAttribute(element_device, "IP", "");
                    mydev_MelsecFXSerial_ot.Port = GetXElementAttribute(element_device, "Port", 502);
                    mydev_MelsecFXSerial_ot.IsNewVersion = GetXElementAttribute(element_device, "IsNewVersion", true);
                    mydev_MelsecFXSerial_ot.UseGOT = GetXElementAttribute(element_device, "UseGOT", true);
                    device = mydev_MelsecFXSerial_ot;
                    break;
                default:
                    // No device is created, so Name and Enable below are not read, and LoadDrivers
                    // does not add anything for this element.
                    MyLogger.Error($"no driver {driverType}, so not creat device");
                    return null;
            }

            // Name is set last, after the factory call, and is the key LoadDrivers uses in the
            // channel's DeviceList, so two devices with the same name keep only the first.
            device.Name = GetXElementAttribute(element_device, "Name", "");
            device.Enable = GetXElementAttribute(element_device, "Enable", false);
            MyLogger.Info($"load device {device.Name}");
            return device;
        }

        /// <summary>
        /// Adds the device's attributes to the Device element the caller has just opened, and
        /// writes no child elements. The driver's DriverType decides which attributes follow Name
        /// and Enable, so the device's grandparent must be its MyDriver; a device under anything
        /// else is saved with Name and Enable only.
        /// </summary>
        public static void SaveDevice(MyDevice device, XmlTextWriter myXml)
        {
            myXml.WriteAttributeString("Name", device.Name);
            myXml.WriteAttributeString("Enable", device.Enable.ToString());

            // The pattern test both checks and binds: if the grandparent is a MyDriver, driver
            // refers to it in the switch below.
            if (device.MyParent.MyParent is not MyDriver driver)
            {
                return;
            }

            // Each case must write the same attribute names that the matching LoadDevice case
            // reads. A name written here but not read there, or the reverse, quietly falls back to
            // the loader's default.
            switch (driver.DriverType)
            {
                case DriverType.DdeClient:
                    MyDeviceDdeClient mydev_ddeclient = device as MyDeviceDdeClient;
                    myXml.WriteAttributeString("App", mydev_ddeclient.App);
                    myXml.WriteAttributeString("Topic", mydev_ddeclient.Topic);
                    break;
                case DriverType.OpcDaClient:
                    MyDeviceOpcDaClient mydev_opcdaClient = device as MyDeviceOpcDaClient;
                    myXml.WriteAttributeString("Node", mydev_opcdaClient.Node);
                    myXml.WriteAttributeString("ProgID", mydev_opcdaClient.ProgID);
                    break;
                case DriverType.OpcUaClient:
                    MyDeviceOpcUaClient mydev_opcuaClient = device as MyDeviceOpcUaClient;
                    myXml.WriteAttributeString("Uri", mydev_opcuaClient.Uri);
                    break;
                case DriverType.ModbusTcp:
                    // The as-cast expects the device class to match DriverType. Otherwise it gives
                    // null, and the first property access throws out of SaveDevice into SaveBox.
                    MyDeviceModbusTcp mydev_modbustcp = device as MyDeviceModbusTcp;
                    myXml.WriteAttributeString("IP", mydev_modbustcp.IP);
                    myXml.WriteAttributeString("Port", mydev_modbustcp.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_modbustcp.Station.ToString());
                    // DataFormat is written via ToString and read back through
                    // DataTypeHelper.GetDataFormatFromString.
                    myXml.WriteAttributeString("DataFormat", mydev_modbustcp.DataFormat.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_modbustcp.AddressStartWithZero.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_modbustcp.IsStringReverse.ToString());
                    myXml.WriteAttributeString("IsCheckMessageId", mydev_modbustcp.IsCheckMessageId.ToString());
                    break;
                case DriverType.ModbusRtu:
                    MyDeviceModbusRtu mydev_modbusrtu = device as MyDeviceModbusRtu;
                    // Serial variants write no IP or Port, matching what LoadDevice reads for
                    // them.
                    myXml.WriteAttributeString("Station", mydev_modbusrtu.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_modbusrtu.DataFormat.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_modbusrtu.AddressStartWithZero.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_modbusrtu.IsStringReverse.ToString());
                    break;
                case DriverType.ModbusRtu_OverTcp:
                    MyDeviceModbusRtuOverTcp mydev_modbusrtu_ot = device as MyDeviceModbusRtuOverTcp;
                    myXml.WriteAttributeString("IP", mydev_modbusrtu_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_modbusrtu_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_modbusrtu_ot.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_modbusrtu_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_modbusrtu_ot.AddressStartWithZero.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_modbusrtu_ot.IsStringReverse.ToString());
                    break;
                case DriverType.ModbusAscii:
                    MyDeviceModbusAscii mydev_modbusascii = device as MyDeviceModbusAscii;
                    myXml.WriteAttributeString("Station", mydev_modbusascii.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_modbusascii.DataFormat.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_modbusascii.AddressStartWithZero.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_modbusascii.IsStringReverse.ToString());
                    break;
                case DriverType.ModbusAscii_OverTcp:
                    MyDeviceModbusAsciiOverTcp mydev_modbusascii_ot = device as MyDeviceModbusAsciiOverTcp;
                    myXml.WriteAttributeString("IP", mydev_modbusascii_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_modbusascii_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_modbusascii_ot.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_modbusascii_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_modbusascii_ot.AddressStartWithZero.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_modbusascii_ot.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Siemens_S7NET:
                    MyDevicePLCSiemensS7Net mydev_s7net = device as MyDevicePLCSiemensS7Net;
                    myXml.WriteAttributeString("IP", mydev_s7net.IP);
                    myXml.WriteAttributeString("Port", mydev_s7net.Port.ToString());
                    myXml.WriteAttributeString("Rack", mydev_s7net.Rack.ToString());
                    myXml.WriteAttributeString("Slot", mydev_s7net.Slot.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_s7net.PlcType.ToString());
                    break;
                case DriverType.PLC_Siemens_S7NET200:
                    MyDevicePLCSiemensS7Net200 mydev_s7net200 = device as MyDevicePLCSiemensS7Net200;
                    myXml.WriteAttributeString("IP", mydev_s7net200.IP);
                    myXml.WriteAttributeString("Port", mydev_s7net200.Port.ToString());
                    // The TSAP values are written as decimal numbers via ToString and parsed back
                    // by the int overload of GetXElementAttribute.
                    myXml.WriteAttributeString("LocalTSAP", mydev_s7net200.LocalTSAP.ToString());
                    myXml.WriteAttributeString("DestTSAP", mydev_s7net200.DestTSAP.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_s7net200.PlcType.ToString());
                    break;
                case DriverType.PLC_Siemens_S7NET200Smart:
                    MyDevicePLCSiemensS7Net200Smart mydev_s7net200smart = device as MyDevicePLCSiemensS7Net200Smart;
                    myXml.WriteAttributeString("IP", mydev_s7net200smart.IP);
                    myXml.WriteAttributeString("Port", mydev_s7net200smart.Port.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_s7net200smart.PlcType.ToString());
                    break;
                case DriverType.PLC_AB_CIP:
                    MyDevicePLCABCIP dev_abcip = device as MyDevicePLCABCIP;
                    myXml.WriteAttributeString("IP", dev_abcip.IP);
                    myXml.WriteAttributeString("Port", dev_abcip.Port.ToString());
                    myXml.WriteAttributeString("Slot", dev_abcip.Slot.ToString());
                    break;
                case DriverType.PLC_Omron_FinsTcp:
                    MyDevicePLCOmronFinsTcp mydev_omrontcp = device as MyDevicePLCOmronFinsTcp;
                    myXml.WriteAttributeString("IP", mydev_omrontcp.IP);
                    myXml.WriteAttributeString("Port", mydev_omrontcp.Port.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_omrontcp.PlcType.ToString());
                    // DA2 is written as its decimal number; LoadDevice reads it as an int and
                    // casts it back to byte.
                    myXml.WriteAttributeString("DA2", mydev_omrontcp.DA2.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_omrontcp.DataFormat.ToString());
                    myXml.WriteAttributeString("ReceiveUntilEmpty", mydev_omrontcp.ReceiveUntilEmpty.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_omrontcp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Omron_FinsUdp:
                    MyDevicePLCOmronFinsUdp mydev_omronudp = device as MyDevicePLCOmronFinsUdp;
                    myXml.WriteAttributeString("IP", mydev_omronudp.IP);
                    myXml.WriteAttributeString("Port", mydev_omronudp.Port.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_omronudp.PlcType.ToString());
                    myXml.WriteAttributeString("SA1", mydev_omronudp.SA1.ToString());
                    myXml.WriteAttributeString("GCT", mydev_omronudp.GCT.ToString());
                    myXml.WriteAttributeString("DA1", mydev_omronudp.DA1.ToString());
                    myXml.WriteAttributeString("SID", mydev_omronudp.SID.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_omronudp.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_omronudp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Omron_HostLink_Serial:
                    MyDevicePLCOmronHostLink mydev_omronserial = device as MyDevicePLCOmronHostLink;
                    myXml.WriteAttributeString("DataFormat", mydev_omronserial.DataFormat.ToString());
                    myXml.WriteAttributeString("UnitNumber", mydev_omronserial.UnitNumber.ToString());
                    myXml.WriteAttributeString("SID", mydev_omronserial.SID.ToString());
                    myXml.WriteAttributeString("DA2", mydev_omronserial.DA2.ToString());
                    myXml.WriteAttributeString("SA2", mydev_omronserial.SA2.ToString());
                    break;
                case DriverType.PLC_Omron_HostLink_Serial_OverTcp:
                    MyDevicePLCOmronHostLinkOverTcp mydev_omronserial_ot = device as MyDevicePLCOmronHostLinkOverTcp;
                    myXml.WriteAttributeString("IP", mydev_omronserial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_omronserial_ot.Port.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_omronserial_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("UnitNumber", mydev_omronserial_ot.UnitNumber.ToString());
                    myXml.WriteAttributeString("SID", mydev_omronserial_ot.SID.ToString());
                    myXml.WriteAttributeString("DA2", mydev_omronserial_ot.DA2.ToString());
                    myXml.WriteAttributeString("SA2", mydev_omronserial_ot.SA2.ToString());
                    break;
                case DriverType.PLC_Inovance_Net:
                    MyDevicePLCInovanceNet mydev_inovanceNet = device as MyDevicePLCInovanceNet;
                    myXml.WriteAttributeString("IP", mydev_inovanceNet.IP);
                    myXml.WriteAttributeString("Port", mydev_inovanceNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_inovanceNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_inovanceNet.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_inovanceNet.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_inovanceNet.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_inovanceNet.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Inovance_Serial:
                    MyDevicePLCInovenceSerial mydev_inovanceSerial = device as MyDevicePLCInovenceSerial;
                    myXml.WriteAttributeString("Station", mydev_inovanceSerial.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_inovanceSerial.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_inovanceSerial.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_inovanceSerial.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_inovanceSerial.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Inovance_Serial_OverTcp:
                    MyDevicePLCInovenceSerialOverTcp mydev_inovanceSerial_ot = device as MyDevicePLCInovenceSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_inovanceSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_inovanceSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_inovanceSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_inovanceSerial_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_inovanceSerial_ot.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_inovanceSerial_ot.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_inovanceSerial_ot.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_XinJE_Net:
                    MyDevicePLCXinJENet mydev_xinjeNet = device as MyDevicePLCXinJENet;
                    myXml.WriteAttributeString("IP", mydev_xinjeNet.IP);
                    myXml.WriteAttributeString("Port", mydev_xinjeNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_xinjeNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_xinjeNet.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_xinjeNet.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_xinjeNet.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_xinjeNet.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_XinJE_Serial:
                    MyDevicePLCXinJESerial mydev_xinjeSerial = device as MyDevicePLCXinJESerial;
                    myXml.WriteAttributeString("Station", mydev_xinjeSerial.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_xinjeSerial.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_xinjeSerial.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_xinjeSerial.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_xinjeSerial.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_XinJE_Serial_OverTcp:
                    MyDevicePLCXinJESerialOverTcp mydev_xinjeSerial_ot = device as MyDevicePLCXinJESerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_xinjeSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_xinjeSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_xinjeSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_xinjeSerial_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_xinjeSerial_ot.PlcType.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_xinjeSerial_ot.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_xinjeSerial_ot.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Delta_Net:
                    MyDevicePLCDeltaNet mydev_deltaNet = device as MyDevicePLCDeltaNet;
                    myXml.WriteAttributeString("IP", mydev_deltaNet.IP);
                    myXml.WriteAttributeString("Port", mydev_deltaNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_deltaNet.Station.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_deltaNet.PlcType.ToString());
                    break;
                case DriverType.PLC_Delta_Serial:
                    MyDevicePLCDeltaSerial mydev_deltaSerial = device as MyDevicePLCDeltaSerial;
                    myXml.WriteAttributeString("Station", mydev_deltaSerial.Station.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_deltaSerial.PlcType.ToString());
                    break;
                case DriverType.PLC_Delta_Serial_OverTcp:
                    MyDevicePLCDeltaSerialOverTcp mydev_deltaSerial_ot = device as MyDevicePLCDeltaSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_deltaSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_deltaSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_deltaSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("PlcType", mydev_deltaSerial_ot.PlcType.ToString());
                    break;
                case DriverType.PLC_Beckhoff_Ads:
                    MyDevicePLCBeckhoffAds mydev_beckhoffAds = device as MyDevicePLCBeckhoffAds;
                    myXml.WriteAttributeString("IP", mydev_beckhoffAds.IP);
                    myXml.WriteAttributeString("Port", mydev_beckhoffAds.Port.ToString());
                    myXml.WriteAttributeString("UseAutoAmsNetID", mydev_beckhoffAds.UseAutoAmsNetID.ToString());
                    myXml.WriteAttributeString("UseTagCache", mydev_beckhoffAds.UseTagCache.ToString());
                    break;
                case DriverType.PLC_GE_SRTP:
                    MyDevicePLCGESRTP mydev_gesrtp = device as MyDevicePLCGESRTP;
                    myXml.WriteAttributeString("IP", mydev_gesrtp.IP);
                    myXml.WriteAttributeString("Port", mydev_gesrtp.Port.ToString());
                    break;
                case DriverType.PLC_Toyota_ToyoPuc:
                    MyDevicePLCToyotaToyoPuc mydev_Toyota = device as MyDevicePLCToyotaToyoPuc;
                    myXml.WriteAttributeString("IP", mydev_Toyota.IP);
                    myXml.WriteAttributeString("Port", mydev_Toyota.Port.ToString());
                    break;
                case DriverType.PLC_MegMeet_Net:
                    MyDevicePLCMegMeetNet mydev_MegMeetNet = device as MyDevicePLCMegMeetNet;
                    myXml.WriteAttributeString("IP", mydev_MegMeetNet.IP);
                    myXml.WriteAttributeString("Port", mydev_MegMeetNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_MegMeetNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_MegMeetNet.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MegMeetNet.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_MegMeetNet.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_MegMeet_Serial:
                    MyDevicePLCMegMeetSerial mydev_MegMeetSerial = device as MyDevicePLCMegMeetSerial;
                    myXml.WriteAttributeString("Station", mydev_MegMeetSerial.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_MegMeetSerial.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MegMeetSerial.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_MegMeetSerial.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_MegMeet_Serial_OverTcp:
                    MyDevicePLCMegMeetSerialOverTcp mydev_MegMeetSerial_ot = device as MyDevicePLCMegMeetSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_MegMeetSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_MegMeetSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_MegMeetSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_MegMeetSerial_ot.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MegMeetSerial_ot.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_MegMeetSerial_ot.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Invt_Net:
                    MyDevicePLCInvtNet mydev_InvtNet = device as MyDevicePLCInvtNet;
                    myXml.WriteAttributeString("IP", mydev_InvtNet.IP);
                    myXml.WriteAttributeString("Port", mydev_InvtNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_InvtNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_InvtNet.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_InvtNet.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_InvtNet.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Invt_Serial:
                    MyDevicePLCInvtSerial mydev_InvtSerial = device as MyDevicePLCInvtSerial;
                    myXml.WriteAttributeString("Station", mydev_InvtSerial.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_InvtSerial.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_InvtSerial.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_InvtSerial.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_WeCon_Net:
                    MyDevicePLCWeConNet mydev_WeConNet = device as MyDevicePLCWeConNet;
                    myXml.WriteAttributeString("IP", mydev_WeConNet.IP);
                    myXml.WriteAttributeString("Port", mydev_WeConNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_WeConNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_WeConNet.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_WeConNet.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_WeConNet.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_WeCon_Serial:
                    MyDevicePLCWeConSerial mydev_WeConSerial = device as MyDevicePLCWeConSerial;
                    myXml.WriteAttributeString("Station", mydev_WeConSerial.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_WeConSerial.DataFormat.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_WeConSerial.IsStringReverse.ToString());
                    myXml.WriteAttributeString("AddressStartWithZero", mydev_WeConSerial.AddressStartWithZero.ToString());
                    break;
                case DriverType.PLC_Vigor_Serial:
                    MyDevicePLCVigorSerial mydev_VigorSerial = device as MyDevicePLCVigorSerial;
                    myXml.WriteAttributeString("Station", mydev_VigorSerial.Station.ToString());
                    break;
                case DriverType.PLC_Vigor_Serial_OverTcp:
                    MyDevicePLCVigorSerialOverTcp mydev_VigorSerial_ot = device as MyDevicePLCVigorSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_VigorSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_VigorSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_VigorSerial_ot.Station.ToString());
                    break;
                case DriverType.PLC_Fuji_SPH_NET:
                    MyDevicePLCFujiSPHNet mydev_FujiSPHNet = device as MyDevicePLCFujiSPHNet;
                    myXml.WriteAttributeString("IP", mydev_FujiSPHNet.IP);
                    myXml.WriteAttributeString("Port", mydev_FujiSPHNet.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_FujiSPHNet.Station.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_FujiSPHNet.DataFormat.ToString());
                    break;
                case DriverType.PLC_Fuji_SPB_Serial:
                    MyDevicePLCFujiSPBSerial mydev_FujiSPBSerial = device as MyDevicePLCFujiSPBSerial;
                    myXml.WriteAttributeString("Station", mydev_FujiSPBSerial.Station.ToString());
                    break;
                case DriverType.PLC_Fuji_SPB_Serial_OverTcp:
                    MyDevicePLCFujiSPBSerialOverTcp mydev_FujiSPBSerial_ot = device as MyDevicePLCFujiSPBSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_FujiSPBSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_FujiSPBSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_FujiSPBSerial_ot.Station.ToString());
                    break;
                case DriverType.PLC_Fatek_Serial:
                    MyDevicePLCFatekSerial mydev_FatekSerial = device as MyDevicePLCFatekSerial;
                    myXml.WriteAttributeString("Station", mydev_FatekSerial.Station.ToString());
                    break;
                case DriverType.PLC_Fatek_Serial_OverTcp:
                    MyDevicePLCFatekSerialOverTcp mydev_FatekSerial_ot = device as MyDevicePLCFatekSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_FatekSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_FatekSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_FatekSerial_ot.Station.ToString());
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Tcp:
                    MyDevicePLCYaskawaMemobusTcp mydev_YaskawaMemobusTcp = device as MyDevicePLCYaskawaMemobusTcp;
                    myXml.WriteAttributeString("IP", mydev_YaskawaMemobusTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_YaskawaMemobusTcp.Port.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_YaskawaMemobusTcp.DataFormat.ToString());
                    myXml.WriteAttributeString("CpuFrom", mydev_YaskawaMemobusTcp.CpuFrom.ToString());
                    myXml.WriteAttributeString("CpuTo", mydev_YaskawaMemobusTcp.CpuTo.ToString());
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Udp:
                    MyDevicePLCYaskawaMemobusUdp mydev_YaskawaMemobusUdp = device as MyDevicePLCYaskawaMemobusUdp;
                    myXml.WriteAttributeString("IP", mydev_YaskawaMemobusUdp.IP);
                    myXml.WriteAttributeString("Port", mydev_YaskawaMemobusUdp.Port.ToString());
                    myXml.WriteAttributeString("DataFormat", mydev_YaskawaMemobusUdp.DataFormat.ToString());
                    myXml.WriteAttributeString("CpuFrom", mydev_YaskawaMemobusUdp.CpuFrom.ToString());
                    myXml.WriteAttributeString("CpuTo", mydev_YaskawaMemobusUdp.CpuTo.ToString());
                    break;
                case DriverType.PLC_Yokogawa_Link_Tcp:
                    MyDevicePLCYokogawaLinkTcp mydev_YokogawaLinkTcp = device as MyDevicePLCYokogawaLinkTcp;
                    myXml.WriteAttributeString("IP", mydev_YokogawaLinkTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_YokogawaLinkTcp.Port.ToString());
                    myXml.WriteAttributeString("CpuNumber", mydev_YokogawaLinkTcp.CpuNumber.ToString());
                    break;
                case DriverType.PLC_Keyence_MC3E_Binary_Tcp:
                    MyDevicePLCKeyenceMC3EBinaryTcp mydev_KeyenceMC3EBinaryTcp = device as MyDevicePLCKeyenceMC3EBinaryTcp;
                    myXml.WriteAttributeString("IP", mydev_KeyenceMC3EBinaryTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_KeyenceMC3EBinaryTcp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_KeyenceMC3EBinaryTcp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_KeyenceMC3EBinaryTcp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Keyence_MC3E_Ascii_Tcp:
                    MyDevicePLCKeyenceMC3EAsciiTcp mydev_KeyenceMC3EAsciiTcp = device as MyDevicePLCKeyenceMC3EAsciiTcp;
                    myXml.WriteAttributeString("IP", mydev_KeyenceMC3EAsciiTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_KeyenceMC3EAsciiTcp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_KeyenceMC3EAsciiTcp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_KeyenceMC3EAsciiTcp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial:
                    MyDevicePLCKeyenceNanoAsciiSerial mydev_NanoSerial = device as MyDevicePLCKeyenceNanoAsciiSerial;
                    myXml.WriteAttributeString("Station", mydev_NanoSerial.Station.ToString());
                    myXml.WriteAttributeString("UseStation", mydev_NanoSerial.UseStation.ToString());
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial_OverTcp:
                    MyDevicePLCKeyenceNanoAsciiSerialOverTcp mydev_NanoSerial_ot = device as MyDevicePLCKeyenceNanoAsciiSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_NanoSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_NanoSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_NanoSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("UseStation", mydev_NanoSerial_ot.UseStation.ToString());
                    break;
                case DriverType.PLC_Panasonic_MC3E_Binary_Tcp:
                    MyDevicePLCPanasonicMC3EBinaryTcp mydev_MC3EBinaryTcp = device as MyDevicePLCPanasonicMC3EBinaryTcp;
                    myXml.WriteAttributeString("IP", mydev_MC3EBinaryTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_MC3EBinaryTcp.Port.ToString());
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial:
                    MyDevicePLCPanasonicMewtocolSerial mydev_MewtocolSerial = device as MyDevicePLCPanasonicMewtocolSerial;
                    myXml.WriteAttributeString("Station", mydev_MewtocolSerial.Station.ToString());
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial_OverTcp:
                    MyDevicePLCPanasonicMewtocolSerialOverTcp mydev_MewtocolSerial_ot = device as MyDevicePLCPanasonicMewtocolSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_MewtocolSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_MewtocolSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_MewtocolSerial_ot.Station.ToString());
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Tcp:
                    MyDevicePLCMelsecMCBinaryTcp mydev_MelsecMCBinaryTcp = device as MyDevicePLCMelsecMCBinaryTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecMCBinaryTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecMCBinaryTcp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecMCBinaryTcp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MelsecMCBinaryTcp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Udp:
                    MyDevicePLCMelsecMCBinaryUdp mydev_MelsecMCBinaryUdp = device as MyDevicePLCMelsecMCBinaryUdp;
                    myXml.WriteAttributeString("IP", mydev_MelsecMCBinaryUdp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecMCBinaryUdp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecMCBinaryUdp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MelsecMCBinaryUdp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Tcp:
                    MyDevicePLCMelsecMCAsciiTcp mydev_MelsecMCAsciiTcp = device as MyDevicePLCMelsecMCAsciiTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecMCAsciiTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecMCAsciiTcp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecMCAsciiTcp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MelsecMCAsciiTcp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Udp:
                    MyDevicePLCMelsecMCAsciiUdp mydev_MelsecMCAsciiUdp = device as MyDevicePLCMelsecMCAsciiUdp;
                    myXml.WriteAttributeString("IP", mydev_MelsecMCAsciiUdp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecMCAsciiUdp.Port.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecMCAsciiUdp.EnableWriteBitToWordRegister.ToString());
                    myXml.WriteAttributeString("IsStringReverse", mydev_MelsecMCAsciiUdp.IsStringReverse.ToString());
                    break;
                case DriverType.PLC_Melsec_A1E_Binary_Tcp:
                    MyDevicePLCMelsecA1EBinaryTcp mydev_MelsecA1EBinaryTcp = device as MyDevicePLCMelsecA1EBinaryTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecA1EBinaryTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecA1EBinaryTcp.Port.ToString());
                    break;
                case DriverType.PLC_Melsec_A1E_Ascii_Tcp:
                    MyDevicePLCMelsecA1EAsciiTcp mydev_MelsecA1EAsciiTcp = device as MyDevicePLCMelsecA1EAsciiTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecA1EAsciiTcp.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecA1EAsciiTcp.Port.ToString());
                    break;
                case DriverType.PLC_Melsec_A3C_Serial:
                    MyDevicePLCMelsecA3CSerial mydev_MelsecA3CSerial = device as MyDevicePLCMelsecA3CSerial;
                    myXml.WriteAttributeString("Station", mydev_MelsecA3CSerial.Station.ToString());
                    // Format is written with ToString, giving the digits that LoadDevice parses
                    // with int.Parse.
                    myXml.WriteAttributeString("Format", mydev_MelsecA3CSerial.Format.ToString());
                    myXml.WriteAttributeString("SumCheck", mydev_MelsecA3CSerial.SumCheck.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecA3CSerial.EnableWriteBitToWordRegister.ToString());

                    break;
                case DriverType.PLC_Melsec_A3C_Serial_OverTcp:
                    MyDevicePLCMelsecA3CSerialOverTcp mydev_MelsecA3CSerial_ot = device as MyDevicePLCMelsecA3CSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecA3CSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecA3CSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("Station", mydev_MelsecA3CSerial_ot.Station.ToString());
                    myXml.WriteAttributeString("Format", mydev_MelsecA3CSerial_ot.Format.ToString());
                    myXml.WriteAttributeString("SumCheck", mydev_MelsecA3CSerial_ot.SumCheck.ToString());
                    myXml.WriteAttributeString("EnableWriteBitToWordRegister", mydev_MelsecA3CSerial_ot.EnableWriteBitToWordRegister.ToString());

                    break;
                case DriverType.PLC_Melsec_FX_Serial:
                    MyDevicePLCMelsecFXSerial mydev_MelsecFXSerial = device as MyDevicePLCMelsecFXSerial;
                    // The FX serial case writes AutoChangeBaudRate and the OverTcp case writes
                    // UseGOT; each flag is read back only by its own LoadDevice case.
                    myXml.WriteAttributeString("IsNewVersion", mydev_MelsecFXSerial.IsNewVersion.ToString());
                    myXml.WriteAttributeString("AutoChangeBaudRate", mydev_MelsecFXSerial.AutoChangeBaudRate.ToString());
                    break;
                case DriverType.PLC_Melsec_FX_Serial_OverTcp:
                    MyDevicePLCMelsecFXSerialOverTcp mydev_MelsecFXSerial_ot = device as MyDevicePLCMelsecFXSerialOverTcp;
                    myXml.WriteAttributeString("IP", mydev_MelsecFXSerial_ot.IP);
                    myXml.WriteAttributeString("Port", mydev_MelsecFXSerial_ot.Port.ToString());
                    myXml.WriteAttributeString("IsNewVersion", mydev_MelsecFXSerial_ot.IsNewVersion.ToString());
                    myXml.WriteAttributeString("UseGOT", mydev_MelsecFXSerial_ot.UseGOT.ToString());
                    break;
                default:
                    // For a DriverType with no case, the Device element keeps only Name and
                    // Enable, and LoadDevice later returns null for it.
                    MyLogger.Error($"no {driver.DriverType}  , so not load");
                    break;
            }
        }





        /// <summary>
        /// Builds the box-wide user list from the first UserList element. If that element is
        /// missing, the Elements call throws to the caller. Outside the IDE the licensed user count
        /// caps how many users are added, and because users are keyed by name, a repeated name
        /// keeps only the first.
        /// </summary>
        public static MyAllUserGroup LoadUserList(MyBox box, string filename_prj, SoftwareLicensing.LicenseType callBy)
        {
            XElement xElement_ul = LoadXml(filename_prj)
                                                .Root
                                                .Descendants("UserList")
                                                .FirstOrDefault();

            MyAllUserGroup result = MyAllUserGroup.FactoryProduct(box, "用户列表");

            IEnumerable<XElement> element_users = from p in xElement_ul.Elements("User")
                                                  select p;
            //2.循环遍历 元素， 每一个元素对应一个 MyUser
            foreach (XElement element_user in element_users)
            {
                string sName = GetXElementAttribute(element_user, "Name", "");
                MyLogger.Info($"load user {sName}");

                // The user is created before the license check. When the limit is reached, it is
                // discarded without being added.
                MyUser user = MyUser.FactoryProduct(result, sName);

                if (callBy != SoftwareLicensing.LicenseType.IDE)
                {
                    int userCnt = result.UserList.Count;
                    int maxuser = Xyz.Instance.GetValidMaxUser();
                    // For example, if GetValidMaxUser returns 5, users one to five are added;
                    // before the sixth, Count is 5, 5 >= 5, and the loop ends, so every later user
                    // is ignored. Count only counts stored users, so duplicate names that TryAdd
                    // rejected do not use up the limit.
                    if (userCnt >= maxuser)
                    {
                        MyLogger.Error($"当前人数 {userCnt} 超出授权人数({maxuser})");
                        break;
                    }
                }

                user.Phone = GetXElementAttribute(element_user, "Phone", "");
                user.Email = GetXElementAttribute(element_user, "Email", "");
                user.OpenID = GetXElementAttribute(element_user, "OpenID", "");
                user.WeCom = GetXElementAttribute(element_user, "WeCom", "");
                user.WebHook = GetXElementAttribute(element_user, "WebHook", "");

                // All eight per-channel flags default to false when they are missing.
                user.EnableCall = GetXElementAttribute(element_user, "EnableCall", false);
                user.EnableSMS = GetXElementAttribute(element_user, "EnableSMS", false);
                user.EnableEmail = GetXElementAttribute(element_user, "EnableEmail", false);
                user.EnableWeChat = GetXElementAttribute(element_user, "EnableWeChat", false);
                user.EnableWeCom = GetXElementAttribute(element_user, "EnableWeCom", false);
                user.EnableBot = GetXElementAttribute(element_user, "EnableBot", false);
                user.EnableSpeech = GetXElementAttribute(element_user, "EnableSpeech", false);
                user.EnableSP = GetXElementAttribute(element_user, "EnableSP", false);

                user.Enable = GetXElementAttribute(element_user, "Enable", false);
                user.NotSendEnable = GetXElementAttribute(element_user, "NotSendEnable", false);
                // NotSendIntVal defaults to 60 when it is absent or not an integer.
                user.NotSendIntVal = GetXElementAttribute(element_user, "NotSendIntVal", 60);

                result.UserList.TryAdd(user.Name, user);
            }
            return result;
        }


        /// <summary>
        /// 保存 UserList
        /// </summary>
        public static void SaveUserList(MyBox box, XmlTextWriter myXml)
        {
            myXml.WriteStartElement("UserList");
            // LoadUserList does not read this Name attribute; the loaded list always takes its
            // name from the factory call.
            myXml.WriteAttributeString("Name", box.myAllUserGroup.Name);

            //2.循环遍历 元素， 每一个元素对应一个 user
            foreach (MyUser user in box.myAllUserGroup.UserList.Values)
            {
                myXml.WriteStartElement("User");
                myXml.WriteAttributeString("Name", user.Name);
                myXml.WriteAttributeString("Phone", user.Phone);
                myXml.WriteAttributeString("Email", user.Email);
                myXml.WriteAttributeString("OpenID", user.OpenID);
                myXml.WriteAttributeString("WeCom", user.WeCom);
                myXml.WriteAttributeString("WebHook", user.WebHook);

                myXml.WriteAttributeString("EnableCall", user.EnableCall.ToString());
                myXml.WriteAttributeString("EnableSMS", user.EnableSMS.ToString());
                myXml.WriteAttributeString("EnableEmail", user.EnableEmail.ToString());
                myXml.WriteAttributeString("EnableWeChat", user.EnableWeChat.ToString());
                myXml.WriteAttributeString("EnableWeCom", user.EnableWeCom.ToString());
                myXml.WriteAttributeString("EnableBot", user.EnableBot.ToString());
                myXml.WriteAttributeString("EnableSpeech", user.EnableSpeech.ToString());
                myXml.WriteAttributeString("EnableSP", user.EnableSP.ToString());

                myXml.WriteAttributeString("Enable", user.Enable.ToString());
                myXml.WriteAttributeString("NotSendEnable", user.NotSendEnable.ToString());
                myXml.WriteAttributeString("NotSendIntVal", user.NotSendIntVal.ToString());

                myXml.WriteEndElement();
            }
            myXml.WriteEndElement();
        }



        /// <summary>
        /// 获取 UserGroupList
        /// </summary>
        public static MyUserGroupList LoadUserGroupList(MyBox box, MyAllUserGroup myAllUserGroup, string filename_prj)
        {
            XElement xElement_ul = LoadXml(filename_prj)
                                               .Root
                                               .Descendants("UserGroupList")
                                               .FirstOrDefault();

            MyUserGroupList result = MyUserGroupList.FactoryProduct(box, "用户组列表");

            IEnumerable<XElement> element_usergroups = from p in xElement_ul.Elements("UserGroup")
                                                       select p;
            //2.循环遍历 元素， 每一个元素对应一个 MyUserGroup
            foreach (XElement element_usergroup in element_usergroups)
            {
                string sName = GetXElementAttribute(element_usergroup, "Name", "");
                // The group is created with the new list as parent, and a repeated group name
                // keeps only the first group.
                MyUserGroup ug = MyUserGroup.FactoryProduct(result, sName);
                MyLogger.Info($"load usergroup {sName}");

                // Enable defaults to false when the attribute is missing.
                ug.Enable = GetXElementAttribute(element_usergroup, "Enable", false);
                result.UserGroupList.TryAdd(ug.Name, ug);

                IEnumerable<XElement> element_users = from p in element_usergroup.Elements("User")
                                                      select p;
                foreach (XElement element_user in element_users)
                {
                    string sUserName = GetXElementAttribute(element_user, "Name", "");
                    //user 应该能找到. 如果没有找到，不要添加. scada里面可能删除了user
                    if (myAllUserGroup.UserList.TryGetValue(sUserName, out MyUser user))
                    {
                        // The member key is the name read from the file, which equals the user's
                        // key in myAllUserGroup because the lookup used that same key.
                        ug.UserList.TryAdd(sUserName, user);
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// 保存 UserGroupList
        /// </summary>
        public static void SaveUserGroupList(MyBox box, XmlTextWriter myXml)
        {
            myXml.WriteStartElement("UserGroupList");
            myXml.WriteAttributeString("Name", box.myUserGroupList.Name);

            //2.循环遍历 元素， 每一个元素对应一个 MyUserGroup
            foreach (MyUserGroup item in box.myUserGroupList.UserGroupList.Values)
            {
                myXml.WriteStartElement("UserGroup");
                myXml.WriteAttributeString("Name", item.Name);
                myXml.WriteAttributeString("Enable", item.Enable.ToString());
                //遍历 user
                foreach (MyUser user in item.UserList.Values)
                {
                    myXml.WriteStartElement("User");
                    myXml.WriteAttributeString("Name", user.Name);
                    myXml.WriteEndElement();
                }
                myXml.WriteEndElement();
            }
            myXml.WriteEndElement();
        }



        /// <summary>
        /// 获取 SysTagGroup
        /// </summary>
        public static MySysTagGroup LoadSysTagGroup(MyBox box, string filename_prj, MyUserGroupList myUserGroupList)
        {
            XElement element_sg = LoadXml(filename_prj)
                                                .Root
                                                .Descendants("SysTagGroup")
                                                .FirstOrDefault();

            MySysTagGroup result = MySysTagGroup.FactoryProduct(box, "SysTagGroup");
            // Enable is forced to true; the Enable attribute that SaveSysTagGroup writes is not
            // read back.
            result.Enable = true;

            MyLogger.Info($"load group SysTagGroup");

            IEnumerable<XElement> element_tags = from p in element_sg.Elements("Tag")
                                                 select p;
            foreach (XElement element_tag in element_tags)
            {
                // Tag reading mirrors LoadDrivers, including the defaults uint16 for AddrType and
                // 0 and 1 for Text0 and Text1.
                string sDataType = GetXElementAttribute(element_tag, "DataType", "");
                string tagName = GetXElementAttribute(element_tag, "Name", "");
                MyLogger.Info($"load tag {tagName}");
                DataType dataType = DataTypeHelper.GetDataTypeFromString(sDataType);
                //新建 tag ，并加入 group
                MyTag tag = MyTag.FactoryProduct(result, tagName, dataType);

                tag.AddrType = GetXElementAttribute(element_tag, "AddrType", "uint16");
                tag.AddrValue = GetXElementAttribute(element_tag, "AddrValue", "");
                tag.Enable = GetXElementAttribute(element_tag, "Enable", false);
                tag.AlarmFromScada = GetXElementAttribute(element_tag, "AlarmFromScada", false);
                tag.Deadband = GetXElementAttribute(element_tag, "Deadband", "");
                tag.Comment = GetXElementAttribute(element_tag, "Comment", "");
                tag.Text0 = GetXElementAttribute(element_tag, "Text0", "0");
                tag.Text1 = GetXElementAttribute(element_tag, "Text1", "1");

                result.TagList.TryAdd(tag.Name, tag);

                tag.Value = tag.NewValue();
                //装载该tag的限值
                MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmHH, "AlarmHH", tag.Name + "_HH", myUserGroupList);
                MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmH, "AlarmH", tag.Name + "_H", myUserGroupList);
                MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmL, "AlarmL", tag.Name + "_L", myUserGroupList);
                MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmLL, "AlarmLL", tag.Name + "_LL", myUserGroupList);
                MyBox.LoadTagAlarm(element_tag, tag, tag.AlarmEQ, "AlarmEQ", tag.Name + "_EQ", myUserGroupList);
            }

            // The $sn tag is matched ignoring case, so $SN in the file works too. Its value is set
            // from box.SN after all tags are read, and if no such tag exists, ?. skips the call.
            MyTag tagSN = result.TagList.Values.Where(t => t.Name.ToLower() == "$sn").FirstOrDefault();
            tagSN?.SetValueFromBare(box.SN);

            return result;
        }




        /// <summary>
        /// 保存 SysTagGroup tag组
        /// </summary>
        public static void SaveSysTagGroup(MyBox box, XmlTextWriter myXml)
        {

            MySysTagGroup myGroup = box.mySysTagGroup;
            if (myGroup == null)
            {
                return;
            }

            myXml.WriteStartElement("SysTagGroup");
            // The element's Name is always the literal SysTagGroup, not myGroup.Name.
            myXml.WriteAttributeString("Name", "SysTagGroup");
            myXml.WriteAttributeString("Enable", myGroup.Enable.ToString());

            //遍历保存每一个tag
            foreach (MyTag tag in myGroup.TagList.Values)
            {
                myXml.WriteStartElement("Tag");
                myXml.WriteAttributeString("Name", tag.Name);
                myXml.WriteAttributeString("DataType", tag.DataType.ToString());

                myXml.WriteAttributeString("AddrType", tag.AddrType);
                myXml.WriteAttributeString("AddrValue", tag.AddrValue);
                myXml.WriteAttributeString("Comment", tag.Comment);

                myXml.WriteAttributeString("Text0", tag.Text0);
                myXml.WriteAttributeString("Text1", tag.Text1);

                myXml.WriteAttributeString("Enable", tag.Enable.ToString());
                myXml.WriteAttributeString("AlarmFromScada", tag.AlarmFromScada.ToString());
                myXml.WriteAttributeString("Deadband", tag.Deadband);
                //保存 限值

                SaveTagAlarm(myXml, tag.AlarmHH, "AlarmHH");
                SaveTagAlarm(myXml, tag.AlarmH, "AlarmH");
                SaveTagAlarm(myXml, tag.AlarmL, "AlarmL");
                SaveTagAlarm(myXml, tag.AlarmLL, "AlarmLL");
                SaveTagAlarm(myXml, tag.AlarmEQ, "AlarmEQ");

                myXml.WriteEndElement();
            }

            myXml.WriteEndElement();
        }




        /// <summary>
        /// Keeps the communication-status system tags in step with the driver tree. It adds one for
        /// every device that lacks one and removes those that no longer match a device. The tag
        /// names take the form $driver.channel.device.CommStatus.
        /// </summary>
        public void ProcessSysTagGroup()
        {
            //自动增加 系统组 中缺少的 commstatus (com状态点)
            foreach (MyDriver driver in DriverList.Values)
            {
                foreach (MyChannel channel in driver.ChannelList.Values)
                {
                    foreach (MyDevice device in channel.DeviceList.Values)
                    {
                        // For example, driver D1, channel C1 and device Pump give
                        // $D1.C1.Pump.CommStatus. A tag already stored under that exact key,
                        // whatever its type, is kept as it is.
                        string sCommStatus = $"${driver.Name}.{channel.Name}.{device.Name}.CommStatus";
                        MyTag t;
                        this.mySysTagGroup.TagList.TryGetValue(sCommStatus, out t);

                        if (t == null)
                        {
                            // New status tags are Bool system tags created by FactoryProductSysTag
                            // and added directly to the group's TagList.
                            MyTag tag = MyTag.FactoryProductSysTag(this.mySysTagGroup, sCommStatus, DataType.Bool, "通讯状态: 1在线，0离线");
                            this.mySysTagGroup.TagList.TryAdd(sCommStatus, tag);
                            MyLogger.Info($"auto add systag {sCommStatus}");
                        }
                    }
                }
            }


            //删除不用的 commstatus 点
            List<string> removeCommStatusTagName = new List<string>();
            // This second pass examines every system tag whose name contains CommStatus, matched
            // case-sensitively, and that includes any user-made tag with that text in its name.
            foreach (MyTag tag in this.mySysTagGroup.TagList.Values)
            {
                //确保是 commstatus 通讯状态点
                if (tag.Name.Contains("CommStatus"))
                {
                    string[] ss = tag.Name.Split('.');
                    // Only a name that splits on dots into exactly four parts can be kept. Any
                    // other count is removed, e.g. $D1.CommStatus, which has two parts.
                    if (ss.Length == 4)
                    {
                        // Replace strips every $ from the first part, so $D1 maps to the driver
                        // key D1.
                        string driverName = ss[0].Replace("$", "");
                        string channelName = ss[1];
                        string deviceName = ss[2];
                        string tagName = ss[3];
                        bool findCommStatus = false;
                        // The last part is compared ignoring case, while the driver, channel and
                        // device lookups use each dictionary's own key matching.
                        if (tagName.ToLower() == "commstatus")
                        {

                            if (this.DriverList.TryGetValue(driverName, out MyDriver driver))
                            {
                                if (driver.ChannelList.TryGetValue(channelName, out MyChannel channel))
                                {
                                    if (channel.DeviceList.TryGetValue(deviceName, out MyDevice device))
                                    {
                                        findCommStatus = true;
                                    }
                                }
                            }

                        }

                        // A four-part name whose path leads to no device, or whose last part is
                        // not CommStatus, is marked for removal.
                        if (!findCommStatus)
                        {
                            removeCommStatusTagName.Add(tag.Name);
                        }
                    }
                    else
                    {
                        removeCommStatusTagName.Add(tag.Name);
                    }
                }
            }

            //真正的删除
            foreach (string tagname in removeCommStatusTagName)
            {
                if (this.mySysTagGroup.TagList.TryRemove(tagname, out MyTag t))
                {
                    MyLogger.Info($"auto delete not used systag {tagname}");
                }
            }
        }




        /// <summary>
        /// 读取工程文件
        /// </summary>
        public static string GetBoxName(string filename, string content)
        {
            try
            {
                XDocument xDoc = null;
                if (filename != "")
                {
                    xDoc = XDocument.Load(filename);
                }
                else
                {
                    xDoc = XDocument.Load(new StringReader(content));
                }

                IEnumerable<XElement> element_Boxs = from p in xDoc.Root
                                                             .Descendants("BoxList")
                                                             .FirstOrDefault()
                                                             .Elements("Box")
                                                     select p;

                foreach (XElement element_box in element_Boxs)
                {
                    return element_box.Attribute("Name").Value;
                }

                return null;
            }
            catch (Exception e)
            {
                MyLogger.Error("load faield " + filename + " " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Renames the first Box in the file at filename, saves the document back to the same path
        /// and returns true. It returns false when the BoxList has no Box, in which case nothing is
        /// saved. Unlike GetBoxName, it accepts only a path.
        /// </summary>
        public static bool SetBoxName(string filename, string newBoxName)
        {
            try
            {
                XDocument xDoc = null;
                xDoc = XDocument.Load(filename);

                IEnumerable<XElement> element_Boxs = from p in xDoc.Root
                                                             .Descendants("BoxList")
                                                             .FirstOrDefault()
                                                             .Elements("Box")
                                                     select p;

                foreach (XElement element_box in element_Boxs)
                {
                    // Only the first Box is renamed, because the return inside the loop ends the
                    // method after one save.
                    element_box.SetAttributeValue("Name", newBoxName);
                    xDoc.Save(filename);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                MyLogger.Error("load faield " + filename + " " + e.Message);
                // The exception is logged and thrown again, so a failed load or save reaches the
                // caller instead of becoming a false result.
                throw e;
            }
        }


        /// <summary>
        /// Builds a .box file name from the old box name, the current local time as fourteen digits
        /// (year, month, day, hour, minute, second) and an optional suffix. For example, Line1 with
        /// suffix bak gives Line1-&lt;14 digits&gt;-bak.box, and with an empty suffix Line1-&lt;14
        /// digits&gt;.box. Two calls with the same arguments within the same second return the same
        /// name.
        /// </summary>
        public static string GenFileName(string boxOldName, string suffix)
        {
            string dateString = DateTime.Now.ToString("yyyyMMddHHmmss");

            if (suffix == "")
            {
                return boxOldName + "-" + dateString + ".box";
            }
            else
            {
                return boxOldName + "-" + dateString + "-" + suffix + ".box";
            }

        }





        /// <summary>
        /// Returns the driver stored under that exact key, or null; DriverList must already exist.
        /// </summary>
        public MyDriver GetDriver(string driverName)
        {
            if (this.DriverList.TryGetValue(driverName, out MyDriver myDriver))
            {
                return myDriver;
            }
            return null;
        }



        /// <summary>
        /// 获取转发服务
        /// </summary>
        public static MyServerList LoadServerList(MyBox box, string filename_prj)
        {
            MyServerList result = MyServerList.FactoryProduct(box, "转发服务");

            XElement element_server = LoadXml(filename_prj)
                                                .Root
                                                .Descendants("ServerList")
                                                .FirstOrDefault();
            if (element_server == null)
            {
                return result;
            }

            // The section's Name attribute replaces the factory name, and the same default is used
            // when it is absent.
            result.Name = GetXElementAttribute(element_server, "Name", "转发服务");

            IEnumerable<XElement> element_servers = from p in element_server.Elements("Server")
                                                    select p;
            if (element_servers == null)
            {
                return result;
            }

            foreach (XElement element_one_server in element_servers)
            {
                try
                {
                    string name = GetXElementAttribute(element_one_server, "Name", "");
                    string sServerType = GetXElementAttribute(element_one_server, "ServerType", "");
                    // Enum.Parse ignores case. An empty or unknown ServerType throws into the
                    // catch below, which skips only this entry.
                    ServerType serverType = (ServerType)Enum.Parse(typeof(ServerType), sServerType, true);

                    switch (serverType)
                    {
                        case ServerType.ModbusTcpServer:
                            // The file's Name attribute is read, but the new object is named only
                            // by the fixed string passed here. When TryAdd finds the key already
                            // present, it logs an error and leaves the entry out.
                            MyServerModbus modbusTcpServer = (MyServerModbus)MyServerBase.FactoryProduct(ServerType.ModbusTcpServer, result, "ModbusTcpServer");
                            modbusTcpServer.Enable = GetXElementAttribute(element_one_server, "Enable", false);
                            modbusTcpServer.IP = GetXElementAttribute(element_one_server, "IP", "127.0.0.1");
                            modbusTcpServer.Port = GetXElementAttribute(element_one_server, "Port", 502);
                            modbusTcpServer.Station = (byte)GetXElementAttribute(element_one_server, "Station", 1);
                            modbusTcpServer.Comment = GetXElementAttribute(element_one_server, "Comment", "");
                            modbusTcpServer.ReadOnly = GetXElementAttribute(element_one_server, "ReadOnly", false);
                            // A missing DataFormat falls back to the text ABCD before conversion,
                            // so GetDataFormatFromString still runs on it.
                            modbusTcpServer.DataFormat = DataTypeHelper.GetDataFormatFromString(GetXElementAttribute(element_one_server, "DataFormat", "ABCD"));
                            modbusTcpServer.AddressStartWithZero = GetXElementAttribute(element_one_server, "AddressStartWithZero", false);

                            // Groups are loaded before the server is added, and they are resolved
                            // against the drivers and system tags already in box.
                            modbusTcpServer.ServerGroupList = MyBox.LoadServerGroupList(box, modbusTcpServer, element_one_server);
                            if (result.ServerList.TryAdd(modbusTcpServer.Name, modbusTcpServer) == false)
                            {
                                MyLogger.Error($"TryAdd {modbusTcpServer.Name} fialed");
                            }
                            break;

                        case ServerType.MQTTClient:
                            MyMQTTClient myMQTTClient = (MyMQTTClient)MyServerBase.FactoryProduct(ServerType.MQTTClient, result, "MQTTClient");
                            myMQTTClient.Enable = GetXElementAttribute(element_one_server, "Enable", false);
                            myMQTTClient.IP = GetXElementAttribute(element_one_server, "IP", "127.0.0.1");
                            // The MQTT Port also defaults to 502 and IntVal to 5 when absent; the
                            // Passwrord attribute name matches the one SaveServerList writes.
                            myMQTTClient.Port = GetXElementAttribute(element_one_server, "Port", 502);
                            myMQTTClient.UserName = GetXElementAttribute(element_one_server, "UserName", "");
                            myMQTTClient.Passwrord = GetXElementAttribute(element_one_server, "Passwrord", "");
                            myMQTTClient.Topic = GetXElementAttribute(element_one_server, "Topic", "");
                            myMQTTClient.Instance = GetXElementAttribute(element_one_server, "Instance", "");
                            myMQTTClient.IntVal = GetXElementAttribute(element_one_server, "IntVal", 5);
                            myMQTTClient.Comment = GetXElementAttribute(element_one_server, "Comment", "");

                            myMQTTClient.ServerGroupList = MyBox.LoadServerGroupList(box, myMQTTClient, element_one_server);
                            if (result.ServerList.TryAdd(myMQTTClient.Name, myMQTTClient) == false)
                            {
                                MyLogger.Error($"TryAdd {myMQTTClient.Name} fialed");
                            }
                            break;
                    }

                }
                catch (Exception e)
                {
                    MyLogger.Error($"load notify error " + filename_prj + " " + e.Message);
                }
            }
            return result;
        }


        /// <summary>
        /// Writes ServerList with one Server element per entry: first the shared attributes, then
        /// the type's own attributes, then its ServerGroup children. A server type with no case
        /// still gets its Name, Enable and ServerType attributes but nothing more.
        /// </summary>
        public static void SaveServerList(MyBox box, XmlTextWriter myXml)
        {
            myXml.WriteStartElement("ServerList");
            myXml.WriteAttributeString("Name", box.myServerList.Name);
            // Entries are enumerated in dictionary order, and the loader does not depend on that
            // order.
            foreach (MyServerBase item in box.myServerList.ServerList.Values)
            {
                myXml.WriteStartElement("Server");
                myXml.WriteAttributeString("Name", item.Name);
                myXml.WriteAttributeString("Enable", item.Enable.ToString());
                myXml.WriteAttributeString("ServerType", item.ServerType.ToString());


                switch (item.ServerType)
                {
                    case ServerType.ModbusTcpServer:
                        MyServerModbus modbus = item as MyServerModbus;

                        myXml.WriteAttributeString("IP", modbus.IP);
                        myXml.WriteAttributeString("Port", modbus.Port.ToString());
                        myXml.WriteAttributeString("Station", modbus.Station.ToString());
                        myXml.WriteAttributeString("Comment", modbus.Comment);
                        myXml.WriteAttributeString("ReadOnly", modbus.ReadOnly.ToString());
                        myXml.WriteAttributeString("DataFormat", modbus.DataFormat.ToString());
                        myXml.WriteAttributeString("AddressStartWithZero", modbus.AddressStartWithZero.ToString());

                        // Groups are written after all attributes, because an element's attributes
                        // must be written before its child elements.
                        foreach (MyServerGroup group in modbus.ServerGroupList.Values)
                        {
                            MyBox.SaveServerGroupList(group, myXml);
                        }
                        break;
                    case ServerType.MQTTClient:
                        MyMQTTClient mqttClient = item as MyMQTTClient;

                        myXml.WriteAttributeString("IP", mqttClient.IP);
                        myXml.WriteAttributeString("Port", mqttClient.Port.ToString());
                        myXml.WriteAttributeString("UserName", mqttClient.UserName.ToString());
                        myXml.WriteAttributeString("Passwrord", mqttClient.Passwrord.ToString());
                        myXml.WriteAttributeString("Topic", mqttClient.Topic.ToString());
                        myXml.WriteAttributeString("Instance", mqttClient.Instance.ToString());
                        myXml.WriteAttributeString("IntVal", mqttClient.IntVal.ToString());
                        myXml.WriteAttributeString("Comment", mqttClient.Comment);
                        foreach (MyServerGroup group in mqttClient.ServerGroupList.Values)
                        {
                            MyBox.SaveServerGroupList(group, myXml);
                        }
                        break;
                }
                myXml.WriteEndElement();
            }
            myXml.WriteEndElement();
        }

        /// <summary>
        /// Reads the ServerGroup children of one server. A group whose Name does not resolve
        /// through GetOneGroupByFullNameWithoutBox is dropped together with all its ServerTag
        /// entries. A group that resolves is keyed by that name, and its tags are loaded into it.
        /// </summary>
        public static ConcurrentDictionary<string, MyServerGroup> LoadServerGroupList(MyBox box, MyServerBase myServer, XElement element_server)
        {
            ConcurrentDictionary<string, MyServerGroup> result = new ConcurrentDictionary<string, MyServerGroup>();
            IEnumerable<XElement> element_groups = from p in element_server.Elements("ServerGroup")
                                                   select p;
            if (element_groups == null)
            {
                return result;
            }

            foreach (XElement element_group in element_groups)
            {
                string sGroupName = GetXElementAttribute(element_group, "Name", "");
                // The resolved group object only decides whether the entry is kept; the
                // MyServerGroup keeps the name, not a reference to that group.
                var onegroup = MyBaseGroup.GetOneGroupByFullNameWithoutBox(box, sGroupName);
                if (onegroup != null)
                {
                    MyServerGroup myServerGroup = MyServerGroup.FactoryProduct(myServer, sGroupName);
                    myServerGroup.ServerTagList = MyBox.LoadServerTagList(box, myServerGroup, element_group);
                    result.TryAdd(sGroupName, myServerGroup);
                }
            }
            return result;
        }



        /// <summary>
        /// Writes one ServerGroup element named by the group's Name, which LoadServerGroupList
        /// later resolves against the box, followed by one ServerTag element per tag.
        /// </summary>
        public static void SaveServerGroupList(MyServerGroup myServerGroup, XmlTextWriter myXml)
        {
            myXml.WriteStartElement("ServerGroup");
            myXml.WriteAttributeString("Name", myServerGroup.Name);

            foreach (MyServerTag item in myServerGroup.ServerTagList.Values)
            {
                MyBox.SaveServerTagList(item, myXml);
            }

            myXml.WriteEndElement();
        }




        /// <summary>
        /// Writes one ServerTag element. Name is the linked tag's Name, or null when no tag is
        /// linked, and LoadServerTagList rebuilds the full tag name from the group name and this
        /// Name.
        /// </summary>
        public static void SaveServerTagList(MyServerTag myServerTag, XmlTextWriter myXml)
        {
            myXml.WriteStartElement("ServerTag");
            myXml.WriteAttributeString("Name", myServerTag.myTag?.Name);
            myXml.WriteAttributeString("ServerAddrValue", myServerTag.ServerAddrValue);
            myXml.WriteAttributeString("ServerAddrType", myServerTag.ServerAddrType);
            myXml.WriteAttributeString("ReadOnly", myServerTag.ReadOnly.ToString());
            myXml.WriteEndElement();
        }


        /// <summary>
        /// Reads the ServerTag children of one server group and links each one to a live tag found
        /// by full name; entries whose tag cannot be found are dropped. Results are keyed by that
        /// full name, while each MyServerTag is named with the short name from the file.
        /// </summary>
        public static ConcurrentDictionary<string, MyServerTag> LoadServerTagList(MyBox box, MyServerGroup myServerGroup, XElement element_group)
        {
            ConcurrentDictionary<string, MyServerTag> result = new ConcurrentDictionary<string, MyServerTag>();
            IEnumerable<XElement> element_Tags = from p in element_group.Elements("ServerTag")
                                                 select p;
            if (element_Tags == null)
            {
                return result;
            }

            foreach (XElement element_Tag in element_Tags)
            {
                string sName = GetXElementAttribute(element_Tag, "Name", "");
                string sServerAddrValue = GetXElementAttribute(element_Tag, "ServerAddrValue", "");
                string fullname = "";
                // Tags of the system tag group are looked up by their own name; the group name is
                // compared after trimming and lowering case. For example, group SysTagGroup with
                // tag $sn looks up $sn, while group G with tag T1 looks up G.T1.
                if(myServerGroup.Name.Trim().ToLower()== "systaggroup")
                {
                    fullname = sName??"";
                }
                else
                {
                    fullname = myServerGroup.Name + "." + sName;
                }

                // A null result from GetOneTagByFullNameWithoutBox drops the entry with no log
                // message.
                var tag = MyTag.GetOneTagByFullNameWithoutBox(box, fullname);
                
                if (tag != null)
                {
                    // The server tag is created under myServerGroup with the short name, and its
                    // address fields come from this element.
                    MyServerTag myServerTag=MyServerTag.FactoryProduct(myServerGroup,sName);
                    myServerTag.ServerAddrValue = sServerAddrValue;
                    // ServerAddrType stays a string and defaults to the text 4 when absent.
                    myServerTag.ServerAddrType = GetXElementAttribute(element_Tag, "ServerAddrType", "4");
                    myServerTag.ReadOnly = GetXElementAttribute(element_Tag, "ReadOnly", false);
                    myServerTag.myTag = tag;
                    // A second ServerTag that resolves to the same full name is not stored, so the
                    // first one wins.
                    result.TryAdd(fullname, myServerTag);
                }
            }
            return result;
        }
        #endregion 保存 与 加载 完
    }
}
