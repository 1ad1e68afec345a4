using HslCommunication;
using HslCommunication.ModBus;
using IxbeVex;
using JalmeBex;
using SoftwareLicensing;

namespace JalmeBex.Tests;

public class StartTests
{
    // A box1.box with one Modbus TCP device holding one Int16 tag at holding register 100.
    static string WriteBox(int port)
    {
        var dir = Directory.CreateTempSubdirectory("jalmebex").FullName;
        Directory.SetCurrentDirectory(dir); // as Program.Main: relative files (history.db) go next to box1.box
        MyConfig.dir = dir;
        MyConfig.fileName = "box1.box";
        MyConfig.filePathName = Path.Combine(dir, MyConfig.fileName);
        File.WriteAllText(MyConfig.filePathName, $"""
            <project><BoxList><Box Name="box1" Enable="True" IP="127.0.0.1" NotifyIP="127.0.0.1">
              <Driver Name="D1" Enable="True" DriverType="ModbusTcp"><Channel Name="C1" Enable="True">
                <Device Name="Dev1" Enable="True" IP="127.0.0.1" Port="{port}" Station="1" AddressStartWithZero="True">
                  <Group Name="G1" Enable="True"><Tag Name="T1" DataType="Int16" AddrValue="100" Enable="True" /></Group>
                </Device></Channel></Driver>
              <UserList /><UserGroupList /><SysTagGroup />
            </Box></BoxList></project>
            """);
        return MyConfig.filePathName;
    }

    static MyGroup Group(MyBox box) => box.DriverList["D1"].ChannelList["C1"].DeviceList["Dev1"].GroupList["G1"];

    [Fact]
    public async Task Collector_behind_the_licence_reads_a_tag_from_the_modbus_device()
    {
        var plc = new ModbusTcpServer();
        plc.ServerStart(0);
        plc.Write("100", (short)1234);
        var box = MyBox.LoadBox(WriteBox(plc.Port), "", LicenseType.IDE);
        HistoryEF.CreateDataBase();
        Program._myDataSrc = new MyDataSrc { BoxList = new() };
        Program._myDataSrc.BoxList.TryAdd(box.Name, box);

        // MyDataSrc.Start for a Net driver: one device state machine per device
        var device = box.DriverList["D1"].ChannelList["C1"].DeviceList["Dev1"];
        var sm = new StateMachineDataDevice();
        device.stateMachine = sm;
        using var cts = new CancellationTokenSource();
        var task = Task.Factory.StartNew(() => sm.task_work(cts.Token, sm, device));
        try
        {
            var tag = Group(box).TagList["T1"];
            for (int i = 0; i < 300 && (tag.Value as OperateResult<short>)?.Content != 1234; i++) await Task.Delay(100);
            Assert.Equal(1234, ((OperateResult<short>)tag.Value).Content);
            Assert.Equal(0, device.DeviceErrorCode);
            Assert.True(File.Exists("history.db"));
        }
        finally
        {
            cts.Cancel();
            await task.WaitAsync(TimeSpan.FromSeconds(30));
            plc.ServerClose();
        }
    }

    [Fact]
    public async Task Start_without_a_licence_loads_no_tags()
    {
        var path = WriteBox(0);
        Assert.Single(Group(MyBox.LoadBox(path, "", LicenseType.IDE)).TagList);

        var src = new MyDataSrc();
        await src.Start();
        try
        {
            Assert.Empty(Group(src.BoxList["box1"]).TagList);
        }
        finally
        {
            src.Stop();
        }
    }
}
