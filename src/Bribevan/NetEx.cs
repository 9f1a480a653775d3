using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Bribevan {
    /// <summary>
    /// 提供带超时连接功能的 TCP 客户端。
    /// </summary>
    public class TcpClientEx
        : Socket {
        /// <summary>
        /// 指示当前的客户端是否处理连接状态。
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// 初始化 <see cref="TcpClientEx"/> 类的新实例。
        /// </summary>
        public TcpClientEx()
            : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) {
        }

        /// <summary>
        /// 异步处理函数。
        /// </summary>
        /// <param name="ar">异步连接的状态。</param>
        private void Request(IAsyncResult ar) {
            // Runs after Connect's wait has ended, so EndConnect does not block.
            IsConnected = false;
            try {
                this.EndConnect(ar);
                IsConnected = true;
            }
            catch {
                // 连接失败
            }
        }

        /// <summary>
        /// 连接到指定的主机端口。
        /// </summary>
        /// <param name="host">主机名或IP地址。</param>
        /// <param name="port">端口。</param>
        /// <param name="timeout">超时(以毫秒为单位)。</param>
        /// <returns>响应远程主机所需的时间（单位：毫秒）。超时返回-1.</returns>
        public long Connect(string host, int port, int timeout) {
            Stopwatch sw = Stopwatch.StartNew();
            // A completed wait only means the attempt ended; a refused connection also returns
            // elapsed time, with IsConnected false.
            // The handle is set when the attempt ends, before any callback has run, so the attempt
            // is ended here, after the wait, and IsConnected is known when Connect returns.
            IAsyncResult ar = BeginConnect(host, port, null, this);
            if(ar.AsyncWaitHandle.WaitOne(timeout, false)) {
                Request(ar);
                return sw.ElapsedMilliseconds;
            }

            // Closing on timeout aborts the pending connect.
            this.Close();
            return -1; // 超时
        }
    }

    /// <summary>
    /// 为 <see cref="System.Net"/> 阔展扩展方法。
    /// </summary>
    public static class NetEx {
        /// <summary>
        /// 对指定的 <see cref="IPAddress"/> 和端口执行TCP Ping。
        /// </summary>
        /// <param name="host">指定的地址。</param>
        /// <param name="port">端口。</param>
        /// <param name="timeout">超时值(以毫秒为单位)。</param>
        /// <returns>往返毫秒数。若失败，返回-1。</returns>
        public static long TcpPing(string host, int port, int timeout = 1000) {
            // A new socket is used for each ping because a socket cannot connect again once it has
            // been closed.
            using(TcpClientEx client = new TcpClientEx()) {
                long time = client.Connect(host, port, timeout);
                // A refused connection ends the wait too, but it is a failed ping.
                return client.IsConnected ? time : -1;
            }
        }

        /// <summary>
        /// 对指定的 <see cref="IPAddress"/> 和端口执行TCP Ping。
        /// </summary>
        /// <param name="host">指定的地址。</param>
        /// <param name="port">端口。</param>
        /// <param name="timeout">超时值(以毫秒为单位)。</param>
        /// <returns>往返毫秒数。若失败，返回-1。</returns>
        public static async Task<long> TcpPingTaskAsync(string host, int port, int timeout = 1000) {
            // Runs the blocking wait on a pool thread.
            return await Task.Run(() => TcpPing(host, port, timeout));
        }
    }
}
