using MidaVex.GdtAnalysis;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport {
    /// <summary>
    /// Typed CollectionBase wrapper holding GdtAnnotationComparer items. The indexer casts each
    /// entry back to that type, so items should go in only through Add.
    /// </summary>
    [Guid("AC1C863A-084C-4676-816F-50453187FDE7")]
    public class GdtAnnotationComparerCollection : System.Collections.CollectionBase {
        // Add a Ann... to the collection: 
        public void Add(GdtAnnotationComparer comparer) {
            List.Add(comparer);
        }

        // Remove a Gdt... by index: 
        public void Remove(int index) {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
            List.RemoveAt(index);
        }

        public GdtAnnotationComparer this[int index] {
            get {
                return ((GdtAnnotationComparer)List[index]);
            }
        }

        // allow searching for contained items
        public int IndexOf(GdtAnnotationComparer value) {
            // Returns -1 when the comparer is absent.
            return (List.IndexOf(value));
        }

        // Determine if an item is present 
        public bool Contains(GdtAnnotationComparer value) {
            return (List.Contains(value));
        }

        // Remove an item based on value: 
        public void Remove(GdtAnnotationComparer value) {
            // Removes the first match only, and is a no-op when the comparer is absent.
            List.Remove(value);
        }
    }
}
