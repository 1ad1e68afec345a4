/*
 * Holds the current project file location in static properties and loads and saves a project's
 * list of boxes. LoadBoxList reads the project XML, loads each listed box file relative to the
 * project directory and then fills in counts. SaveBoxList writes the listing back and saves every
 * box. The count methods roll tag and user totals up the box, driver, channel, device and group
 * tree into each node's TotalCount. Loading runs the counting only after all boxes are loaded, so
 * the totals are ready when the dictionary is returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace IxbeVex
{
    public class MyConfig
    {
        /// <summary>
        /// 获取或设置项目文件名
        /// </summary>
        public static string fileName { get; set; } = null;

        /// <summary>
        /// 获取或设置项目文件目录
        /// </summary>
        public static string dir { get; set; } = null;

        /// <summary>
        /// 项目文件全路径
        /// </summary>
        public static string filePathName { get; set; } = null;

        /// <summary>
        /// 获取项目名
        /// </summary>
        public static string ProjectName
        {
            // For example, "demo.prj" gives "demo". Replace removes every ".prj" anywhere in the
            // name, not only a suffix, and a null fileName gives an empty string.
            get
            {
                // 将 ".prj" 替换为 ""
                return fileName?.Replace(".prj", "") ?? "";
            }
        }

        /// <summary>
        /// 统计变量个数,没有计算系统变量
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        public static int GetTagCountWithoutSysTag(MyBox box)
        {
            // The first pass zeroes TotalCount at every level so the += in the second pass starts
            // from zero instead of adding onto a previous run.
            box.TotalCount = 0;
            foreach (MyDriver driver in box.DriverList.Values)
            {
                driver.TotalCount = 0;
                foreach (MyChannel channel in driver.ChannelList.Values)
                {
                    channel.TotalCount = 0;
                    foreach (MyDevice device in channel.DeviceList.Values)
                    {
                        device.TotalCount = 0;
                        foreach (MyGroup group in device.GroupList.Values)
                        {
                                group.TotalCount = 0;
                        }
                    }
                }
            }

            int groupCount = 0;
            int deviceCount = 0;
            int channelCount = 0;
            int driverCount =0;

            driverCount = 0;
            // Each running sum is reset inside its parent: groupCount per device, deviceCount per
            // channel and channelCount per driver. Each node therefore gets only its own subtree.
            foreach (MyDriver driver in box.DriverList.Values)
            {
                channelCount = 0;
                foreach (MyChannel channel in driver.ChannelList.Values)
                {
                    deviceCount = 0;
                    foreach (MyDevice device in channel.DeviceList.Values)
                    {
                        groupCount = 0;
                        foreach (MyGroup group in device.GroupList.Values)
                        {
                            // Example: a device with groups of 3 and 5 tags gets 8. A channel with
                            // two such devices gets 16, and the sums continue up to the driver and
                            // the box.
                            group.TotalCount = group.TagList.Count;
                            groupCount += group.TotalCount;
                        }
                        device.TotalCount += groupCount;
                        deviceCount += device.TotalCount;
                    }
                    channel.TotalCount += deviceCount;
                    channelCount += channel.TotalCount;
                }
                driver.TotalCount += channelCount;
                driverCount += driver.TotalCount;
            }

            box.TotalCount += driverCount;

            // The box's system tag group is left out of this total, unlike in CalcTagCount.
            return box.TotalCount;

        }
    
        /// <summary>
        /// 计算Tag数量
        /// </summary>
        /// <param name="box"></param>
        public static void CalcTagCount(MyBox box)
        {


            // Uses the same reset-then-sum walk as GetTagCountWithoutSysTag, and also counts the
            // box's system tag group.
            box.TotalCount = 0;
            foreach (MyDriver driver in box.DriverList.Values)
            {
                driver.TotalCount = 0;
                foreach (MyChannel channel in driver.ChannelList.Values)
                {
                    channel.TotalCount = 0;
                    foreach (MyDevice device in channel.DeviceList.Values)
                    {
                        device.TotalCount = 0;
                        foreach (MyGroup group in device.GroupList.Values)
                        {
                            group.TotalCount = 0;
                        }
                    }
                }
             
             }

            int groupCount = 0;
            int deviceCount = 0;
            int channelCount = 0;
            int driverCount = 0;      

            // The system group's own TotalCount is set separately from the driver tree.
            box.mySysTagGroup.TotalCount = box.mySysTagGroup.TagList.Count();

            driverCount = 0;
            foreach (MyDriver driver in box.DriverList.Values)
            {
                channelCount =0;
                foreach(MyChannel channel in driver.ChannelList.Values)
                {
                    deviceCount = 0;
                    foreach(MyDevice device in channel.DeviceList.Values)
                    {
                        groupCount = 0;
                        foreach(MyGroup group in device.GroupList.Values)
                        {
                            group.TotalCount = group.TagList.Count;
                            groupCount += group.TotalCount;
                        }
                        device.TotalCount += groupCount;
                        deviceCount += device.TotalCount;
                    }
                    channel.TotalCount += deviceCount;
                    channelCount += channel.TotalCount;
                }
                driver.TotalCount += channelCount;
                driverCount += driver.TotalCount;
            }

            box.TotalCount += driverCount;

            // System tags are added to the box total only, not to any driver. For example, 16
            // device tags plus 4 system tags give a box total of 20 while the drivers still sum to
            // 16.
            box.TotalCount += box.mySysTagGroup.TotalCount;

        }

        public static void CalcUserCount(MyBox myBox)
        {
            // Each user group, and the all-users group, gets the count of users it holds. Nothing
            // is summed across groups.
            myBox.myAllUserGroup.TotalCount = myBox.myAllUserGroup.UserList.Count();
            foreach (MyUserGroup myUserGroup in myBox.myUserGroupList.UserGroupList.Values)
            {
                myUserGroup.TotalCount = myUserGroup.UserList.Count();
            }
        }

        /// <summary>
        /// Boxes are keyed by their Name, so TryAdd drops a later box whose name is already
        /// present. Boxes that fail to load are logged and skipped rather than stopping the load.
        /// </summary>
        public static ConcurrentDictionary<string, MyBox> LoadBoxList(string prjFullPath)
        {
            ConcurrentDictionary<string, MyBox> boxList = new ConcurrentDictionary<string, MyBox>();

            try
            {
                XDocument xun = XDocument.Load(prjFullPath);

                // Only the first BoxList element is read. If there is none, FirstOrDefault gives
                // null and the call on it throws.
                var wendangbuju3 = from p in xun.Root.Descendants("BoxList").FirstOrDefault().Elements("Box")
                                   select p;

                foreach (XElement item in wendangbuju3)
                {
                   
                    string dirPath = Path.GetDirectoryName(prjFullPath);

                    // This local fileName shadows the static fileName property and is stored on
                    // the box so SaveBoxList can write it back.
                    string fileName = item.Attribute("FileName").Value;

                    string file_path = Path.Combine(dirPath, fileName);

                    // Every box is loaded with an empty second argument and the IDE license type.
                    MyBox myBox = MyBox.LoadBox(file_path, "", SoftwareLicensing.LicenseType.IDE);
                    if (myBox != null)
                    {
                        myBox.FileName = fileName;
                        boxList.TryAdd(myBox.Name, myBox);
                    }
                    else
                    {
                        MyLogger.Error("load box failed from " + file_path);
                    }

                }

                xun.Save(prjFullPath);

                foreach (MyBox box in boxList.Values)
                {
                    // Counting runs only after every box is loaded, and CalcTagCount includes
                    // system tags in the box totals.
                    CalcTagCount(box);
                    CalcUserCount(box);
                }
                return boxList;
            }
            catch (Exception)
            {
                // Exceptions from reading, loading or saving reach the caller with their stack
                // trace intact.
                throw;
            }

        }

        /// <summary>
        /// Writes a project root element holding one BoxList element of Box entries, and saves each
        /// box's own file through MyBox.SaveBox in the same loop. The return value is true whenever
        /// no exception escapes.
        /// </summary>
        public static bool SaveBoxList(string filename, ConcurrentDictionary<string, MyBox> boxList)
        {
            // A null encoding makes XmlTextWriter write UTF-8 with no encoding attribute in the
            // declaration.
            XmlTextWriter writer = new XmlTextWriter(filename, null);//创建文件实例，该实例指定文件名和编码方式
            writer.Formatting = Formatting.Indented;//结构化
            // Passing false writes standalone="no" in the XML declaration.
            writer.WriteStartDocument(false);//写文档
            writer.WriteStartElement("project");//写根元素
            writer.WriteComment("记录用户的信息");//添加批注

                writer.WriteStartElement("BoxList");//添加栏目元素

            foreach(MyBox box in boxList.Values)
            {
                writer.WriteStartElement("Box");//添加Box元素
                // LoadBoxList later combines this FileName with the project directory to find the
                // box file.
                writer.WriteAttributeString("FileName", box.FileName);//添加特性
                writer.WriteAttributeString("Enable", box.Enable.ToString());//添加特性
                writer.WriteEndElement();//关闭当前Box元素

                MyBox.SaveBox(box);
            }
            

            writer.WriteEndElement();//关闭当前栏目元素
            writer.WriteEndElement();//关闭根元素
           



            writer.Flush();//清空writer缓冲区
            writer.Close();//关闭文件

            return true;
        }




    }
}
