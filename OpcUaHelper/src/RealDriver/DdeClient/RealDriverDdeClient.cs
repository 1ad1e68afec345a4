/*
 * Reads and writes DDE items for a configured application and topic. BulkInit creates the client,
 * Connect opens the conversation, and BulkReadDevice then requests each tag's item text and parses
 * it into the tag. Write2Device pokes text into one item, and Close disconnects. The read reports
 * success when at least one tag in any group is good.
 */
using Dde;
using IxbeVex;
using HslCommunication;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RealDriverDdeClient;



public class RealDriverDdeClient : RealDriverBase
{
    private DdeClient _ddeClient;
    private MyDeviceDdeClient myDevice;
    /// <summary>
    /// Expects a MyDeviceDdeClient. The client is created here but not connected, so Connect must
    /// be called before any read or write.
    /// </summary>
    public override bool BulkInit(MyDevice device)
    {
        myDevice = device as MyDeviceDdeClient;
        _ddeClient = new DdeClient(myDevice.App, myDevice.Topic);
        return true;
    }
    public override bool Close()
    {
        _ddeClient.Disconnect();
        return true;
    }

    /// <summary>
    /// Returns false after logging when Connect throws. On success it logs the application and
    /// topic.
    /// </summary>
    public override bool Connect()
    {
        try
        {
            _ddeClient.Connect();
            MyLogger.Info($"ConnectServer success {myDevice.App}|{myDevice.Topic}");
        }
        catch (Exception e)
        {
            MyLogger.Error("Connect faield " + e.Message);
            return false;
        }

        return true;
    }
    public override bool BulkReadDevice()
    {
        // A device with no groups, or a null group list, counts as a successful read with nothing
        // to do.
        if (myDevice.GroupList is null)
            return true;
        if (myDevice.GroupList.Values.Count == 0)
            return true;

        foreach (var myGroup in myDevice.GroupList.Values)
        {
            try
            {
                foreach (var tag in myGroup.TagList.Values)
                {
                    // DDE 的数据是文本, 按标签的类型解析
                    string text = _ddeClient.Request(tag.AddrValue);
                    // The tag is marked bad with code -1 when the reply is null or does not parse
                    // as the tag's type. A null reply gives the message "bad ".
                    if (text != null && tag.GetValueContentFromString(text))
                    {
                        tag.SetGood(0, "");
                    }
                    else // 值不对则设置错误
                    {
                        tag.SetError(-1, "bad " + text);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception inside one group marks every tag of that group bad and returns
                // false at once. Later groups are not read and keep their previous status.
                MyLogger.Error("BulkRead Exception " + ex.Message);
                // 组读异常则设置组内所有标签为失败
                foreach (var tag in myGroup.TagList.Values)
                {
                    tag.SetError(-1, "bad");
                }
                // 中断下面逻辑， 不再设置所有标签异常
                return false;
            }
        }

        // 有标签读成功的， 就结束
        foreach (var group in myDevice.GroupList.Values)
        {
            foreach (var tag in group.TagList.Values)
            {
                // A tag counts as read when its error code is 0, the code passed by SetGood. For
                // example, one good tag out of three makes the read succeed, while groups with no
                // tags at all give false.
                if (tag.Value.ErrorCode == 0)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 写一个项: addrValue 是项名, 值以文本写入 (Bool 写 1/0)
    /// </summary>
    public override OperateResult Write2Device(DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, ushort bitMask)
    {
        try
        {
            // Content is read by reflection because the parameter is typed as plain OperateResult.
            // If the runtime object has no Content property, GetProperty returns null, the call
            // throws, and the catch returns a failure.
            object content = newValue.GetType().GetProperty("Content").GetValue(newValue);
            // Bools are sent as "1" or "0". Other values are formatted with the invariant culture,
            // so 1.5 becomes "1.5". addrType, bitEnable and bitMask are not used.
            _ddeClient.Poke(addrValue, content is bool b ? (b ? "1" : "0") : Convert.ToString(content, CultureInfo.InvariantCulture));
            return new OperateResult { IsSuccess = true };
        }
        catch (Exception e)
        {
            MyLogger.Error("Write2Device " + e.Message);
            // The failure result carries the exception message so the caller can report it.
            return new OperateResult(e.Message);
        }
    }
}
