/*
 * Keeps an ordered list of GdtFeature objects, a Hashtable index keyed by each feature's
 * UserAttribute, and a changed-event fired for adds, removals and clears. Add, Insert and the two
 * Remove overloads each update the list first, then the index, then raise the event. A lookup by
 * UserAttribute tries the index first and falls back to a list scan. A lookup by Name always scans
 * the list.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{

	[GuidAttribute("765E7422-16CD-4396-888F-042309C8C12D"), ComSourceInterfaces(
		 "MidaVex.GdtAnalysisSupport.IFeatureCollectionChangedEvents")]
	public class GdtFeatureCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Maps UserAttribute to a feature, so a duplicate attribute keeps only the feature stored
		/// last; removing either duplicate drops the entry, and UserAttributeItem then rebuilds it
		/// by scanning.
		/// </summary>
		private Hashtable _hashUserAttributes = new Hashtable();

		public event FeatureCollectionChangedDelegate OnFeatureCollectionChanged;

		#region Collection Methods
		/// <summary>
		/// Reads feature.UserAttribute without a null check, unlike Insert and Remove, so the
		/// argument must be non-null here.
		/// </summary>
		public void Add(GdtFeature feature)
		{
			List.Add(feature);

			_hashUserAttributes[feature.UserAttribute] = feature;

			if (OnFeatureCollectionChanged != null)
			{
				OnFeatureCollectionChanged(this, new FeatureCollectionChangedEventArgs(feature, FeatureCollectionChangedAction.FeatureAdded));
			}
		}

		public void Remove(int index)
		{
			// The feature is read before RemoveAt so its index entry can be dropped and it can be
			// passed to the event afterwards.
			GdtFeature feat = (this[index]);
			List.RemoveAt(index);

			if (feat != null)
			{
				_hashUserAttributes.Remove(feat.UserAttribute);
			}

			if (OnFeatureCollectionChanged != null)
			{
				OnFeatureCollectionChanged(this, new FeatureCollectionChangedEventArgs(feat, 
					FeatureCollectionChangedAction.FeatureRemoved));
			}
		}

		/// <summary>
		/// Merges into myCollection by inserting this list at index. For example, with 3 items
		/// here, index 2 and 4 items in myCollection, the array holds 7 slots: myCollection's
		/// items 0-1 stay, slots 2-4 take this list, and items 2-3 of myCollection follow.
		/// </summary>
		public void CopyTo(GdtFeatureCollection myCollection, int index)
		{
			// The rebuild goes through myCollection.Clear and Add, so myCollection raises one
			// FeaturesCleared event and then one FeatureAdded per slot; with 3 here and 4 there,
			// that is 7 adds.
			Array myArray = Array.CreateInstance(typeof(GdtFeature), Count + myCollection.Count);

			for (int i = 0; i < myCollection.Count; i++)
			{
				myArray.SetValue(myCollection[i], i < index ? i : i + Count);
			}

			List.CopyTo(myArray, index);
			myCollection.Clear();
			for (int i = 0; i < myArray.Length; i++)
			{
				myCollection.Add((GdtFeature)myArray.GetValue(i));
			}
		}

		public GdtFeature this[int index]
		{
			get
			{
				GdtFeature feature = (GdtFeature)List[index];

				return feature;
			}

		}


		public GdtFeature this[string name]
		{
			get
			{
				// Returns the first feature in list order whose Name equals name, or null when
				// none does; the loop condition stops at the first match.
				bool bFound = false;
				GdtFeature foundFeat = null;
				for (int i = 0; ((i < List.Count) && (bFound == false)); i++)
				{
					foundFeat = (GdtFeature)List[i];
					if ((foundFeat != null) && (foundFeat.Name == name))
					{
						bFound = true;
					}

				}

				if (bFound == true)
					return foundFeat;
				else
					return null;
			}

		}

		public void Insert(int index, GdtFeature value)
		{
			List.Insert(index, value);

			if (value != null)
			{
				_hashUserAttributes[value.UserAttribute] = value;
			}

			if (OnFeatureCollectionChanged != null)
			{
				OnFeatureCollectionChanged(this, new FeatureCollectionChangedEventArgs(value, FeatureCollectionChangedAction.FeatureAdded));
			}
		}

		public int IndexOf(GdtFeature value)
		{
			return (List.IndexOf(value));
		}

		public bool Contains(GdtFeature value)
		{
			return (List.Contains(value));
		}

		public void Remove(GdtFeature value)
		{
			List.Remove(value);

			if (value != null)
			{
				_hashUserAttributes.Remove(value.UserAttribute);
			}

			if (OnFeatureCollectionChanged != null)
			{
				OnFeatureCollectionChanged(this, new FeatureCollectionChangedEventArgs(value, FeatureCollectionChangedAction.FeatureRemoved));
			}
		}
		protected override void OnClear()
		{
			// CollectionBase calls OnClear before emptying the inner list, so handlers still see
			// every feature in the collection when the event arrives.
			if (OnFeatureCollectionChanged != null)
			{
				OnFeatureCollectionChanged(this, new FeatureCollectionChangedEventArgs(null, FeatureCollectionChangedAction.FeaturesCleared));
			}
			_hashUserAttributes.Clear();
			base.OnClear();
		}

		#endregion

		/// <summary>
		/// A scan hit is written back into the index, so the next call for the same attribute is a
		/// single hash lookup; null is returned only when no feature in the list matches.
		/// </summary>
		public GdtFeature UserAttributeItem(Int32 userAttribute)
		{
			if (_hashUserAttributes.ContainsKey(userAttribute) == true)
			{
				return (GdtFeature)_hashUserAttributes[userAttribute];
			}

			foreach (GdtFeature feature in this.List)
			{
				if (feature.UserAttribute == userAttribute)
				{
					_hashUserAttributes[feature.UserAttribute] = feature;
					return feature;
				}
			}

			return null;
		}
	}
}
