/*
 * Email notifier that sends each MyMsgMsg as a plain-text mail from the configured sender account
 * to the message's Dst address, using SMTP with SSL. Its settings are editable properties grouped
 * for a property grid. The constructor stamps the notifier type and default name, and
 * FactoryProduct attaches a parent and an empty message dictionary. do_SendMessage reports success
 * as a bool and leaves any failure text in the message's ErrorMessage.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Net;
using System.Net.Mail;

namespace IxbeVex
{
    public class MyEmail : MyNotify
    {
        /// <summary>
        /// Refers back to the object itself and is hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        public MyEmail Instance { get; set; }
        [DisplayName("smtp服务器")]
        [Category("通知参数")]
        public string Host { get; set; } = "smtp.163.com";
        [DisplayName("端口")]
        [Category("通知参数")]
        public int Port { get; set; } = 25;
        [DisplayName("用户名")]
        [Category("通知参数")]
        public string UserName { get; set; } = "PE_P";
        [DisplayName("用户邮箱")]
        [Category("通知参数")]
        public string UserEmail { get; set; } = "alarm@mail.example";
        [DisplayName("密码")]
        [Category("通知参数")]
        public string UserPassword { get; set; } = "YOUR_PASSWORD";
        [DisplayName("主题")]
        [Category("通知参数")]
        public string Subject { get; set; } = "PE2";

        /// <summary>
        /// Name becomes the enum text "Email"; factories overwrite it afterwards.
        /// </summary>
        public MyEmail()
        {
            Comment = "邮件";
            Instance = this;
            InitService();
            NotifyType = NotifyType.Email;
            Name = NotifyType.ToString();
        }
        ~MyEmail()
        {
        }
        #region 子对象定义

        public static MyEmail FactoryProduct(MyObject parent, string name)
        {
            // The object initializer runs after the constructor, so the given name replaces the
            // default "Email".
            return new MyEmail { Name = name, MyParent = parent ,MsgList = new ConcurrentDictionary<string, MyMsgMsg>()};
        }

        #endregion
        #region 描述状态及属性定义



        #endregion

        #region 方法实现
        public void InitService(){
        }
        /// <summary>
        /// The send time is stamped before the attempt, so failed messages carry it too. A null,
        /// empty or malformed Dst makes MailAddress throw, which ends in the catch and returns
        /// false.
        /// </summary>
        public bool do_SendMessage(MyMsgMsg item)
        {
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                MailAddress fromAddress = new MailAddress(UserEmail, UserName);
                MailAddress toAddress = new MailAddress(item.Dst);
                MailMessage message = new MailMessage(fromAddress, toAddress);

                message.Subject =  Subject;
                message.Body = item.Content;
                message.IsBodyHtml = false;
                //host为smtp
                using (SmtpClient smtpclient = new SmtpClient(Host, Port))
                {
                    // The login is UserEmail, not UserName; UserName only serves as the sender
                    // display name.
                    smtpclient.Credentials = new NetworkCredential(UserEmail, UserPassword);
                    // SSL is enabled regardless of which Port is configured.
                    smtpclient.EnableSsl = true;  // 如果邮箱服务器要求SSL连接
                    // Send blocks until the server accepts the mail or an exception is thrown.
                    smtpclient.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and stored on the message instead of propagating.
                MyLogger.Error(ex.Message);
                item.ErrorMessage = ex.Message;
                return false;
            }
           
        }


        #endregion

        #region 事件
        /// <summary>
        /// 企业微信返回值枚举
        /// </summary>
        public enum ENUM_STATUS_WECHAT
        {
            UNKNOWN = 0,
            CHECK_AUTH = 1,//校验授权
            CHECK_AUTH_FAILED = 2,//校验授权失败 
            READY = 3,//准备好
            SEND_KFMSG = 4,//发送消息
            GET_TOKEN = 5,//获取token
            STOP = 6,//停止
        }

        #endregion


    }
}
