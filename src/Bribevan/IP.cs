using System;
using System.Net;

namespace Bribevan {
    /// <summary>
    /// 为 <see cref="IPAddress"/> 提供扩展方法。
    /// </summary>
    public static class IP {
        /// <summary>
        /// 将当前IP作为 <see cref="uint"/> 返回。
        /// </summary>
        /// <param name="ip">指定的 <see cref="IPAddress"/>。</param>
        /// <param name="reverse">指示是否需要反转字节数组(字节数组在内存中的存储顺序与输出相反)。</param>
        /// <returns>该IP地址对应的 <see cref="uint"/>。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="ip"/> 为空。</exception>
        public static uint ToInt32(this IPAddress ip, bool reverse) {
            // Null is rejected here so that callers such as GetNetwork fail with an argument error
            // rather than a null reference deeper in the call.
            if(ip == null)
                throw new ArgumentNullException(nameof(ip));

            byte[] buff = ip.GetAddressBytes();

            // With reverse set, the first octet lands in the high byte, so masks and networks
            // compare as ordinary numbers and can be incremented or ordered.
            if(reverse)
                Array.Reverse(buff);

            // Reads only the first four bytes, so an IPv6 address is not rejected and yields a
            // value built from its first four bytes.
            return BitConverter.ToUInt32(buff, 0);
        }

        /// <summary>
        /// 将当前IP作为 <see cref="uint"/> 返回。
        /// </summary>
        /// <param name="ip">指定的 <see cref="IPAddress"/>。</param>
        /// <returns>该IP地址对应的 <see cref="uint"/>。</returns>
        /// <exception cref="ArgumentNullException"><paramref name="ip"/> 为空。</exception>
        public static uint ToInt32(this IPAddress ip) {
            // Keeps memory order, which IPAddress(long) expects again, so the result can be masked
            // and passed straight back into a new IPAddress.
            return ToInt32(ip, false);
        }

        /// <summary>
        /// 判定指定的IP地址是不是掩码。
        /// </summary>
        /// <param name="ip">指定的 <see cref="IPAddress"/>。</param>
        public static bool IsMaskAddress(this IPAddress ip) {
            // Null is treated as "not a mask" instead of throwing.
            if(ip == null)
                return false;

            // 将IP转为uint倒序。
            // 将IP取反。取反后，掩码从开头的1 ~ 0全部变为了0 ~ 1，刚好可以和Network多次与/位运算，规律不会变的。
            uint at = ~ip.ToInt32(true);

            // 由于现在0 ~ 1是全部掩码的样子，所以结果是0 ~ (全部0)
            // 理所当然的，+1后与当前的at做与/位运算，结果是0。
            return ((at + 1u) & at) == 0;
        }

        /// <summary>
        /// 判定两个IP地址是否在同一子网。
        /// </summary>
        /// <param name="ip1">指定的 <see cref="IPAddress"/>。</param>
        /// <param name="ip2">指定要比较的 <see cref="IPAddress"/>。</param>
        /// <param name="mask">子网掩码对应的 <see cref="IPAddress"/>。</param>
        /// <returns>如果在同一网络，则返回true；否则返回false。</returns>
        public static bool IsNetwork(this IPAddress ip1, IPAddress ip2, IPAddress mask) {
            // Covers the case where both are null, or the same instance; that counts as the same
            // network.
            if(ip1 == ip2)
                return true;
            if(ip1 == null || ip2 == null)
                return false;

            // Uses memory order for both addresses; AND works the same on either byte order, so no
            // reversal is needed when only equality is tested.
            ip1.GetNetwork(mask, false, out uint _, out uint nMask, out uint network);

            // 求得ip2的网络地址。
            uint net2 = ip2.ToInt32() & nMask;

            // 如果网络地址相同，那么出自同一网络。
            return (network == net2);
        }

        /// <summary>
        /// 根据指定的掩码位数返回 <see cref="IPAddress"/>。
        /// </summary>
        /// <param name="bit">掩码位数(0 ~ 32)。</param>
        public static IPAddress GetMaskAddress(int bit) {
            // Only 0 to 32 prefix bits exist for IPv4.
            if(bit < 0 || bit > 32)
                throw new ArgumentException("掩码位数只能为0 - 32。", nameof(bit));

            // The ones are shifted into the high bits in host order and turned to network order,
            // so the first octets come first; for bit = 20 the mask is 255.255.240.0.
            return new IPAddress(bit == 0 ? 0u : (uint)IPAddress.HostToNetworkOrder((int)(uint.MaxValue << (32 - bit)))); // 移位数为32时不会移位，所以0位单独处理。
        }

        /// <summary>
        /// 根据IP类别返回掩码 <see cref="IPAddress"/>。
        /// </summary>
        /// <param name="type">IP类型.</param>
        public static IPAddress GetMaskAddress(this IPType type) {
            // Types not listed, including any added later, fall back to a /32 mask.
            switch(type) {
                case IPType.Zero: return GetMaskAddress(0);
                case IPType.A: return GetMaskAddress(8);
                case IPType.B: return GetMaskAddress(16);
                case IPType.C: return GetMaskAddress(24);
                default: return GetMaskAddress(32);
            }
        }

        /// <summary>
        /// 获取当前IP所在的网络地址。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <param name="reverse">指示是否需要反转返回值(原值在内存中的存储顺序与输出相反)。</param>
        /// <param name="nIp">输出 <paramref name="ip"/> 对应的 <see cref="uint"/>。</param>
        /// <param name="nMask">输出 <paramref name="mask"/> 对应的 <see cref="uint"/>。</param>
        /// <param name="nNetwork">输出 <paramref name="ip"/> 对应的网络地址。</param>
        public static void GetNetwork(this IPAddress ip, IPAddress mask, bool reverse, out uint nIp, out uint nMask, out uint nNetwork) {
            // Both values use the same byte order, so the AND is valid whichever order is chosen.
            nIp = ip.ToInt32(reverse);
            // 指示一个或一系列 IP 地址的位掩码，这些地址与网络上的主机地址都匹配。
            nMask = mask.ToInt32(reverse);
            // 求得网络地址
            nNetwork = nIp & nMask;
        }

        /// <summary>
        /// 获取当前IP所在的网络地址。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <param name="reverse">指示是否需要反转返回值(原值在内存中的存储顺序与输出相反)。</param>
        /// <param name="nIp">输出 <paramref name="ip"/> 对应的 <see cref="uint"/>。</param>
        /// <param name="nMask">输出 <paramref name="mask"/> 对应的 <see cref="uint"/>。</param>
        /// <param name="nNetwork">输出 <paramref name="ip"/> 对应的网络地址。</param>
        /// <param name="nBroadcast">输出 <paramref name="ip"/> 对应的广播号。</param>
        public static void GetNetwork(this IPAddress ip, IPAddress mask, bool reverse, out uint nIp, out uint nMask, out uint nNetwork, out uint nBroadcast) {
            ip.GetNetwork(mask, reverse, out nIp, out nMask, out nNetwork);
            nBroadcast = ~(nNetwork ^ nMask);
        }

        /// <summary>
        /// 获取当前IP所在的网络地址(已倒序)。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <param name="nNetwork">输出 <paramref name="ip"/> 对应的网络地址(已倒序)。</param>
        /// <param name="nBroadcast">输出 <paramref name="ip"/> 对应的广播地址(已倒序)。</param>
        public static void GetNetwork(this IPAddress ip, IPAddress mask, out uint nNetwork, out uint nBroadcast) {
            // Reversed order is used so the caller can count upwards through host addresses
            // numerically.
            ip.GetNetwork(mask, true, out uint _, out uint _, out nNetwork, out nBroadcast);
        }

        /// <summary>
        /// 获取当前IP及掩码的可用IP地址信息。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <param name="pingTimeOut">Ping的超时时间，以毫秒为单位；如果 <paramref name="pingTimeOut"/> 为0，则不执行Ping。默认为0。</param>
        /// <returns>可用的IP。</returns>
        /// <exception cref="Exception">没有可用IP。</exception>
        public static IPAddress GetFirstAvailableAddress(this IPAddress ip, IPAddress mask, int pingTimeOut = 0) {
            // A /32 mask has no host range, so the address itself is returned.
            if(Equals(mask, IPAddress.Broadcast))
                return ip;

            // The network and broadcast values are in reversed order, so ++ moves to the next host
            // address.
            ip.GetNetwork(mask, out uint nNetwork, out uint nBroadcast);
            do {
                // Increments before the first test, so the network address itself is never
                // returned; the last candidate is the one below the broadcast address.
                ++nNetwork;

                // Converts back to network order before building the address.
                IPAddress addr = new IPAddress(UIntHelper.GetBytes(nNetwork, true));

                // With a timeout, an address counts as free only when Ping fails (-1), meaning
                // nothing answered there.
                if(pingTimeOut == 0 || Ping(addr, pingTimeOut) < 0)
                    return addr;

            } while(nNetwork + 1 < nBroadcast);

            // Reached only when every host address below the broadcast answered the ping.
            throw new Exception("没有可能用的IP地址。");
        }

        /// <summary>
        /// 获取当前IP及掩码的网络地址信息。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <returns>掩码后的网络地址。</returns>
        public static IPAddress GetNetworkAddress(this IPAddress ip, IPAddress mask) {
            // Same /32 shortcut as above; the address is returned unchanged.
            if(Equals(mask, IPAddress.Broadcast))
                return ip;

            // Memory order is kept so the value can go straight into IPAddress(long).
            ip.GetNetwork(mask, false, out uint _, out uint _, out uint value);
            return new IPAddress(value);
        }

        /// <summary>
        /// 获取当前IP及掩码的广播地址信息。
        /// </summary>
        /// <param name="ip">指定的IP地址。</param>
        /// <param name="mask">网络掩码。</param>
        /// <returns>掩码后的广播地址。</returns>
        public static IPAddress GetBroadcastAddress(this IPAddress ip, IPAddress mask) {
            // Unlike the methods above, this calls Equals on mask itself, so a null mask throws
            // here.
            if(mask.Equals(IPAddress.Broadcast))
                return ip;

            // 广播地址(IP地址规则成功位 全1为广播地址) 采用亦或运算：相同为0 不同为1
            ip.GetNetwork(mask, false, out uint _, out uint nMask, out uint network);
            return new IPAddress(~(network ^ nMask));
        }

        /// <summary>
        /// 获取本机IPV4地址。
        /// </summary>
        public static IPAddress GetLocalAddress() {
            // Returns the first IPv4 address the resolver lists; with several adapters the choice
            // follows resolver order, and null means none.
            foreach(IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName())) {
                if(ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    return ip;
            }

            return null;
        }

        /// <summary>
        /// 获取本机默认网关。
        /// </summary>
        public static IPAddress GetLocalGateway() {
            // Returns the first gateway of the first adapter that has one, in enumeration order;
            // null when no adapter has a gateway.
            foreach(System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) {
                System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();
                foreach(System.Net.NetworkInformation.GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                    return gateway.Address;
            }

            return null;
        }

        /// <summary>
        /// 对指定的 <see cref="IPAddress"/> 执行Ping(ICMP)。
        /// </summary>
        /// <param name="ip">指定的 <see cref="IPAddress"/>。</param>
        /// <param name="timeout">超时值(以毫秒为单位)。</param>
        /// <returns>往返毫秒数。若失败，返回-1。</returns>
        public static long Ping(this IPAddress ip, int timeout = 1000) {
            // Null gives the same -1 as a failed ping rather than throwing.
            if(ip == null)
                return -1;

            using(System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping()) {
                // TryHelper.Func is given -1 as its fallback value, so the result stays -1 when
                // the ping call throws.
                return TryHelper.Func(() => {
                    System.Net.NetworkInformation.PingReply reply = ping.Send(ip, timeout);
                    // Any status other than Success, including a timeout, is reported as -1.
                    if(reply == null || reply.Status != System.Net.NetworkInformation.IPStatus.Success)
                        return -1L;

                    return reply.RoundtripTime;
                }, -1L);
            }
        }

        /// <summary>
        /// 对指定的 <see cref="IPAddress"/> 和端口执行TCP Ping。
        /// </summary>
        /// <param name="ip">指定的 <see cref="IPAddress"/>。</param>
        /// <param name="port">端口。</param>
        /// <param name="timeout">超时值(以毫秒为单位)。</param>
        /// <returns>往返毫秒数。若失败，返回-1。</returns>
        public static long TcpPing(this IPAddress ip, int port, int timeout = 1000) => NetEx.TcpPing(ip.ToString(), port, timeout);
    }
}
