using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace sellavio
{
    public class AmdOverClock : IEquatable<AmdOverClock>
    {
        public int GpuID;
        public string CORE_CLOCK;
        public string CORE_VDDC;
        public string CORE_STATE;
        public string MEM_CLOCK;
        public string MEM_VDDC;
        public string MEM_STATE;
        public string FAN;
        public AmdOverClock[] Amd_Single_OC;
        public AmdOverClock(int id)
        {
            GpuID = id;
            CORE_CLOCK = string.Empty;
            CORE_VDDC = string.Empty;
            CORE_STATE = string.Empty;
            MEM_CLOCK = string.Empty;
            MEM_VDDC = string.Empty;
            MEM_STATE = string.Empty;
            FAN = string.Empty;
        }
        [JsonConstructor]
        public AmdOverClock(int GpuID, string CORE_CLOCK, string CORE_VDDC, string CORE_STATE, string MEM_CLOCK, string MEM_VDDC, string MEM_STATE, string FAN, string Amd_Single_OC)
        {
            this.GpuID = GpuID;
            this.CORE_CLOCK = CORE_CLOCK;
            this.CORE_VDDC = CORE_VDDC;
            this.CORE_STATE = CORE_STATE;
            this.MEM_CLOCK = MEM_CLOCK;
            this.MEM_VDDC = MEM_VDDC;
            this.MEM_STATE = MEM_STATE;
            this.FAN = FAN;
            // Null or any string of 8 characters or fewer leaves Amd_Single_OC null. Only longer
            // strings are parsed as a JSON array of per-card overrides, each built through this
            // same constructor.
            if (Amd_Single_OC?.Length > 8)
            {
                this.Amd_Single_OC = JsonConvert.DeserializeObject<AmdOverClock[]>(Amd_Single_OC);
            }
        }
        /// <summary>
        /// Each decimal is formatted with the current culture, so the stored text may use a comma
        /// as the decimal separator.
        /// </summary>
        public AmdOverClock(int id, decimal coreclock, decimal corevddc, decimal corestate, decimal memclock, decimal memvddc, decimal memstate, decimal fan)
        {
            GpuID = id;
            CORE_CLOCK = coreclock.ToString();
            CORE_VDDC = corevddc.ToString();
            CORE_STATE = corestate.ToString();
            MEM_CLOCK = memclock.ToString();
            MEM_VDDC = memvddc.ToString();
            MEM_STATE = memstate.ToString();
            FAN = fan.ToString();
        }

        public AmdOverClock Clone()
        {
            // Passing an empty string means the copy never carries the Amd_Single_OC overrides.
            return new AmdOverClock(GpuID, CORE_CLOCK, CORE_VDDC, CORE_STATE, MEM_CLOCK, MEM_VDDC, MEM_STATE, FAN, string.Empty);
        }
        /// <summary>
        /// Same copy under another GpuID; overrides are likewise dropped.
        /// </summary>
        public AmdOverClock Clone(int id)
        {
            return new AmdOverClock(id, CORE_CLOCK, CORE_VDDC, CORE_STATE, MEM_CLOCK, MEM_VDDC, MEM_STATE, FAN, string.Empty);
        }

        /// <summary>
        /// A field holding only spaces counts as unset. Settings are empty only when all seven
        /// fields are unset.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(CORE_CLOCK) && string.IsNullOrWhiteSpace(CORE_VDDC) && string.IsNullOrWhiteSpace(CORE_STATE) && string.IsNullOrWhiteSpace(MEM_CLOCK) && string.IsNullOrWhiteSpace(MEM_VDDC) && string.IsNullOrWhiteSpace(MEM_STATE) && string.IsNullOrWhiteSpace(FAN);
        }

        /// <summary>
        /// Names only the card, e.g. GpuID 3 gives "GPU3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("GPU{0}", GpuID);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as AmdOverClock);
        }

        /// <summary>
        /// GpuID and Amd_Single_OC are ignored, so the same settings on different cards compare
        /// equal. Two empty settings match even if one holds null and the other whitespace.
        /// </summary>
        public bool Equals(AmdOverClock other)
        {
            return other != null && ((IsEmpty() && other.IsEmpty()) || (CORE_CLOCK == other.CORE_CLOCK && CORE_VDDC == other.CORE_VDDC && CORE_STATE == other.CORE_STATE && MEM_CLOCK == other.MEM_CLOCK && MEM_VDDC == other.MEM_VDDC && MEM_STATE == other.MEM_STATE && FAN == other.FAN));
        }

        public override int GetHashCode()
        {
            if (IsEmpty())
                return 0;
            var hashCode = 1564673512;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CORE_CLOCK);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CORE_VDDC);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CORE_STATE);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MEM_CLOCK);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MEM_VDDC);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MEM_STATE);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FAN);
            return hashCode;
        }

        /// <summary>
        /// Null on both sides gives true and null on one side false, before Equals is reached.
        /// </summary>
        public static bool operator ==(AmdOverClock left, AmdOverClock right)
        {
            return EqualityComparer<AmdOverClock>.Default.Equals(left, right);
        }

        public static bool operator !=(AmdOverClock left, AmdOverClock right)
        {
            return !(left == right);
        }
    }
}
