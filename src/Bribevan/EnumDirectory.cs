/*
 * Walks a directory tree and raises an event for each folder and for each file that passes the
 * name and extension filters. Start checks that a handler exists, fills in default patterns, makes
 * a fresh cancellation source when needed, and then runs Main. Main raises EnumStart and recurses
 * through EnumDir. Every step checks the shared cancellation token, and any EveryDirectory handler
 * can set it. End raises EnumEnd once the walk has stopped. With a non-default ThreadMode the walk
 * runs on a task, and Multi also starts attached child tasks for each file and subfolder. A
 * continuation then waits for all of them before calling End.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sellavio;

namespace Bribevan
{
    /// <summary>
    /// 枚举文件夹
    /// 202209
    /// </summary>
    public class EnumDirectory
    {
        /// <summary>
        /// The default value runs the walk on the caller's thread. Any other value runs it on a
        /// background task, and only Multi fans out further.
        /// </summary>
        public EnumDirectoryThreadMode ThreadMode { get; set; }
        protected Task MainTask { get; private set; }
        protected CancellationTokenSource Cancellation;
        /// <summary>
        /// This is also true before the first Start, because neither flag is set yet.
        /// </summary>
        public bool IsRunning => !IsCanceled && !IsCompleted;
        /// <summary>
        /// A source that does not exist yet, before Start, counts as not canceled.
        /// </summary>
        public bool IsCanceled => Cancellation?.IsCancellationRequested ?? false;
        /// <summary>
        /// Set only by End after a run that was not canceled; nothing here clears it again.
        /// </summary>
        public bool IsCompleted { get; private set; }

        public event EventHandler EnumStart;
        protected virtual void OnEnumStart(EventArgs e) => EnumStart?.Invoke(this, e);

        public event EventHandler<EnumDirectoryEndEventArgs> EnumEnd;
        protected virtual void OnEnumEnd(EnumDirectoryEndEventArgs e) => EnumEnd?.Invoke(this, e);

        /// <summary>
        /// In Multi mode this is raised on pool threads, so handlers can run at the same time.
        /// </summary>
        public event EventHandler<EnumDirectoryEventArgs> EveryFile;
        protected virtual void OnEveryFile(EnumDirectoryEventArgs e) => EveryFile?.Invoke(this, e);

        /// <summary>
        /// 事件中如果希望终止，可以通过参数Cancel=true达到目的。
        /// </summary>
        public event EventHandler<EnumDirectoryEventArgs> EveryDirectory;
        protected virtual void OnEveryDirectory(EnumDirectoryEventArgs e) => EveryDirectory?.Invoke(this, e);

        /// <summary>
        /// Calling this before Start throws NullReferenceException, because no source exists yet.
        /// </summary>
        public void Cancel() => Cancellation.Cancel();


        /// <summary>
        /// 文件检索模式
        /// </summary>
        protected string[] FilePatterns;
        /// <summary>
        /// Used when no patterns were set, so every file matches.
        /// </summary>
        private static readonly string[] DefaultFilePatterns = new[] { "*" };
        protected string[] ExcludeFiles;
        /// <summary>
        /// A null or empty array lets every extension through; otherwise only the listed ones pass.
        /// </summary>
        protected string[] OneIncludeExtensions;
        protected string[] ExcludeExtensions;
        protected string[] ExcludeDirectorys;

        /// <summary>
        /// 设置匹配文件 的模式
        /// </summary>
        /// <param name="vs"></param>
        public void SetFilePatterns(params string[] vs) => FilePatterns = vs;

        /// <summary>
        /// 设置要排除的文件名，注意是文件名，不是全路径名
        /// </summary>
        /// <param name="vs"></param>
        public void SetExcludeFiles(params string[] vs) => ExcludeFiles = vs;

        /// <summary>
        /// 设置要排除的文件扩展名
        /// </summary>
        /// <param name="vs"></param>
        public void SetExcludeExtensions(params string[] vs) => ExcludeExtensions = vs;

        /// <summary>
        /// 设置仅包括的文件后缀
        /// </summary>
        /// <param name="vs"></param>
        public void SetOneIncludeExtensions(params string[] vs) => OneIncludeExtensions = vs;

        /// <summary>
        /// 设置要排除文件目录名，仅是文件夹的名字，不是全路径
        /// </summary>
        /// <param name="vs"></param>
        public void SetExcludeDirectorys(params string[] vs) => ExcludeDirectorys = vs;

        /// <summary>
        /// Windows系统的固定排除文件名
        /// </summary>
        protected static readonly string[] FixedExcludeFiles = new[] { "pagefile.sys", "hiberfil.sys", "desktop.ini" };
        /// <summary>
        /// Folders with these names are skipped together with their whole subtree, whatever
        /// ExcludeDirectorys holds.
        /// </summary>
        protected static readonly string[] FixedExcludeDirectorys = new[] { "__macosx", "recycler", "recycled", "$recycle.bin", "system volume information" };

        /// <summary>
        /// 从指定的目录开始，陆续查找所有的子目录
        /// </summary>
        /// <param name="args"></param>
        protected void EnumDir(object args)
        {
            // The argument is the root path string, at level 0, or the args of a subfolder queued
            // by a parent call.
            EnumDirectoryEventArgs info = EnumDirectoryEventArgs.From(args);
            // Raised before that folder's files are listed, and the root folder is included.
            OnEveryDirectory(info);
            if (info.Cancel)
            {
                Cancel();
                return;
            }

            // Sub cuts names off at FullPath's length, so the path must end with a separator.
            info.IncludeTrailingDirectorySeparatorChar();
            // Each pattern is listed separately, so a file matched by two patterns is raised
            // twice.
            foreach (var pattern in FilePatterns)
            {
                if (IsCanceled) return;
                // Files are not listed at all when there is no file handler. A false result from
                // TryHelper.Func skips this folder's files.
                if (EveryFile != null && TryHelper.Func(Directory.EnumerateFiles, info.FullPath, pattern, out var files))
                {
                    foreach (EnumDirectoryEventArgs file in files.Select(s => info.Sub(s)))
                    {
                        if (IsCanceled) return;
                        if (!StringHelper.Equals(file.Name, StringMatchs.IgnoreCaseEmptyContains, ExcludeFiles)//先简单API过滤一次
                            && !StringHelper.Equals(file.Name, StringMatchs.IgnoreCaseEmptyContains, FixedExcludeFiles)
                        )
                        {
                            string exten = sellavio.PathHelper.GetFileExtension(file.Name);
                            if (!StringHelper.Equals(exten, StringMatchs.IgnoreCaseEmpty, ExcludeExtensions))
                            {
                                if (OneIncludeExtensions == null
                                    || OneIncludeExtensions.Length == 0
                                    || StringHelper.Equals(exten, StringMatchs.IgnoreCaseEmpty, OneIncludeExtensions))
                                {
                                    // An attached child task makes the task running this folder,
                                    // and through it MainTask's continuation, wait for the handler
                                    // to finish.
                                    if (ThreadMode == EnumDirectoryThreadMode.Multi)
                                    {
                                        Task.Factory.StartNew(() => OnEveryFile(file), Cancellation.Token, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
                                    }
                                    else
                                    {
                                        OnEveryFile(file);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // A negative limit means no limit. With DirectoryLevel 1 the root (level 0) lists its
            // subfolders (level 1), and those do not go deeper because 1 < 1 is false.
            // DirectoryLevel 0 therefore visits only the root.
            if (DirectoryLevel < 0 || info.Level < DirectoryLevel)
            {
                if (IsCanceled) return;
                if (TryHelper.Func(Directory.EnumerateDirectories, info.FullPath, out var dirs))
                {
                    foreach (EnumDirectoryEventArgs subdir in dirs.Select(s => info.Sub(s)))
                    {
                        if (IsCanceled) return;
                        if (!StringHelper.Equals(subdir.Name, StringMatchs.IgnoreCaseEmptyContains, ExcludeDirectorys)
                            && !StringHelper.Equals(subdir.Name, StringMatchs.IgnoreCaseEmptyContains, FixedExcludeDirectorys))
                        {
                            if (ThreadMode == EnumDirectoryThreadMode.Multi)
                            {
                                // The subfolder's args go to EnumDir as the task state and become
                                // its argument.
                                Task.Factory.StartNew(EnumDir, subdir, Cancellation.Token, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
                            }
                            else
                            {
                                EnumDir(subdir);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// EnumStart is raised on whichever thread runs the walk.
        /// </summary>
        protected virtual void Main(object dir)
        {
            OnEnumStart(EventArgs.Empty);
            EnumDir(dir);
        }

        public int DirectoryLevel { get; set; } = -1;

        /// <summary>
        /// 开始枚举指定目录
        /// </summary>
        /// <param name="path"></param>
        public void Start(string path)
        {
            // At least one handler must be attached.
            if (EveryDirectory == null && EveryFile == null)
            {
                throw new NullReferenceException("事件: EveryDirectory, EveryFile 最少需要设置一个。");
            }
            if (FilePatterns == null)
            {
                FilePatterns = DefaultFilePatterns;
            }
            // A source that was canceled, or never made, is replaced, so a new run does not start
            // already canceled. An uncanceled source is reused.
            if (Cancellation?.IsCancellationRequested ?? true)
            {
                Cancellation = new CancellationTokenSource();
            }
            // The root path gets a trailing separator so that names cut from it carry no leading
            // separator.
            if (!sellavio.PathHelper.IsLastDirectorySeparatorChar(path))
            {
                path += Path.DirectorySeparatorChar;//为了计算文件夹名词
            }

            if (ThreadMode != default(EnumDirectoryThreadMode))
            {
                // Child tasks are attached to this parent, and a parent completes only after its
                // attached children. This lets End run after all nested folders are done. A walk
                // that threw ends as canceled, and MainTask keeps its exception.
                MainTask = Task.Factory.StartNew(Main, path, Cancellation.Token).ContinueWith(t => { if (t.IsFaulted) Cancel(); End(); return t; }).Unwrap();
            }
            else
            {
                Main(path);
                End();
            }
        }
        /// <summary>
        /// Starts at the process's current directory.
        /// </summary>
        public void Start() => Start(Environment.CurrentDirectory);


        /// <summary>
        /// The run counts as completed only when the token was not canceled, whether a handler or
        /// Cancel did it.
        /// </summary>
        protected virtual void End()
        {
            if (IsCanceled)
            {
                OnEnumEnd(new EnumDirectoryEndEventArgs(false));
            }
            else
            {
                OnEnumEnd(new EnumDirectoryEndEventArgs(true));
                IsCompleted = true;
            }
        }
    }
}
