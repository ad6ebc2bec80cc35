/*
 * Describes one named web option with a sort position, an ASP.NET integration flag and an entry
 * list that starts empty; CompareBySortIndex orders these by SortIndex.
 */
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Silverlight
{
    internal class SupportedWebData
    {
        public string Name { get; set; }
        public uint SortIndex { get; set; }
        public bool SupportsAspNetIntegration { get; set; }
        public List<SupportedWebDataEntry> Entries;

        public SupportedWebData(string name, uint sortIndex, bool supportsAspNetIntegration)
        {
            Name = name;
            SortIndex = sortIndex;
            SupportsAspNetIntegration = supportsAspNetIntegration;
            Entries = new List<SupportedWebDataEntry>();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Compares with &lt; and == rather than subtracting, since a difference of two uint values
        /// could wrap; equal indexes give 0.
        /// </summary>
        public static int CompareBySortIndex(SupportedWebData a, SupportedWebData b)
        {
            if (a.SortIndex < b.SortIndex)
                return -1;

            if (a.SortIndex == b.SortIndex)
                return 0;

            return 1;
        }
    }
}
