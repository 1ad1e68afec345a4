/*
 * Checks that MyDataSrc.Start, when it loads the box that MyConfig points to, ends with an empty
 * tag list, while a direct MyBox.LoadBox with LicenseType.IDE on the same file keeps the one tag.
 */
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
        // Changing the current directory affects the whole process.
        Directory.SetCurrentDirectory(dir); // as Program.Main: relative files (history.db) go next to box1.box
        // All three MyConfig statics are set so they describe the same file; src.Start then finds
        // box1 in BoxList.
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
    public async Task Start_without_a_licence_loads_no_tags()
    {
        var path = WriteBox(0);
        // This proves the file itself holds one tag, so an empty list after Start comes from
        // Start, not from the file.
        Assert.Single(Group(MyBox.LoadBox(path, "", LicenseType.IDE)).TagList);

        var src = new MyDataSrc();
        await src.Start();
        try
        {
            Assert.Empty(Group(src.BoxList["box1"]).TagList);
        }
        finally
        {
            // Stop runs in finally, so a failed assertion does not leave src running.
            src.Stop();
        }
    }
}
