/*
 * Reads and writes tags of a configured device on an OPC UA server and offers static browse,
 * discovery and read helpers for setup screens. BulkInit keeps the device and creates the client
 * helper, Connect connects and turns each tag group into paired arrays of node ids and tag names,
 * and BulkReadDevice reads each group in one call and copies the values or status codes into the
 * tags by position. Calls must run in the order BulkInit, Connect, BulkReadDevice, because each
 * step uses state the one before it set up. The static helpers each open, use and disconnect their
 * own connection. A separate test class times repeated reads against a fixed endpoint.
 */
using Opc.Ua;
using Opc.Ua.Client;
using OpcUaHelper;
using IxbeVex;
using HslCommunication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static Opc.Ua.LocalizedText;

namespace RealDriver.OpcUaClient;



/// <summary>
/// Holds two arrays built together in Connect, so ArrayNodeIds[i] and ArrayTagName[i] always belong
/// to the same tag; BulkReadDevice relies on this pairing to match each read result to its tag.
/// </summary>
public class MyOPCUaGroup 
{
    public NodeId[]? ArrayNodeIds { get; set; }
    public string[]? ArrayTagName { get; set; }
    public MyGroup? myGroup { get; set; }  
}

public class RealDriverOpcUaClient : RealDriverBase
{
    /// <summary>
    /// Created in BulkInit; every instance method uses it, so BulkInit must run before any of them.
    /// </summary>
    private OpcUaClientHelper _opcUaClient;
    /// <summary>
    /// Comes from an `as` cast, so it is null when the device is another type; Connect then throws
    /// inside its try block and returns false.
    /// </summary>
    private MyDeviceOpcUaClient myDevice;
    private List<MyOPCUaGroup> myOPCUaGrouplist = new List<MyOPCUaGroup>();
    public override bool BulkInit(MyDevice device)
    {
        myDevice = device as MyDeviceOpcUaClient;
        _opcUaClient = new OpcUaClientHelper();
        return true;
    }
    public override bool Close()
    {
        _opcUaClient.Disconnect();
        return true;
    }

    public override bool Connect()
    {
        try
        {
            // Blocks for at most 3000 ms. A connect that is not done by then, or a faulted one
            // that rethrows here, makes Connect return false.
            if (!_opcUaClient.ConnectServer(myDevice.Uri).Wait(3000))
                return false;
            // The list is cleared only after the connection succeeds, so a reconnect does not add
            // the groups twice; a timed-out connect leaves the old list in place.
            myOPCUaGrouplist.Clear();
            // A device with no groups still counts as connected, and reads then have nothing to
            // do.
            if (myDevice.GroupList is null)
                return true;

            foreach (var group in myDevice.GroupList.Values)
            {
                MyOPCUaGroup myOpcUaGroup = new MyOPCUaGroup();
                List<NodeId> nodeIdList = new List<NodeId>();
                List<string> TagNameList = new List<string>();
                foreach (var tag in group.TagList.Values)
                {
                    // The tag's AddrValue becomes the node id; any exception in this loop goes to
                    // the catch block, and Connect returns false even though the session is open.
                    nodeIdList.Add(new NodeId(tag.AddrValue));
                    TagNameList.Add(tag.Name);
                }
                myOpcUaGroup.myGroup = group;
                myOpcUaGroup.ArrayNodeIds = nodeIdList.ToArray();
                myOpcUaGroup.ArrayTagName = TagNameList.ToArray();
                myOPCUaGrouplist.Add(myOpcUaGroup);
            }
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
        // No groups, or an empty group map, counts as a successful read.
        if (myDevice.GroupList is null)
            return true;
        if (myDevice.GroupList.Values.Count == 0)
            return true;

        foreach (var myOPCUaGroup in myOPCUaGrouplist)
        {
            try
            {
                MyGroup myGroup = myOPCUaGroup.myGroup;
                NodeId[] arrayNodeIds = myOPCUaGroup.ArrayNodeIds;
                string[] arrayTagName = myOPCUaGroup.ArrayTagName;

                // One server round trip per group; the results are taken to be in the same order
                // as arrayNodeIds.
                List<DataValue> readvalues = _opcUaClient.ReadNodes(arrayNodeIds);

                for (int i = 0; i < readvalues.Count; i++)
                {
                    var Tagname = arrayTagName![i].ToString();
                    var nodeid = arrayNodeIds[i].ToString();
                    var value = readvalues[i];

           

                    // Tags that are no longer in the group under this name are skipped.
                    if (myGroup.TagList.TryGetValue(Tagname, out var tag))
                    {
                        // If a tag is declared Int32 but the server returns a float, the type
                        // becomes Float32 and NewValue replaces the value object before it is
                        // filled; a null value or an unmapped type keeps the old type.
                        var type = DataTypeOfValue(value.Value, tag.DataType);
                        if (tag.DataType != type)
                        {
                            tag.DataType = type;
                            tag.Value = tag.NewValue();
                        }

                        string errorText = value.StatusCode.ToString();
                        var error = value.StatusCode.Code;


                        // Only Good stores the value. Any other code is stored as an error, and
                        // because Bad codes have the top bit set (0x80000000 and above), the cast
                        // to int gives a negative number.
                        if (error == StatusCodes.Good)
                        {
                            tag.SetValueFromBare(value.Value);
                        }
                        else // 值不对则设置错误
                        {
                            tag.SetError((int)error, errorText);
                        }



                    }
                }



            }
            catch (Exception ex)
            {
                // The first failing group marks all of its own tags bad and ends the whole read at
                // once, so the groups after it are not read in this cycle.
                MyLogger.Error("BulkRead Exception " + ex.Message);
                // 组读异常则设置组内所有标签为失败
                foreach (var tag in myOPCUaGroup.myGroup.TagList.Values)
                {
                    tag.SetError(-1, "bad");
                }
                // 中断下面逻辑， 不再设置所有标签异常
                return false;

            }

        }



        // 有组读成功的， 就结束
        foreach (var group in myDevice.GroupList.Values)
        {
            // Once all groups have been read, a single tag anywhere with ErrorCode 0 makes the
            // read count as a success.
            if (group.TagList is not null)
            {
                foreach (var tag in group.TagList.Values)
                {
                    if (tag.Value.ErrorCode == 0)
                        return true;
                }
            }
        }

        // 全部组读失败的， 才设置所有标签异常
        foreach (var group in myDevice.GroupList.Values)
        {
            // Reached only when no tag has ErrorCode 0; every tag in every group is then set to -1
            // "bad".
            if (group.TagList is not null)
            {
                foreach (var tag in group.TagList.Values)
                {
                    tag.SetError(-1, "bad");
                }
            }
        }




        return false;

    }

    /// <summary>
    /// 由读到的值的类型得到标签的数据类型, 其它类型 (或 null) 保留原类型
    /// </summary>
    public static DataType DataTypeOfValue(object value, DataType old) => value switch
    {
        bool => DataType.Bool, byte => DataType.Byte, sbyte => DataType.SByte,
        short => DataType.Int16, ushort => DataType.UInt16, int => DataType.Int32, uint => DataType.UInt32,
        long => DataType.Int64, ulong => DataType.UInt64, float => DataType.Float32, double => DataType.Double64,
        string => DataType.String, _ => old
    };

    /// <summary>
    /// 写一个节点: addrValue 是节点 id, 值按节点的类型写入
    /// </summary>
    public override OperateResult Write2Device(DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, ushort bitMask)
    {
        try
        {
            // The value is read through reflection from a property named Content on the runtime
            // type of newValue. If that type has no Content property, GetProperty returns null,
            // and the exception that follows is caught below and returned as a failed result.
            return new OperateResult { IsSuccess = _opcUaClient.WriteNode(new NodeId(addrValue), newValue.GetType().GetProperty("Content").GetValue(newValue)) };
        }
        catch (Exception e)
        {
            MyLogger.Error("Write2Device " + e.Message);
            return new OperateResult(e.Message);
        }
    }

    /// <summary>
    /// Returns a lower-case copy of scr and throws if scr is null.
    /// </summary>
    public string ConvertDataType(string scr)
    {
        scr.ToLower();
        return scr.ToLower();
    }

    /// <summary>
    /// Each call opens its own client, waits at most 3000 ms to connect and disconnects at the
    /// end. A null nodeid browses the Objects folder. Any exception is logged and returns null.
    /// </summary>
    public static ReferenceDescription[]? BrowserOpcUaItem(string uri, NodeId nodeid)
    {

        OpcUaClientHelper opcUaClient = new OpcUaClientHelper();
        try
        {
            opcUaClient.ConnectServer(uri).Wait(3000);
            if (nodeid is null)
                 return opcUaClient.BrowseNodeReference(ObjectIds.ObjectsFolder);
            return opcUaClient.BrowseNodeReference(nodeid);
        } catch(Exception e)
        {
            MyLogger.Error("BrowserOpcUaItem " + e.Message);
            return null;
        }
        finally
        {
            opcUaClient.Disconnect();
        }
    }
    /// <summary>
    /// 向 opc.tcp://node 查询其服务器（FindServers），返回各服务器的发现地址；节点不应答时返回 null
    /// </summary>
    public static List<string>? BrowserOpcUaServer(string node)
    {
        try
        {
            using DiscoveryClient client = DiscoveryClient.Create(new Uri("opc.tcp://" + node));
            // Each server the node reports can list several discovery URLs, and all of them are
            // merged into one flat list; the using declaration disposes the client when the method
            // exits.
            return client.FindServers(null).SelectMany(server => server.DiscoveryUrls).ToList();
        }
        catch (Exception e)
        {
            MyLogger.Error("BrowserOpcUaServer " + e.Message);
            return null;
        }
    }
    /// <summary>
    /// Opens a separate connection per call and disconnects it at the end. Results follow the
    /// order of nodeIds, or null on any exception.
    /// </summary>
    public static DataValue[]? ReadNodes(string uri , NodeId[] nodeIds)
    {
        OpcUaClientHelper opcUaClient = new OpcUaClientHelper();
        try
        {
            opcUaClient.ConnectServer(uri).Wait(3000);
            var values = opcUaClient.ReadNodes(nodeIds);
            return values.ToArray();
        }
        catch (Exception e)
        {
            MyLogger.Error("ReadNodes " + e.Message);
            return null;
        }
        finally
        {
            opcUaClient.Disconnect();
        }
    }
    /// <summary>
    /// Works like ReadNodes: it opens its own connection and disconnects at the end, passes the ids
    /// to the helper as a list and returns the helper's array unchanged, or null on any exception.
    /// </summary>
    public static DataValue[]? ReadOneNode5Attr(string uri, NodeId[] nodeIds)
    {
        OpcUaClientHelper opcUaClient = new OpcUaClientHelper();
        try
        {
            opcUaClient.ConnectServer(uri).Wait(3000);
            var values = opcUaClient.ReadOneNode5Attr(nodeIds.ToList());
            return values;
        }
        catch (Exception e)
        {
            MyLogger.Error("ReadOneNode5Attr " + e.Message);
            return null;
        }
        finally
        {
            opcUaClient.Disconnect();
        }
    }
}


/// <summary>
/// Timing checks against a fixed endpoint; any exception is printed to the console, and the method
/// then waits for Enter.
/// </summary>
public class RealDriverOpcUaClientTest
{
    /// <summary>
    /// A static field that test2 sets and keeps after it returns.
    /// </summary>
    public static OpcUaClientHelper? _opcUaClient ;
    public static void test()
    {
        
        try
        {
            OpcUaClientHelper opcUaClient = new OpcUaClientHelper();

             opcUaClient.ConnectServer("opc.tcp://192.168.1.188:49320").Wait(3000);


             var tag = "ns=2;s=通道 1.设备 2.标记 1";


            Stopwatch sw = new Stopwatch();
            sw.Start();
            // 1000 single reads by string node id over one connection; the elapsed time is
            // measured but not reported.
            int count = 1000;
            for (int i = 0; i <count; i++) 
            { 
                opcUaClient.ReadNode(tag); 
            }
            sw.Stop();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.WriteLine("Press ENTER to quit...");
            Console.ReadLine();
        }
    }
    public static void test2()
    {
        try
        {
            _opcUaClient = new OpcUaClientHelper();

            _opcUaClient.ConnectServer("opc.tcp://192.168.1.188:49320").Wait(3000);

            string[] strTags = new string[] { "ns=2;s=通道 1.设备 2.标记 1", "ns=2;s=通道 1.设备 2.标记 2" };
            NodeId[] nodeIds = new NodeId[] { new NodeId(strTags[0]), new NodeId(strTags[1]) };
            Stopwatch sw = new Stopwatch();
            sw.Start();
            int count = 10;
            for (int i = 0; i < count; i++)

            {
           // The read results are discarded, so only the time of the 10 batch reads is measured.
           _opcUaClient.ReadNodes(nodeIds); 


            }
            sw.Stop();
            MyLogger.Debug($"用时 {sw.ElapsedMilliseconds}", "test2");

            MyLogger.Debug($"用时 {sw.ElapsedMilliseconds}", "test2");

            _opcUaClient.BrowseNodeReference("ns=2;s=通道 1");
            ReferenceDescriptionCollection refs = _opcUaClient.BrowseNodeReference(ObjectIds.ObjectsFolder);
            // Takes the 24th reference under the Objects folder; if there are fewer, the exception
            // is caught below.
            ReferenceDescription i3 = refs[23];
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.WriteLine("Press ENTER to quit...");
            Console.ReadLine();
        }
    }
}
