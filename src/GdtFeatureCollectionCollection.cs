/*
 * Holds an ordered list of GdtFeatureCollection objects on top of CollectionBase, with typed Add,
 * Insert, Remove, IndexOf, Contains, indexer and CopyTo methods. Unlike GdtFeatureCollection, it
 * keeps no index and raises no events, so every method only forwards to the inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{

	[GuidAttribute("18F54D0D-2043-4D5A-94F1-B3F7A2F30C3C")]
	public class GdtFeatureCollectionCollection : System.Collections.CollectionBase
	{
		#region Collection Methods
		public void Add(GdtFeatureCollection feature)
		{
			List.Add(feature);
		}

		public void Remove(int index)
		{
			GdtFeatureCollection feat = (this[index]);
			List.RemoveAt(index);

		}

		/// <summary>
		/// Same merge rule as GdtFeatureCollection.CopyTo: this list is inserted into myCollection
		/// at index.
		/// </summary>
		public void CopyTo(GdtFeatureCollectionCollection myCollection, int index)
		{
			Array myArray = Array.CreateInstance(typeof(GdtFeatureCollection), Count + myCollection.Count);

			for (int i = 0; i < myCollection.Count; i++)
			{
				// Slots before index keep their position; later items shift up by Count to leave a
				// gap that List.CopyTo fills.
				myArray.SetValue(myCollection[i], i < index ? i : i + Count);
			}

			List.CopyTo(myArray, index);
			myCollection.Clear();
			for (int i = 0; i < myArray.Length; i++)
			{
				myCollection.Add((GdtFeatureCollection)myArray.GetValue(i));
			}
		}

		public GdtFeatureCollection this[int index]
		{
			get
			{
				return (GdtFeatureCollection)List[index];
			}

		}

		public void Insert(int index, GdtFeatureCollection value)
		{
			List.Insert(index, value);

		}

		public int IndexOf(GdtFeatureCollection value)
		{
			return (List.IndexOf(value));
		}

		public bool Contains(GdtFeatureCollection value)
		{
			return (List.Contains(value));
		}

		public void Remove(GdtFeatureCollection value)
		{
			List.Remove(value);

		}
		/// <summary>
		/// Adds nothing to the base behaviour; Clear simply empties the list.
		/// </summary>
		protected override void OnClear()
		{

			base.OnClear();
		}

		#endregion
	}
}
