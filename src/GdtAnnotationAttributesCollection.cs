using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>
    /// Typed wrapper over CollectionBase for attribute differences. The indexer casts, so it holds
    /// only GdtAnnotationAttribute values as long as items go in through Add.
    /// </summary>
    [Guid("248C6C02-0BFC-4997-8555-EA90D5AF9D96")]
    public class GdtAnnotationAttributesCollection : System.Collections.CollectionBase
    {
        // Add a Gdt... to the collection: 
        public void Add(GdtAnnotationAttribute annDiff)
        {
            List.Add(annDiff);
        }

        // Remove a Gdt... by index: 
        public void Remove(int index)
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
            List.RemoveAt(index);
        }

        public GdtAnnotationAttribute this[int index]
        {
            get
            {
                return ((GdtAnnotationAttribute)List[index]);
            }
        }

        // allow searching for contained items
        public int IndexOf(GdtAnnotationAttribute value)
        {
            // Returns -1 when the item is absent.
            return (List.IndexOf(value));
        }

        // Determine if an item is present 
        public bool Contains(GdtAnnotationAttribute value)
        {
            return (List.Contains(value));
        }

        // Remove an item based on value: 
        public void Remove(GdtAnnotationAttribute value)
        {
            // Removes only the first matching item and does nothing if none is present.
            List.Remove(value);
        }
    }
}
