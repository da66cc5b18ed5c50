using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>
    /// Typed CollectionBase wrapper holding GdtDatumTargetComparer items. The indexer casts each
    /// entry, so items should be added only through Add.
    /// </summary>
    [Guid("3110776F-22D4-43A8-BA90-0BCAB55D5363")]
    public class GdtDatumTargetComparerCollection : System.Collections.CollectionBase
    {
        // Add a Gdt... to the collection: 
        public void Add(GdtDatumTargetComparer comparer)
        {
            List.Add(comparer);
        }

        // Remove a Gdt... by index: 
        public void Remove(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
            List.RemoveAt(index);
        }

        public GdtDatumTargetComparer this[int index]
        {
            get
            {
                return ((GdtDatumTargetComparer)List[index]);
            }
        }

        // allow searching for contained items
        public int IndexOf(GdtDatumTargetComparer value)
        {
            // Returns -1 when the comparer is absent.
            return (List.IndexOf(value));
        }

        // Determine if an item is present 
        public bool Contains(GdtDatumTargetComparer value)
        {
            return (List.Contains(value));
        }

        // Remove an item based on value: 
        public void Remove(GdtDatumTargetComparer value)
        {
            // Removes only the first match, and does nothing when the comparer is absent.
            List.Remove(value);
        }
    }
}
