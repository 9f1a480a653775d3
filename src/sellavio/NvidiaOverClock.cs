/*
 * Holds overclock settings for one GPU as four strings, where an empty string means "not set",
 * plus an optional nested array of per-GPU settings. Instances are built empty by id, from JSON,
 * or from decimals in which -1 means unset. Equality and hashing look only at the four setting
 * strings and ignore GpuID. Any two all-blank instances count as equal, and GetHashCode returns 0
 * for them so the two stay consistent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace sellavio
{
    public class NvidiaOverClock : IEquatable<NvidiaOverClock>
    {
        public int GpuID;
        public string CLOCK;
        public string MEM;
        public string PLIMIT;
        public string FAN;
        
        /// <summary>
        /// Only the JSON constructor fills this, and only when given a string longer than 8
        /// characters; the other constructors and Clone leave it null.
        /// </summary>
        public NvidiaOverClock[] Nvidia_Single_OC;
        public NvidiaOverClock(int id)
        {
            this.GpuID = id;
            this.CLOCK = string.Empty;
            this.MEM = string.Empty;
            this.PLIMIT = string.Empty;
            this.FAN = string.Empty;
        }
        
        [JsonConstructor]
        public NvidiaOverClock(int GpuID, string CLOCK, string MEM, string FAN, string PLIMIT, string Nvidia_Single_OC)
        {
            this.GpuID = GpuID;
            this.CLOCK = CLOCK;
            this.MEM = MEM;
            this.FAN = FAN;
            this.PLIMIT = PLIMIT;
            // A null string makes the length null and the comparison false, so no parsing is
            // attempted.
            if (Nvidia_Single_OC?.Length > 8)
            {
                this.Nvidia_Single_OC = JsonConvert.DeserializeObject<NvidiaOverClock[]>(Nvidia_Single_OC);
            }
            
        }
        
        public NvidiaOverClock(int id, decimal clock, decimal mem, decimal fan, decimal plimit)
        {
            this.GpuID = id;
            // A clock of -1 becomes "" and 150 becomes "150"; any other value is formatted with
            // the current culture.
            this.CLOCK = clock == -1 ? string.Empty : clock.ToString();
            this.MEM = mem == -1 ? string.Empty : mem.ToString();
            this.FAN = fan == -1 ? string.Empty : fan.ToString();
            this.PLIMIT = plimit == -1 ? string.Empty : plimit.ToString();
        }

        /// <summary>
        /// Passing an empty string means the copy never carries the nested array.
        /// </summary>
        public NvidiaOverClock Clone() => new NvidiaOverClock(this.GpuID, this.CLOCK, this.MEM, this.FAN, this.PLIMIT, string.Empty);
        /// <summary>
        /// Copies the settings under another GpuID; since equality ignores GpuID, the copy still
        /// equals the original.
        /// </summary>
        public NvidiaOverClock Clone(int id) => new NvidiaOverClock(id, this.CLOCK, this.MEM, this.FAN, this.PLIMIT, string.Empty);
        
        public bool IsEmpty()
        {
            // Null, empty and whitespace-only values all count as unset.
            return string.IsNullOrWhiteSpace(this.CLOCK) && string.IsNullOrWhiteSpace(this.MEM) && string.IsNullOrWhiteSpace(this.FAN) && string.IsNullOrWhiteSpace(this.PLIMIT);
        }
        public override string ToString()
        {
            return string.Format("GPU{0}", this.GpuID);
        }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as NvidiaOverClock);
        }

        public bool Equals(NvidiaOverClock other)
        {
            // For example, CLOCK " " with the rest empty equals an instance whose fields are all
            // null, through the IsEmpty branch, even though the strings differ.
            return other != null && ((this.IsEmpty() && other.IsEmpty()) ||
                   (this.CLOCK == other.CLOCK &&
                   this.MEM == other.MEM &&
                   this.FAN == other.FAN &&
                   this.PLIMIT == other.PLIMIT));
        }
        public override int GetHashCode()
        {
            // Blank instances can hold different null or whitespace strings yet compare equal, so
            // they must share one hash code.
            if (this.IsEmpty())
                return 0;
            var hashCode = -1435393265;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.CLOCK);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.MEM);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.FAN);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.PLIMIT);
            return hashCode;
        }

        public static bool operator ==(NvidiaOverClock left, NvidiaOverClock right)
        {
            return EqualityComparer<NvidiaOverClock>.Default.Equals(left, right);
        }

        public static bool operator !=(NvidiaOverClock left, NvidiaOverClock right)
        {
            return !(left == right);
        }
    }
}
