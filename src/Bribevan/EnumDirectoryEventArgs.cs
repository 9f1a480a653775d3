/*
 * Carries one item of a directory walk: the root it started from, its full path, its name relative
 * to its parent folder, and its depth. Sub derives each child from its parent's args.
 * EnumDirectoryEndEventArgs reports whether a walk completed or was canceled.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using sellavio;

namespace Bribevan {
    #region 结构体

    /// <summary>
    /// 提供目录枚举的数据。
    /// </summary>
    public class EnumDirectoryEventArgs
        : EventArgs {
        /// <summary>
        /// A string becomes root args with no name and level 0. Any other type throws
        /// ArgumentException.
        /// </summary>
        public static EnumDirectoryEventArgs From(object obj) {
            return obj is EnumDirectoryEventArgs args ? args : (obj is string path ? new EnumDirectoryEventArgs(path, path, null, 0) : throw new ArgumentException(nameof(obj)));
        }

        public EnumDirectoryEventArgs(string rootDir, string fullPath, string name, int level) {
            RootDir = rootDir;
            FullPath = fullPath;
            Name = name;
            Level = level;
        }

        /// <summary>
        /// 终止操作。
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// 获取项所在的深度。
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// 获取顶级目录。
        /// </summary>
        public string RootDir { get; }

        /// <summary>
        /// 获取项的完整路径。
        /// </summary>
        public string FullPath { get; private set; }

        /// <summary>
        /// 获取项的名称。
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The name is the part of the child path after the parent path, and the level grows by
        /// one. For example, a parent "C:\data\" and a child "C:\data\a.txt" give "a.txt" at the
        /// parent's level + 1.
        /// </summary>
        public EnumDirectoryEventArgs Sub(string subFullPath) => new EnumDirectoryEventArgs(RootDir, subFullPath, subFullPath.Substring(FullPath.Length), Level + 1);

        /// <summary>
        /// Adds a separator only when FullPath does not already end with one.
        /// </summary>
        public void IncludeTrailingDirectorySeparatorChar() {
            if (!PathHelper.IsLastDirectorySeparatorChar(FullPath))
                FullPath += Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// 提供目录枚举任务的状态标识。
    /// </summary>
    public class EnumDirectoryEndEventArgs
        : EventArgs {
        public TaskStatus Status;

        public EnumDirectoryEndEventArgs(bool isCompleted) {
            // false maps to Canceled and true to Completed.
            Status = isCompleted ? TaskStatus.Completed : TaskStatus.Canceled;
        }

        public enum TaskStatus {
            Canceled,
            Completed,
        }
    }

    #endregion 结构体
}
