/*
 * A user group created enabled with an empty concurrent user dictionary; Clone deep-copies it and
 * refills that dictionary with each user cloned under the copy, and GetBox yields the parent only
 * when it is a MyBox.
 */
namespace IxbeVex
{
    /// <summary>
    /// 全体用户组
    /// </summary>
    public class MyAllUserGroup : MyUserGroupBase
    {
        public static MyAllUserGroup FactoryProduct(MyObject parent, string name)
        {
            return new MyAllUserGroup() { Name = name, MyParent = parent, UserList = new System.Collections.Concurrent.ConcurrentDictionary<string, MyUser>() ,Enable=true};
        }
        public MyAllUserGroup Clone(MyObject newParent)
        {
            var lg = (MyAllUserGroup)IxbeVex.Utils.DeepCopy.DeepCopyWithReflect(this);
            lg.MyParent = newParent;
            lg.UserList = new System.Collections.Concurrent.ConcurrentDictionary<string, MyUser>();
            foreach (var item in UserList.Values)
            {
                MyUser user = item.Clone(lg);
                // TryAdd drops a user whose cloned Name is already a key.
                lg.UserList.TryAdd(user.Name, user);
            }

            return lg;
        }
        public override MyBox GetBox()
        {
            return this.MyParent as MyBox;
        }
    }
}
