// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this
// library's callers in src/; the maker's assembly is not available. This file: applied features and
// datums, block tolerances and the simultaneous-analysis list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MidaVex.GdtAnalysis
{
	public class GdtAppliedFeature
	{
		public GdtAppliedFeature()
		{
		}

		public GdtAppliedFeature(GdtFeature feature)
		{
			Feature = feature;
		}

		public GdtFeature Feature { get; private set; }
	}

	public class GdtAppliedFeatureCollection : CollectionBase
	{
		public GdtAppliedFeatureCollection()
		{
		}

		internal GdtAppliedFeatureCollection(IEnumerable features)
		{
			foreach (GdtFeature feature in features)
			{
				if (feature != null) List.Add(new GdtAppliedFeature(feature));
			}
		}

		public GdtAppliedFeature this[int index]
		{
			get { return (GdtAppliedFeature)List[index]; }
		}
	}

	public class GdtAppliedDatum
	{
		public enum GdtDatumUsage
		{
			Standard = 0,
			slicedDimension = 1,
			slicedSurface = 2,
		}

		public GdtAppliedDatum()
		{
		}

		public GdtAppliedDatum(GdtDatum datum) : this(datum, GdtMCM.Regardless, GdtDatumUsage.Standard)
		{
		}

		public GdtAppliedDatum(GdtDatum datum, GdtMCM modifier, GdtDatumUsage usage)
		{
			Datum = datum;
			Modifier = modifier;
			Usage = usage;
		}

		public GdtDatum Datum { get; set; }

		public GdtMCM Modifier { get; set; }

		public GdtDatumUsage Usage { get; set; }

		public bool IsFreeState { get; set; }

		public bool IsProjectedZone { get; set; }

		public bool IsProjectedZoneFromTop { get; set; }

		public double ProjectedZoneValue { get; set; }

		public double ProjectedZoneNearSide { get; set; }
	}

	/// <summary>a group of datums that act together as one datum reference</summary>
	public class GdtCommonDatumGroup : CollectionBase
	{
		public int Usage { get; set; }

		public void Add(GdtAppliedDatum datum)
		{
			List.Add(datum);
		}

		public GdtAppliedDatum this[int index]
		{
			get { return (GdtAppliedDatum)List[index]; }
		}
	}

	public class GdtCommonDatumGroupCollection : CollectionBase
	{
		public int Usage { get; set; }

		public void Add(GdtCommonDatumGroup group)
		{
			List.Add(group);
		}

		public GdtCommonDatumGroup this[int index]
		{
			get { return (GdtCommonDatumGroup)List[index]; }
		}
	}

	/// <summary>
	/// The datums of one tier of a datum reference frame. An annotation hands it out as a related object;
	/// its datums are persisted as references to annotations.
	/// </summary>
	public class GdtAppliedDatumCollection : CollectionBase, IGdtPersistance
	{
#pragma warning disable CS0649 // set by LoadObject through reflection
		bool _hasUnitOverride, _unitX, _unitY, _unitZ, _hasRotOverride, _rotX, _rotY, _rotZ;

		public void Add(GdtAppliedDatum datum)
		{
			List.Add(datum);
		}

		public GdtAppliedDatum this[int index]
		{
			get { return (GdtAppliedDatum)List[index]; }
		}

		public bool IsProjectedZone { get; set; }

		public double ProjectedToleranceValue { get; set; }

		public bool IsProjectedFromTop { get; set; }

		public bool IsOrientationOnly { get; set; }

		public bool IsDistanceVariable { get; set; }

		public int TranslationModifier { get; set; }

		public bool IsUsingCommonDatumGroup { get; set; }

		public GdtCommonDatumGroupCollection CommonDatumGroup { get; } = new GdtCommonDatumGroupCollection();

		public void GetOverrideDOCs(ref bool hasAnyUnitOverride, ref bool unitX, ref bool unitY, ref bool unitZ, ref bool hasAnyRotOverride, ref bool rotX, ref bool rotY, ref bool rotZ)
		{
			hasAnyUnitOverride = _hasUnitOverride;
			unitX = _unitX;
			unitY = _unitY;
			unitZ = _unitZ;
			hasAnyRotOverride = _hasRotOverride;
			rotX = _rotX;
			rotY = _rotY;
			rotZ = _rotZ;
		}

		public int GetVersion()
		{
			return 1;
		}

		GdtPersistBag Save()
		{
			GdtPersistBag bag = new GdtPersistBag();
			GdtPersist.Save(this, "", bag);
			bag.Integers.Add(new GdtPersistancePair("Count", Count));
			for (int ii = 0; ii < Count; ii++) GdtPersist.Save(this[ii], "D" + ii + "_", bag);
			bag.Integers.Add(new GdtPersistancePair("Groups", CommonDatumGroup.Count));
			for (int ii = 0; ii < CommonDatumGroup.Count; ii++)
			{
				GdtCommonDatumGroup group = CommonDatumGroup[ii];
				bag.Integers.Add(new GdtPersistancePair("G" + ii + "_Usage", group.Usage));
				bag.Integers.Add(new GdtPersistancePair("G" + ii + "_Count", group.Count));
				for (int jj = 0; jj < group.Count; jj++) GdtPersist.Save(group[jj], "G" + ii + "_D" + jj + "_", bag);
			}
			return bag;
		}

		static int Number(GdtPersistancePairCollection integers, string name)
		{
			foreach (GdtPersistancePair pair in integers)
			{
				if (pair.Name == name) return Convert.ToInt32(pair.NamedObject);
			}
			return 0;
		}

		public GdtPersistancePairCollection GetStrings()
		{
			return Save().Strings;
		}

		public GdtPersistancePairCollection GetIntegers()
		{
			return Save().Integers;
		}

		public GdtPersistancePairCollection GetDoubles()
		{
			return Save().Doubles;
		}

		public GdtPersistancePairCollection GetFeatures()
		{
			return Save().Features;
		}

		public GdtPersistancePairCollection GetAnnotations()
		{
			return Save().Annotations;
		}

		public GdtPersistancePairCollection GetRelatedObjects()
		{
			return Save().Related;
		}

		public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current)
		{
			return GdtPersist.AddReferenced(current, Save().Features, true);
		}

		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current)
		{
			return GdtPersist.AddReferenced(current, Save().Annotations, false);
		}

		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			GdtPersistBag bag = new GdtPersistBag(integers, doubles, strings, features, annotations, relatedobjects);
			Clear();
			CommonDatumGroup.Clear();
			GdtPersist.Load(this, "", bag);
			for (int ii = 0, count = Number(bag.Integers, "Count"); ii < count; ii++)
			{
				GdtAppliedDatum datum = new GdtAppliedDatum();
				GdtPersist.Load(datum, "D" + ii + "_", bag);
				Add(datum);
			}
			for (int ii = 0, count = Number(bag.Integers, "Groups"); ii < count; ii++)
			{
				GdtCommonDatumGroup group = new GdtCommonDatumGroup();
				group.Usage = Number(bag.Integers, "G" + ii + "_Usage");
				for (int jj = 0, members = Number(bag.Integers, "G" + ii + "_Count"); jj < members; jj++)
				{
					GdtAppliedDatum datum = new GdtAppliedDatum();
					GdtPersist.Load(datum, "G" + ii + "_D" + jj + "_", bag);
					group.Add(datum);
				}
				CommonDatumGroup.Add(group);
			}
			return true;
		}
	}

	/// <summary>
	/// The title-block tolerances of a part: the plus/minus tolerance of a linear dimension by its number of
	/// decimal places, and of an angle.
	/// </summary>
	public class GdtBlockTolerances : IGdtPersistance
	{
		public double OnePlace { get; set; } = 0.1;

		public double TwoPlaces { get; set; } = 0.01;

		public double ThreePlaces { get; set; } = 0.005;

		public double FourPlaces { get; set; } = 0.0005;

		public double Angular { get; set; } = 0.5;

		public void CopyTo(GdtBlockTolerances target)
		{
			GdtPersist.Load(target, "", GdtPersistBag.Of(this));
		}

		public int GetVersion()
		{
			return 1;
		}

		public GdtPersistancePairCollection GetStrings()
		{
			return GdtPersistBag.Of(this).Strings;
		}

		public GdtPersistancePairCollection GetIntegers()
		{
			return GdtPersistBag.Of(this).Integers;
		}

		public GdtPersistancePairCollection GetDoubles()
		{
			return GdtPersistBag.Of(this).Doubles;
		}

		public GdtPersistancePairCollection GetFeatures()
		{
			return GdtPersistBag.Of(this).Features;
		}

		public GdtPersistancePairCollection GetAnnotations()
		{
			return GdtPersistBag.Of(this).Annotations;
		}

		public GdtPersistancePairCollection GetRelatedObjects()
		{
			return GdtPersistBag.Of(this).Related;
		}

		public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current)
		{
			return current ?? new GdtPersistancePairCollection();
		}

		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current)
		{
			return current ?? new GdtPersistancePairCollection();
		}

		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			GdtPersist.Load(this, "", new GdtPersistBag(integers, doubles, strings, features, annotations, relatedobjects));
			return true;
		}
	}

	/// <summary>the annotations of a part that are solved together</summary>
	public class GdtSimultaneousAnalysis
	{
		GdtObjectCollection _tolerances = new GdtObjectCollection();

		public GdtObjectCollection GetTolerances()
		{
			return new GdtObjectCollection(_tolerances);
		}

		public void SetTolerances(GdtObjectCollection tolerances)
		{
			_tolerances = new GdtObjectCollection(tolerances);
		}
	}
}
