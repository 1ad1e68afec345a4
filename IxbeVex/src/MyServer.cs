/*
 * Models the forwarding configuration as a tree. A MyServerList holds services by name, each
 * MyServerBase holds groups keyed by tag-group full name, and each MyServerGroup holds MyServerTag
 * entries keyed by tag full name. Each entry links one MyTag to an address area and address.
 * FactoryProduct methods build nodes with their parent set. MyServerList.Clone rebuilds the whole
 * tree under a new parent and relinks each entry to the new box's tag. RealServerBase supplies a
 * driver base whose virtual methods succeed or report "not supported" until overridden.
 */
using HslCommunication;
using IxbeVex.Utils;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 转发服务列表，服务按名称索引
    /// </summary>
    public class MyServerList : MyObject
    {
        [Browsable(false)]
        public ConcurrentDictionary<string, MyServerBase> ServerList { get; set; } = new ConcurrentDictionary<string, MyServerBase>();

        public static MyServerList FactoryProduct(MyObject parent, string name)
        {
            return new MyServerList { Name = name, MyParent = parent };
        }

        /// <summary>
        /// 服务、组和转发点逐个复制；转发点按保存时的全名改指向新盒子里的同名点位，找不到时仍指向原点位
        /// </summary>
        public MyServerList Clone(MyObject newParent)
        {
            // ServerList is reassigned explicitly so the loop below fills a fresh dictionary,
            // whatever the reflective copy left in that property.
            var list = (MyServerList)DeepCopy.DeepCopyWithReflect(this);
            list.MyParent = newParent;
            list.ServerList = new ConcurrentDictionary<string, MyServerBase>();
            foreach (MyServerBase server in ServerList.Values)
            {
                // The copy keeps the runtime subclass (MyServerModbus or MyMQTTClient) and its
                // settings. stateMachine is a field, not a property, so it is not copied and
                // starts as null in the clone.
                var newServer = (MyServerBase)DeepCopy.DeepCopyWithReflect(server);
                newServer.MyParent = list;
                newServer.ServerGroupList = new ConcurrentDictionary<string, MyServerGroup>();
                foreach (MyServerGroup group in server.ServerGroupList.Values)
                {
                    // Groups are rebuilt through FactoryProduct instead of being copied, so only
                    // the source group's name carries over.
                    MyServerGroup newGroup = MyServerGroup.FactoryProduct(newServer, group.Name);
                    foreach (var item in group.ServerTagList)
                    {
                        // Whatever the reflective copy makes of myTag is discarded, because the
                        // next line reassigns it.
                        var newTag = (MyServerTag)DeepCopy.DeepCopyWithReflect(item.Value);
                        newTag.MyParent = newGroup;
                        // The lookup uses the dictionary key, which is the tag's full name. When
                        // newParent is not a MyBox, the cast passes null to the lookup.
                        newTag.myTag = MyTag.GetOneTagByFullNameWithoutBox(newParent as MyBox, item.Key) ?? item.Value.myTag;
                        // TryAdd returns false on a duplicate key, and the later entry is then
                        // silently dropped. The same applies to the two TryAdd calls below.
                        newGroup.ServerTagList.TryAdd(item.Key, newTag);
                    }
                    newServer.ServerGroupList.TryAdd(newGroup.Name, newGroup);
                }
                // The service is filed under its Name rather than its source key, so the two would
                // diverge if they ever differed.
                list.ServerList.TryAdd(newServer.Name, newServer);
            }
            return list;
        }

        /// <summary>
        /// A service list sits directly under a box. Any other parent gives null.
        /// </summary>
        public override MyBox GetBox()
        {
            return MyParent as MyBox;
        }
    }

    /// <summary>
    /// 转发服务基类
    /// </summary>
    public class MyServerBase : MyObject
    {
        /// <summary>
        /// This is a public field, so DeepCopy never copies it and Browsable has no effect on
        /// persisting it.
        /// </summary>
        [Browsable(false)]
        public object stateMachine;

        [Category("服务参数"), DisplayName("服务类型")]
        public ServerType ServerType { get; set; }

        [Category("服务参数"), DisplayName("只读")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// 键为点位组全名，如 "D.C.Dev.G" 或 "SysTagGroup"
        /// </summary>
        [Browsable(false)]
        public ConcurrentDictionary<string, MyServerGroup> ServerGroupList { get; set; }

        /// <summary>
        /// Builds the subclass that matches serverType and sets its name, parent, type and an empty
        /// group dictionary. The default branch logs and returns null; with only two members it is
        /// reached only by an out-of-range integer cast. Callers must check the result for null.
        /// </summary>
        public static MyServerBase FactoryProduct(ServerType serverType, MyObject parent, string name)
        {
            MyServerBase server = null;
            switch (serverType)
            {
                case ServerType.ModbusTcpServer:
                    server = new MyServerModbus();
                    break;
                case ServerType.MQTTClient:
                    server = new MyMQTTClient();
                    break;
                default:
                    MyLogger.Error($"not found server: {serverType},so not FactoryProduct ");
                    return null;
            }
            server.Name = name;
            server.MyParent = parent;
            server.ServerType = serverType;
            // ServerGroupList has no initializer, unlike ServerList and ServerTagList. A
            // MyServerBase created without this factory therefore starts with it null.
            server.ServerGroupList = new ConcurrentDictionary<string, MyServerGroup>();
            return server;
        }

        public override MyBox GetBox()
        {
            // Returns null when the service has no parent. Otherwise it delegates upward, normally
            // through MyServerList.GetBox.
            return MyParent?.GetBox();
        }
    }

    /// <summary>
    /// Modbus TCP 转发服务
    /// </summary>
    public class MyServerModbus : MyServerBase
    {
        [Category("服务参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("服务参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("服务参数"), DisplayName("站号")]
        public byte Station { get; set; } = 1;
        [Category("服务参数"), DisplayName("字节顺序")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.ABCD;
        [Category("服务参数"), DisplayName("地址从0开始")]
        public bool AddressStartWithZero { get; set; } = false;
    }

    /// <summary>
    /// MQTT 客户端转发服务；Instance 在这里是实例名文字
    /// </summary>
    public class MyMQTTClient : MyServerBase
    {
        [Category("服务参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("服务参数"), DisplayName("端口")]
        public int Port { get; set; } = 1883;
        [Category("服务参数"), DisplayName("用户名")]
        public string UserName { get; set; } = "";
        [Category("服务参数"), DisplayName("密码")]
        public string Passwrord { get; set; } = "";
        [Category("服务参数"), DisplayName("主题")]
        public string Topic { get; set; } = "";
        [Category("服务参数"), DisplayName("实例")]
        public string Instance { get; set; } = "";
        [Category("服务参数"), DisplayName("发布间隔")]
        public int IntVal { get; set; } = 5;
    }

    /// <summary>
    /// 转发组，名称为点位组全名，转发点按点位全名索引
    /// </summary>
    public class MyServerGroup : MyObject
    {
        [Browsable(false)]
        public ConcurrentDictionary<string, MyServerTag> ServerTagList { get; set; } = new ConcurrentDictionary<string, MyServerTag>();

        public static MyServerGroup FactoryProduct(MyObject parent, string name)
        {
            return new MyServerGroup { Name = name, MyParent = parent };
        }
    }

    /// <summary>
    /// 转发点：把一个点位映射到服务地址。ServerAddrType 为区域 "0" 线圈、"1" 离散输入、"3" 输入寄存器、"4" 保持寄存器
    /// </summary>
    public class MyServerTag : MyObject
    {
        /// <summary>
        /// Refers to a point owned by the box's device tree, not by this entry. MyServerList.Clone
        /// relinks it by full name.
        /// </summary>
        [Browsable(false)]
        public MyTag myTag { get; set; }
        [Category("转发参数"), DisplayName("地址区域")]
        public string ServerAddrType { get; set; } = "4";
        [Category("转发参数"), DisplayName("地址")]
        public string ServerAddrValue { get; set; } = "";
        [Category("转发参数"), DisplayName("只读")]
        public bool ReadOnly { get; set; }

        public static MyServerTag FactoryProduct(MyObject parent, string name)
        {
            return new MyServerTag { Name = name, MyParent = parent };
        }
    }

    /// <summary>
    /// 转发服务驱动基类
    /// </summary>
    public class RealServerBase
    {
        /// <summary>
        /// The base ignores the server and both write callbacks and reports success. OnWrite_4X
        /// receives raw bytes for register writes, and OnWrite_0X receives a bool for coil writes.
        /// </summary>
        public virtual bool BulkInit(MyServerBase server, Action<MonitorWriteAddress, byte[]> OnWrite_4X, Action<MonitorWriteAddress, bool> OnWrite_0X)
        {
            return true;
        }

        public virtual bool Start()
        {
            return true;
        }

        public virtual bool Close()
        {
            return true;
        }

        /// <summary>
        /// Ignores addrType and returns the value's text. For example, ("4", 100) gives "100", and
        /// a null addrValue gives null.
        /// </summary>
        public virtual string BuildPLCAddress<T>(string addrType, T addrValue)
        {
            return addrValue?.ToString();
        }

        /// <summary>
        /// Always fails with the library's "not supported" message. Only overriding subclasses can
        /// forward writes.
        /// </summary>
        public virtual OperateResult Write2Server(DataType writeDataType, OperateResult newValue, string addrType, string addrValue)
        {
            return new OperateResult(StringResources.Language.NotSupportedFunction);
        }
    }
}
