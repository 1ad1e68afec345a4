/*
 * Answers UDP discovery requests. Start collects one IPv4 entry per Ethernet or Wi-Fi adapter,
 * then binds one socket to the given port on all local addresses and loops receiving JSON
 * datagrams. Each request whose MSG_TYPE is "DCPRequest" gets one reply per collected adapter: a
 * short-lived socket bound to that adapter's address broadcasts a JSON DCPResponse to the sender's
 * port. The reply carries the device name, serial and type, plus that adapter's MAC, IP, mask and
 * gateway. The adapter list and the listener are static, so all instances share them; Stop clears
 * the running flag and closes the listener, which ends the loop.
 */
using Newtonsoft.Json;
using IxbeVex;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

namespace JalmeBex {
    public class DCPServer {
        private int _port;
        /// <summary>
        /// Checked before each receive and after each error; Stop sets it to false so the loop
        /// exits instead of logging the error caused by closing the socket.
        /// </summary>
        private bool _isRunning = true;
        private static UdpClient _mainListener;             // 唯一的监听 socket
        /// <summary>
        /// Filled once by Start and read for every request, so adapters added or changed after
        /// Start get no reply.
        /// </summary>
        private static List<NetworkInterfaceInfo> _allInterfaces = new List<NetworkInterfaceInfo>();

        /// <summary>
        /// One entry per adapter that has an IPv4 unicast address, as built by
        /// GetAllNetworkInterfaces.
        /// </summary>
        class NetworkInterfaceInfo {
            public int Index { get; set; }                  // 网卡索引
            public string Name { get; set; }                // 网卡名称
            public IPAddress IpAddress { get; set; }        // 原始 IP 地址
            public string MacAddress { get; set; }          // MAC 地址
            public IPAddress SubnetMask { get; set; }       // 子网掩码
            /// <summary>
            /// Holds the text 无 when GetBestGatewayForIP finds no gateway.
            /// </summary>
            public string Gateway { get; set; }             // 主网关 IP
        }

        public void Start(int port) {
            MyLogger.Info("本机可用网络接口信息：");
            _allInterfaces = GetAllNetworkInterfaces();
            for (int i = 0; i < _allInterfaces.Count; i++) {
                var inter = _allInterfaces[i];
                MyLogger.Info($"{i + 1}. {inter.Name}");
                MyLogger.Info($"   索引：{inter.Index} | IP：{inter.IpAddress}");
                MyLogger.Info($"   MAC：{inter.MacAddress} | 子网：{inter.SubnetMask}");
                MyLogger.Info($"   Gateway：{inter.Gateway}");
            }
            // With no adapter there is nothing to answer through, so the port is never opened.
            if (_allInterfaces.Count == 0) {
                MyLogger.Info("未找到可用的网络接口！");
                return;
            }
            // _port must be set before StartMainListener, which binds to it.
            _port = port;
            // ReceiveLoop is called without await, so this returns once the loop reaches its first
            // receive and Start does not block while the loop keeps running.
            StartMainListener();
            MyLogger.Info($"\n udp listen {_port} 端口（按Ctrl+C退出）");

        }

        /// <summary>
        /// Closing the listener makes the pending ReceiveAsync throw, which the loop turns into an
        /// exit; errors from Close are ignored.
        /// </summary>
        public void Stop() {
            _isRunning = false;
            try {
                _mainListener?.Close();
            }
            catch { }
        }

        /// <summary>
        /// 启动单一监听socket
        /// </summary>
        private void StartMainListener() {
            try {
                // 仅绑定通用端口，不绑定特定网段（允许接收任意网卡的数据）
                _mainListener = new UdpClient(new IPEndPoint(IPAddress.Any, _port));
                _mainListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _mainListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                // 启动异步接收
                ReceiveLoop();
            }
            catch (Exception ex) {
                // A bind failure, such as the port already being in use, is only logged, and no
                // receive loop runs.
                MyLogger.Error("启动主监听器失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 持续监听来自所有绑定网卡的广播
        /// </summary>
        private async Task ReceiveLoop() {
            // Handles one datagram at a time until Stop clears the flag or the socket is disposed.
            while (_isRunning) {
                try {
                    // Each datagram arrives whole in Buffer, so one datagram must hold one
                    // complete JSON request.
                    var result = await _mainListener.ReceiveAsync();
                    var jsonString = Encoding.UTF8.GetString(result.Buffer);
                    // Malformed JSON throws here; the general catch below logs it and the loop
                    // goes on to the next datagram.
                    var dcpRequest = JsonConvert.DeserializeObject<DCPRequest>(jsonString);

                    // 校验 MSG_TYPE
                    if (dcpRequest.MSG_TYPE != "DCPRequest") {
                        // Requests of any other type get no reply.
                        MyLogger.Error("DCP: MSG_TYPE is invalid ");
                        continue;
                    }

                    // Awaited, so the next datagram is not read until the replies on all adapters
                    // have finished. The reply is addressed to the requester's source port.
                    await SendResponseThroughAllInterfaces(dcpRequest, result.RemoteEndPoint.Port);
                }
                catch (ObjectDisposedException) {
                    // Raised when Stop has closed the listener during a receive.
                    break;
                }
                catch (Exception ex) {
                    // After Stop, closing can surface as other exception types too, so the flag
                    // decides between exiting and logging then continuing.
                    if (!_isRunning) {
                        break;
                    }
                    MyLogger.Error("接收数据时出错：" + ex.Message);
                }
            }

            // 告别时关闭监听socket
            try {
                // Runs on every exit path; a second Close after Stop is caught.
                _mainListener?.Close();
            }
            catch { }
        }

        /// <summary>
        /// 通过所有网卡发送回复
        /// </summary>
        private static async Task SendResponseThroughAllInterfaces(DCPRequest dcpRequest, int targetPort) {
            // One task per adapter, run in parallel and awaited together below.
            var tasks = new List<Task>();

            foreach (var iface in _allInterfaces) {
                tasks.Add(Task.Run(async () => {
                    try {
                        // Port 0 lets the system pick a free local port, and binding to the
                        // adapter's IP gives the reply that adapter's source address. The client
                        // is disposed after each reply.
                        using (var sendClient = new UdpClient(new IPEndPoint(iface.IpAddress, 0))) {
                            // Sending to the broadcast address fails unless this option is set on
                            // the socket.
                            sendClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                            // 填充设备信息
                            var typeInfo = new DCPTypeInfo {
                                DeviceName = ((MyObject)Program.GetDefaultBox()).Name,
                                DeviceSn = Program.GetDefaultBox().SN,
                                BoxType = Program.GetDefaultBox().BoxType,
                                MacAddress = iface.MacAddress,
                                IpAddress = iface.IpAddress.ToString(),
                                SubnetMask = iface.SubnetMask.ToString(),
                                Gateway = iface.Gateway
                            };

                            // 响应数据
                            var response = new DCPResponse {
                                MSG_TYPE = "DCPResponse",
                                MSG_ID = dcpRequest.MSG_ID,
                                DCPTypeInfo = typeInfo
                            };

                            // 发送广播
                            var jsonResp = JsonConvert.SerializeObject(response, Formatting.Indented);
                            var respBytes = Encoding.UTF8.GetBytes(jsonResp);
                            // IPAddress.Broadcast is 255.255.255.255.
                            var targetEp = new IPEndPoint(IPAddress.Broadcast, targetPort);
                            await sendClient.SendAsync(respBytes, respBytes.Length, targetEp);

                        }
                    }
                    catch (Exception ex) {
                        // A failure on one adapter is only logged, so the other adapters still
                        // reply and WhenAll does not fault because of it.
                        MyLogger.Warn($"网卡 [{iface.Name}] 发送回复失败：{ex.Message}");
                    }
                }));
            }

            await Task.WhenAll(tasks);
        }


        /// <summary>
        /// 获取所有有效网络接口
        /// </summary>
        private List<NetworkInterfaceInfo> GetAllNetworkInterfaces() {
            var interfaces = new List<NetworkInterfaceInfo>();
            // Every adapter is logged, but only Ethernet and Wireless80211 adapters are kept.
            var allNetworkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in allNetworkInterfaces) {
                MyLogger.Info("");
                MyLogger.Info("name: " + networkInterface.Name);
                MyLogger.Info("Description: " + networkInterface.Description);
                MyLogger.Info($"NetworkInterfaceType: {networkInterface.NetworkInterfaceType}");
                MyLogger.Info($"OperationalStatus: {networkInterface.OperationalStatus}");
                MyLogger.Info($"SupportsMulticast: {networkInterface.SupportsMulticast}"); // 多播支持
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)) {
                    var ipProperties = networkInterface.GetIPProperties();
                    var ipv4Properties = ipProperties.GetIPv4Properties(); // 明确获取IPv4属性
                    if (ipv4Properties != null) {
                        // 查找 IPv4 单播地址
                        UnicastIPAddressInformation targetUnicast = null;
                        // Only the first IPv4 address is used, so an adapter with two IPv4
                        // addresses yields a single entry.
                        foreach (var unicast in ipProperties.UnicastAddresses) {
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork) {
                                targetUnicast = unicast;
                                break;
                            }
                        }

                        if (targetUnicast != null) {
                            var gateway = GetBestGatewayForIP(targetUnicast.Address, ipProperties.GatewayAddresses);
                            // 构建网络接口信息
                            interfaces.Add(new NetworkInterfaceInfo {
                                Index = ipv4Properties.Index, // 网卡的唯一索引
                                Name = networkInterface.Name,
                                IpAddress = targetUnicast.Address,
                                MacAddress = BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()),
                                SubnetMask = targetUnicast.IPv4Mask,
                                Gateway = gateway

                            });
                        }
                    }
                }
            }
            return interfaces;
        }

        private string GetBestGatewayForIP(IPAddress ipAddress, GatewayIPAddressInformationCollection gateways) {
            if (gateways == null || gateways.Count == 0)
                return "无";

            // 优先查找与当前IP同一子网的网关
            foreach (var gateway in gateways) {
                if (gateway.Address != null &&
                    !gateway.Address.Equals(IPAddress.None) &&
                    gateway.Address.AddressFamily == AddressFamily.InterNetwork) {

                    // 获取当前IP对应的子网掩码
                    foreach (var iface in NetworkInterface.GetAllNetworkInterfaces()) {
                        foreach (var unicast in iface.GetIPProperties().UnicastAddresses) {
                            if (unicast.Address.Equals(ipAddress) &&
                                unicast.IPv4Mask != null &&
                                IsInSameSubnet(ipAddress, gateway.Address, unicast.IPv4Mask)) {
                                return gateway.Address.ToString();
                            }
                        }
                    }
                }
            }

            // 如果没有找到同一子网的网关，返回第一个有效的网关
            foreach (var gateway in gateways) {
                if (gateway.Address != null && !gateway.Address.Equals(IPAddress.None)) {
                    return gateway.Address.ToString();
                }
            }

            return "无";
        }

        private bool IsInSameSubnet(IPAddress ip1, IPAddress ip2, IPAddress subnetMask) {
            // Addresses of different families are never treated as one subnet.
            if (ip1.AddressFamily != ip2.AddressFamily)
                return false;

            byte[] ip1Bytes = ip1.GetAddressBytes();
            byte[] ip2Bytes = ip2.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            for (int i = 0; i < ip1Bytes.Length; i++) {
                if ((ip1Bytes[i] & maskBytes[i]) != (ip2Bytes[i] & maskBytes[i])) {
                    return false; // 不是同一子网
                }
            }
            return true; // 是同一子网
        }


    }

}
