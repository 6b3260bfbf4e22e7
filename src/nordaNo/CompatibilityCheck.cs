/*
 * Classifies an engine ECU by its variant and installed software id as StandardOption1 (known
 * variant, listed software), Different (known variant, other software) or Incompatible (unknown
 * variant). Check returns the shared static instances, and equality compares Name, so an equal
 * copy matches them too.
 */
using System;
using System.Collections.Generic;

namespace nordaNo.Models
{
    public class CompatibilityCheck
    {
        public static readonly CompatibilityCheck StandardOption1 = new CompatibilityCheck { Name = "StandardOption1" };
        public static readonly CompatibilityCheck Different = new CompatibilityCheck { Name = "Different" };
        public static readonly CompatibilityCheck Incompatible = new CompatibilityCheck { Name = "Incompatible" };

        // Engine ECU variant -> supported software: E series ZB numbers, F series HWEL ids
        private static readonly Dictionary<string, string[]> Supported = new Dictionary<string, string[]>
        {
            ["MSD80"] = new[] { "7594310", "7601428" },
            ["MSD81"] = new[] { "7630155", "7638232" },
            ["MEVD172"] = new[] { "8612356", "8631427" },
            ["MEVD1724"] = new[] { "00001F6C", "000019B3" },
            ["MG1CS003"] = new[] { "0000215A", "00002C4E" },
        };

        public string Name { get; set; }

        public static CompatibilityCheck Check(string variant, string software)
        {
            // The null check comes first because Dictionary.TryGetValue throws on a null key; an
            // unlisted variant such as "MSD90" gives Incompatible.
            if (variant == null || !Supported.TryGetValue(variant, out var list))
            {
                return Incompatible;
            }
            // Matching is exact and case-sensitive: "7594310" under MSD80 gives StandardOption1,
            // while "07594310" or a null software gives Different.
            return Array.IndexOf(list, software) >= 0 ? StandardOption1 : Different;
        }

        /// <summary>
        /// ReferenceEquals catches two nulls first, so null == null is true and a single null side
        /// is false without being dereferenced.
        /// </summary>
        public static bool operator ==(CompatibilityCheck a, CompatibilityCheck b) => ReferenceEquals(a, b) || (a is not null && b is not null && a.Name == b.Name);
        public static bool operator !=(CompatibilityCheck a, CompatibilityCheck b) => !(a == b);
        public override bool Equals(object obj) => obj is CompatibilityCheck other && other.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name;
    }
}
