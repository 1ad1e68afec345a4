/*
 * Holds the alert recipients' configuration. A MyUser carries contact details, per-channel
 * switches and do-not-disturb settings. A MyDest ties one user group to message delays, channel
 * switches and runtime send counters. A MyUserGroup holds references to the same MyUser objects
 * that appear in the box's all-users group. The Clone methods copy by reflection, then rebuild
 * dictionaries and relink references under the new parent. A group clone looks users up in the new
 * box, so that box's all-users group must already be filled.
 */
using IxbeVex.Utils;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 用户：联系方式及各通知方式的开关
    /// </summary>
    public class MyUser : MyObject
    {
        [Category("用户参数"), DisplayName("手机号")]
        public string Phone { get; set; } = "";
        [Category("用户参数"), DisplayName("邮箱")]
        public string Email { get; set; } = "";
        [Category("用户参数"), DisplayName("微信OpenID")]
        public string OpenID { get; set; } = "";
        [Category("用户参数"), DisplayName("企业微信账号")]
        public string WeCom { get; set; } = "";
        [Category("用户参数"), DisplayName("机器人WebHook")]
        public string WebHook { get; set; } = "";

        [Category("通知方式"), DisplayName("电话")]
        public bool EnableCall { get; set; }
        [Category("通知方式"), DisplayName("短信")]
        public bool EnableSMS { get; set; }
        [Category("通知方式"), DisplayName("邮件")]
        public bool EnableEmail { get; set; }
        [Category("通知方式"), DisplayName("微信")]
        public bool EnableWeChat { get; set; }
        [Category("通知方式"), DisplayName("企业微信")]
        public bool EnableWeCom { get; set; }
        [Category("通知方式"), DisplayName("机器人")]
        public bool EnableBot { get; set; }
        [Category("通知方式"), DisplayName("语音")]
        public bool EnableSpeech { get; set; }
        [Category("通知方式"), DisplayName("短信平台")]
        public bool EnableSP { get; set; }

        [Category("免打扰"), DisplayName("启用免打扰")]
        public bool NotSendEnable { get; set; }
        /// <summary>
        /// Defaults to 60. It sits next to NotSendEnable, which defaults to false.
        /// </summary>
        [Category("免打扰"), DisplayName("免打扰间隔")]
        public int NotSendIntVal { get; set; } = 60;

        public static MyUser FactoryProduct(MyObject parent, string name)
        {
            return new MyUser { Name = name, MyParent = parent };
        }

        public MyUser Clone(MyObject newParent)
        {
            // The reflective copy carries over every contact field and switch. Only the parent is
            // reset.
            var user = (MyUser)DeepCopy.DeepCopyWithReflect(this);
            user.MyParent = newParent;
            return user;
        }
    }

    /// <summary>
    /// 报警目标：一个用户组、消息延时（秒）及各通知方式的开关；延时计数在运行时使用，不保存
    /// </summary>
    public class MyDest : MyObject
    {
        /// <summary>
        /// The reflective copy would produce a separate group, which is why Clone restores this
        /// reference afterwards.
        /// </summary>
        [Category("目标参数"), DisplayName("用户组")]
        public MyUserGroup UserGroup { get; set; }
        [Category("目标参数"), DisplayName("报警消息延时")]
        public int AlmMsgDelay { get; set; } = 30;
        [Category("目标参数"), DisplayName("恢复消息延时")]
        public int RstMsgDelay { get; set; } = 30;

        /// <summary>
        /// These runtime properties are hidden from the grid, but DeepCopy still copies them. A
        /// cloned destination therefore starts with the source's current counters and sent flags.
        /// </summary>
        [Browsable(false)]
        public long AlmMsgDelayCur { get; set; }
        [Browsable(false)]
        public long RstMsgDelayCur { get; set; }
        [Browsable(false)]
        public long StartSeconds { get; set; }
        [Browsable(false)]
        public bool AlmSended { get; set; }
        [Browsable(false)]
        public bool RstSended { get; set; }

        [Category("通知方式"), DisplayName("电话")]
        public bool EnableCall { get; set; }
        [Category("通知方式"), DisplayName("短信")]
        public bool EnableSMS { get; set; }
        [Category("通知方式"), DisplayName("邮件")]
        public bool EnableEmail { get; set; }
        [Category("通知方式"), DisplayName("微信")]
        public bool EnableWeChat { get; set; }
        [Category("通知方式"), DisplayName("企业微信")]
        public bool EnableWeCom { get; set; }
        [Category("通知方式"), DisplayName("机器人")]
        public bool EnableBot { get; set; }
        [Category("通知方式"), DisplayName("语音")]
        public bool EnableSpeech { get; set; }
        [Category("通知方式"), DisplayName("短信平台")]
        public bool EnableSP { get; set; }

        /// <summary>
        /// Leaves Name unset. Clone is the method that assigns a name to a destination.
        /// </summary>
        public static MyDest FactoryProduct(MyObject parent)
        {
            return new MyDest { MyParent = parent };
        }

        /// <summary>
        /// 用户组是配置里的引用，副本与原目标指向同一个用户组
        /// </summary>
        public MyDest Clone(MyObject newParent, string newName)
        {
            var dest = (MyDest)DeepCopy.DeepCopyWithReflect(this);
            dest.MyParent = newParent;
            dest.Name = newName;
            dest.UserGroup = UserGroup;
            return dest;
        }
    }

    /// <summary>
    /// 用户组基类，用户按名称索引
    /// </summary>
    public class MyUserGroupBase : MyObject
    {
        /// <summary>
        /// UserList has no initializer, so it is null unless FactoryProduct or Clone assigns it.
        /// </summary>
        [Browsable(false)]
        public ConcurrentDictionary<string, MyUser> UserList { get; set; }
    }

    /// <summary>
    /// 用户组：成员与全体用户列表共用同一个 MyUser 对象
    /// </summary>
    public class MyUserGroup : MyUserGroupBase
    {
        public static MyUserGroup FactoryProduct(MyObject parent, string name)
        {
            return new MyUserGroup { Name = name, MyParent = parent, UserList = new ConcurrentDictionary<string, MyUser>() };
        }

        /// <summary>
        /// 成员按名称改指向新盒子的全体用户列表中的用户；找不到时仍用原用户
        /// </summary>
        public MyUserGroup Clone(MyObject newParent)
        {
            var ug = (MyUserGroup)DeepCopy.DeepCopyWithReflect(this);
            ug.MyParent = newParent;
            ug.UserList = new ConcurrentDictionary<string, MyUser>();
            // allUsers is null when newParent is null, has no box, or the box has no all-users
            // group. In that case every member keeps its original MyUser object.
            var allUsers = newParent?.GetBox()?.myAllUserGroup?.UserList;
            foreach (MyUser user in UserList.Values)
            {
                MyUser newUser = null;
                // On a miss, TryGetValue sets newUser to null, which triggers the fallback on the
                // next line. For example, if member A exists in the new box and member B does not,
                // the clone holds the new A and the original B.
                allUsers?.TryGetValue(user.Name, out newUser);
                ug.UserList.TryAdd(user.Name, newUser ?? user);
            }
            return ug;
        }
    }

    /// <summary>
    /// 用户组列表，用户组按名称索引
    /// </summary>
    public class MyUserGroupList : MyObject
    {
        [Browsable(false)]
        public ConcurrentDictionary<string, MyUserGroup> UserGroupList { get; set; } = new ConcurrentDictionary<string, MyUserGroup>();

        public static MyUserGroupList FactoryProduct(MyObject parent, string name)
        {
            return new MyUserGroupList { Name = name, MyParent = parent };
        }

        public MyUserGroupList Clone(MyObject newParent)
        {
            var list = (MyUserGroupList)DeepCopy.DeepCopyWithReflect(this);
            list.MyParent = newParent;
            list.UserGroupList = new ConcurrentDictionary<string, MyUserGroup>();
            foreach (MyUserGroup ug in UserGroupList.Values)
            {
                // The new list is passed as the parent, so each group finds its box through the
                // list's GetBox. That works only when the list's own parent is a MyBox.
                MyUserGroup newUg = ug.Clone(list);
                list.UserGroupList.TryAdd(newUg.Name, newUg);
            }
            return list;
        }

        /// <summary>
        /// Returns null when the list's parent is not a box. MyUserGroup.Clone then skips relinking
        /// entirely.
        /// </summary>
        public override MyBox GetBox()
        {
            return MyParent as MyBox;
        }
    }
}
