/*
 * Holds one miner's status record: its name, hashrate, identifiers, version, time and uptime
 * strings, network addresses and a DisklessClient reference. Value equality uses only minerName
 * and ipaddress. Equals, GetHashCode and both operators agree on those two fields, so records that
 * differ in any other field compare equal and hash alike in sets and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace sellavio
{
    public class MinerSos : IEquatable<MinerSos>
    {
        public string minerName;
        public double zHashrate;
        public string millId;
        public string uContent;
        public string system_version;
        public string current_time;
        public string uptime;
        public string ipaddress;
        public string macaddr;
        public string act_stat;
        public DisklessClient client;
        
        public override bool Equals(object obj)
        {
            return Equals(obj as MinerSos);
        }

        public bool Equals(MinerSos other)
        {
            // A null argument gives false, and every field other than these two is ignored.
            return other != null &&
                   minerName == other.minerName &&
                   ipaddress == other.ipaddress;
        }

        public override int GetHashCode()
        {
            var hashCode = -1364481077;
            // The default string comparer hashes a null name as 0, so null fields do not throw.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(minerName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ipaddress);
            return hashCode;
        }

        public static bool operator ==(MinerSos left, MinerSos right)
        {
            // The default comparer treats two nulls as equal and one null as unequal before it
            // calls Equals, which keeps the null check inside Equals from recursing.
            return EqualityComparer<MinerSos>.Default.Equals(left, right);
        }

        public static bool operator !=(MinerSos left, MinerSos right)
        {
            return !(left == right);
        }
    }
}
