/*
 * Drives every Inovance PLC on one serial channel through a single shared InovanceSerial client.
 * BulkInit builds that client and configures the serial pipe from the channel's port settings.
 * BulkReadChannel then, for each device in turn, rewrites the client's station, data format,
 * address base, string order and series before reading that device. Since the settings are
 * overwritten each time, a device is addressed correctly only right after its own settings have
 * been applied.
 */
using System;
using System.Collections.Generic;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Inovance;
using IxbeVex;

namespace RealDriver.Inovance;
public class RealDriverPLCInovanceSerial : RealDriverBase
{

    public static int OneBulkMaxBytes = 100;

    InovanceSerial InnerDriver;
    List<MyReadPair> AllReadList;
    MyChannelCom myChannel;

    public override bool BulkInit(MyChannel channel)
    {
        myChannel = channel as MyChannelCom;
        InnerDriver = new InovanceSerial();
        foreach (MyDevice myDevice1 in channel.DeviceList.Values)
        {
            // The explicit cast throws InvalidCastException for any device of another type, so
            // BulkInit fails before any pipe is built.
            MyDevicePLCInovenceSerial myDevice = (MyDevicePLCInovenceSerial)myDevice1;
        }
        PipeSerialPort pipe = new PipeSerialPort();
        pipe.SerialPortInni(myChannel.Com);
        pipe.RtsEnable = false;
        pipe.DtrEnable = false;
        // Devices on one port share the line, and a 20 ms SleepTime replaces the 0 used by the TCP
        // drivers.
        pipe.SleepTime = 20;
        InnerDriver.CommunicationPipe = pipe;


        InnerDriverBase = InnerDriver;

        return true;
    }


    public override bool BulkReadChannel()
    {
        foreach (MyDevice myDevice1 in myChannel.DeviceList.Values)
        {
            // The try sits inside the loop, so an exception from one device is logged and the
            // remaining devices are still read.
            try
            {
                // A device of another type gives null here; the NullReferenceException on the next
                // line is caught and logged like any other failure.
                MyDevicePLCInovenceSerial myDevice = myDevice1 as MyDevicePLCInovenceSerial;
                InnerDriver.DataFormat = myDevice.DataFormat;
                InnerDriver.Station = myDevice.Station;
                InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
                InnerDriver.IsStringReverse = myDevice.IsStringReverse;
                InnerDriver.DataFormat = myDevice.DataFormat;
                InnerDriver.Series = myDevice.PlcType;

                BulkReadDevice(myDevice);
            }
            catch (Exception ex)
            {
                MyLogger.Error("Exception: " + myDevice1.Name + "," + ex.Message);
            }

        }
        // Always true, whatever happened to individual devices.
        return true;
    }



    public override bool Close()
    {
        try
        {
            // Close signals failure by throwing rather than by a result, so the catch is the only
            // path that returns false.
            InnerDriver.Close();
        }
        catch (Exception ex)
        {
            MyLogger.Error("ConnectClose failed-----------" + ex.Message);

            return false;
        }
        return true;
    }

    public override bool Connect()
    {

        if (InnerDriver.Open().IsSuccess)
        {
            MyLogger.Info("ConnectServer success " + myChannel.Com + "-----------");
            return true;
        }
        else
        {
            MyLogger.Error("ConnectServer failed " + myChannel.Com + "-----------");
            return false;
        }
    }
}
