/*
 * Wraps values in Locker<T> subclasses and adds time differences, keep-the-maximum updates and
 * increments, plus a string set where each name can be locked once. Each member here does its
 * read-modify-write inside lock (this), so callers that lock the same instance are serialized with
 * it.
 */
using System;
using System.Collections.Generic;
using sellavio;

namespace Bribevan
{

    /// <summary>
    /// DateTime锁，可以和StartTime做比较得出相差时间
    /// </summary>
    public class DateTimeLocker : Locker<DateTime>
    {
        public DateTimeLocker() : base(DateTime.Now) { }
        public DateTimeLocker(DateTime value) : base(value) { }
        public void SetNow() => SetValue(DateTime.Now);
        /// <summary>
        /// 现在心相减的时间
        /// </summary>
        /// <param name="setNow">是否将现在赋值回去</param>
        /// <returns></returns>
        public TimeSpan ToNow(bool setNow = false)
        {
            // The span is measured from the stored time to now. With setNow the stored time is
            // reset, so the next call measures from this one.
            lock (this)
            {
                var now = DateTime.Now;
                var span = now.Subtract(value);
                if (setNow)
                {
                    value = DateTime.Now;
                }
                return span;
            }
        }
    }
    /// <summary>
    /// 数字锁
    /// </summary>
    public class NumberLocker<T> : Locker<T>
        where T : IComparable<T>
    {
        /// <summary>
        /// 数字锁
        /// </summary>
        public NumberLocker() { }
        /// <summary>
        /// 数字锁
        /// </summary>
        public NumberLocker(T value) : base(value) { }
        /// <summary>
        /// 设置为最大值
        /// </summary>
        /// <param name="value"></param>
        public void SetValueForMax(T value)
        {
            // Only raises the value. Example: with 5 stored, passing 3 leaves 5 and passing 8
            // stores 8; an equal value changes nothing.
            lock (this)
            {
                if (value.CompareTo(this.value) > 0)
                {
                    this.value = value;
                }
            }
        }

        /// <summary>
        /// 是否位于范围内
        /// </summary>
        public bool IsBetween(T min, T max)
        {
            lock (this)
            {
                return Value.IsBetween(min, max);
            }
        }
    }

    /// <summary>
    /// Int锁
    /// </summary>
    public class IntLocker : NumberLocker<int>
    {
        public IntLocker() { }
        public IntLocker(int value) : base(value) { }
        public int IncValue(int value = 1)
        {
            lock (this)
            {
                // Returns the sum after adding, and a negative argument subtracts. Int addition
                // wraps on overflow in the default unchecked context. Example: 10 with IncValue()
                // gives 11.
                return this.value += value;
            }
        }
    }
    /// <summary>
    /// Long锁
    /// </summary>
    public class LongLocker : NumberLocker<long>
    {
        public LongLocker() { }
        public LongLocker(long value) : base(value) { }
        public long IncValue(long value = 1)
        {
            lock (this)
            {
                // Same increment as the int form; the value is updated and returned under one
                // lock, so no other locked call sees a half-done step.
                return this.value += value;
            }
        }
    }
    /// <summary>
    /// Double锁
    /// </summary>
    public class DoubleLocker : NumberLocker<double>
    {
        public DoubleLocker() { }
        public DoubleLocker(double value) : base(value) { }
        public double IncValue(double value = 1)
        {
            lock (this)
            {
                return this.value += value;
            }
        }
    }

    /// <summary>
    /// 按字符串上锁，已锁的串名再次上锁时返回false
    /// </summary>
    public class StringListLocker : Dictionary<string, bool>
    {
        /// <param name="key"></param>
        /// <returns>是否上锁成功，如果原来已经锁了，返回false</returns>
        public bool Lock(string key)
        {
            lock (this)
            {
                // The stored bool is always true; only the presence of the key matters. Returns
                // true for a first lock and false for a name already held; a null key throws
                // ArgumentNullException.
                if (!ContainsKey(key))
                {
                    return this[key] = true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <param name="key"></param>
        /// <returns>原来有没有锁</returns>
        public bool UnLock(string key)
        {
            lock (this)
            {
                // Returns true only when the name was held, so unlocking twice gives false the
                // second time.
                return Remove(key);
            }
        }
    }
}
