using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Bribevan {
    /// <summary>
    /// 提供多线程下载功能。
    /// </summary>
    public class MultiDownload
        : Disposable {
        /// <summary>
        /// One chunk read from the network, waiting to be written at its absolute file offset.
        /// </summary>
        private class BufferInfo {
            public long Position;
            public byte[] Data;
            public int Length;

            public BufferInfo(long position, byte[] data, int length) {
                this.Position = position;
                this.Data = data;
                this.Length = length;
            }
        }

        /// <summary>
        /// One HTTP connection handling one byte range of the file; it can be restarted on a new
        /// range after it finishes.
        /// </summary>
        private class Info
            : Disposable {
            private readonly MultiDownload Owner;
            private readonly string url;
            private HttpWebRequest request;
            private HttpWebResponse response;
            public Exception Exception;

            public long Position { get; private set; }
            /// <summary>
            /// Length is shared and locked because another range's completion handler shrinks it
            /// while this download is still running.
            /// </summary>
            public readonly LongLocker Length = new LongLocker();
            private readonly LongLocker complete = new LongLocker();
            private readonly DoubleLocker maxSpeed = new DoubleLocker();
            private CancellationTokenSource cts;

            public long Complete => complete.Value;
            public long Overage => (long) Length - Complete;
            public double MaxSpeed => maxSpeed.Value;
            public bool IsCanceled => cts != null && cts.IsCancellationRequested;
            public Task<Info> Task { get; private set; }

            public Info(MultiDownload owner, string url) {
                this.Owner = owner;
                this.url = url;
                this.request = WebRequest.CreateHttp(url);
            }

            public long GetLength() {
                try {
                    response = (HttpWebResponse) request.GetResponse();
                    return response.ContentLength;
                }
                catch(WebException ex) {
                    Exception = ex;
                    return -1;
                }
            }

            /// <summary>
            /// Each call links a new token to the owner's, so MultiDownload.CancelAsync stops every
            /// range.
            /// </summary>
            public Task<Info> DownloadAsync(long position, long length) {
                Position = position;
                Length.SetValue(length);
                // Complete counts this range only, so a restarted connection starts from zero.
                complete.SetValue(0);

                cts = CancellationTokenSource.CreateLinkedTokenSource(Owner.cts.Token);
                return Task = Task<Info>.Factory.StartNew(() => {
                    // 如果这个是第一次下载，那么response已由GetLength获取。
                    if(response == null) {
                        try {
                            // The range is inclusive at both ends, hence the -1: position 0 with
                            // length 100 asks for bytes 0–99. A request is sent only once, so every
                            // range gets a new one.
                            request = WebRequest.CreateHttp(url);
                            request.AddRange(position, position + length - 1);
                            response = (HttpWebResponse) request.GetResponse();
                        }
                        catch(Exception ex) {
                            Exception = ex;
                            return null;
                        }
                    }

                    // On the first use this is the full-file response from GetLength, without a
                    // Range header.
                    Stream stream = response.GetResponseStream();

                    Stopwatch sw = Stopwatch.StartNew();
                    try {
                        // Overage is checked on every pass because a thread splitting work may reduce
                        // Length during the read.
                        while(Overage > 0) {
                            if(IsCanceled)
                                return this;

                            // A new buffer each time, because the previous one is still queued in the
                            // owner's list until the writer drains it.
                            byte[] buff = new byte[10 * 1024];
                            // Never reads past the range, so a response that keeps going does not
                            // overrun into the next range.
                            int read = stream.Read(buff, 0, Overage > buff.Length ? buff.Length : unchecked((int) Overage));
                            if(read > 0) {
                                // Another connection may have taken the end of this range during the
                                // read: bytes past the new end are dropped, under the lock it shrinks
                                // Length with, so no byte is queued twice.
                                lock(Length) {
                                    read = (int) Math.Min(read, Overage);
                                    // Queued before complete is raised, so the offset is computed from
                                    // the count before this read.
                                    Owner.AddBufferToList(position + complete.Value, buff, read);

                                    complete.IncValue(read);
                                }

                                // Speed is the average in bytes per second since the start, and only
                                // the maximum seen is kept.
                                maxSpeed.SetValueForMax((long) complete / sw.Elapsed.TotalSeconds);
                            }
                            else
                                // Read gives 0 only at the end of the stream: the server closed the
                                // range before its end.
                                throw new EndOfStreamException();
                        }
                    }
                    catch(Exception ex) {
                        // A failed read ends the range as a failed request does.
                        Exception = ex;
                        return null;
                    }
                    finally {
                        // Closed (which frees the connection) and cleared, so that a later
                        // DownloadAsync on this Info sends a new ranged request instead of reusing
                        // this stream.
                        response.Dispose();
                        response = null;
                    }

                    return this;
                }, cts.Token);
            }

            public void CancelAsync() {
                cts?.Cancel();
            }

            public void CancelAsyncAndWait() {
                cts?.Cancel();
            }

            protected override void Dispose(bool disposing) {
                base.Dispose(disposing);
                response?.Dispose();
                request.Abort();
            }
        }

        private readonly List<BufferInfo> bufferList = new List<BufferInfo>();

        private long complete;
        private CancellationTokenSource cts;

        private byte threads = 1;

        /// <summary>
        /// The value is checked against IsBusy, so it can only be changed between downloads.
        /// </summary>
        public byte Threads {
            get => threads;
            set {
                if(value == 0)
                    throw new Exception("0线程臣妾做不到啊。");
                if(value > 5)
                    throw new ArgumentException($"“{nameof(Threads)}”最小数量:1，最大数量:5 。", nameof(Threads));
                if(IsBusy)
                    throw new Exception("下载任务正在运行时不能修改线程数。");

                threads = value;
            }
        }

        public bool IsBusy { get; private set; }
        public long FileSize { get; private set; }

        public async Task<string> StartAsync(string fileName, bool computeMd5, params string[] urls) {
            if(IsBusy)
                throw new ArgumentException("已经有其它下载线程正在运行。");
            if(string.IsNullOrEmpty(fileName))
                throw new ArgumentException("“fileName”不能为 Null 或空。", nameof(fileName));
            if(urls == null || urls.Length < 1)
                throw new ArgumentException("“urls”不能为 Null 或空 。", nameof(urls));

            IsBusy = true;

            cts = new CancellationTokenSource();
            // Counts and chunks of an earlier download are not this one's.
            complete = 0;
            lock(bufferList)
                bufferList.Clear();

            List<Info> infos = new List<Info>();
            // Each URL gets Threads connections, so with 2 URLs and 3 threads the file is split
            // into 6 ranges.
            foreach(string url in urls) {
                for(int i = 0; i < Threads; i++)
                    infos.Add(new Info(this, url));
            }

            try {
                // The first connection's full response supplies the size and is then reused for range
                // 0.
                FileSize = await Task.Factory.StartNew(infos[0].GetLength, cts.Token);
                if(infos[0].Exception != null)
                    return infos[0].Exception.Message;

                string md5 = null;
                // 创造文件
                using(var fsw = File.Create(fileName + ".dl")) {
                    // 分配线程
                    long average = FileSize / infos.Count;
                    // The remainder is spread one extra byte per range from the first range onward,
                    // e.g. 10 bytes over 3 ranges gives 4, 3, 3.
                    long remainder = FileSize % infos.Count;
                    long position = 0;

                    Action<Task<Info>> onThreadCompleted = null;
                    // When a range finishes, its connection takes over work from the range with the
                    // most bytes still to go.
                    onThreadCompleted = task => {
                        if(task.IsCanceled)
                            return;
                        // One finished range at a time picks the work to take over.
                        lock(infos) {
                            // Result is null when a range request or read failed; that fails the
                            // download, so nothing is taken over.
                            Info info = task.Result;
                            if(info == null)
                                return;

                            // 获取剩余最多的
                            long max;
                            Info infoMax = null;
                            foreach(Info item in infos) {
                                max = item.Overage;
                                // Ranges that are cancelled or finished cannot be split.
                                if(!item.IsCanceled && max != 0) {
                                    if(infoMax == null)
                                        infoMax = item;
                                    else if(max > infoMax.Overage)
                                        infoMax = item;
                                }
                            }

                            if(infoMax == null)
                                return;

                            max = infoMax.Overage;

                            // 最大速度小于当前结束项的速度则无意义分线程。
                            if(info.MaxSpeed < infoMax.MaxSpeed)
                                return;

                            // 如果最大剩余文件小于结束项的最大速度则无意义分线程。
                            if(max < info.MaxSpeed || info.MaxSpeed / 2 > infoMax.MaxSpeed) {
                                // 不能分线程的操作
                                // 只能结束资源所在线程，启动新的线程
                                infoMax.CancelAsync();
                                // Waits so that Complete no longer changes before the resume position is
                                // read. A range cancelled before its task started ends as a canceled task,
                                // whose Wait throws.
                                try {
                                    infoMax.Task.Wait();
                                }
                                catch(AggregateException) { }
                                // What is left is read after the wait: the range went on until it stopped,
                                // and may have finished, which leaves nothing to ask for.
                                long pos = infoMax.Position + infoMax.Complete;
                                if(infoMax.Overage > 0)
                                    info.DownloadAsync(pos, infoMax.Overage).ContinueWith(onThreadCompleted);
                                return;
                            }

                            lock(infoMax.Length) {
                                max = infoMax.Overage;
                                // The range may have finished since it was picked.
                                if(max == 0)
                                    return;
                                // The finishing connection takes the upper half, rounded up: 7 remaining
                                // bytes gives 4 to the new range and 3 kept.
                                long maxLen = max - max / 2;
                                // Shrinks the old range first, so the running loop stops at the new end
                                // before the taken bytes are read twice.
                                infoMax.Length.IncValue(-maxLen);
                                long pos = infoMax.Position + (long) infoMax.Length;
                                info.DownloadAsync(pos, maxLen).ContinueWith(onThreadCompleted);
                            }
                        }
                    };

                    for(int i = 0; i < infos.Count; i++) {
                        // The range length is cast to int, which limits each initial range to
                        // int.MaxValue bytes.
                        int length = unchecked((int) average);
                        if(remainder > 0) {
                            ++length;
                            --remainder;
                        }

                        infos[i].DownloadAsync(position, length).ContinueWith(onThreadCompleted);

                        position += length;
                    }

                    Stopwatch sw = Stopwatch.StartNew();
                    // The loop ends by counting written bytes, not by waiting on tasks, so every byte
                    // of FileSize must arrive exactly once.
                    while(complete < FileSize) {
                        // A failed range ends the download with its error, as a failed length does;
                        // CancelAsync ends it with OperationCanceledException.
                        Info failed = infos.FirstOrDefault(item => item.Exception != null);
                        if(failed != null)
                            return failed.Exception.Message;
                        cts.Token.ThrowIfCancellationRequested();

                        BufferInfo buff;
                        lock(bufferList)
                            buff = bufferList.FirstOrDefault();

                        if(buff == null)
                            Thread.Sleep(20);
                        else {
                            // Chunks come in any order, so each write seeks to its own offset.
                            fsw.Position = buff.Position;
                            fsw.Write(buff.Data, 0, buff.Length);

                            complete += buff.Length;

                            lock(bufferList)
                                bufferList.Remove(buff);

                            Console.WriteLine(DoubleHelper.ToMaxDataUnit(complete / sw.Elapsed.TotalSeconds) + "/s");
                        }
                    }

                    if(computeMd5)
                        md5 = Hash.Md5(fsw);

                    fsw.Flush();
                }

                // Writing goes to ".dl" first; the target is replaced only after the download
                // finishes.
                if(File.Exists(fileName))
                    File.Delete(fileName);
                File.Move(fileName + ".dl", fileName);

                return md5;
            }
            finally {
                // However the download ends, its ranges stop, their connections close and the
                // downloader is free again.
                cts.Cancel();
                infos.ForEach(item => item.Dispose());
                IsBusy = false;
            }
        }

        public void CancelAsync() {
            cts?.Cancel();
        }

        public void AddBufferToList(long position, byte[] bytes, int length) {
            lock(bufferList)
                bufferList.Add(new BufferInfo(position, bytes, length));
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposal happens as soon as the task is returned, while the download it started is still
        /// running.
        /// </summary>
        public static Task<string> StartAsync(string fileName, byte threads, params string[] urls) {
            using(MultiDownload download = new MultiDownload() {
                Threads = threads
            }) {
                return download.StartAsync(fileName, true, urls);
            }
        }
    }
}
