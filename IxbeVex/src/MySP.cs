/*
 * Settings for an SMS platform channel: brand, endpoint, access key pair, sign name, template code
 * and template parameters, all in the notification parameter group. do_SendMessage hands these
 * settings and the message's Dst to AlibabaCloudSP.SendMsg and turns any exception into a false
 * result, with the error text stored on the message.
 */
using System.ComponentModel;

namespace IxbeVex
{
    public class MySP : MyNotify
    {
        [Browsable(false)]
        public MySP Instance { get; set; }
        [DisplayName("平台商")]
        [Category("通知参数")]
        public string Brand { get; set; } = "Aliyun";
        [DisplayName("Endpoint")]
        [Category("通知参数")]
        public string Endpoint { get; set; } = "dysmsapi.aliyuncs.com";
        [DisplayName("AccessKeyId")]
        [Category("通知参数")]
        public string AccessKeyId { get; set; } = "YOUR_ACCESS_KEY_ID";
        [DisplayName("AccessKeySecret")]
        [Category("通知参数")]
        public string AccessKeySecret { get; set; } = "YOUR_ACCESS_KEY_SECRET";
        [DisplayName("SignName")]
        [Category("通知参数")]
        public string SignName { get; set; } = "示例短信";
        [DisplayName("TemplateCode")]
        [Category("通知参数")]
        public string TemplateCode { get; set; } = "YOUR_TEMPLATE_CODE";
        /// <summary>
        /// A JSON object string passed unchanged to the SMS API; its keys must match the template's
        /// placeholders.
        /// </summary>
        [DisplayName("TemplateParam")]
        [Category("通知参数")]
        public string TemplateParam { get; set; } = "{\"code\":\"1234\",\"name\":\"1234\",\"PV\":\"1234\",\"SV\":\"1234\"}";

        public MySP() 
        {
            Comment = "短信平台";
            Instance = this;
            NotifyType = NotifyType.SP;
            // The default name is "SP".
            Name = NotifyType.ToString();
            InitService();
        }
        ~MySP()
        {
        }
        #region 子对象定义



        #endregion
        #region 描述状态及属性定义


        #endregion

        #region 方法实现
        public void InitService()
        {

        }

        /// <summary>
        /// Only Dst is taken from the message; the sent text is built from TemplateParam, so
        /// item.Content does not reach the SMS.
        /// </summary>
        public bool do_SendMessage(MyMsgMsg item)
        {
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                AlibabaCloudSP.SendMsg(this, item.Dst);
                return true;
            }
            catch (Exception ex)
            {
                // SendMsg rethrows its failures, and this catch converts them into false plus
                // ErrorMessage.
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
