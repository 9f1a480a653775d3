/*
 * Copies a file through the Win32 CopyFileEx call so the copy can report progress, be paused,
 * resumed, cancelled and throttled. CopyFile resolves the destination path, restarts a stopwatch
 * and, if a Progress handler exists, passes CopyProgressMethod as the native progress routine.
 * That callback waits on the pause event, checks the cancel flag, waits out the speed limit,
 * raises Progress and returns the handler's chosen result to Windows. Other threads control a
 * running copy through the shared ManualResetEvent and cancel flag, and Completed fires once per
 * CopyFile call.
 */
using System;
using sellavio;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Bribevan
{
    public class CopyFileEx : Disposable
    {
        /// <summary>
        /// Signature the marshaller turns into the native progress routine that Windows calls on
        /// the copying thread.
        /// </summary>
        private delegate ProgressResult CopyProgressDelegate(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, ProgressReason dwCallbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

        /// <summary>
        /// Windows passes StreamSwitch when a new stream starts and ChunkFinished after each chunk
        /// is written.
        /// </summary>
        public enum ProgressReason : uint
        {
            ChunkFinished = 0,
            StreamSwitch = 1
        }

        /// <summary>
        /// Returned to Windows from the callback: Continue goes on, Cancel aborts, Stop halts the
        /// copy, and Quiet goes on without further callbacks.
        /// </summary>
        public enum ProgressResult : uint
        {
            Continue = 0,
            Cancel = 1,
            Stop = 2,
            Quiet = 3
        }

        /// <summary>
        /// Passed unchanged to the native call as its copy flags.
        /// </summary>
        [Flags]
        public enum CopyOptions : uint
        {
            None = 0,
            FailIfDestinationExists = 0x1,
            Restartable = 0x2,
            OPEN_SOURCE_FOR_WRITE = 0x4,
            AllowDecryptedDestination = 0x8,
            CopySymlink = 0x800,
            NoBuffering = 0x1000
        }

        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(string source, string destination, object state, long totalFileSize, long totalBytesTransferred, TimeSpan totalTime, TimeSpan lastTime, ProgressReason reason)
            {
                Source = source;
                Destination = destination;
                this.State = state;
                this.TotalFileSize = totalFileSize;
                this.TotalBytesTransferred = totalBytesTransferred;
                this.TotalTime = totalTime;
                this.LastTime = lastTime;
                this.Reason = reason;
            }

            /// <summary>
            /// True only on the callback for the last chunk, when every byte has been transferred.
            /// </summary>
            public bool IsCompleted => Reason == ProgressReason.ChunkFinished && TotalBytesTransferred == TotalFileSize;

            public string Source { get; }

            public string Destination { get; }

            public object State { get; }

            public long TotalFileSize { get; }

            /// <summary>字节数</summary>
            public long TotalBytesTransferred { get; }

            public TimeSpan TotalTime { get; }

            /// <summary>
            /// Stopwatch time of the previous callback, so TotalTime minus LastTime is the gap
            /// between callbacks.
            /// </summary>
            public TimeSpan LastTime { get; }

            /// <summary>平均速度（每秒字节数）</summary>
            public long AverageSpeedBySeconds => (long)(TotalBytesTransferred / TotalTime.TotalMilliseconds * 1000);

            /// <summary>当前速度（每秒字节数）</summary>
            public long SpeedBySeconds => (long)(ProgressBytes / (TotalTime - LastTime).TotalMilliseconds * 1000);

            /// <summary>
            /// Example: 512 of 2048 bytes gives 0.25 × 100 = 25.
            /// </summary>
            public byte Percentage => (byte)(TotalBytesTransferred / (double)TotalFileSize * 100);

            public ProgressReason Reason { get; }
            public ProgressResult Progress { get; set; }
            public static long ProgressBytes = 0x100000; //1M
        }

        public class CompletedEventArgs : EventArgs
        {
            public CompletedEventArgs()
            {
            }

            public CompletedEventArgs(Exception error)
            {
                this.Error = error;
            }

            /// <summary>
            /// A completion without an error counts as success.
            /// </summary>
            public bool IsCompleted => Error == null;

            public Exception Error { get; }
        }

        #region Fields

        /// <summary>进度处理Event</summary>
        public event EventHandler<ProgressEventArgs> Progress;
        /// <summary>结束处理Event</summary>
        public event EventHandler<CompletedEventArgs> Completed;

        /// <summary>
        /// Starts signalled; while it is reset, the callback thread blocks.
        /// </summary>
        readonly ManualResetEvent pauseEvent;
        readonly Stopwatch stopwatch;
        TimeSpan LastTime;
        /// <summary>
        /// Chunk size learned from the first ChunkFinished callback; once set it is kept for later
        /// copies on this instance.
        /// </summary>
        long ProgressBytes;
        private delegate void CopyFileDelegate(string src, string dest);

        #endregion

        #region External

        [DllImport("kernel32.dll", EntryPoint = "CopyFileEx", SetLastError = true, CharSet = CharSet.Auto)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool CopyFileExApi(string lpExistingFileName, string lpNewFileName, CopyProgressDelegate lpProgressRoutine, IntPtr lpData, IntPtr pbCancel, CopyOptions dwCopyFlags);

        #endregion

        #region Properties

        /// <summary>用戶状态</summary>
        public object State { get; set; }

        /// <summary>处理的选项</summary>
        public CopyOptions Options { get; set; }

        /// <summary>速度限制</summary>
        public long SpeedLimit
        {
            get
            {
                // The lock lets the callback thread read a value set from another thread.
                lock (this) return speedLimit;
            }
            set
            {
                lock (this) speedLimit = value;
            }
        }
        private long speedLimit;
        private readonly Locker<bool> cancel = new Locker<bool>();

        private string Source;
        private string Destination;

        #endregion

        #region Constructors

        public CopyFileEx()
        {
            this.pauseEvent = new ManualResetEvent(true);
            this.stopwatch = new Stopwatch();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            stopwatch.Stop();
        }

        #endregion

        /// <summary>进度处理</summary>
        private ProgressResult CopyProgressMethod(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, ProgressReason dwCallbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
        {
            // Windows waits for this callback to return, so blocking here halts the whole copy
            // while paused.
            pauseEvent.WaitOne();
            // On the first chunk, the bytes transferred so far equal one chunk's size.
            if (ProgressBytes == 0 && dwCallbackReason == ProgressReason.ChunkFinished)
            {
                ProgressBytes = TotalBytesTransferred;
                ProgressEventArgs.ProgressBytes = ProgressBytes;
            }
            TimeSpan time;
            // Spins in 1 ms sleeps until cancelled or until one chunk over the time since the last
            // callback is at most SpeedLimit plus one chunk; e.g. 1 MiB in 0.5 s is 2 MiB/s, which
            // passes when SpeedLimit is 1 MiB/s.
            while (true)
            {
                if (cancel) { return ProgressResult.Cancel; }
                time = stopwatch.Elapsed;
                if (SpeedLimit <= 0) break;
                if (ProgressBytes <= 0) break;
                if ((long)(ProgressBytes / (time - LastTime).TotalSeconds) <= (SpeedLimit + ProgressBytes)) break;
                Thread.Sleep(1); //速度限制
            }

            ProgressEventArgs args = new ProgressEventArgs(Source, Destination, State, TotalFileSize, TotalBytesTransferred, time, LastTime, dwCallbackReason);
            // Stopping here freezes TotalTime at the final chunk.
            if (args.IsCompleted) stopwatch.Stop();
            Progress?.Invoke(this, args);
            LastTime = time;
            // A handler that leaves Progress unset returns Continue, its default value 0.
            return args.Progress;
        }

        /// <summary>复制文件</summary>
        public void CopyFile(string source, string destination)
        {
            this.Source = source ?? throw new ArgumentNullException(nameof(source));
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            // Examples: "D:" becomes "D:\" plus the source file name; a path ending in the
            // separator, or an existing directory, gets the file name appended; any other path is
            // used as the full target file path.
            this.Destination = StringHelper.Last(destination) == Path.VolumeSeparatorChar ? Path.Combine(destination + Path.DirectorySeparatorChar, PathHelper.GetFileName(Source)) : (StringHelper.Last(destination) == Path.DirectorySeparatorChar || Directory.Exists(destination) ? Path.Combine(destination, PathHelper.GetFileName(Source)) : destination);
            // With no handler no callback is passed, so pause, cancel and the speed limit have no
            // effect on that copy.
            CopyProgressDelegate progressMethod = Progress == null ? null : new CopyProgressDelegate(CopyProgressMethod);

            // A new copy's speeds start from its own start, not the last copy's last callback.
            LastTime = TimeSpan.Zero;
            stopwatch.Restart();
            // Blocks until the copy ends; with no cancel pointer, a copy can only be stopped
            // through the callback's result.
            if (CopyFileExApi(source, Destination, progressMethod, IntPtr.Zero, IntPtr.Zero, Options))
            {
                Completed?.Invoke(this, new CompletedEventArgs());
            }
            else
            {
                // The parameterless Win32Exception reads the last Win32 error, which SetLastError
                // = true keeps from the failed call.
                Completed?.Invoke(this, new CompletedEventArgs(new Win32Exception()));
            }
            // A cancel stops this copy only; the next one starts uncancelled.
            cancel.SetValue(false);
        }
        /// <summary>复制文件（复制异步）</summary>
        public async Task CopyFileTaskAsync(string source, string destination)
        {
            // An exception thrown by CopyFile ends the returned task, where the caller can see it.
            await Task.Factory.StartNew(() => CopyFile(source, destination));
        }
        /// <summary>暂停操作（异步）</summary>
        public void PauseTaskAsync()
        {
            // The next progress callback then waits until ResumeTaskAsync is called.
            pauseEvent.Reset();
        }
        /// <summary>继续操作（异步）</summary>
        public void ResumeTaskAsync()
        {
            pauseEvent.Set();
        }
        /// <summary>取消操作（异步）</summary>
        public void CancelTaskAsync()
        {
            // Cancel holds until the copy that it stops (the running or the next one) has ended.
            cancel.SetValue(true);
            // Wakes a paused callback so it reaches the cancel check instead of staying blocked.
            ResumeTaskAsync();
        }
    }
}
