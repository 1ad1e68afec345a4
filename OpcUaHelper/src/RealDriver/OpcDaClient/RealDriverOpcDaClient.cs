/*
 * Polls an OPC DA server for one device and reads each group of tags in a single call. BulkInit
 * creates the server object. Connect opens it and turns each group into parallel arrays of item
 * IDs and tag names. BulkReadDevice reads each group's items and stores the values and errors on
 * the matching tags. Write2Device writes one item over the same connection, while the two static
 * methods open their own short-lived connections for browsing.
 */
using OpcDa;
using IxbeVex;
using HslCommunication;
using RealDriver.OpcUaClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RealDriver.OpcDaClient;



public class MyOPCDaGroup
{
    public string[]? ArrayItemIds { get; set; }
    public string[]? ArrayTagName { get; set; }
    public MyGroup? myGroup { get; set; }
}

public class RealDriverOpcDaClient : RealDriverBase
{
    /// <summary>
    /// Created in BulkInit and used by every instance method, so BulkInit must run first.
    /// </summary>
    private OpcDaServer _opcDaServer;
    private MyDeviceOpcDaClient myDevice;
    /// <summary>
    /// 每个组一项, Connect 时建立, BulkReadDevice 按顺序读取
    /// </summary>
    private List<MyOPCDaGroup> myOPCDaGrouplist = new List<MyOPCDaGroup>();
    public override bool BulkInit(MyDevice device)
    {
        // A device of another type gives null here, and the next line throws.
        myDevice = device as MyDeviceOpcDaClient;
        _opcDaServer = new OpcDaServer(myDevice.ProgID);
        return true;
    }
    public override bool Close()
    {
        _opcDaServer.Disconnect();
        return true;
    }

    public override bool Connect()
    {
        try
        {
            // The group list is cleared only after the connect succeeds; when the connect throws,
            // the previous list is kept.
            _opcDaServer.Connect(myDevice.Node);
            myOPCDaGrouplist.Clear();
            // With no groups the list stays empty, and BulkReadDevice then returns true without
            // reading.
            if (myDevice.GroupList is null)
                return true;

            foreach (var group in myDevice.GroupList.Values)
            {
                MyOPCDaGroup myOpcDaGroup = new MyOPCDaGroup();
                // 项名和标签名同序加入, 两个数组的下标 i 指同一个标签
                var tags = group.TagList.Values.ToArray();
                myOpcDaGroup.myGroup = group;
                myOpcDaGroup.ArrayItemIds = tags.Select(tag => tag.AddrValue).ToArray();
                myOpcDaGroup.ArrayTagName = tags.Select(tag => tag.Name).ToArray();
                myOPCDaGrouplist.Add(myOpcDaGroup);
            }
            MyLogger.Info($"ConnectServer success {myDevice.Node} {myDevice.ProgID}");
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
        if (myDevice.GroupList is null)
            return true;
        if (myDevice.GroupList.Values.Count == 0)
            return true;

        foreach (var myOPCDaGroup in myOPCDaGrouplist)
        {
            try
            {
                MyGroup myGroup = myOPCDaGroup.myGroup;
                // 结果与 ArrayItemIds 同序
                OpcDaItemValue[] readvalues = _opcDaServer.Read(myOPCDaGroup.ArrayItemIds);

                for (int i = 0; i < readvalues.Length; i++)
                {
                    var value = readvalues[i];
                    // Tags are looked up by name, so a tag removed from the group since Connect is
                    // skipped.
                    if (myGroup.TagList.TryGetValue(myOPCDaGroup.ArrayTagName[i], out var tag))
                    {
                        // 标签类型取自读到的值, 类型改变时先重建值对象
                        var type = RealDriverOpcUaClient.DataTypeOfValue(value.Value, tag.DataType);
                        if (tag.DataType != type)
                        {
                            tag.DataType = type;
                            // The value object is rebuilt before the value is set, so the value
                            // lands in an object of the new type.
                            tag.Value = tag.NewValue();
                        }

                        if (value.Good)
                        {
                            tag.SetValueFromBare(value.Value);
                        }
                        else // 值不对则设置错误
                        {
                            tag.SetError(-1, value.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failing group ends the poll: its tags are marked bad and later groups
                // are not read.
                MyLogger.Error("BulkRead Exception " + ex.Message);
                // 组读异常则设置组内所有标签为失败
                foreach (var tag in myOPCDaGroup.myGroup.TagList.Values)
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
                // One good tag is enough for the poll to succeed; for example, one good tag out of
                // ten across two groups returns true.
                if (tag.Value.ErrorCode == 0)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 写一个项: addrValue 是项名, 值按项的类型写入
    /// </summary>
    public override OperateResult Write2Device(DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, ushort bitMask)
    {
        try
        {
            // Content is read by reflection, so any typed OperateResult works; a result without a
            // Content property throws here, and the error message is returned.
            _opcDaServer.Write(addrValue, newValue.GetType().GetProperty("Content").GetValue(newValue));
            return new OperateResult { IsSuccess = true };
        }
        catch (Exception e)
        {
            MyLogger.Error("Write2Device " + e.Message);
            return new OperateResult(e.Message);
        }
    }

    /// <summary>
    /// 浏览 host 上 progId 服务器的所有项 (名称, 类型, 当前值), 失败返回 null
    /// </summary>
    public static List<PSBrowseItem> BrowseItem(string host, string progId)
    {
        // This is a separate server object, so browsing does not touch the polling connection.
        OpcDaServer server = new OpcDaServer(progId);
        try
        {
            server.Connect(host);
            var list = new List<PSBrowseItem>();
            // All items found by Browse are read in one call to get their current values.
            foreach (var item in server.Read(server.Browse()))
            {
                // DataType is the .NET type name of the value, and both fields are null when the
                // value is null.
                list.Add(new PSBrowseItem { Name = item.ItemId, DataType = item.Value?.GetType().Name, value = item.Value?.ToString() });
            }
            return list;
        }
        catch (Exception e)
        {
            MyLogger.Error("BrowseItem " + e.Message);
            return null;
        }
        finally
        {
            // This runs on failure too, including when Connect itself threw.
            server.Disconnect();
        }
    }

    /// <summary>
    /// 列出 node 上的 OPC DA 服务器 (ProgID), 失败返回 null
    /// </summary>
    public static List<string> BrowserOpcDaServer(string node)
    {
        try
        {
            return OpcDaServer.GetServers(node).ToList();
        }
        catch (Exception e)
        {
            MyLogger.Error("BrowserOpcDaServer " + e.Message);
            return null;
        }
    }
}
