/*
 * Creates device-level tag groups and resolves their box, full name and tags through the parent
 * chain. The two factories differ only in the tag map: one starts it empty, and the other uses the
 * caller's own dictionary, which the group then shares with the caller.
 */
using IxbeVex.EntityProject;
using System.Collections.Concurrent;

namespace IxbeVex
{
    public class MyGroup : MyBaseGroup
    {
        public static MyGroup FactoryProduct(MyObject parent, string name)
        {
            var group = new MyGroup();


            group.Name = name;
            group.MyParent = parent;
            group.TagList = new ConcurrentDictionary<string, MyTag>();
            return group;
        }
        public static MyGroup FactoryProduct(MyObject parent, string name, ConcurrentDictionary<string, MyTag> tagList)
        {
            var group = new MyGroup();


            group.Name = name;
            group.MyParent = parent;
            group.TagList = tagList;
            return group;
        }


        public override MyBox GetBox()
        {
            // Four links up, through device, channel and driver to the box; null when the top link
            // is not a box.
            return this.MyParent.MyParent.MyParent.MyParent as MyBox;
        }
        public override string GetFullName()
        {
            // Starts at the driver, not the box: driver "Drv", channel "Ch", device "Dev" and
            // group "G" give "Drv.Ch.Dev.G".
            string fullName = $"{this.MyParent.MyParent.MyParent.Name}.{this.MyParent.MyParent.Name}.{this.MyParent.Name}.{this.Name}";
            return fullName;
        }



        /// <summary>
        /// Returns null for an unknown tag name.
        /// </summary>
        public MyTag GetTag(string tagName)
        {
            MyTag tag = null;


            // 尝试从你的ConcurrentDictionary中获取一个 MyTag 对象  
            bool success = TagList.TryGetValue(tagName, out tag);


            if (!success)
            {

                tag = null;



            }

            return tag;

        }
    }
}
