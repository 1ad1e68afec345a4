/*
 * Speech channel that reads a message's Content aloud on the local audio output with
 * System.Speech; Dst is not used.
 */
using System.ComponentModel;
using System.Speech.Synthesis;

namespace IxbeVex
{
    public class MySpeech : MyNotify
    {
        [Browsable(false)]
        public MySpeech Instance { get; set; }

        public MySpeech()
        {
            Comment = "语音播报";
            Instance = this;
            NotifyType = NotifyType.Speech;
            Name = NotifyType.ToString();
            InitService();
        }
        ~MySpeech()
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
        /// Speak is synchronous, so the caller waits while the whole text plays; a new synthesizer
        /// is created and disposed for each message.
        /// </summary>
        public bool do_SendMessage(MyMsgMsg item)
        {
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {  
                using (SpeechSynthesizer synthesizer = new SpeechSynthesizer())
                {
                    // Volume is at its maximum and Rate at the neutral midpoint.
                    synthesizer.Volume = 100;  // 设置音量（范围0-100）
                    synthesizer.Rate = 0;      // 设置语速（范围-10到10）
                    var textToSpeak = item.Content;     // 要播放的文本
                   
                    synthesizer.Speak(textToSpeak);
                    MyLogger.Info("语音播放完成");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from creating the synthesizer or speaking is logged, stored in
                // ErrorMessage and reported as false.
                MyLogger.Error(ex.Message);
                item.ErrorMessage= ex.Message;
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
