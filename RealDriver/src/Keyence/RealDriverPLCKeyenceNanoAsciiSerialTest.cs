/*
 * Declares a test class whose only static method, test, has an empty body and does nothing when
 * called.
 */
using HslCommunication.Core;
using HslCommunication.Core.Net;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.Keyence;
using System.IO.Ports;

namespace RealDriver.Keyence
{
    public class RealDriverPLCKeyenceNanoAsciiSerialTest
    {
        public static void test()
        {
        }
    }
}
