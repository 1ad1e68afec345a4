/*
 * Models one data point, either read from a device or kept as a system value. It holds a typed
 * HslCommunication OperateResult whose generic type must match DataType, counters for good and bad
 * updates, and five threshold alarms (HH, H, L, LL, EQ). Factory methods build a tag, give it a
 * Value of the right generic type, and attach the alarms with default set values and expressions.
 * Readings come in through NewValueFromArray, the SetValue family or GetValueContentFromString,
 * and go out as text or as one backtick-joined 39-field string that AddToJsonObject writes and
 * JsonToTagValue reads back in the same field order. Static helpers find tags by a
 * driver.channel.device.group.tag path or by a system-tag name, and expand {placeholder}
 * expressions into current values.
 */
using HslCommunication;
using Newtonsoft.Json.Linq;
using IxbeVex.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IxbeVex
{
    public class MyTag : MyObject
    {
        public int clientHandle;
        public int serverHandle;
        /// <summary>
        /// Selects the generic type that Value must carry. Every typed switch below uses `as
        /// OperateResult&lt;T&gt;` for this type, so changing DataType without also replacing Value
        /// makes those casts yield null. JsonToTagValue changes both together through NewValue().
        /// </summary>
        public DataType DataType { get;   set; }

        /// <summary>
        /// Text timestamp in "yyyy-MM-dd HH:mm:ss" form, written by SetError, SetGood and
        /// SetValueFromBare. JsonToTagValue copies it back unchanged from field 3.
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// GoodTimes and BadTimes only ever increase here: SetGood and a successful
        /// SetValueFromBare add to GoodTimes, and SetError adds to BadTimes. Apart from that,
        /// JsonToTagValue overwrites both from fields 4 and 5.
        /// </summary>
        public int GoodTimes { get; set; }
        public int BadTimes { get; set; }


        /// <summary>
        /// Current reading, together with its ErrorCode and Message. Its runtime type is
        /// OperateResult&lt;T&gt;, with T fixed by DataType: Bool maps to bool, Float32 to float,
        /// Double64 to double, String to string, and so on. ErrorCode 0 is treated as a good
        /// reading by AddToJsonObject and GetMessageFromeCode.
        /// </summary>
        public HslCommunication.OperateResult Value { get; set; }

        /// <summary>
        /// Display labels for a Bool tag. GetValueContentAsStringWithBoolText returns Text0 for
        /// false and Text1 for true, and FactoryProduct sets them to "0" and "1".
        /// </summary>
        public string Text0 { get; set; }
        public string Text1 { get; set; }

        public int begin_dbb { get; set; }

        public int end_dbb { get; set; }
        public int end_dbx { get; set; }

        public string AddrType { get; set; }
        public string AddrValue { get; set; }

        /// <summary>
        /// 按位写：只改写寄存器中 BitMask 为 1 的位
        /// </summary>
        public bool BitEnable { get; set; }
        public ushort BitMask { get; set; }

        /// <summary>
        /// Walks up the parent chain to the owning box, and the route depends on the parent kind. A
        /// system tag's group sits directly under the box, so two steps are enough. A tag under a
        /// MyGroup is five levels down (group, device, channel, driver, box), and the cast requires
        /// that fifth ancestor to be a MyBox. Any other parent gives null.
        /// </summary>
        public override MyBox GetBox()
        {
            MyBox myBox = null;
            if (MyParent is MySysTagGroup)
            {
                myBox = MyParent.MyParent as MyBox;
            }
            else if (MyParent is MyGroup)
            {
                myBox = (MyBox)MyParent.MyParent.MyParent.MyParent.MyParent;
            }
            return myBox;
        }

        /// <summary>
        /// A tag counts as a system tag only when its direct parent is a MySysTagGroup. GetBox and
        /// GetFullName branch on the same test.
        /// </summary>
        public bool IsSysTag()
        {
            if (MyParent is MySysTagGroup)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A system tag's full name is just its own Name, or "" when Name is null. Any other tag
        /// joins five levels with dots, from the fourth ancestor down to itself. For example, a tag
        /// T1 in group G1 of device Dev1, channel Ch1 and driver Drv1 becomes
        /// "Drv1.Ch1.Dev1.G1.T1", which is the 5-part form that GetOneTagByFullNameWithoutBox
        /// resolves back to the tag.
        /// </summary>
        public string GetFullName()
        {
            if (MyParent is MySysTagGroup)
            {
                return Name ?? "";
            }
            else
            {
                return MyParent.MyParent.MyParent.MyParent.Name + "." + MyParent.MyParent.MyParent.Name + "." + MyParent.MyParent.Name + "." + MyParent.Name + "." + Name;
            }
        }

        #region 报警
        public MyAlarm AlarmHH { get; set; }


        public MyAlarm AlarmH { get; set; }

        public MyAlarm AlarmL { get; set; }
        public MyAlarm AlarmLL { get; set; }
        public MyAlarm AlarmEQ { get; set; }

        /// <summary>
        /// Sums AlmTimes across all five alarms, so it needs every alarm to be set. FactoryProduct
        /// and Clone set all five.
        /// </summary>
        public int GetAlarmTimes()
        {
            return AlarmHH.AlmTimes + AlarmH.AlmTimes + AlarmL.AlmTimes + AlarmLL.AlmTimes + AlarmEQ.AlmTimes;

        }

        /// <summary>
        /// Returns the largest AlmTime across the five alarms under string sort order, or null when
        /// every AlmTime is "". Taking the last element after Sort gives the latest time only when
        /// all entries share one fixed-width layout such as "yyyy-MM-dd HH:mm:ss", because the
        /// comparison is on text, not on parsed times.
        /// </summary>
        public string GetAlarmedTime()
        {
            List<string> alarmTimes = new List<string>();
            // Only an AlmTime that is exactly "" is skipped. A null AlmTime passes the test (null
            // != "" is true) and is added, and Sort places null before any text, so it never wins
            // while a real time is present.
            if (AlarmHH?.AlmTime != "")
            {
                alarmTimes.Add(AlarmHH.AlmTime);
            }
            if (AlarmH?.AlmTime != "")
            {
                alarmTimes.Add(AlarmH.AlmTime);
            }
            if (AlarmL?.AlmTime != "")
            {
                alarmTimes.Add(AlarmL.AlmTime);
            }
            if (AlarmLL?.AlmTime != "")
            {
                alarmTimes.Add(AlarmLL.AlmTime);
            }
            if (AlarmEQ?.AlmTime != "")
            {
                alarmTimes.Add(AlarmEQ.AlmTime);
            }
            if (alarmTimes.Count > 0)
            {
                // After sorting in ascending order the final element is the maximum. With
                // "…08:00:00" and "…09:30:00" on the same day, the second one is returned.
                alarmTimes.Sort();
                return alarmTimes[alarmTimes.Count - 1];
            }
            return null;
        }
        /// <summary>
        /// Same selection as GetAlarmedTime, applied to RstTime. It gives the greatest reset time
        /// among the five alarms, or null when every RstTime is "".
        /// </summary>
        public string GetRstTime()
        {
            List<string> alarmTimes = new List<string>();
            if (AlarmHH?.RstTime != "")
            {
                alarmTimes.Add(AlarmHH.RstTime);
            }
            if (AlarmH?.RstTime != "")
            {
                alarmTimes.Add(AlarmH.RstTime);
            }
            if (AlarmL?.RstTime != "")
            {
                alarmTimes.Add(AlarmL.RstTime);
            }
            if (AlarmLL?.RstTime != "")
            {
                alarmTimes.Add(AlarmLL.RstTime);
            }
            if (AlarmEQ?.RstTime != "")
            {
                alarmTimes.Add(AlarmEQ.RstTime);
            }
            if (alarmTimes.Count > 0)
            {
                alarmTimes.Sort();
                return alarmTimes[alarmTimes.Count - 1];
            }
            return null;
        }

        public Boolean AlarmFromScada { get; set; }

        /// <summary>
        /// True as soon as any one of the five alarms has its Alm flag set. The method reads each
        /// alarm directly, so all five must be set.
        /// </summary>
        public bool IsAlarmed()
        {
            return AlarmHH.Alm || AlarmH.Alm || AlarmL.Alm || AlarmLL.Alm || AlarmEQ.Alm;
        }
        #endregion

        /// <summary>
        /// Makes an empty OperateResult&lt;T&gt; whose T matches the current DataType, with Content
        /// at its default (false, 0, 0.0 or null for string). The factories, and JsonToTagValue
        /// after a type change, use it so that Value and DataType agree.
        /// </summary>
        public OperateResult NewValue()
        {

            switch (DataType)
            {
                case DataType.Bool:
                    return new OperateResult<bool>();

                case DataType.Byte:
                    return new OperateResult<byte>();

                case DataType.SByte:
                    return new OperateResult<sbyte>();

                case DataType.Int16:
                    return new OperateResult<Int16>();

                case DataType.UInt16:
                    return new OperateResult<UInt16>();

                case DataType.Int32:
                    return new OperateResult<Int32>();

                case DataType.UInt32:
                    return new OperateResult<UInt32>();

                case DataType.Int64:
                    return new OperateResult<Int64>();

                case DataType.UInt64:
                    return new OperateResult<UInt64>();

                case DataType.Float32:
                    return new OperateResult<float>();

                case DataType.Double64:
                    return new OperateResult<double>();

                case DataType.String:
                    return new OperateResult<string>();

                // A DataType outside the twelve handled cases yields null, and any later use of
                // Value.ErrorCode then needs a non-null Value.
                default:
                    return null;
            }

        }


        /// <summary>
        /// Builds a complete tag. It sets the parent, name and type, a matching empty Value, a
        /// default comment, Enable = true, Bool labels "0"/"1", and one alarm per level. InitValue
        /// must run after the five alarms exist, because it writes their SV and expressions.
        /// </summary>
        public static MyTag FactoryProduct(MyObject parent, string name, DataType dataType)
        {
            MyTag myTag = new MyTag { MyParent = parent, Name = name, DataType = dataType };
            myTag.Value = myTag.NewValue();
            myTag.Comment = name + " 描述";
            myTag.Enable = true;
            myTag.Text0 = "0";
            myTag.Text1 = "1";
            // Each alarm is named after the tag plus a level suffix. A tag "Temp" gets "Temp_HH",
            // "Temp_H", "Temp_L", "Temp_LL" and "Temp_EQ", and Clone reproduces the same suffix
            // scheme.
            myTag.AlarmHH = MyAlarm.FactoryProduct(myTag, name + "_HH");
            myTag.AlarmH = MyAlarm.FactoryProduct(myTag, name + "_H");
            myTag.AlarmL = MyAlarm.FactoryProduct(myTag, name + "_L");
            myTag.AlarmLL = MyAlarm.FactoryProduct(myTag, name + "_LL");
            myTag.AlarmEQ = MyAlarm.FactoryProduct(myTag, name + "_EQ");
            myTag.InitValue();

            return myTag;
        }

        /// <summary>
        /// Lightweight form: it sets only DataType and a matching empty Value. Parent, Name, the
        /// Bool labels and all five alarms stay unset, so methods that read the alarms or walk the
        /// parents need those filled in first.
        /// </summary>
        public static MyTag FactoryProduct(DataType dataType)
        {
            MyTag myTag = new MyTag { DataType = dataType };
            myTag.Value = myTag.NewValue();

            return myTag;
        }

        /// <summary>
        /// Writes default thresholds and expressions into the five existing alarms. The SVs are
        /// text: "90" for HH, "80" for H, "20" for L, "10" for LL and "1" for EQ. The expressions
        /// hold {PV}, {SV} and {Deadband} placeholders of the kind GetTags and GetValueContent
        /// expand.
        /// </summary>
        public void InitValue()
        {
            AlarmHH.SV = "90";
            AlarmH.SV = "80";
            AlarmL.SV = "20";
            AlarmLL.SV = "10";
            AlarmEQ.SV = "1";
            // HH and H trigger on values above their SV, L and LL on values below, and EQ on
            // equality. With the defaults, a PV of 85 satisfies "{PV}>{SV}" for H (85 > 80) but
            // not for HH (85 > 90 is false).
            AlarmHH.AlmExp = "{PV}>{SV}";
            AlarmH.AlmExp = "{PV}>{SV}";
            AlarmL.AlmExp = "{PV}<{SV}";
            AlarmLL.AlmExp = "{PV}<{SV}";
            AlarmEQ.AlmExp = "{PV}=={SV}";
            // Reset conditions leave a gap of Deadband on the far side of SV. For HH with SV 90
            // and Deadband "5", the text reads PV < 90-5, so the alarm clears only below 85. With
            // the default Deadband "0" it clears below 90. EQ resets as soon as PV differs from
            // SV.
            AlarmHH.RstExp = "{PV}<{SV}-{Deadband}";
            AlarmH.RstExp = "{PV}<{SV}-{Deadband}";
            AlarmL.RstExp = "{PV}>{SV}+{Deadband}";
            AlarmLL.RstExp = "{PV}>{SV}+{Deadband}";
            AlarmEQ.RstExp = "{PV}!={SV}";
        }

        /// <summary>
        /// Builds a system tag through the normal factory, then adjusts it. It gives all five
        /// alarms the same message template, replaces the default comment with the one passed in,
        /// and turns every alarm off while the tag itself stays enabled.
        /// </summary>
        public static MyTag FactoryProductSysTag(MyObject parent, string name, DataType psDataType, string comment)
        {
            MyTag myTag = MyTag.FactoryProduct(parent, name, psDataType);

            // The braces mark placeholders in the same {name} form that GetTags extracts, so the
            // template can be filled with live values such as {PV}, {SV} and {AlmTimes}.
            string alarm_message = "发生报警:{Name}, 点位名称:{Box}-{TagName}, 点位地址:{TagAddr}, 当前值:{PV}, 报警设定值:{SV}, 当日报警次数:{AlmTimes}";
            myTag.AlarmHH.AlmContent = alarm_message;
            myTag.AlarmH.AlmContent = alarm_message;
            myTag.AlarmL.AlmContent = alarm_message;
            myTag.AlarmLL.AlmContent = alarm_message;
            myTag.AlarmEQ.AlmContent = alarm_message;

            myTag.Comment = comment;

            myTag.Enable = true;

            // System tags start with all alarms disabled. The Enable flags travel with the tag
            // through fields 29–33 of the serialized string.
            myTag.AlarmHH.Enable = false;
            myTag.AlarmH.Enable = false;
            myTag.AlarmL.Enable = false;
            myTag.AlarmLL.Enable = false;
            myTag.AlarmEQ.Enable = false;

            return myTag;
        }

        /// <summary>
        /// Copies the tag with a reflection-based deep copy, then corrects the parts that must
        /// differ. The copy is attached to newParent, gets its own deep copy of Value, and receives
        /// five alarms cloned from this tag's alarms with the clone as their owner. newName is used
        /// only to name those alarms (newName + "_HH" and so on).
        /// </summary>
        public MyTag Clone(MyObject newParent, string newName)
        {
            MyTag tag = IxbeVex.Utils.DeepCopy.DeepCopyWithReflect(this) as MyTag;
            tag.MyParent = newParent;
            // Value is copied again on its own, so a later write through the clone's Value cannot
            // change this tag's Value object.
            tag.Value = IxbeVex.Utils.DeepCopy.DeepCopyWithReflect(Value) as HslCommunication.OperateResult;

            // The alarms are cloned with the new tag as owner, so each copied alarm refers to the
            // copy and not to the source tag.
            tag.AlarmHH = this.AlarmHH.Clone(tag, newName + "_HH");
            tag.AlarmH = this.AlarmH.Clone(tag, newName + "_H");
            tag.AlarmL = this.AlarmL.Clone(tag, newName + "_L");
            tag.AlarmLL = this.AlarmLL.Clone(tag, newName + "_LL");
            tag.AlarmEQ = this.AlarmEQ.Clone(tag, newName + "_EQ");

            return tag;
        }

        /// <summary>
        /// Adds one property to jObject, keyed by Name, whose value is a single string of 39 fields
        /// joined by '`'. JsonToTagValue parses that string back field by field, so both methods
        /// must keep the same order and count.
        /// </summary>
        public void AddToJsonObject(JObject jObject)
        {
            int alarmHH = UtilsCommon.bool2int(AlarmHH.Alm);
            int alarmH = UtilsCommon.bool2int(AlarmH.Alm);
            int alarmL = UtilsCommon.bool2int(AlarmL.Alm);
            int alarmLL = UtilsCommon.bool2int(AlarmLL.Alm);
            int alarmEQ = UtilsCommon.bool2int(AlarmEQ.Alm);
            int AlmTimesHH = AlarmHH.AlmTimes;
            int AlmTimesH = AlarmH.AlmTimes;
            int AlmTimesL = AlarmL.AlmTimes;
            int AlmTimesLL = AlarmLL.AlmTimes;
            int AlmTimesEQ = AlarmEQ.AlmTimes;
            string AlmTimeHH = AlarmHH.AlmTime;
            string AlmTimeH = AlarmH.AlmTime;
            string AlmTimeL = AlarmL.AlmTime;
            string AlmTimeLL = AlarmLL.AlmTime;
            string AlmTimeEQ = AlarmEQ.AlmTime;
            string RstTimeHH = AlarmHH.RstTime;
            string RstTimeH = AlarmH.RstTime;
            string RstTimeL = AlarmL.RstTime;
            string RstTimeLL = AlarmLL.RstTime;
            string RstTimeEQ = AlarmEQ.RstTime;
            int AlmEnableHH = UtilsCommon.bool2int(AlarmHH.Enable);
            int AlmEnableH = UtilsCommon.bool2int(AlarmH.Enable);
            int AlmEnableL = UtilsCommon.bool2int(AlarmL.Enable);
            int AlmEnableLL = UtilsCommon.bool2int(AlarmLL.Enable);
            int AlmEnableEQ = UtilsCommon.bool2int(AlarmEQ.Enable);

            int enable = UtilsCommon.bool2int(Enable);

            string content = "";

            switch (DataType)
            {
                // A Bool tag is written as "1" or "0", and JsonToTagValue reads "0" as false and
                // anything else as true.
                case DataType.Bool:

                    Boolean val = (Value as OperateResult<bool>).Content;
                    if (val)
                    {
                        content = "1";
                    }
                    else
                    {
                        content = "0";
                    }
                    break;

                case DataType.Byte:
                    content = (Value as OperateResult<byte>).Content.ToString();
                    break;

                case DataType.SByte:
                    content = (Value as OperateResult<sbyte>).Content.ToString();
                    break;

                case DataType.Int16:
                    content = (Value as OperateResult<Int16>).Content.ToString();
                    break;

                case DataType.UInt16:
                    content = (Value as OperateResult<UInt16>).Content.ToString();
                    break;

                case DataType.Int32:
                    content = (Value as OperateResult<Int32>).Content.ToString();

                    break;

                case DataType.UInt32:
                    content = (Value as OperateResult<UInt32>).Content.ToString();

                    break;

                case DataType.Int64:
                    content = (Value as OperateResult<Int64>).Content.ToString();

                    break;

                case DataType.UInt64:
                    content = (Value as OperateResult<UInt64>).Content.ToString();

                    break;

                // Float and double are turned into text with ToString, which follows the current
                // culture. The matching float.Parse and double.Parse in JsonToTagValue read it
                // back under the culture in force at that time.
                case DataType.Float32:
                    content = (Value as OperateResult<float>).Content.ToString();

                    break;

                case DataType.Double64:
                    content = (Value as OperateResult<double>).Content.ToString();

                    break;

                // A null string Content makes content null, and string interpolation writes null
                // as an empty field, so the field count is still 39.
                case DataType.String:
                    content = (Value as OperateResult<string>).Content;
                    break;
            }


            string message = "";
            // With ErrorCode 0 the message field is always "Good", whatever Value.Message holds.
            // Any other code carries the stored Message.
            if (Value.ErrorCode == 0)
            {
                message = "Good";
            }
            else
            {
                message = Value.Message;
            }

            // Field order is: 0 value, 1 error code, 2 message, 3 update time, 4 good count, 5 bad
            // count, 6 tag enable, 7 deadband, 8 DataType name. Then come five groups of five
            // alarm fields, each in HH, H, L, LL, EQ order: 9–13 alarm flags, 14–18 alarm counts,
            // 19–23 alarm times, 24–28 reset times, 29–33 alarm enables, 34–38 set values. That is
            // 9 + 5×6 = 39 fields. A '`' inside any text field adds extra fields.
            string tagValueString = $"{content}`{Value.ErrorCode}`{message}`{UpdateTime}`{GoodTimes}`{BadTimes}`{enable}`{Deadband}`{DataType}`" +
                $"{alarmHH}`{alarmH}`{alarmL}`{alarmLL}`{alarmEQ}`" +
                $"{AlmTimesHH}`{AlmTimesH}`{AlmTimesL}`{AlmTimesLL}`{AlmTimesEQ}`" +
                $"{AlmTimeHH}`{AlmTimeH}`{AlmTimeL}`{AlmTimeLL}`{AlmTimeEQ}`" +
                $"{RstTimeHH}`{RstTimeH}`{RstTimeL}`{RstTimeLL}`{RstTimeEQ}`" +
                $"{AlmEnableHH}`{AlmEnableH}`{AlmEnableL}`{AlmEnableLL}`{AlmEnableEQ}`" +
                $"{AlarmHH.SV}`{AlarmH.SV}`{AlarmL.SV}`{AlarmLL.SV}`{AlarmEQ.SV}";

            // JObject.Add throws when a property with the same name already exists, so each tag
            // name can be added to a given jObject only once.
            jObject.Add(Name, tagValueString);
        }

        /// <summary>
        /// Restores a tag from the 39-field string written by AddToJsonObject. Fields are assigned
        /// in order, and the value itself is parsed last so that it is read with the DataType found
        /// in field 8.
        /// </summary>
        public void JsonToTagValue(JToken Content)
        {
            string value = Content.ToString();
            string[] splits = value.Split('`');
            // Any other field count, for example from a '`' inside a message, leaves the tag
            // completely unchanged.
            if (splits.Length != 39)
            {
                return;
            }
            string containerValue = splits[0];
            // int.Parse throws on a non-numeric field. The exception leaves the method with every
            // earlier assignment already in place.
            Value.ErrorCode = int.Parse(splits[1]);
            Value.Message = splits[2];
            UpdateTime = splits[3];
            GoodTimes = int.Parse(splits[4]);
            BadTimes = int.Parse(splits[5]);

            // Numeric flags go through UtilsCommon.int2bool, the reverse of the bool2int that
            // AddToJsonObject used when writing them.
            Enable = UtilsCommon.int2bool(int.Parse(splits[6]));
            Deadband = splits[7];
            string dataType = splits[8];
            // The type name in field 8 is compared with DataType.ToString(), the same text
            // AddToJsonObject wrote. When they differ, DataType is switched and Value is replaced
            // by an empty OperateResult of the new type, so the typed cast below finds the generic
            // type it expects.
            if (DataType.ToString() != dataType)
            {
                DataType = DataTypeHelper.GetDataTypeFromString(dataType);
                Value = NewValue();

            }
            AlarmHH.Alm = UtilsCommon.int2bool(int.Parse(splits[9]));
            AlarmH.Alm = UtilsCommon.int2bool(int.Parse(splits[10]));
            AlarmL.Alm = UtilsCommon.int2bool(int.Parse(splits[11]));
            AlarmLL.Alm = UtilsCommon.int2bool(int.Parse(splits[12]));
            AlarmEQ.Alm = UtilsCommon.int2bool(int.Parse(splits[13]));

            AlarmHH.AlmTimes = int.Parse(splits[14]);
            AlarmH.AlmTimes = int.Parse(splits[15]);
            AlarmL.AlmTimes = int.Parse(splits[16]);
            AlarmLL.AlmTimes = int.Parse(splits[17]);
            AlarmEQ.AlmTimes = int.Parse(splits[18]);

            AlarmHH.AlmTime = splits[19];
            AlarmH.AlmTime = splits[20];
            AlarmL.AlmTime = splits[21];
            AlarmLL.AlmTime = splits[22];
            AlarmEQ.AlmTime = splits[23];

            AlarmHH.RstTime = splits[24];
            AlarmH.RstTime = splits[25];
            AlarmL.RstTime = splits[26];
            AlarmLL.RstTime = splits[27];
            AlarmEQ.RstTime = splits[28];

            AlarmHH.Enable = UtilsCommon.int2bool(int.Parse(splits[29]));
            AlarmH.Enable = UtilsCommon.int2bool(int.Parse(splits[30]));
            AlarmL.Enable = UtilsCommon.int2bool(int.Parse(splits[31]));
            AlarmLL.Enable = UtilsCommon.int2bool(int.Parse(splits[32]));
            AlarmEQ.Enable = UtilsCommon.int2bool(int.Parse(splits[33]));

            AlarmHH.SV = splits[34];
            AlarmH.SV = splits[35];
            AlarmL.SV = splits[36];
            AlarmLL.SV = splits[37];
            AlarmEQ.SV = splits[38];




            switch (DataType)
            {
                case DataType.Bool:

                    var val = (Value as OperateResult<bool>);
                    // Only "0" means false. "1", "2" or any other text, including an empty field,
                    // gives true.
                    if (containerValue == "0")
                    {
                        val.Content = false;
                    }
                    else
                    {
                        val.Content = true;
                    }

                    break;

                case DataType.Byte:
                    (Value as OperateResult<byte>).Content = byte.Parse(containerValue);
                    break;

                case DataType.SByte:

                    (Value as OperateResult<sbyte>).Content = sbyte.Parse(containerValue);
                    break;

                case DataType.Int16:

                    (Value as OperateResult<Int16>).Content = Int16.Parse(containerValue);
                    break;

                case DataType.UInt16:

                    (Value as OperateResult<UInt16>).Content = UInt16.Parse(containerValue);
                    break;

                case DataType.Int32:

                    (Value as OperateResult<Int32>).Content = Int32.Parse(containerValue);

                    break;

                case DataType.UInt32:

                    (Value as OperateResult<UInt32>).Content = UInt32.Parse(containerValue);

                    break;

                case DataType.Int64:

                    (Value as OperateResult<Int64>).Content = Int64.Parse(containerValue);

                    break;

                case DataType.UInt64:

                    (Value as OperateResult<UInt64>).Content = UInt64.Parse(containerValue);

                    break;

                case DataType.Float32:

                    (Value as OperateResult<float>).Content = float.Parse(containerValue);

                    break;

                case DataType.Double64:

                    (Value as OperateResult<double>).Content = double.Parse(containerValue);

                    break;

                // The String case assigns nothing here, so a String tag keeps the Content it had
                // before this call.
                case DataType.String:

                    break;
            }
        }

        /// <summary>
        /// Turns an error code into a short label: 0 gives "Good", -1, -2 and -3 give fixed texts,
        /// and any other code gives "Bad". -1 is also the code that SetValue and SetValueFromBare
        /// store when they catch an exception.
        /// </summary>
        public string GetMessageFromeCode(int code)
        {
            string result = "";
            switch (code)
            {
                case 0:
                    result = "Good";
                    break;
                case -1:
                    result = "通讯失败";
                    break;
                case -2:
                    result = "地址错误";
                    break;
                case -3:
                    result = "数据解析错误";
                    break;
                default:
                    result = "Bad";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Records a failed update. It stamps UpdateTime with the current local time, adds one to
        /// BadTimes and stores errorCode in Value.ErrorCode. Value.Message and Content are left
        /// alone. The switch performs the same steps for each of the twelve types, and a DataType
        /// outside them changes nothing, BadTimes included.
        /// </summary>
        public void SetError(int errorCode, string exMessage)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            switch (DataType)
            {
                case DataType.Bool:
                    OperateResult<Boolean> val = Value as OperateResult<Boolean>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Byte:
                    OperateResult<byte> byte_val = Value as OperateResult<byte>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.SByte:
                    OperateResult<sbyte> sbyte_val = Value as OperateResult<sbyte>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Int16:
                    OperateResult<Int16> Int16_val = Value as OperateResult<Int16>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.UInt16:
                    OperateResult<UInt16> UInt16_val = Value as OperateResult<UInt16>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Int32:
                    OperateResult<Int32> Int32_val = Value as OperateResult<Int32>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.UInt32:
                    OperateResult<UInt32> UInt32_val = Value as OperateResult<UInt32>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Int64:

                    OperateResult<Int64> Int64_val = Value as OperateResult<Int64>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.UInt64:

                    OperateResult<UInt64> UInt64_val = Value as OperateResult<UInt64>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Float32:

                    OperateResult<float> float_val = Value as OperateResult<float>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.Double64:

                    OperateResult<double> dou_val = Value as OperateResult<double>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;

                case DataType.String:

                    OperateResult<string> str_val = Value as OperateResult<string>;
                    UpdateTime = time;
                    BadTimes++;
                    Value.ErrorCode = errorCode;
                    break;
            }
        }
        /// <summary>
        /// Mirror of SetError for a successful update: it stamps UpdateTime, adds one to GoodTimes
        /// and stores errorCode. Message and Content are not touched, so the value itself has to
        /// come from another setter. When errorCode is 0, AddToJsonObject still reports "Good"
        /// whatever the old Message was.
        /// </summary>
        public void SetGood(int errorCode, string exMessage)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            switch (DataType)
            {
                case DataType.Bool:
                    OperateResult<Boolean> val = Value as OperateResult<Boolean>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.Byte:
                    OperateResult<byte> byte_val = Value as OperateResult<byte>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;

                    break;


                case DataType.SByte:
                    OperateResult<sbyte> sbyte_val = Value as OperateResult<sbyte>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;

                    break;



                case DataType.Int16:
                    OperateResult<Int16> Int16_val = Value as OperateResult<Int16>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.UInt16:
                    OperateResult<UInt16> UInt16_val = Value as OperateResult<UInt16>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.Int32:
                    OperateResult<Int32> Int32_val = Value as OperateResult<Int32>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.UInt32:
                    OperateResult<UInt32> UInt32_val = Value as OperateResult<UInt32>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.Int64:

                    OperateResult<Int64> Int64_val = Value as OperateResult<Int64>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.UInt64:

                    OperateResult<UInt64> UInt64_val = Value as OperateResult<UInt64>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.Float32:

                    OperateResult<float> float_val = Value as OperateResult<float>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.Double64:

                    OperateResult<double> dou_val = Value as OperateResult<double>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;


                case DataType.String:

                    OperateResult<string> str_val = Value as OperateResult<string>;
                    UpdateTime = time;
                    GoodTimes++;
                    Value.ErrorCode = errorCode;
                    break;

            }
        }

        /// <summary>
        /// Replaces the Value reference outright, with no check against DataType. A caller passing
        /// OperateResult&lt;int&gt; to a Float32 tag leaves Value with a generic type that the
        /// typed switches will not match.
        /// </summary>
        public void SetValue<T>(OperateResult<T> value)
        {

            Value = value;
        }


        /// <summary>
        /// Converts initValue to the type chosen by DataType and stores it as a new Value with
        /// ErrorCode left at its default. The result lives in Value, and the method returns null on
        /// every path, which NewValueFromArray ignores.
        /// </summary>
        public OperateResult NewValue(object initValue)
        {
            switch (DataType)
            {
                case DataType.Bool:
                    // The Convert.To* calls accept any IConvertible input and throw when it cannot
                    // be converted. For example, Convert.ToByte(300) throws OverflowException, and
                    // Convert.ToBoolean of a numeric value is true for anything other than zero.
                    OperateResult<bool> boolResult = new OperateResult<bool> { Content = Convert.ToBoolean(initValue) };
                   Value = boolResult;
                    break;

                case DataType.Byte:
                    OperateResult<byte> byteResult = new OperateResult<byte> { Content = Convert.ToByte(initValue) };
                   Value =byteResult;
                    break;

                case DataType.SByte:
                    OperateResult<sbyte> sbyteResult = new OperateResult<sbyte> { Content = Convert.ToSByte(initValue) };
                    Value = sbyteResult;
                    break;

                case DataType.Int16:
                    OperateResult<Int16> int16Result = new OperateResult<Int16> { Content = Convert.ToInt16(initValue) };
                   Value =int16Result;
                    break;

                case DataType.UInt16:
                    OperateResult<ushort> ushortResult = new OperateResult<ushort> { Content = Convert.ToUInt16(initValue) };
                   Value = ushortResult;
                    break;

                case DataType.Int32:
                    OperateResult<Int32> int32Result = new OperateResult<Int32> { Content = Convert.ToInt32(initValue) };
                   Value = int32Result;
                    break;

                case DataType.UInt32:
                    OperateResult<UInt32> uint32Result = new OperateResult<UInt32> { Content = Convert.ToUInt32(initValue) };
                   Value =uint32Result;
                    break;

                case DataType.Int64:
                    OperateResult<Int64> int64Result = new OperateResult<Int64> { Content = Convert.ToInt64(initValue) };
                    Value = int64Result;
                    break;

                case DataType.UInt64:
                    OperateResult<UInt64> uint64Result = new OperateResult<UInt64> { Content = Convert.ToUInt64(initValue) };
                   Value =uint64Result;
                    break;

                case DataType.Float32:
                    OperateResult<float> floatResult = new OperateResult<float> { Content = Convert.ToSingle(initValue) };
                   Value =floatResult;
                    break;

                case DataType.Double64:
                    OperateResult<double> doubleResult = new OperateResult<double> { Content = Convert.ToDouble(initValue) };
                    Value = doubleResult;
                    break;

                case DataType.String:
                    // String does a direct cast instead of a conversion, so a non-string initValue
                    // throws InvalidCastException, and a null one gives null Content.
                    OperateResult<string> strResult = new OperateResult<string> { Content = (string)initValue };
                    Value = strResult;
                    break;

                default:
                    return null;
            }

            return null;
        }

        /// <summary>
        /// 由寄存器原始字节（按设备的字节顺序）生成新值；Bool、Byte、SByte 取第一个寄存器
        /// </summary>
        public void NewValueFromArray(byte[] data, HslCommunication.Core.ByteTransform transform)
        {
            // Reads the first register or registers of data through the device's ByteTransform, so
            // byte order follows the transform. Byte keeps the low 8 bits of the first 16-bit
            // word: 0x0134 becomes 0x34, which is 52. SByte narrows the signed word: 0x00FF, which
            // is 255, becomes -1. Bool is true for any non-zero word. Wider types read 4 or 8
            // bytes from offset 0, and every other DataType goes through TransString.
            object value = DataType switch
            {
                DataType.Bool => transform.TransUInt16(data, 0) != 0,
                DataType.Byte => (byte)transform.TransUInt16(data, 0),
                DataType.SByte => (sbyte)transform.TransInt16(data, 0),
                DataType.Int16 => transform.TransInt16(data, 0),
                DataType.UInt16 => transform.TransUInt16(data, 0),
                DataType.Int32 => transform.TransInt32(data, 0),
                DataType.UInt32 => transform.TransUInt32(data, 0),
                DataType.Int64 => transform.TransInt64(data, 0),
                DataType.UInt64 => transform.TransUInt64(data, 0),
                DataType.Float32 => transform.TransSingle(data, 0),
                DataType.Double64 => transform.TransDouble(data, 0),
                _ => transform.TransString(data),
            };
            // Hands the decoded value to NewValue(object), which converts it again to DataType's
            // type and replaces Value. ErrorCode, UpdateTime and the counters are not touched by
            // this path.
            NewValue(value);
        }

        /// <summary>
        /// Replaces Value with a new OperateResult&lt;T&gt;. Content is taken from cc, not from
        /// src_value_obj, which is only checked for being an OperateResult&lt;T&gt;. A successful
        /// match sets ErrorCode 0 and "Success". Because Value becomes OperateResult&lt;T&gt; in
        /// both branches, T must match DataType for the typed readers to see it.
        /// </summary>
        public void SetValue<T>(Object src_value_obj,T cc)
        {
            Type t = typeof(T);
            //看一下这个T类型是什么
            MyLogger.Debug("datatype "+t.Name);

            OperateResult<T> src = src_value_obj as OperateResult<T>;
            Value = new OperateResult<T>();
            OperateResult<T> target = Value as OperateResult<T>;
            if (src != null && target != null)
            {
                target.Content = cc;
                target.ErrorCode = 0;
                target.Message = "Success";
            }
            else
            {
                // 8001 marks that src_value_obj was not an OperateResult<T>. Content stays at T's
                // default.
                target.ErrorCode = 8001;
                target.Message = "datatype cast failed";
            }
        }

        /// <summary>
        /// Copies Content, ErrorCode and Message from an OperateResult of the tag's own type into
        /// the existing Value object, without replacing the reference. Anything holding this Value
        /// therefore sees the new reading. UpdateTime and the counters are not touched.
        /// </summary>
        public void SetValue(Object src_value_obj)
        {
            try
            {
                switch (DataType)
                {
                    case DataType.Bool:
                        {
                            OperateResult<bool> src = src_value_obj as OperateResult<bool>;
                            OperateResult<bool> target = Value as OperateResult<bool>;
                            // If src_value_obj is not of this exact generic type, src is null here
                            // and reading it throws. The catch below turns that into ErrorCode -1
                            // with the exception text as Message.
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;


                    case DataType.Byte:
                        {
                            OperateResult<byte> src = src_value_obj as OperateResult<byte>;
                            OperateResult<byte> target = Value as OperateResult<byte>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;

                    case DataType.SByte:
                        {
                            OperateResult<sbyte> src = src_value_obj as OperateResult<sbyte>;
                            OperateResult<sbyte> target = Value as OperateResult<sbyte>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;

                    case DataType.Int16:
                        {
                            OperateResult<Int16> src = src_value_obj as OperateResult<Int16>;
                            OperateResult<Int16> target = Value as OperateResult<Int16>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;

                    case DataType.UInt16:
                        {
                            OperateResult<UInt16> src = src_value_obj as OperateResult<UInt16>;
                            OperateResult<UInt16> target = Value as OperateResult<UInt16>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;

                    case DataType.Int32:
                        {
                            OperateResult<Int32> src = src_value_obj as OperateResult<Int32>;
                            OperateResult<Int32> target = Value as OperateResult<Int32>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                    case DataType.UInt32:
                        {
                            OperateResult<UInt32> src = src_value_obj as OperateResult<UInt32>;
                            OperateResult<UInt32> target = Value as OperateResult<UInt32>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                    case DataType.Int64:
                        {
                            OperateResult<Int64> src = src_value_obj as OperateResult<Int64>;
                            OperateResult<Int64> target = Value as OperateResult<Int64>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                    case DataType.UInt64:
                        {
                            OperateResult<UInt64> src = src_value_obj as OperateResult<UInt64>;
                            OperateResult<UInt64> target = Value as OperateResult<UInt64>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                    case DataType.Float32:
                        {
                            OperateResult<float> src = src_value_obj as OperateResult<float>;
                            OperateResult<float> target = Value as OperateResult<float>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                    case DataType.Double64:
                        {
                            OperateResult<double> src = src_value_obj as OperateResult<double>;
                            OperateResult<double> target = Value as OperateResult<double>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;

                    case DataType.String:
                        {
                            OperateResult<string> src = src_value_obj as OperateResult<string>;
                            OperateResult<string> target = Value as OperateResult<string>;
                            target.Content = src.Content;
                            target.ErrorCode = src.ErrorCode;
                            target.Message = src.Message;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and stored on Value, so ErrorCode -1 is
                // reported as a communication failure by GetMessageFromeCode.
                MyLogger.Error(ex.Message);
                Value.ErrorCode = -1;
                Value.Message = ex.Message;
            }
        }

        /// <summary>
        /// Stores an unwrapped value and marks it as a good update, with ErrorCode 0, a fresh
        /// UpdateTime and GoodTimes + 1. Each case unboxes with a direct cast, which needs the
        /// exact boxed type. A boxed int given to an Int16 tag throws InvalidCastException, and the
        /// catch then sets ErrorCode -1 without changing Content, UpdateTime or GoodTimes.
        /// </summary>
        public void SetValueFromBare(Object src_value_obj)
        {

            try
            {
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                switch (DataType)
                {
                    case DataType.Bool:
                        {

                            (Value as OperateResult<bool>).Content = (Boolean)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;


                    case DataType.Byte:
                        {
                            (Value as OperateResult<byte>).Content = (byte)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;

                    case DataType.SByte:
                        {

                            (Value as OperateResult<sbyte>).Content = (sbyte)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;

                    case DataType.Int16:
                        {

                            (Value as OperateResult<Int16>).Content = (Int16)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;

                    case DataType.UInt16:
                        {

                            (Value as OperateResult<UInt16>).Content = (UInt16)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;

                    case DataType.Int32:
                        {

                            (Value as OperateResult<Int32>).Content = (Int32)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                    case DataType.UInt32:
                        {


                            (Value as OperateResult<UInt32>).Content = (UInt32)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                    case DataType.Int64:
                        {

                            (Value as OperateResult<Int64>).Content = (Int64)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                    case DataType.UInt64:
                        {

                            (Value as OperateResult<UInt64>).Content = (UInt64)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                    case DataType.Float32:
                        {

                            (Value as OperateResult<float>).Content = (float)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                    case DataType.Double64:
                        {

                            (Value as OperateResult<double>).Content = (double)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;

                    case DataType.String:
                        {

                            (Value as OperateResult<string>).Content = (string)src_value_obj;
                            Value.ErrorCode = 0;
                            UpdateTime = time;
                            GoodTimes++;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Unlike SetValue(object), the failure path sets only ErrorCode and keeps the
                // previous Message.
                MyLogger.Error(ex.Message);
                Value.ErrorCode = -1;
            }
        }

        /// <summary>
        /// Parses text into Value.Content for the current DataType. It returns true on success and
        /// false on a parse failure, which is logged. ErrorCode, UpdateTime and the counters are
        /// left unchanged either way. A String tag takes the text as given.
        /// </summary>
        public bool GetValueContentFromString(String value_src)
        {
            try
            {
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                switch (DataType)
                {
                    case DataType.Bool:
                        {

                            var target = Value as OperateResult<bool>;
                            // Bool text must be an integer and is true only when greater than
                            // zero, so "1" and "5" give true while "0" and "-3" give false. "true"
                            // fails Int32.Parse, and the method returns false.
                            if (Int32.Parse(value_src) > 0)
                            {
                                target.Content = true;
                            }
                            else
                            {
                                target.Content = false;
                            }
                        }
                        break;


                    case DataType.Byte:
                        {
                            (Value as OperateResult<byte>).Content = byte.Parse(value_src);
                        }
                        break;

                    case DataType.SByte:
                        {

                            (Value as OperateResult<sbyte>).Content = sbyte.Parse(value_src);
                        }
                        break;

                    case DataType.Int16:
                        {

                            (Value as OperateResult<Int16>).Content = Int16.Parse(value_src);
                        }
                        break;

                    case DataType.UInt16:
                        {

                            (Value as OperateResult<UInt16>).Content = UInt16.Parse(value_src);
                        }
                        break;

                    case DataType.Int32:
                        {

                            (Value as OperateResult<Int32>).Content = Int32.Parse(value_src);
                        }
                        break;
                    case DataType.UInt32:
                        {


                            (Value as OperateResult<UInt32>).Content = UInt32.Parse(value_src);
                        }
                        break;
                    case DataType.Int64:
                        {

                            (Value as OperateResult<Int64>).Content = Int64.Parse(value_src);
                        }
                        break;
                    case DataType.UInt64:
                        {

                            (Value as OperateResult<UInt64>).Content = UInt64.Parse(value_src);
                        }
                        break;
                    case DataType.Float32:
                        {

                            (Value as OperateResult<float>).Content = float.Parse(value_src);
                        }
                        break;
                    case DataType.Double64:
                        {
                            (Value as OperateResult<double>).Content = double.Parse(value_src);
                        }
                        break;

                    case DataType.String:
                        {

                            (Value as OperateResult<string>).Content = value_src;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Failure from Parse, for example "abc" for Int32 or "70000" for Int16, leaves
                // Content as it was before the call.
                MyLogger.Error("parse error "+ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A mismatch between Value and DataType returns "-1", the same text a stored -1 produces.
        /// For Bool, a mismatch returns "0". A String tag that holds no text yet returns "".
        /// </summary>
        public String GetValueContentAsString()
        {

            switch (DataType)
            {
                case DataType.Bool:
                    {
                        Boolean? val = (Value as OperateResult<bool>)?.Content;

                        if (val ?? false)
                        {
                            return "1";
                        }
                        return "0";

                    }

                case DataType.Byte:
                    return (Value as OperateResult<byte>)?.Content.ToString() ?? "-1";
                case DataType.SByte:

                    return (Value as OperateResult<sbyte>)?.Content.ToString() ?? "-1";
                case DataType.Int16:

                    return (Value as OperateResult<Int16>)?.Content.ToString() ?? "-1";
                case DataType.UInt16:

                    return (Value as OperateResult<UInt16>)?.Content.ToString() ?? "-1";
                case DataType.Int32:

                    return (Value as OperateResult<Int32>)?.Content.ToString() ?? "-1";
                case DataType.UInt32:

                    return (Value as OperateResult<UInt32>)?.Content.ToString() ?? "-1";
                case DataType.Int64:

                    return (Value as OperateResult<Int64>)?.Content.ToString() ?? "-1";
                case DataType.UInt64:

                    return (Value as OperateResult<UInt64>)?.Content.ToString() ?? "-1";
                case DataType.Float32:

                    return (Value as OperateResult<float>)?.Content.ToString() ?? "-1";
                case DataType.Double64:

                    return (Value as OperateResult<double>)?.Content.ToString() ?? "-1";
                case DataType.String:

                    return Value is OperateResult<string> str ? str.Content ?? "" : "-1";
                default:
                    return "-1";
            }
            ;
        }

        /// <summary>
        /// Like GetValueContentAsString, except that a Bool tag returns its own Text1 or Text0
        /// label instead of "1"/"0". A null string Content becomes "". This is the form
        /// GetOneTagValueWithDKH puts into expressions, so a Bool with labels "Off"/"On" appears as
        /// words, not digits.
        /// </summary>
        public String GetValueContentAsStringWithBoolText()
        {

            switch (DataType)
            {
                case DataType.Bool:
                    {
                        Boolean val = (Value as OperateResult<bool>).Content;


                        if (val)
                        {
                            return Text1;
                        }
                        else
                        {
                            return Text0;
                        }

                    }

                case DataType.Byte:
                    return (Value as OperateResult<byte>).Content.ToString();
                case DataType.SByte:

                    return (Value as OperateResult<sbyte>).Content.ToString();
                case DataType.Int16:

                    return (Value as OperateResult<Int16>).Content.ToString();
                case DataType.UInt16:

                    return (Value as OperateResult<UInt16>).Content.ToString();
                case DataType.Int32:

                    return (Value as OperateResult<Int32>).Content.ToString();
                case DataType.UInt32:

                    return (Value as OperateResult<UInt32>).Content.ToString();
                case DataType.Int64:

                    return (Value as OperateResult<Int64>).Content.ToString();
                case DataType.UInt64:

                    return (Value as OperateResult<UInt64>).Content.ToString();
                case DataType.Float32:

                    return (Value as OperateResult<float>).Content.ToString();
                case DataType.Double64:

                    return (Value as OperateResult<double>).Content.ToString();
                case DataType.String:

                    return (Value as OperateResult<string>).Content ?? "";
                default:
                    return "-1";
            }
            ;
        }
        /// <summary>
        /// Looks a system tag up by name in the box's system tag group. A null box, a box with no
        /// group, or an unknown name all give null, since TryGetValue leaves tag null when the key
        /// is missing.
        /// </summary>
        public static MyTag GetSysTag(MyBox box, string varName)
        {
            MySysTagGroup sysTagGroup = box?.mySysTagGroup;
            if (sysTagGroup == null)
            {
                return null;
            }
            else
            {
                sysTagGroup.TagList.TryGetValue(varName, out MyTag tag);
                return tag;
            }
        }

        #region 从项目中获取点位
        /// <summary>
        /// Follows box → driver → channel → device → group → tag by exact key at each level, and
        /// returns null as soon as one level is missing. Exceptions, such as a null box, propagate
        /// to the caller unchanged.
        /// </summary>
        public static MyTag GetTag(MyBox box, string drivername, string channelname, string devicename, string groupname, string tagname)
        {
            try
            {
                if (box.DriverList.TryGetValue(drivername, out MyDriver driver))
                {
                    if (driver.ChannelList.TryGetValue(channelname, out MyChannel channel))
                        if (channel.DeviceList.TryGetValue(devicename, out MyDevice device))
                            if (device.GroupList.TryGetValue(groupname, out MyGroup group))
                                if (group.TagList.TryGetValue(tagname, out MyTag tag))
                                {
                                    return tag;
                                }
                }
                return null;
            }
            catch (Exception)
            {
                throw;

            }
        }



        /// <summary>
        /// Resolves a dotted reference by how many parts it has. A single name containing "$" is
        /// looked up among the system tags, 4 parts containing "$" are looked up as a system-tag
        /// key with the dots kept, and 5 parts are a driver.channel.device.group.tag path. Any
        /// other count, a 1- or 4-part name without "$", or a failed lookup returns null.
        /// </summary>
        public static MyTag GetOneTagByFullNameWithoutBox(MyBox box, string tagFullName)
        {
            string[] parts = tagFullName.Split('.');
            switch (parts.Length)
            {
                case 1:
                    // Braces are removed and spaces trimmed only in the single-part case, so
                    // "{$Run}" is looked up as "$Run". The 4-part case uses the full string as
                    // given.
                    string crrentTagFullName = parts[0].Replace("}", "").Replace("{", "").Trim();
                    if (crrentTagFullName.IndexOf("$") > -1)
                    {
                        MyTag sysTag = GetSysTag(box, crrentTagFullName);
                        if (sysTag != null)
                        {
                            return sysTag;
                        }
                    }
                    break;
                case 4:
                    if (tagFullName.IndexOf("$") > -1)
                    {
                        MyTag sysTag = GetSysTag(box, tagFullName);
                        if (sysTag != null)
                        {
                            return sysTag;
                        }
                    }
                    break;
                // Each part is trimmed before the lookup, so " Drv1 . Ch1 . Dev1 . G1 . T1 " finds
                // the same tag as "Drv1.Ch1.Dev1.G1.T1".
                case 5:


                    string d = parts[0].Trim();
                    string c = parts[1].Trim();
                    string b = parts[2].Trim();
                    string g = parts[3].Trim();
                    string t = parts[4].Trim();
                    MyTag myTag = GetTag(box, d, c, b, g, t);
                    if (myTag != null)
                    {
                        return myTag;
                    }
                    break;

            }
            return null;
        }

        /// <summary>
        /// Prefers the device's stateMachine and falls back to the channel's when the device has
        /// none. Both come through GetGroup, so the tag must sit directly under a MyGroup.
        /// </summary>
        public object GetStateMachine()
        {
            if (GetDevice().stateMachine == null)
            {
                return GetChannel().stateMachine;
            }
            else
            {
                return GetDevice().stateMachine;
            }
        }
        /// <summary>
        /// A tag's device is its group's parent, and GetChannel goes one level further. GetGroup
        /// gives null for a system tag, whose parent is a MySysTagGroup.
        /// </summary>
        public MyDevice GetDevice()
        {
            return GetGroup().MyParent as MyDevice;
        }
        public MyChannel GetChannel()
        {
            return GetDevice().MyParent as MyChannel;
        }
        public MyGroup GetGroup()
        {
            return MyParent as MyGroup;
        }
        #endregion
        /// <summary>
        /// Resolves one {placeholder} to text. With braces removed, a single name without "$" is an
        /// alarm variable read through myAlarm.GetVar, or "" when no alarm is given. Anything else
        /// is looked up as a tag and rendered with the Bool labels, giving null when no tag is
        /// found. For example, "{PV}" goes to myAlarm.GetVar("PV"), and "{Drv1.Ch1.Dev1.G1.T1}"
        /// reads that tag.
        /// </summary>
        public static string GetOneTagValueWithDKH(string DKH, MyBox myBox = null, MyAlarm myAlarm = null)
        {
            string origin = DKH.Replace("}", "").Replace("{", "").Trim();
            string[] parts2 = origin.Split('.');
            int v = parts2.Length; ;
            // A name containing "$" always goes to the tag lookup, even without dots, so system
            // tags such as "$Run" are read as tags and not as alarm variables.
            if (v == 1 && origin.IndexOf("$") == -1)
            {
                return myAlarm?.GetVar(origin) ?? "";
            }
            else
            {
                MyTag tag = GetOneTagByFullNameWithoutBox(myBox, origin);
                return tag?.GetValueContentAsStringWithBoolText();
            }
        }
        /// <summary>
        /// Collects every {…} placeholder in the input, braces included, in order of appearance.
        /// Null input gives null, and input with no placeholders gives an empty list.
        /// "{PV}&gt;{SV}-{Deadband}" yields "{PV}", "{SV}" and "{Deadband}". The pattern excludes
        /// braces inside a match, so "{{x}}" yields only "{x}".
        /// </summary>
        public static List<String> GetTags(string input)
        {
            if (input == null)
            {
                return null;
            }
            else
            {
                String pattern = @"\{([^{}]*)\}";
                MatchCollection matches = Regex.Matches(input, pattern);
                List<string> result = new List<string>();
                foreach (Match match in matches)
                {
                    result.Add(match.Value);
                }
                return result;
            }
        }

        /// <summary>
        /// 把表达式中的tag，替换为tag本身原有的值，如{密码}替换为１２３４５６　如{功能码}替换为3  
        /// </summary>
        /// <param name="src">{a1}*{a2}+{a4}</param>
        /// <returns>1*2+4</returns>
        public static String GetValueContent(string src, MyBox myBox = null, MyAlarm myAlarm = null)
        {
            // Replaces each placeholder in src with its resolved value, or with "0" when
            // resolution gives null, and returns the rewritten text. Null src gives null. If
            // GetVar yields "85" for PV and "80" for SV, "{PV}>{SV}" becomes "85>80", and an
            // unknown tag path in braces becomes "0".
            List<String> tags = GetTags(src);
            if (tags == null)
            {
                return null;
            }

            foreach (String key in tags)
            {



                // Without an alarm, a plain name like {PV} resolves to "", not null, so it is
                // replaced by an empty string and not by "0".
                string restoredContent = GetOneTagValueWithDKH(key, myBox, myAlarm);

                if (restoredContent != null)
                {
                    // string.Replace substitutes every occurrence at once. A placeholder listed
                    // twice, as in "{SV}-{SV}", is fully replaced on its first pass, and the
                    // second pass finds nothing left to change.
                    src = src.Replace(key, restoredContent);
                }
                else
                {
                    src = src.Replace(key, "0");
                }
            }
            return src;
        }

        /// <summary>
        /// Text amount used by the reset expressions as {Deadband}, and stored as field 7 of the
        /// serialized string. The default "0" makes each threshold alarm reset at exactly its SV.
        /// </summary>
        public string Deadband { get; set; } = "0";
    }
}
