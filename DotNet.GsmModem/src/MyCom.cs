using System.IO.Ports;

namespace DotNet.GsmModem
{
    /// <summary>
    /// 短信猫所用的串口：SerialPort 已有 ICom 的其余成员
    /// </summary>
    public class MyCom : SerialPort, ICom
    {
        public int Read(byte[] data)
        {
            return Read(data, 0, data.Length);
        }
    }
}
