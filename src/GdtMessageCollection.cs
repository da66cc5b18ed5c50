/*
 * A list of string messages built on CollectionBase, with typed add, insert, remove, search and
 * indexer wrappers over the base class's inner list. CopyTo merges this collection's items into
 * another one at a position by rebuilding that target. Items keep insertion order, and duplicates
 * are allowed.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
    [Guid("BF2BCDB4-7C23-4EF8-BCD4-426DCD47E35B")]
    public class GdtMessageCollection : CollectionBase
    {
        public void Add(string msg)
        {
            List.Add(msg);
        }

        public void Remove(int index)
        {
            List.RemoveAt(index);
        }

        /// <summary>
        /// Rebuilds the target with this collection's items inserted at index. For example, a
        /// target [a,b,c] with this [x,y] and index 1 becomes [a,x,y,b,c].
        /// </summary>
        public void CopyTo(GdtMessageCollection myCollection, int index)
        {
            Array myArray = Array.CreateInstance(typeof(String), Count + myCollection.Count);
            // copies the contents to new Array. 
            for (int i = 0; i < myCollection.Count; i++)
            {
                // Target items before index keep their slot and later ones move up by Count,
                // leaving a gap. With target [a,b,c], Count 2 and index 1: a goes to 0, b to 3, c
                // to 4.
                myArray.SetValue(myCollection[i], i < index ? i : i + Count);
            }

            // Fills the gap, here slots 1 and 2. The index must not exceed the target's count, or
            // the array is too short.
            List.CopyTo(myArray, index);
            // Clearing the target first means it ends up holding only the merged sequence.
            myCollection.Clear();

            for (int i = 0; i < myArray.Length; i++)
            {
                myCollection.Add((String)myArray.GetValue(i));
            }
        }

        public string this[int index]
        {
            get { return (string)List[index]; }
        }

        public void Insert(int index, string newvalue)
        {
            List.Insert(index, newvalue);
        }

        public int IndexOf(string thevalue)
        {
            return List.IndexOf(thevalue);
        }

        public bool Contains(string thevalue)
        {
            return List.Contains(thevalue);
        }

        public void Remove(string thevalue)
        {
            // Removes only the first equal item, and does nothing if there is none.
            List.Remove(thevalue);
        }

        protected override void OnClear()
        {
            base.OnClear();
        }
    }
}
