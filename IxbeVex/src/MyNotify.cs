/*
 * Base for notification channels, holding the channel type, a concurrent dictionary of messages by
 * key and the number of retries after a failure. FactoryProduct picks the concrete channel from a
 * NotifyType, then sets its name, parent and an empty message dictionary. GetBox walks two parents
 * up, matching a notifier that sits in a MyNotifyList which sits in a MyBox.
 */
using System.Collections.Concurrent;
using log4net.Plugin;
using IxbeVex.Utils;

namespace IxbeVex
{
    public class MyNotify : MyObject
    {
        #region 子对象定义
        [System.ComponentModel.Browsable(false)]
        public ConcurrentDictionary<string, MyMsgMsg> MsgList { get; set; }
        public NotifyType NotifyType;

        #endregion
        #region 描述状态及属性定义
        [System.ComponentModel.DisplayName("失败后重试次数")]
        [System.ComponentModel.Category("通知参数")]
        public int ReTryTimes { get; set; } = 2;


        public virtual MyBox GetBox()
        {
            // Returns null when the grandparent is not a MyBox and throws if MyParent is null.
            return MyParent.MyParent as MyBox;
        }

        #endregion
        #region 边界

        public MyNotify Clone(MyObject newParent)
        {
            // The reflection copy is reparented afterwards, so the copy ends up attached to
            // newParent.
            var deep = (MyNotify)DeepCopy.DeepCopyWithReflect(this);
            deep.MyParent = newParent;
            return deep;
        }

        #endregion
        #region 方法实现
        /// <summary>
        /// An unknown type is logged and null is returned, so callers must check the result. The
        /// name argument replaces the type name set by the constructor.
        /// </summary>
        public static MyNotify FactoryProduct(NotifyType notifyType, MyObject parent, string name)
        {
            MyNotify myModem = null;
            switch (notifyType)
            {
                case NotifyType.Modem:
                    myModem = new MyModem();
                    break;
                case NotifyType.Email:
                    myModem = new MyEmail();
                    break;
                case NotifyType.Wechat:
                    myModem = new MyWeChat();
                    break;
                case NotifyType.WeCom:
                    myModem = new MyWeCom();
                    break;
                case NotifyType.SP:
                    myModem = new MySP();
                    break;
                case NotifyType.Bot:
                    myModem = new MyBot();
                    break;
                case NotifyType.Speech:
                    myModem = new MySpeech();
                    break;
                default:
                    MyLogger.Error($"not found notify: {notifyType},so not FactoryProduct ");
                    return null;
            }
            myModem.Name = name;
            myModem.MyParent = parent;
            myModem.MsgList = new ConcurrentDictionary<string, MyMsgMsg>();
            return myModem;
        }

        #endregion
        #region 事件


        #endregion



    }

}
