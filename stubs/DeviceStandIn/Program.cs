// Stand-in that plays the PLCs, OPC and DDE servers: the console entry.
// Usage: DeviceStandIn <tcpPort> <udpPort> [--rtu] [--serial <port-baud-data-parity-stop>]
//   0 = any free port; the bound ports are printed as "TCP n" and "UDP n". --rtu: Modbus on the TCP
//   port uses RTU frames instead of MBAP. --serial: also answer Modbus RTU/ASCII on that serial port.
using DeviceStandIn;

var device = new Device { ModbusRtuOverTcp = args.Contains("--rtu") };
var (tcp, udp) = device.Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0);
int serial = Array.IndexOf(args, "--serial");
if (serial >= 0) device.ServeSerial(args[serial + 1]);
Console.WriteLine($"TCP {tcp}");
Console.WriteLine($"UDP {udp}");
Thread.Sleep(Timeout.Infinite);
