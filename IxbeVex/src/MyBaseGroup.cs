/*
 * Represents a named group of tags and provides copying and lookup of groups. Clone copies the
 * group by reflection, then rebuilds its tag dictionary with every tag re-parented to the copy.
 * GetOneGroupByFullNameWithoutBox resolves a dot-separated name through the box's driver, channel,
 * device and group dictionaries in turn.
 */
using IxbeVex.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IxbeVex
{
    public class MyBaseGroup : MyObject
    {
        /// <summary>
        /// 组中的所有标签
        /// </summary>
        public ConcurrentDictionary<String, MyTag> TagList { set; get; }


        public MyBaseGroup Clone(MyObject newParent)
        {
            var result =(MyBaseGroup)DeepCopy.DeepCopyWithReflect(this);
            result.MyParent = newParent;
            // The reflected TagList is discarded and rebuilt, so every tag in the clone is made by
            // tag.Clone with the clone as its parent.
            result.TagList = new ConcurrentDictionary<string, MyTag>();
            foreach(var tag in this.TagList.Values)
            {
                var targ = tag.Clone(result,tag.Name);
                result.TagList.TryAdd(targ.Name, targ);
            }
           

            return result;
        }

        /// <summary>
        /// 给增量数据传输服务使用
        /// </summary>
        /// <param name="box"></param>
        /// <param name="groupFullName"></param>
        /// <returns></returns>
        public static MyBaseGroup GetOneGroupByFullNameWithoutBox(MyBox box, String groupFullName)
        {
            try
            {

                // A one-part name can only be the box's system tag group; a four-part name is read
                // as driver.channel.device.group, for example "D1.C1.Dev1.G1"; any other part
                // count yields null.
                String[] namearray = groupFullName.Split('.');
                if (namearray.Length == 1)
                {
                    String groupName = namearray[0];
                    if (box.mySysTagGroup.Name == groupName)
                    {
                        return box.mySysTagGroup;
                    }
                    return null;
                }
                else if (namearray.Length == 4)
                {
                    String driverName = namearray[0];
                    String channelName = namearray[1];
                    String deviceName = namearray[2];
                    String groupName = namearray[3];
                    MyDriver driver;
                    // Each level must exist; the first missing key returns null instead of
                    // throwing.
                    if (!box.DriverList.TryGetValue(driverName, out driver))
                    {
                        return null;
                    }
                    MyChannel channel;
                    if (!driver.ChannelList.TryGetValue(channelName, out channel))
                    {
                        return null;
                    }
                    MyDevice device;
                    if (!channel.DeviceList.TryGetValue(deviceName, out device))
                    {
                        return null;
                    }
                    MyGroup group;
                    if (!device.GroupList.TryGetValue(groupName, out group))
                    {
                        return null;
                    }
                    return group;
                }
                return null;

            }
            catch (Exception ee)
            {
                // Errors such as a null name or box are logged and reported as null, the same
                // result as a group that isn't found.
                MyLogger.Error(ee.Message);
                return null;
            }
        }
    }
}
