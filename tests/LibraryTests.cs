using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bribevan;
using Newtonsoft.Json;
using Xunit;
using ModifierKeys = Bribevan.ModifierKeys;

namespace sellavio.Tests
{
    // Bribevan's classes as callers use them, in a fresh working folder.
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, and relative paths below resolve there because the
        /// current directory is switched to it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sellavio-lib-" + Guid.NewGuid().ToString("N")), home = Environment.CurrentDirectory;

        public LibraryTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // The current directory is restored first, because Windows will not delete a folder
            // that a process holds as its current directory.
            Environment.CurrentDirectory = home;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IniFileWritesReadsListsAndDeletes()
        {
            var ini = New("IniFile", "a.ini");
            Assert.Equal("d", Call(ini, "Read", "s", "k", "d"));
            Call(ini, "Write", "s", "k", "v");
            Call(ini, "Write", "s", "e", "");
            Call(ini, "Write", "t", "x", "y");
            Assert.Equal("v", Call(ini, "Read", "s", "k", "d"));
            // Read() lists the sections, Read(s) that section's keys and Read(s, true) its values,
            // in file order. The value of e is empty, hence "v ".
            Assert.Equal(new[] { "s t", "k e", "v " }, new[] { Call(ini, "Read"), Call(ini, "Read", "s"), Call(ini, "Read", "s", true) }.Select(a => string.Join(" ", (string[])a)));
            // An empty value exists; a missing key or section does not.
            Assert.Equal(new object[] { true, false, true, false }, new[] { Call(ini, "Exists", "s", "e"), Call(ini, "Exists", "s", "z"), Call(ini, "Exists", "t"), Call(ini, "Exists", "u") });
            Call(ini, "Delete", "s", "k");
            Call(ini, "Delete", "t");
            // Deleting a key keeps its section, while deleting a section removes it whole.
            Assert.Equal("[s]\r\ne=\r\n", File.ReadAllText("a.ini"));
            Call(ini, "Write", "s", new[] { "a", "b" });
            // Writing an array replaces the section's keys with 0, 1, ... in order.
            Assert.Equal("[s]\r\n0=a\r\n1=b\r\n", File.ReadAllText("a.ini"));
            Call(ini, "Clear", "s");
            // Clear empties a section but keeps its header.
            Assert.Equal("[s]\r\n", File.ReadAllText("a.ini"));
        }

        [Fact]
        public void IniReadsBoolsNumbersSecretsAndGbk()
        {
            var gbk = Encoding.GetEncoding(936);
            // The file is written in code page 936 and FileEncoding is set to match, so 中文 reads
            // back intact.
            File.WriteAllBytes("b.ini", gbk.GetBytes("[s]\r\nt=true\r\nz=0\r\non=开启\r\noff=关\r\nodd=maybe\r\nn=42\r\ncn=中文\r\n"));
            var ini = New("IniFile", "b.ini");
            Call(ini, "set_FileEncoding", gbk);
            // "true" and "开启" read as true, "0" and "关" as false. "maybe" and a missing key give
            // the default passed, which is true only for odd.
            Assert.Equal(new object[] { true, false, true, false, true, false }, new[] { "t", "z", "on", "off", "odd", "none" }.Select(k => Call(ini, "Read", "s", k, k == "odd")));
            Assert.Equal(42, Call(ini, "Read", "s", "n", 7));
            // A value that is not a number also gives the default.
            Assert.Equal(7, Call(ini, "Read", "s", "odd", 7));
            Assert.Equal("中文", Call(ini, "Read", "s", "cn", ""));
            Call(ini, "Write", "s", "b", true);
            // Given a key, the value is stored encrypted, so the plain text never reaches the
            // file. Reading it back needs the same key.
            Call(ini, "Write", "s", "p", "secret", "key");
            Assert.Equal("1", Call(ini, "Read", "s", "b", ""));
            Assert.DoesNotContain("secret", File.ReadAllText("b.ini"));
            Assert.Equal("secret", Call(ini, "Read", "s", "p", "key", "d"));
            Assert.Equal("d", Call(ini, "Read", "s", "none", "key", "d"));
            // A blank path names the executable's .ini (the test host has no entry assembly).
            var exe = Assembly.GetEntryAssembly()?.Location ?? System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            Assert.Equal(Path.ChangeExtension(exe, ".ini"), Call(New("IniFile", " "), "get_FilePath"));
        }

        [Fact]
        public void IniTextParsesByItsRules()
        {
            File.WriteAllText("c.ini", "k=before any section\r\n[Main]\r\n\"a=b\"=1\r\nkey=first\r\nKEY=second\r\n ;c=d\r\nflag\r\n spaced = v \r\n[abc\r\n[main]\r\nextra=x\r\n");
            var ini = New("IniText", "c.ini");
            // Sections match ignoring case, so [Main] and [main] merge, and a key before any
            // section belongs to none. A quoted key may hold '=', a line whose first non-blank is
            // ';' is a comment, and "[abc" without its bracket is a key.
            Assert.Equal(new[] { "a=b", "key", "flag", "spaced ", "[abc", "extra" }, Call(ini, "Read", "MAIN"));
            // Duplicate keys keep the first value, and a key without '=' reads null. Each line is
            // trimmed and split at the first '=', so " spaced = v " gives key "spaced " and value
            // " v".
            Assert.Equal(new[] { "1", "first", null, " v", null, "x" }, new[] { "a=b", "KEY", "flag", "spaced ", "[abc", "extra" }.Select(k => Call(ini, "Read", "main", k, "d")));
            Assert.Equal("d", Call(ini, "Read", "none", "k", "d"));
            Assert.Empty((string[])Call(ini, "Read", "none"));
            // Read of a missing section gives the default or an empty list, while the indexer
            // throws.
            Assert.Throws<KeyNotFoundException>(() => Call(ini, "get_Item", "none"));
            // With true, case counts: Main and main stay apart, and key and KEY are both kept.
            var exact = New("IniText", "c.ini", true);
            Assert.Equal(new[] { "a=b", "key", "KEY", "flag", "spaced ", "[abc" }, Call(exact, "Read", "Main"));
            Assert.Equal(new[] { "extra" }, Call(exact, "Read", "main"));
        }

        [Fact]
        public void LogAppendsWithTimeAndReWrites()
        {
            var path = $@"log\{DateTime.Now:yyyyMMdd}\x.log";
            var file = path.Replace('\\', '/');
            // The static Append stamps the time in brackets, chained Appends add plain lines, and
            // an empty Append adds an empty line. new Log(path, false) writes without a stamp, and
            // Enable = false writes nothing.
            Log.Append(path, "one").Append(" ").Append();
            new Log(path, false).Append("two");
            new Log(path) { Enable = false }.Append("three");
            var lines = File.ReadAllLines(file);
            Assert.Matches(@"^\[.+\]one$", lines[0]);
            Assert.Equal(new[] { " ", "", "two" }, lines.Skip(1));
            // ReWrite replaces the whole file, with no stamp and no line end.
            new Log(path).ReWrite("new");
            Assert.Equal("new", File.ReadAllText(file));
        }

        [Fact]
        public async Task JsonWebClientKeepsCookiesAndPostsFormsAndJson()
        {
            using (Serve(EchoJson, out var url))
            using (var web = new JsonWebClient { BaseAddress = url })
            {
                // The login answer sets a cookie that every later request, sync or async, sends
                // back.
                web.DownloadString("login");
                Assert.Equal("s1", (await web.DownloadJsonTaskAsync<Dictionary<string, string>>("echo"))["cookie"]);
                // A NameValueCollection is posted as a form, with spaces encoded as '+'.
                var form = web.UploadJson<Dictionary<string, string>>("echo", new NameValueCollection { { "a", "1" }, { "b", "x y" } });
                Assert.Equal(new[] { "application/x-www-form-urlencoded", "a=1&b=x+y", "s1" }, new[] { form["type"], form["body"], form["cookie"] });
                dynamic json = web.UploadJson("echo", "{\"q\":1}");
                Assert.Equal("{\"q\":1}", (string)json.body);
                Assert.Equal("GET", (string)(await web.DownloadJsonTaskAsync("echo")).method);
                // An async call sends the client's headers too.
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                Assert.Equal("application/json", (await web.UploadJsonTaskAsync<Dictionary<string, string>>("echo", "{}"))["type"]);
            }
        }

        [Fact]
        public async Task JsonWebClientReportsServerErrorsAndCancels()
        {
            using (var release = new ManualResetEventSlim())
            using (Serve(c => { if (c.Request.Url.AbsolutePath == "/slow") release.Wait(5000); EchoJson(c); }, out var url))
            using (var web = new JsonWebClient { BaseAddress = url })
            {
                // A failed request returns null and keeps the error body. Reading LastErrorString
                // does not clear it.
                Assert.Null(web.DownloadString("fail"));
                Assert.Equal(new[] { "{\"error\":\"boom\"}", "{\"error\":\"boom\"}" }, new[] { web.LastErrorString, web.LastErrorString });
                // Text that is not JSON yields null, with the parse exception kept in
                // LastConvertError.
                Assert.Null(web.DownloadJson("text"));
                Assert.IsType<JsonReaderException>(web.LastConvertError);
                Assert.Null(await web.DownloadJsonTaskAsync<Dictionary<string, string>>("fail"));
                Assert.IsType<WebException>(web.LastConvertError);
                // Cancelling disposes the clone the async call runs on.
                var slow = web.DownloadJsonTaskAsync<Dictionary<string, string>>("slow");
                web.CancelAsync();
                Assert.True(slow.Wait(2000));
                Assert.True(slow.Result == null && ((WebException)web.LastConvertError).Status == WebExceptionStatus.RequestCanceled);
                Assert.Empty(web.Get<List<CookieWebClient>>("CloneList"));
                release.Set();
                // Clones made and disposed on many threads at once are all listed, then all gone.
                var clones = new System.Collections.Concurrent.ConcurrentBag<JsonWebClient>();
                // 5000 clones made from parallel threads check that CloneList loses no additions
                // or removals.
                Parallel.For(0, 5000, _ => clones.Add(web.Clone()));
                Assert.Equal(5000, web.Get<List<CookieWebClient>>("CloneList").Count);
                Parallel.ForEach(clones, c => c.Dispose());
                Assert.Empty(web.Get<List<CookieWebClient>>("CloneList"));
            }
        }

        [Fact]
        public async Task MultiDownloadFetchesRangesIntoOneFile()
        {
            var data = new byte[300_000];
            new Random(1).NextBytes(data);
            using (Serve(c => ServeRange(c, data), out var url))
            using (var dl = new MultiDownload { Threads = 3 })
            {
                // The same downloader fetches a second time.
                for (var i = 0; i < 2; i++)
                {
                    var run = dl.StartAsync("got.bin", true, url + "f");
                    // The bounded wait makes a hang fail the test instead of blocking the run.
                    Assert.True(await Task.WhenAny(run, Task.Delay(10000)) == run, "download hangs");
                    Assert.Equal(data, File.ReadAllBytes("got.bin"));
                    // The result is the lowercase hex MD5 of the data, and the .dl work file is
                    // gone once the download is done.
                    Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "").ToLower(), run.Result);
                    Assert.False(File.Exists("got.bin.dl"));
                }
            }
        }

        [Fact]
        public async Task MultiDownloadRejectsBadArgumentsAndReportsHttpErrors()
        {
            using (Serve(c => c.Response.StatusCode = 404, out var url))
            using (var dl = new MultiDownload())
            {
                // Threads accepts only 1 to 5.
                Assert.ThrowsAny<Exception>(() => dl.Threads = 0);
                Assert.Throws<ArgumentException>(() => dl.Threads = 6);
                await Assert.ThrowsAsync<ArgumentException>(() => dl.StartAsync("", false, url));
                await Assert.ThrowsAsync<ArgumentException>(() => dl.StartAsync("x", false));
                // An HTTP error is returned as text holding the status rather than thrown, and
                // leaves neither the file nor the work file.
                Assert.Contains("404", await dl.StartAsync("x", false, url + "none"));
                Assert.False(dl.IsBusy);
                Assert.False(File.Exists("x") || File.Exists("x.dl"));
            }
            // A cancel, a range that fails or comes short, or a file that cannot be made ends the
            // download, and leaves the downloader free.
            var data = new byte[300_000];
            using (var release = new ManualResetEventSlim())
            using (Serve(c =>
            {
                // Requests without Range are answered at once. Ranged ones to /f wait for release,
                // so a cancel lands while the ranges are in flight.
                var ranged = c.Request.Headers["Range"] != null;
                if (ranged && c.Request.Url.AbsolutePath == "/bad") c.Response.StatusCode = 500;
                else if (ranged && c.Request.Url.AbsolutePath == "/short") c.Response.OutputStream.Write(data, 0, 10);
                else { if (ranged) release.Wait(5000); ServeRange(c, data); }
            }, out var url2))
            using (var dl = new MultiDownload { Threads = 2 })
            {
                // Run aside and bounded: a start runs on the caller's thread until its first wait.
                async Task<string> Run(Func<Task<string>> start)
                {
                    var run = Task.Run(start);
                    var ended = await Task.WhenAny(run, Task.Delay(10000)) == run;
                    Assert.True(ended && !dl.IsBusy, "download hangs or stays busy");
                    return await run;
                }
                var slow = Run(() => dl.StartAsync("y", false, url2 + "f"));
                // Waiting until the size is known puts the cancel in the middle of the download.
                SpinWait.SpinUntil(() => dl.FileSize > 0, 5000);
                dl.CancelAsync();
                // A cancel throws instead of returning text.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => slow);
                // A failed range returns its status as text, and a short range returns the
                // EndOfStreamException message.
                Assert.Contains("500", await Run(() => dl.StartAsync("y", false, url2 + "bad")));
                Assert.Equal(new EndOfStreamException().Message, await Run(() => dl.StartAsync("y", false, url2 + "short")));
                // The file cannot be made in a folder that does not exist, so an IOException is
                // thrown.
                await Assert.ThrowsAnyAsync<IOException>(() => Run(() => dl.StartAsync("none/y", false, url2 + "bad")));
                // This frees handler threads still held by the cancelled run.
                release.Set();
            }
        }

        [Fact]
        public void EnumDirectoryWalksFiltersCancelsAndRunsOnThreads()
        {
            var root = Tree();
            // Start with no handlers attached throws.
            Assert.Throws<NullReferenceException>(() => new EnumDirectory().Start(root));
            string Walk(Action<EnumDirectory> set)
            {
                var found = new List<string>();
                var walk = new EnumDirectory();
                set(walk);
                walk.EveryFile += (s, e) => found.Add(e.Name);
                walk.EveryDirectory += (s, e) => { if (!e.Cancel) found.Add(e.Name + "/"); };
                walk.Start(root);
                // Results are sorted ordinally so walk and thread order don't matter. The root
                // comes with an empty name, hence the lone "/".
                return string.Join(" ", found.OrderBy(x => x, StringComparer.Ordinal)) + (walk.IsCompleted ? "" : " (canceled)");
            }
            // desktop.ini and __MACOSX are always left out.
            Assert.Equal("/ a.txt b.LOG c.log c.txt d.txt deep/ e.txt node_modules/ skip.txt sub/", Walk(w => { }));
            // Patterns and excludes apply to files only, so deep/ and sub/ are still listed.
            // "SKIP" matches skip.txt ignoring case, and "modules" drops node_modules by part of
            // its name.
            Assert.Equal("/ a.txt c.txt d.txt deep/ sub/", Walk(w => { w.SetFilePatterns("*.txt"); w.SetExcludeFiles("SKIP"); w.SetExcludeDirectorys("modules"); }));
            // DirectoryLevel 1 walks the root's subfolders but not deep. ".log" also drops b.LOG
            // because extensions match ignoring case.
            Assert.Equal("/ a.txt c.txt e.txt node_modules/ skip.txt sub/", Walk(w => { w.SetExcludeExtensions(".log"); w.DirectoryLevel = 1; }));
            Assert.Equal("/ b.LOG c.log deep/ node_modules/ sub/", Walk(w => w.SetOneIncludeExtensions(".log")));
            // Cancelling the first level-1 folder stops the whole walk after the root's own files,
            // and IsCompleted stays false.
            Assert.Equal("/ a.txt b.LOG skip.txt (canceled)", Walk(w => w.EveryDirectory += (s, e) => e.Cancel = e.Level == 1));
            // On threads Start returns at once and the end comes after every file.
            var count = 0;
            using (var gate = new ManualResetEventSlim())
            using (var ended = new ManualResetEventSlim())
            {
                var multi = new EnumDirectory { ThreadMode = EnumDirectoryThreadMode.Multi };
                multi.EveryFile += (s, e) => { gate.Wait(2000); Interlocked.Increment(ref count); };
                multi.EnumEnd += (s, e) => { if (e.Status == EnumDirectoryEndEventArgs.TaskStatus.Completed) ended.Set(); };
                multi.Start(root);
                // Start has returned while every file handler waits on gate, so EnumEnd cannot
                // have run yet.
                Assert.False(ended.IsSet);
                gate.Set();
                // That is 7 files: the 9 made by Tree less desktop.ini and __MACOSX/f.txt.
                Assert.True(ended.Wait(5000) && count == 7);
            }
            // A handler that throws on a thread ends the walk as not completed.
            using (var ended = new ManualResetEventSlim())
            {
                var failing = new EnumDirectory { ThreadMode = EnumDirectoryThreadMode.Multi };
                var status = EnumDirectoryEndEventArgs.TaskStatus.Completed;
                failing.EveryFile += (s, e) => throw new IOException();
                failing.EnumEnd += (s, e) => { status = e.Status; ended.Set(); };
                failing.Start(root);
                Assert.True(ended.Wait(5000) && status == EnumDirectoryEndEventArgs.TaskStatus.Canceled && !failing.IsCompleted);
            }
        }

        [Fact]
        public void CopyFileExCopiesIntoAFolderWithProgressAndPause()
        {
            // 2.5 MiB is 2621440 bytes. Progress comes every 1 MiB: 0, 1048576, 2097152, then
            // 2621440.
            var data = new byte[(5 << 20) / 2];
            File.WriteAllBytes("src.bin", data);
            Directory.CreateDirectory("out");
            var done = new ManualResetEventSlim();
            var events = new List<CopyFileEx.ProgressEventArgs>();
            using (var copy = new CopyFileEx())
            {
                copy.Progress += (s, e) => events.Add(e);
                copy.Completed += (s, e) => { Assert.True(e.IsCompleted); done.Set(); };
                // The copy is paused before it starts, so nothing completes within 100 ms. The
                // destination is a folder, so the file lands as out/src.bin.
                copy.PauseTaskAsync();
                copy.CopyFileTaskAsync("src.bin", "out");
                Assert.False(done.Wait(100));
                copy.ResumeTaskAsync();
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(data, File.ReadAllBytes("out/src.bin"));
            Assert.Equal(new long[] { 0, 1 << 20, 2 << 20, data.Length }, events.Select(e => e.TotalBytesTransferred));
            Assert.True(events[0].Reason == CopyFileEx.ProgressReason.StreamSwitch && events.Last().IsCompleted && events.Last().Percentage == 100 && !events[2].IsCompleted);
        }

        [Fact]
        public void CopyFileExReportsCancelExistingAndMissingFiles()
        {
            File.WriteAllBytes("src.bin", new byte[3 << 20]);
            File.WriteAllText("old.bin", "old");
            int Copy(string source, string dest, CopyFileEx.CopyOptions options = 0)
            {
                Exception error = null;
                using (var copy = new CopyFileEx { Options = options })
                {
                    // The copy is cancelled at the first progress that has moved bytes.
                    copy.Progress += (s, e) => { if (e.TotalBytesTransferred > 0) copy.CancelTaskAsync(); };
                    copy.Completed += (s, e) => error = e.Error;
                    copy.CopyFile(source, dest);
                }
                // Every case ends with a Win32Exception, and its native code is what gets
                // compared.
                return ((Win32Exception)error).NativeErrorCode;
            }
            Assert.Equal(1235, Copy("src.bin", "new.bin"));
            // A cancelled copy leaves no partial target behind.
            Assert.False(File.Exists("new.bin"));
            Assert.Equal(80, Copy("src.bin", "old.bin", CopyFileEx.CopyOptions.FailIfDestinationExists));
            // FailIfDestinationExists leaves the existing file untouched.
            Assert.Equal("old", File.ReadAllText("old.bin"));
            Assert.Equal(2, Copy("none.bin", "new.bin"));
        }

        [Fact]
        public async Task TcpPingTimesAListenerAndFailsOnAClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            for (var i = 0; i < 10; i++)
            {
                // TcpPing returns milliseconds, or -1 on failure.
                Assert.InRange(NetEx.TcpPing("127.0.0.1", port), 0, 1000);
                using (var client = new TcpClientEx())
                    Assert.True(client.Connect("127.0.0.1", port, 1000) >= 0 && client.IsConnected);
            }
            Assert.InRange(await NetEx.TcpPingTaskAsync("127.0.0.1", port), 0, 1000);
            listener.Stop();
            // Refused: the wait ends with a time, but no connection.
            using (var client = new TcpClientEx())
                Assert.True(client.Connect("127.0.0.1", port, 1000) >= 0 && !client.IsConnected);
            Assert.Equal(-1, IPAddress.Loopback.TcpPing(port));
        }

        [Fact]
        public void IpComputesMasksNetworksAndPings()
        {
            IPAddress A(string s) => IPAddress.Parse(s);
            // A mask's ones must run unbroken from the top. All zeros counts as a mask, and null
            // does not.
            Assert.Equal(new[] { true, true, false, false }, new[] { A("255.255.255.0"), A("0.0.0.0"), A("255.0.255.0"), null }.Select(IP.IsMaskAddress));
            Assert.Equal("0.0.0.0 255.0.0.0 255.255.0.0 255.255.255.0", string.Join(" ", new[] { IPType.Zero, IPType.A, IPType.B, IPType.C }.Select(IP.GetMaskAddress)));
            // A prefix length above 32 throws.
            Assert.Throws<ArgumentException>(() => IP.GetMaskAddress(33));
            var ip = A("127.1.2.77");
            var mask = IP.GetMaskAddress(24);
            Assert.Equal(new[] { A("127.1.2.0"), A("127.1.2.255"), A("127.1.2.1"), ip },
                new[] { ip.GetNetworkAddress(mask), ip.GetBroadcastAddress(mask), ip.GetFirstAvailableAddress(mask), ip.GetFirstAvailableAddress(IPAddress.Broadcast) });
            Assert.True(ip.IsNetwork(A("127.1.2.9"), mask) && !ip.IsNetwork(A("127.1.3.9"), mask));
            // A prefix that is no multiple of 8 cuts inside an octet.
            mask = IP.GetMaskAddress(20);
            Assert.Equal(new[] { A("255.255.240.0"), A("10.1.0.0"), A("10.1.15.255") },
                new[] { mask, A("10.1.2.3").GetNetworkAddress(mask), A("10.1.2.3").GetBroadcastAddress(mask) });
            Assert.InRange(IPAddress.Loopback.Ping(), 0, 1000);
            // A null address pings as -1.
            Assert.Equal(-1, ((IPAddress)null).Ping());
            // All of 127.0.0.4/30 answer pings: no address is free.
            Assert.Throws<Exception>(() => A("127.0.0.4").GetFirstAvailableAddress(IP.GetMaskAddress(30), 500));
        }

        [Fact]
        public void LockersAndBitsKeepTheirRules()
        {
            // The count starts at 1. 1000 increments make it 1001, then adding 5 makes 1006.
            var count = new IntLocker(1);
            Parallel.For(0, 1000, _ => count.IncValue());
            Assert.Equal(1006, count.IncValue(5));
            // SetValueForMax only raises the value: 3 leaves 1006, while 2000 replaces it.
            count.SetValueForMax(3);
            Assert.True(count.IsBetween(1006, 1006));
            count.SetValueForMax(2000);
            Assert.True(count.IsBetween(2000, 2000) && !count.IsBetween(0, 1999));
            var since = new DateTimeLocker(DateTime.Now.AddMinutes(-1));
            // ToNow(true) returns the span and resets the start to now.
            Assert.True(since.ToNow(true).TotalSeconds >= 60 && since.ToNow().TotalSeconds < 5);
            var locks = new StringListLocker();
            // Lock fails on a name already held, and UnLock fails on a free one.
            Assert.Equal(new[] { true, false, true, false }, new[] { locks.Lock("a"), locks.Lock("a"), locks.UnLock("a"), locks.UnLock("a") });
            // MakeWord puts its first argument in the low byte: (0x12, 0x34) gives 0x3412. -98304
            // is 0xFFFE8000, so its words read signed as -2 and -32768. MakeLong(-1, 1) keeps only
            // the low 16 bits of -1.
            Assert.Equal(new long[] { 0x3412, 0x56781234, 0x20001, 0x1FFFF, -2, -32768, 0xABCD, 0x1234, 0x12, 0x34 }, new long[] { Bit.MakeWord(0x12, 0x34), Bit.MakeDword(0x1234, 0x5678), Bit.MakeLong(1, 2), Bit.MakeLong(-1, 1),
                (-98304).HiWord(), (-98304).LoWord(), 0xABCD1234u.HiWord(), 0xABCD1234u.LoWord(), ((ushort)0x1234).HiByte(), ((ushort)0x1234).LoByte() });
        }

        [Fact]
        public void FileExFindsTheFirstFileAndSearchesParents()
        {
            Directory.CreateDirectory("a/b/c");
            File.WriteAllText("top.txt", "");
            File.WriteAllText("a/b/mid.txt", "");
            // Blank paths are skipped and the first existing file wins, returned as a full path.
            // When none is found the result is "".
            Assert.True(FileEx.Exists(out var first, " ", "none.txt", "a/b/mid.txt", "top.txt") && first == Path.Combine(dir, "a/b/mid.txt"));
            Assert.False(FileEx.Exists(out first, "none.txt") || first != "");
            var top = Path.Combine(dir, "top.txt");
            // The name is trimmed and looked for in each listed folder in turn, " . " being the
            // current one.
            Assert.True(FileEx.Exists(" top.txt ", out first, "a", " . ") && first == top);
            // The number is how many parent levels to climb. From a/b/c, 3 reaches dir, where
            // top.txt is, while 2 stops at a.
            Assert.True(FileEx.Exists("a/b/c", 3, "top.txt", out first) && first == top);
            Assert.Equal(new[] { false, true, false, true }, new[] { FileEx.Exists("a/b/c", 2, "top.txt", out _), FileEx.Exists("a/b/c", 1, "mid.txt", out _),
                FileEx.Exists("a/b/c", 0, "mid.txt", out _), FileEx.Exists(0, "top.txt", out _) });
            // Without the setup key (as on Mono) no version is known.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                Assert.True(key == null ? Framework.GetVersions() == null : Framework.GetVersions() >= new Version(4, 5));
        }

        [Fact]
        public void DisplaySettingsChangesTheResolution()
        {
            var display = new DisplaySettings();
            // This changes the real display, which is left at 1024x768 at the end.
            display.ChangeResolution(1280, 720);
            Assert.Equal((1280, 720), Current(out _));
            // A size the display lacks is refused; CDS_TEST only checks a mode.
            display.ChangeResolution(1000, 1000);
            Current(out var mode);
            mode.dmPelsWidth = 1920;
            mode.dmPelsHeight = 1080;
            Assert.Equal(DisplaySettings.DISP_CHANGE_SUCCESSFUL, DisplaySettings.ChangeDisplaySettings(ref mode, DisplaySettings.CDS_TEST));
            Assert.Equal((1280, 720), Current(out _));
            display.ChangeResolution(1024, 768);
        }

        [Fact]
        public void SystemHotKeyRegistersCallsAndDeletes()
        {
            using (var form = new Form())
            using (var modals = new Modals())
            {
                var hits = 0;
                var keys = new SystemHotKey(form);
                var id = keys.Reg(() => hits++, ModifierKeys.Control, Keys.F9);
                Assert.Equal(1024 + 0x0278, id);
                Assert.Equal(1024 + 0x0674, keys.Reg(() => hits += 10, Keys.Control | Keys.Shift | Keys.F5));
                // No key; a key held already (here, then elsewhere): 0 and a message.
                Assert.Equal(0, keys.Reg(() => { }, Keys.Control) + keys.Reg(() => { }, ModifierKeys.Control, Keys.F9));
                using (var other = new SystemHotKey(form))
                    Assert.Equal(0, other.Reg(() => { }, ModifierKeys.Control, Keys.F9));
                Assert.Equal(new[] { "你已经注册过这个热键了啊！", "热键被占用！" }, modals.Texts);
                // PreFilterMessage returns true when it runs a registered hotkey, and 1 + 10 hits
                // make 11.
                Assert.True(Hotkey(keys, id) && Hotkey(keys, 1024 + 0x0674));
                Assert.Equal(11, hits);
                keys.Delete(ModifierKeys.Control, Keys.F9);
                Assert.False(Hotkey(keys, id));
                // Dispose releases the registrations, so a new instance gets the same id again.
                keys.Dispose();
                using (var again = new SystemHotKey(form))
                    Assert.Equal(1024 + 0x0674, again.Reg(() => { }, Keys.Control | Keys.Shift | Keys.F5));
            }
        }

        private static bool Hotkey(SystemHotKey keys, int id)
        {
            // WM_HOTKEY carries the hotkey id in wParam.
            var m = Message.Create(IntPtr.Zero, (int)enumWinMsg.WM_HOTKEY, (IntPtr)id, IntPtr.Zero);
            return keys.PreFilterMessage(ref m);
        }

        private static (int, int) Current(out DisplaySettings.DEVMODE mode)
        {
            mode = new DisplaySettings.DEVMODE();
            DisplaySettings.EnumDisplaySettings(null, DisplaySettings.ENUM_CURRENT_SETTINGS, ref mode);
            return (mode.dmPelsWidth, mode.dmPelsHeight);
        }

        private string Tree()
        {
            var root = Path.Combine(dir, "root");
            // Nine files, of which desktop.ini and __MACOSX are the ones a walk always leaves out.
            foreach (var f in new[] { "a.txt", "b.LOG", "skip.txt", "desktop.ini", "sub/c.txt", "sub/c.log", "sub/deep/d.txt", "node_modules/e.txt", "__MACOSX/f.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
                File.WriteAllText(Path.Combine(root, f), f);
            }
            return root;
        }

        // login sets a cookie, fail answers 500, text is no JSON; others echo the request.
        private static void EchoJson(HttpListenerContext c)
        {
            var req = c.Request;
            var path = req.Url.AbsolutePath;
            if (path == "/login") c.Response.AddHeader("Set-Cookie", "sid=s1; path=/");
            c.Response.StatusCode = path == "/fail" ? 500 : 200;
            var body = path == "/fail" ? "{\"error\":\"boom\"}" : path == "/text" ? "plain" : JsonConvert.SerializeObject(
                new { method = req.HttpMethod, type = req.ContentType, body = new StreamReader(req.InputStream).ReadToEnd(), cookie = req.Cookies["sid"]?.Value });
            var bytes = Encoding.UTF8.GetBytes(body);
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void ServeRange(HttpListenerContext c, byte[] data)
        {
            // Substring(6) drops "bytes=", and both ends of the range are expected to be present.
            var range = c.Request.Headers["Range"]?.Substring(6).Split('-').Select(long.Parse).ToArray();
            var (from, to) = range == null ? (0, data.Length - 1) : (range[0], range[1]);
            if (range != null)
            {
                c.Response.StatusCode = 206;
                c.Response.AddHeader("Content-Range", $"bytes {from}-{to}/{data.Length}");
            }
            // Both ends are inclusive, so bytes 0-99 is 100 bytes.
            c.Response.ContentLength64 = to - from + 1;
            c.Response.OutputStream.Write(data, (int)from, (int)(to - from + 1));
        }

        // A web server on a free loopback port, handling requests side by side.
        private static HttpListener Serve(Action<HttpListenerContext> handle, out string url)
        {
            // Binding port 0 lets the system pick a free port, which is released for HttpListener
            // to take.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            var listener = new HttpListener { Prefixes = { url } };
            listener.Start();
            AsyncCallback next = null;
            next = ar =>
            {
                // Once the listener stops, EndGetContext throws, and any error just ends that
                // request.
                try
                {
                    var c = listener.EndGetContext(ar);
                    // The next request is accepted before this one is handled, so a request held
                    // in handle does not stall the others.
                    listener.BeginGetContext(next, null);
                    handle(c);
                    c.Response.Close();
                }
                catch (Exception) { }
            };
            listener.BeginGetContext(next, null);
            return listener;
        }

        // IniFile and IniText are internal: made and called by reflection, as C# would pick.
        private static object New(string type, params object[] args)
            => Activator.CreateInstance(typeof(Log).Assembly.GetType("Bribevan." + type), BindingFlags.Instance | BindingFlags.Public, null, args, null);

        private static object Call(object o, string name, params object[] args)
        {
            // Candidates are found by name and argument count, and generic ones take the type of
            // the last argument. Non-generic methods are tried first, and the first whose
            // parameters accept every argument wins, so a null argument never matches.
            var method = o.GetType().GetMethods()
                .Where(m => m.Name == name && m.GetParameters().Length == args.Length)
                .Select(m => m.IsGenericMethodDefinition ? m.MakeGenericMethod(args.Last().GetType()) : m)
                .OrderBy(m => m.IsGenericMethod)
                .First(m => m.GetParameters().Zip(args, (p, a) => p.ParameterType.IsInstanceOfType(a)).All(x => x));
            // The inner exception is rethrown with its trace so Assert.Throws sees the real type.
            // The bare throw is never reached.
            try { return method.Invoke(o, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
