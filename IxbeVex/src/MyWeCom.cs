/*
 * Sends alarm notifications through WeCom using the Notify.WeCom library. The instance methods
 * turn a MyMsgMsg into a plain text or text-card message for the user in item.Dst, stamp SendTime,
 * and return the library's CommonResult. The static do_SendNews and do_SendNews2 send fixed mpnews
 * messages to one hard-coded user; the second first uploads an image and uses the ID it gets back
 * as the article thumbnail.
 */
using Notify.WeCom.Service;
using Notify.WeCom.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex;

public class MyWeCom : MyNotify
{
    public enum ENUM_STATUS_WECOM
    {
        UNKNOWN = 0,
        CHECK_AUTH,
        CHECK_AUTH_FAILED,
        READY,
        SEND_KFMSG,
        GET_TOKEN,
        STOP
    }
    /// <summary>
    /// Set to this in the constructor and hidden from the property grid.
    /// </summary>
    [Browsable(false)]
    public MyWeCom Instance { get; set; }
    [Category("通知参数"), DisplayName("MsgFormat")]
    public int iMsgFormat { get; set; }

    [Category("通知参数"), DisplayName("CorpID")]
    public string sCorpID { get; set; } = "<WECOM_CORP_ID>";
    [Category("通知参数"), DisplayName("Secret")]
    public string sSecret { get; set; } = "<WECOM_SECRET>";
    [Category("通知参数"), DisplayName("AgentID")]
    public string sAgentID { get; set; } = "<WECOM_AGENT_ID>";
    [Category("通知参数"), DisplayName("Title")]
    public string sTitle { get; set; } = "Alarm Notification";
    public MyWeCom()
    {
        base.Comment = "企业微信";
        Instance = this;
        NotifyType = NotifyType.WeCom;
        base.Name = NotifyType.ToString();
    }
    ~MyWeCom()
    {

    }
    /// <summary>
    /// 发送一段普通文本
    /// </summary>
    /// <param name="item">消息，Dst为发送目标用户ID，Content为消息正文</param>
    public CommonResult do_SendTextMessage(MyMsgMsg item)
    {
        item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // toparty and totag are empty, so touser is the only recipient.
        CorpTextMessage textMessage = new CorpTextMessage
        {
            touser = item.Dst, // 企业微信的 User ID
            toparty = "",
            totag = "",
            text = new Text
            {
                content = item.Content
            },
            safe = 0
        };
        // The cast reaches SendMessage through the ICropMessage interface; a new service object is
        // created for each call.
        return ((ICropMessage)new Notify.WeCom.Service.CropMessage()).SendMessage(textMessage);
    }


    /// <summary>
    /// 卡片消息[机器人有权限才发送成功]
    /// </summary>
    /// <returns></returns>
    public CommonResult do_SendCardMessage(MyMsgMsg item)
    {
        item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // {0} is the content wrapped in a highlight div, {1} the system name, {2} the alarm time
        // and {3} the alarm count.
        string content = "<div class=\"highlight\">{0}</div>\r\n系统名称:{1}\r\n报警时间:{2}\r\n报警次数:{3}";

        // The system name is always "group1" and the count always 1, so Content "Pump stop" with
        // AlmTime t gives a highlighted "Pump stop", then group1, t and 1 on separate lines.
        content = string.Format(content, item.Content, "group1", item.AlmTime, 1);
        CorpTextCardMessage textCardMessage = new CorpTextCardMessage()
        {
            touser = item.Dst, // 企业微信的 User ID
            toparty = "",
            totag = "",
            textcard = new TextCard()
            {
                title = sTitle,
                description = content,
                url = " ", // 点击跳转URL, 
                btntxt = " "
            },
            safe = 0
        };

        return ((ICropMessage)new Notify.WeCom.Service.CropMessage()).SendMessage(textCardMessage);
    }
    /// <summary>
    /// 图文消息
    /// </summary>
    public static void
        do_SendNews()
    {
        // Refers to existing material by media_id instead of carrying article bodies.
        CorpMpnewsMessage _message = new CorpMpnewsMessage()
        {
            //发送给租户成员
            touser = "user-0001",  //多个用|分割
            toparty = "",
            totag = "",
            mpnews = new MpNews()
            {
                media_id = "<WECOM_MEDIA_ID>"
            },
            safe = 1
        };

        //发送图文消息
        ((ICropMessage)new Notify.WeCom.Service.CropMessage()).SendMessage(_message);
    }

    /// <summary>
    /// 图文消息
    /// </summary>
    public static void
        do_SendNews2()
    {
        CropMaterial _materialService = new CropMaterial();
        // Starts empty and is filled through the ref argument of Add with the ID of the uploaded
        // image.
        string media_id = "";

        ((ICropMaterial)_materialService).Add("image", @"E:/E/image/Nature/img2.jpg", ref media_id);  // 固定方法,不要修改地方        永久

        List<MpNewsArticle> listArticle = new List<MpNewsArticle>();
        listArticle.Add(new MpNewsArticle
        {
            title = "发现大自然的魅力",
            thumb_media_id = media_id,
            author = "Sample Author",
            content_source_url = "",
            content = "发现大自然的魅力</br>这是一颗美丽的多肉植物",
            digest = "这是一颗美丽的多肉植物",

            show_cover_pic = "1",
        });
        // Carries the article list instead of a media_id.
        var _message = new CorpMpnewsMessage()
        {
            //发送给租户成员
            touser = "user-0001",  //多个用|分割
            toparty = "",
            totag = "",
            mpnews = new MpNews()
            {
                articles = listArticle
            },
            safe = 1
        };

        //发送图文消息
        ((ICropMessage)new Notify.WeCom.Service.CropMessage()).SendMessage(_message);

    }
}
