/*
 * Builds groups of system tags that hang directly under a box rather than under a device. The
 * factories set the name and parent, and then either start an empty tag map, reuse the caller's
 * map or fill it from DriverSupport.FactoryProductSysTag. CloneWithNewParent copies only the box's
 * name, IP and file name into a new box and clones the group under it.
 */
using IxbeVex.EntityProject;
using System.Collections.Concurrent;

namespace IxbeVex
{
    /// <summary>
    /// 系统标记分组
    /// </summary>
    public class MySysTagGroup : MyBaseGroup
    {
        public static MySysTagGroup FactoryProduct(MyObject parent, string name)
        {
            var group = new MySysTagGroup();


            group.Name = name;
            group.MyParent = parent;
            group.TagList = new ConcurrentDictionary<string, MyTag>();
            return group;
        }
        public static MySysTagGroup FactoryProduct(MyObject parent, string name, ConcurrentDictionary<string, MyTag> tagList)
        {
            var group = new MySysTagGroup();


            group.Name = name;
            group.MyParent = parent;
            group.TagList = tagList;
            return group;
        }
        public static MySysTagGroup FactoryProductSysTag(MyObject parent, string name)
        {
            var group = new MySysTagGroup() { Name = name, MyParent = parent };
            // The group is built first, so the tag factory receives it with its name and parent
            // already set.
            group.TagList = DriverSupport.FactoryProductSysTag(group);
            return group;
        }



        public override MyBox? GetBox()
        {
            return this.MyParent as MyBox;

        }
        public override string GetFullName()
        {
            // Just the group's own name, or an empty string when Name is null; no parent path is
            // included.
            return this.Name ?? "";

        }


        /// <summary>
        /// 附带BOX的复制粘贴
        /// </summary>
        public MySysTagGroup CloneWithNewParent()
        {
            // A parent that is not a box gives null here, and the next line then throws.
            var oldBox = (this.GetBox()!);
            var newBox = new MyBox() { Name = oldBox.Name, IP = oldBox.IP, FileName = oldBox.FileName };



            var cloned = (MySysTagGroup)Clone(newBox);



            return cloned;
        }
    }
}
