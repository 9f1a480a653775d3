using System;

namespace Bribevan
{
    /// <summary>
    /// 释放模式的基类
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        /// <summary>
        /// 是否已释放
        /// </summary>
        protected bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }

    /// <summary>
    /// 用lock(this)保护的值
    /// </summary>
    public class Locker<T>
    {
        protected T value;

        public Locker() { }

        public Locker(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get
            {
                lock (this)
                {
                    return value;
                }
            }
        }

        public void SetValue(T value)
        {
            lock (this)
            {
                this.value = value;
            }
        }

        public static implicit operator T(Locker<T> locker) => locker.Value;
    }
}
