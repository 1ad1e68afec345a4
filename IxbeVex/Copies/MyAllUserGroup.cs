/*
 * Holds the box-wide group of all users, with the box as its parent. FactoryProduct starts it
 * enabled with an empty concurrent map of users keyed by name. Clone rebuilds that map with
 * per-user clones parented to the copy.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Remoting.Messaging;
using System.Collections.Concurrent;
using IxbeVex.Utils;
using Newtonsoft.Json.Linq;

namespace IxbeVex
{
    /// <summary>
    /// 所有人员 组
    /// </summary>
    public class MyAllUserGroup : MyUserGroupBase
    {
        public static MyAllUserGroup FactoryProduct(MyObject parent, string name)
        {
            MyAllUserGroup newnode = new MyAllUserGroup();

            newnode.Name = name;
            newnode.MyParent = parent;

            newnode.UserList = new ConcurrentDictionary<string, MyUser>();

            newnode.Enable = true;

            return newnode;
        }

        public MyAllUserGroup Clone(MyObject newParent)
        {
            MyAllUserGroup newTag = (MyAllUserGroup)DeepCopy.DeepCopyWithReflect(this);
            newTag.MyParent = newParent;

            newTag.UserList = new ConcurrentDictionary<string, MyUser>();
            foreach (var ch in this.UserList.Values)
            {
                MyUser t = ch.Clone(newTag);

                // TryAdd keeps the first user with a given name and skips later duplicates.
                newTag.UserList.TryAdd(t.Name, t);
            }

            return newTag;
        }

        public override MyBox GetBox()
        {
            // Null when the parent is not a MyBox.
            return MyParent as MyBox;
        }
    }
}
