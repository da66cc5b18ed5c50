// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this
// library's callers in src/; the maker's assembly is not available. This file: the object roots, their
// collections and the infrastructure types.
using System;
using System.Collections;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	public enum GdtActualNominal
	{
		Nominal = 0,
		gdt_sNominal = 0,
		Actual = 1,
		kActual = 1,
		gdtActualNominal = 2,
	}

	public enum GdtMCM
	{
		Regardless = 0,
		Maximum = 1,
		Least = 2,
	}

	public interface IGdtSubFeatures
	{
		GdtAppliedFeatureCollection GetSubFeatures();
	}

	/// <summary>marks the features that are measured by points</summary>
	public interface IMeasurePoints
	{
	}

	public class GdtObjectCollection : CollectionBase
	{
		public GdtObjectCollection()
		{
		}

		internal GdtObjectCollection(IEnumerable items)
		{
			foreach (object item in items) List.Add(item);
		}

		public void Add(GdtObject obj)
		{
			List.Add(obj);
		}

		public void Remove(GdtObject obj)
		{
			if (List.Contains(obj)) List.Remove(obj);
		}

		public GdtObject this[int index]
		{
			get { return (GdtObject)List[index]; }
		}

		public bool Contains(GdtObject obj)
		{
			return List.Contains(obj);
		}

		public int IndexOf(GdtObject obj)
		{
			return List.IndexOf(obj);
		}
	}

	public class ErrorMessage
	{
		public ErrorMessage()
		{
		}

		public ErrorMessage(string errorString)
		{
			ErrorString = errorString;
		}

		public string ErrorString { get; set; }
	}

	public class ErrorMessageCollection : CollectionBase
	{
		public void Add(ErrorMessage message)
		{
			List.Add(message);
		}

		public ErrorMessage this[int index]
		{
			get { return (ErrorMessage)List[index]; }
		}
	}

	/// <summary>
	/// Root of the features and annotations. Its state, and that of every derived class, is persisted by
	/// GdtPersist from the instance fields. References to features go through SetFeature and SetFeatures, so that
	/// each referenced feature lists this object among its applied annotations (for an
	/// annotation) or its applied features (for a feature).
	/// </summary>
	public abstract class GdtObject : IGdtPersistance
	{
		public enum GdtStandard
		{
			Any_Standard = 0,
		}

		public string Name { get; set; } = "";

		public int UserAttribute { get; set; }

		[NonSerialized]
		object _tag;

		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public bool IsSuppressed { get; set; }

		/// <summary>the kind of the object, the class name without its prefix (GdtPart.NameGenerator numbers it)</summary>
		public override string ToString()
		{
			string name = GetType().Name;
			return name.StartsWith("Gdt") ? name.Substring(3) : name;
		}

		public virtual int GetVersion()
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
			return GdtPersist.AddReferenced(current, GdtPersist.References(this).Features, true);
		}

		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current)
		{
			return GdtPersist.AddReferenced(current, GdtPersist.References(this).Annotations, false);
		}

		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			if (version != GetVersion()) return false;
			UnlinkAll();
			GdtPersist.Load(this, "", new GdtPersistBag(integers, doubles, strings, features, annotations, relatedobjects));
			foreach (GdtFeature feature in LinkedFeatures()) Link(feature);
			return true;
		}

		/// <summary>drops every reference that this object holds to features</summary>
		public virtual void ReleaseFeatureReferences()
		{
			UnlinkAll();
			GdtPersist.ClearFeatures(this);
		}

		/// <summary>the features that this object refers to directly</summary>
		protected List<GdtFeature> LinkedFeatures()
		{
			List<GdtFeature> list = GdtPersist.Features(this);
			list.Remove(this as GdtFeature);
			return list;
		}

		void Link(GdtFeature feature)
		{
			GdtObjectCollection links = this is GdtAnnotation ? feature._appliedAnnotations : feature._appliedFeatures;
			if (!links.Contains(this)) links.Add(this);
		}

		void UnlinkAll()
		{
			foreach (GdtFeature feature in LinkedFeatures())
			{
				feature._appliedAnnotations.Remove(this);
				feature._appliedFeatures.Remove(this);
			}
		}

		/// <summary>sets a feature reference of this object, and the applied links of the features</summary>
		protected void SetFeature<T>(ref T field, T value) where T : GdtFeature
		{
			UnlinkAll();
			field = value;
			foreach (GdtFeature feature in LinkedFeatures()) Link(feature);
		}

		/// <summary>replaces the features of a list of references, and the applied links of the features</summary>
		protected void SetFeatures<T>(List<T> list, IEnumerable<T> values) where T : GdtFeature
		{
			UnlinkAll();
			list.Clear();
			if (values != null) list.AddRange(values);
			foreach (GdtFeature feature in LinkedFeatures()) Link(feature);
		}
	}

	public abstract class GdtFeature : GdtObject
	{
		public enum GdtDistanceBetweenOriginType
		{
			none = 0,
			normal = 1,
			gdt_sdOrigin_V = 1,
			DistanceBetweenOriginPlanes = 1,
			kPointMethod = 2,
			gdt_sdOrigin_P = 2,
			DistanceBetweenOriginLines = 3,
		}

		internal GdtObjectCollection _appliedAnnotations = new GdtObjectCollection();
		internal GdtObjectCollection _appliedFeatures = new GdtObjectCollection();

		/// <summary>the annotations that refer to this feature</summary>
		public GdtObjectCollection GetAppliedAnnotations()
		{
			return new GdtObjectCollection(_appliedAnnotations);
		}

		/// <summary>the features that are built on this feature</summary>
		public GdtObjectCollection GetAppliedFeatures()
		{
			return new GdtObjectCollection(_appliedFeatures);
		}

		/// <summary>the features this feature refers to that do not need to be referenced before it</summary>
		public virtual GdtObjectCollection GetNotRequiredReferenceFeatures()
		{
			return new GdtObjectCollection();
		}

		/// <summary>the references of this feature into a CAD model; no CAD system is attached here</summary>
		public ICollection GetCadReferences()
		{
			return new ArrayList();
		}

		/// <summary>fills point and direction with the origin of this feature for distances</summary>
		public virtual GdtDistanceBetweenOriginType DistanceBetweenOriginData(GdtActualNominal which, GeoPoint point, GeoUnitVector direction)
		{
			return GdtDistanceBetweenOriginType.none;
		}

		/// <summary>fills direction with the direction of this feature for angles</summary>
		public virtual void AngleBetweenOriginData(GdtActualNominal which, GeoUnitVector direction)
		{
		}
	}

	public abstract class GdtAnnotation : GdtObject
	{
		GdtFeature _feature;

		public GdtFeature Feature
		{
			get { return _feature; }
			set { SetFeature(ref _feature, value); }
		}

		public bool IsFreeState { get; set; }

		public bool IsStatistical { get; set; }

		public bool IsToBeInspected { get; set; }

		public int PatternZoneTreatment { get; set; }

		[NonSerialized]
		ErrorMessageCollection _errorMessages = new ErrorMessageCollection();

		/// <summary>the messages of the last failed Check or CheckPerStandard</summary>
		public ErrorMessageCollection ErrorMessages
		{
			get { return _errorMessages; }
		}

		/// <summary>the features that this annotation depends on</summary>
		public virtual GdtObjectCollection GetControllingFeatures()
		{
			return new GdtObjectCollection();
		}

		public bool Check()
		{
			return CheckPerStandard(GdtStandard.Any_Standard, false);
		}

		/// <summary>checks the rules that the values of this annotation make checkable</summary>
		public bool CheckPerStandard(GdtStandard standard, bool flag)
		{
			_errorMessages = new ErrorMessageCollection();
			List<string> messages = new List<string>();
			CheckRules(standard, messages);
			foreach (string message in messages) _errorMessages.Add(new ErrorMessage(message));
			return messages.Count == 0;
		}

		protected virtual void CheckRules(GdtStandard standard, List<string> messages)
		{
			if (Feature == null) messages.Add(string.Format("{0} is applied to no feature.", Name));
		}
	}
}
