// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this library's callers in src/; the maker's assembly is not available.
// This file: the dimension tolerances (sizes, distances, angles, hole and chamfer dimensions), GdtTangency and
// GdtSizeConstraint.
//
// Values (nominal, tolerances, dimension type, codes, kinds) are settable auto-properties, persisted by GdtPersist.
// Feature links are feature-typed fields assigned through SetFeature, so each referenced feature lists the annotation in
// its GetAppliedAnnotations(). Signs: PlusTolerance and MinusTolerance are signed offsets from the nominal (upper =
// nominal + PlusTolerance, lower = nominal + MinusTolerance), as GdtMedianPart writes them (MinusTolerance = lower - nominal,
// normally negative), so 10 +0.2/-0.1 is PlusTolerance 0.2, MinusTolerance -0.1. Lengths are in model units, angles in
// degrees (GdtMedianPart rotates by mean minus nominal of an angle with GeoUnitVector.RotateAbout, which takes degrees).
// Nominal values are computed from the features' nominal geometry (DistanceBetweenOriginData / AngleBetweenOriginData with
// GdtActualNominal.Nominal and the Get*Nom* shapes), so they follow the changes that GdtMedianPart makes to the features.
//
// Bases: GdtCompositeDistanceBetween and GdtAngleBetweenCircular are siblings of GdtDistanceBetween / GdtAngleBetween, not
// derived from them: GdtFeatureSort, GdtAnnotationComparer and GdtMedianPart test `is GdtDistanceBetween` /
// `is GdtAngleBetween` before the composite / circular branches, which would become dead (and GdtMedianPart would rotate
// features by a circular angle) if they derived.
using System;
using System.Collections.Generic;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysis
{
	/// <summary>the root of the dimensions: a nominal with its tolerance, of one of the GdtDimensionType kinds</summary>
	public class GdtDimensionTolerance : GdtAnnotation
	{
		public enum GdtDimensionType
		{
			/// <summary>plus/minus about the stated Nominal; MinusTolerance 0 makes it symmetric (+/- PlusTolerance)</summary>
			PlusMinus = 0,
			Plus_Minus = 0,
			/// <summary>plus and minus offsets about the model's nominal (ComputeNominal)</summary>
			Plus = 1,
			/// <summary>one-sided: one of the two offsets is zero</summary>
			Unilateral = 2,
			/// <summary>the stored UpperLimit and LowerLimit</summary>
			Limits = 3,
			/// <summary>a nominal with its plus and minus values (as GdtAnnotationComparer compares them)</summary>
			Nominal = 4,
			/// <summary>toleranced by the part's block tolerances</summary>
			InBlock = 5,
			OutBlock = 6,
			/// <summary>ISO 286 fit of a shaft (LimitsAndFitsOdCode) or a hole (LimitsAndFitsIdCode)</summary>
			LimitsAndFits_OD = 7,
			LimitsAndFits_ID = 8,
			Statistical = 9,
			StackMin = 10,
			StackMax = 11,
			StackMean = 12,
		}

		/// <summary>how a dimension applied to a pattern applies to its members</summary>
		public enum GdtPatternTreatmentType
		{
			AsPattern = 0,
			EachProvided = 1,
		}

		double _nominal;
		bool _nominalStated;

		[NonSerialized]
		GdtBlockTolerances _blockTolerances;

		public GdtDimensionType Type { get; set; }

		/// <summary>the stated nominal; until one is set, the model's nominal (ComputeNominal)</summary>
		public double Nominal
		{
			get { return _nominalStated ? _nominal : ComputeNominal(); }
			set
			{
				_nominal = value;
				_nominalStated = true;
			}
		}

		/// <summary>signed offset of the upper limit from the nominal</summary>
		public double PlusTolerance { get; set; }

		/// <summary>signed offset of the lower limit from the nominal (negative for a lower limit below it)</summary>
		public double MinusTolerance { get; set; }

		/// <summary>the limits of a Limits dimension; GdtMedianPart also pins the computed limits here</summary>
		public double UpperLimit { get; set; }

		public double LowerLimit { get; set; }

		/// <summary>the number of decimal places that picks the block tolerance of an InBlock / OutBlock dimension</summary>
		public int BlockToleranceDecimalPlaces { get; set; } = 2;

		public string LimitsAndFitsCode { get; set; } = "";

		public string LimitsAndFitsIdCode { get; set; } = "";

		public string LimitsAndFitsOdCode { get; set; } = "";

		public GdtPatternTreatmentType PatternTreatment { get; set; }

		/// <summary>the block tolerances of the part that holds this dimension (set by GdtPart, not persisted)</summary>
		public GdtBlockTolerances BlockTolerances
		{
			get { return _blockTolerances; }
			set { _blockTolerances = value; }
		}

		/// <summary>true for the dimensions whose value is an angle (in degrees): they take the angular block tolerance</summary>
		protected virtual bool IsAngular
		{
			get { return false; }
		}

		/// <summary>the nominal value from the features' nominal geometry; the stated Nominal when they give none</summary>
		public virtual double ComputeNominal()
		{
			return _nominal;
		}

		/// <summary>the stated nominal when one was set, else 0 (the fallback of ComputeNominal)</summary>
		protected double StatedNominal
		{
			get { return _nominal; }
		}

		/// <summary>
		/// The nominal the tolerance applies to. PlusMinus carries its own stated nominal (GdtMedianPart writes Nominal
		/// only for it); every other type is toleranced about the model's nominal, so that a Plus dimension rewritten by
		/// GdtMedianPart around the moved feature keeps its band.
		/// </summary>
		double LimitNominal()
		{
			return Type == GdtDimensionType.PlusMinus && _nominalStated ? _nominal : ComputeNominal();
		}

		/// <summary>the plus/minus value of the block tolerances for this dimension (the defaults when not in a part)</summary>
		double BlockValue()
		{
			GdtBlockTolerances block = _blockTolerances ?? new GdtBlockTolerances();
			if (IsAngular) return block.Angular;
			if (BlockToleranceDecimalPlaces <= 1) return block.OnePlace;
			if (BlockToleranceDecimalPlaces == 2) return block.TwoPlaces;
			if (BlockToleranceDecimalPlaces == 3) return block.ThreePlaces;
			return block.FourPlaces;
		}

		/// <summary>the upper limit of the dimension from its type, nominal and tolerance</summary>
		public double GetUpperLimit()
		{
			switch (Type)
			{
			case GdtDimensionType.Limits:
				return UpperLimit;
			case GdtDimensionType.InBlock:
			case GdtDimensionType.OutBlock:
				return LimitNominal() + BlockValue();
			default:
				// LimitsAndFits_OD / _ID: the plus and minus values held here stand in for the ISO 286 tables, which are not rebuilt.
				return LimitNominal() + PlusTolerance;
			}
		}

		/// <summary>the lower limit of the dimension from its type, nominal and tolerance</summary>
		public double GetLowerLimit()
		{
			switch (Type)
			{
			case GdtDimensionType.Limits:
				return LowerLimit;
			case GdtDimensionType.InBlock:
			case GdtDimensionType.OutBlock:
				return LimitNominal() - BlockValue();
			case GdtDimensionType.PlusMinus:
				return LimitNominal() + (MinusTolerance == 0.0 ? -PlusTolerance : MinusTolerance);
			default:
				return LimitNominal() + MinusTolerance;
			}
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			if (Type == GdtDimensionType.Nominal) return;
			if (!(GetUpperLimit() > GetLowerLimit()))
				messages.Add(string.Format("{0} has an upper limit that is not above its lower limit.", GdtLabel.Of(this)));
		}

		/// <summary>adds the "has no origin feature" message of the dimensions measured from an origin</summary>
		internal static void CheckOrigin(GdtAnnotation annotation, GdtFeature origin, List<string> messages)
		{
			if (origin == null) messages.Add(string.Format("{0} has no origin feature.", GdtLabel.Of(annotation)));
		}
	}

	/// <summary>a distance between a feature and its origin feature</summary>
	public class GdtDistanceBetween : GdtDimensionTolerance
	{
		/// <summary>
		/// How the distance is measured: along one direction (1D), in the plane across the features' axes (2D, the
		/// tolerance then controls both axes of that plane) or in space (3D).
		/// </summary>
		public enum GdtDistanceDimension
		{
			k1dim = 0,
			gdt_sdTolControlsX = 0,
			k2dim = 1,
			TwoDim = 1,
			gdt_sdTolContolsBothAxes = 1,
			ThreeDim = 2,
		}

		/// <summary>which part of a feature of size the distance is taken to</summary>
		public enum GdtDistanceFeatureOfSizeUsage
		{
			Center = 0,
			NearSide = 1,
			FarSide = 2,
		}

		GdtFeature _originFeature;
		GeoUnitVector _directionVector;

		public GdtDistanceDimension Dimension { get; set; }

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		public GdtDistanceFeatureOfSizeUsage FeatureFosUsage { get; set; }

		public GdtDistanceFeatureOfSizeUsage OriginFeatureFosUsage { get; set; }

		/// <summary>sets the direction the distance is measured along (null or invalid: computed from the features)</summary>
		public void SetDirectionVector(GeoUnitVector direction)
		{
			_directionVector = direction != null && direction.IsValid ? new GeoUnitVector(direction.I, direction.J, direction.K) : null;
		}

		/// <summary>
		/// The direction of the distance: the one set, else from the nominal origins (the origin plane's normal, the
		/// perpendicular from an origin axis, or from the origin towards the feature). Invalid when it cannot be found.
		/// </summary>
		public GeoUnitVector GetDirectionVector()
		{
			return GdtDimensionMath.DistanceDirection(Feature, _originFeature, Dimension, _directionVector);
		}

		/// <summary>the nominal distance between the feature and its origin feature along the dimension's direction</summary>
		public override double ComputeNominal()
		{
			return GdtDimensionMath.Distance(Feature, _originFeature, Dimension, _directionVector, StatedNominal);
		}

		public override GdtObjectCollection GetControllingFeatures()
		{
			return GdtDimensionMath.Controlling(Feature, _originFeature);
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			CheckOrigin(this, _originFeature, messages);
		}
	}

	/// <summary>
	/// A composite distance: the upper tier locates the (pattern) feature from OriginFeature; the lower tier
	/// (*IntraFeature) controls the distances between the members of the pattern.
	/// </summary>
	public class GdtCompositeDistanceBetween : GdtDimensionTolerance
	{
		GdtFeature _originFeature;
		GdtFeature _originFeatureIntraFeature;
		GeoUnitVector _directionVector;

		public GdtDistanceBetween.GdtDistanceDimension Dimension { get; set; }

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		/// <summary>the member the lower-tier distances start from (null: the first member along the direction)</summary>
		public GdtFeature OriginFeatureIntraFeature
		{
			get { return _originFeatureIntraFeature; }
			set { SetFeature(ref _originFeatureIntraFeature, value); }
		}

		public GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage FeatureFosUsage { get; set; }

		public GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage OriginFeatureFosUsage { get; set; }

		public GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage FeatureFosUsageIntraFeature { get; set; }

		public GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage OriginFeatureFosUsageIntraFeature { get; set; }

		public GdtDimensionType TypeIntraFeature { get; set; }

		public double PlusToleranceIntraFeature { get; set; }

		public double MinusToleranceIntraFeature { get; set; }

		public int BlockToleranceDecimalPlacesIntraFeature { get; set; } = 2;

		public string LimitsAndFitsCodeIntraFeature { get; set; } = "";

		public double UpperLimitIntraFeature { get; set; }

		public double LowerLimitIntraFeature { get; set; }

		/// <summary>sets the direction the distances are measured along (null or invalid: computed from the features)</summary>
		public void SetDirectionVector(GeoUnitVector direction)
		{
			_directionVector = direction != null && direction.IsValid ? new GeoUnitVector(direction.I, direction.J, direction.K) : null;
		}

		/// <summary>the direction of the upper-tier distance, found as for GdtDistanceBetween</summary>
		public GeoUnitVector GetDirectionVector()
		{
			return GdtDimensionMath.DistanceDirection(Feature, _originFeature, Dimension, _directionVector);
		}

		/// <summary>the nominal upper-tier distance between the (pattern) feature and its origin feature</summary>
		public override double ComputeNominal()
		{
			return GdtDimensionMath.Distance(Feature, _originFeature, Dimension, _directionVector, StatedNominal);
		}

		/// <summary>
		/// Fills the lower-tier chain: the members of the feature (its sub-features, else the feature itself) in their
		/// order along the direction, starting from OriginFeatureIntraFeature when set; step i measures dims[i] from
		/// chainLeads[i], the member before it.
		/// </summary>
		public void DisplaySortChain(GdtObjectCollection chainLeads, GdtObjectCollection dims)
		{
			if (chainLeads == null || dims == null) return;
			List<GdtFeature> members = GdtDimensionMath.Members(Feature);
			GdtFeature lead = _originFeatureIntraFeature;
			members.Remove(lead);
			GdtVector3 direction = GdtVector3.Of(GetDirectionVector());
			GdtVector3 start = GdtOrigin.NominalPoint(lead ?? (members.Count > 0 ? members[0] : null));
			List<KeyValuePair<double, GdtFeature>> ordered = new List<KeyValuePair<double, GdtFeature>>();
			for (int ii = 0; ii < members.Count; ii++)
			{
				double at = direction.IsZero ? ii : (GdtOrigin.NominalPoint(members[ii]) - start).Dot(direction);
				ordered.Add(new KeyValuePair<double, GdtFeature>(at, members[ii]));
			}
			// stable: members at the same place keep their order
			List<GdtFeature> sorted = new List<GdtFeature>();
			foreach (KeyValuePair<double, GdtFeature> pair in GdtDimensionMath.StableSort(ordered)) sorted.Add(pair.Value);
			if (lead == null && sorted.Count > 0)
			{
				lead = sorted[0];
				sorted.RemoveAt(0);
			}
			foreach (GdtFeature member in sorted)
			{
				chainLeads.Add(lead);
				dims.Add(member);
				lead = member;
			}
		}

		/// <summary>
		/// A new, unattached distance with the lower-tier tolerance, measured along this dimension's direction; callers
		/// point its Feature and OriginFeature at one chain step to read its nominal.
		/// </summary>
		public GdtDistanceBetween FeatureLocatingDistanceBetween()
		{
			GdtDistanceBetween distance = new GdtDistanceBetween();
			distance.Name = Name;
			distance.Dimension = Dimension;
			distance.SetDirectionVector(GetDirectionVector());
			distance.Type = TypeIntraFeature;
			distance.PlusTolerance = PlusToleranceIntraFeature;
			distance.MinusTolerance = MinusToleranceIntraFeature;
			distance.BlockToleranceDecimalPlaces = BlockToleranceDecimalPlacesIntraFeature;
			distance.LimitsAndFitsCode = LimitsAndFitsCodeIntraFeature;
			distance.UpperLimit = UpperLimitIntraFeature;
			distance.LowerLimit = LowerLimitIntraFeature;
			distance.FeatureFosUsage = FeatureFosUsageIntraFeature;
			distance.OriginFeatureFosUsage = OriginFeatureFosUsageIntraFeature;
			distance.BlockTolerances = BlockTolerances;
			return distance;
		}

		/// <summary>the origin feature, and the lower-tier origin when it is not a member of the located feature</summary>
		public override GdtObjectCollection GetControllingFeatures()
		{
			GdtObjectCollection features = GdtDimensionMath.Controlling(Feature, _originFeature);
			GdtFeature intra = _originFeatureIntraFeature;
			if (intra != null && intra != Feature && !features.Contains(intra) && !GdtDimensionMath.Members(Feature).Contains(intra)) features.Add(intra);
			return features;
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			CheckOrigin(this, _originFeature, messages);
		}
	}

	/// <summary>an angle between the direction of a feature and that of its origin feature</summary>
	public class GdtAngleBetween : GdtDimensionTolerance
	{
		/// <summary>2D: the angle in the plane normal to the direction vector (the rotation axis); 3D: the angle in space</summary>
		public enum GdtAngleDimension
		{
			TwoDim = 0,
			gda_sAngle2dNormal = 0,
			ThreeDim = 1,
		}

		GdtFeature _originFeature;
		GeoUnitVector _directionVector;

		public GdtAngleDimension Dimension { get; set; }

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		/// <summary>sets the axis the angle is measured about (null or invalid: computed from the features)</summary>
		public void SetDirectionVector(GeoUnitVector direction)
		{
			_directionVector = direction != null && direction.IsValid ? new GeoUnitVector(direction.I, direction.J, direction.K) : null;
		}

		/// <summary>
		/// The axis of the angle: the one set, else origin direction x feature direction (a positive rotation about it
		/// opens the angle). Invalid when the directions are parallel or missing.
		/// </summary>
		public GeoUnitVector GetDirectionVector()
		{
			if (_directionVector != null) return new GeoUnitVector(_directionVector.I, _directionVector.J, _directionVector.K);
			GdtVector3 origin = GdtVector3.Of(GdtOrigin.FeatureDirection(_originFeature));
			GdtVector3 feature = GdtVector3.Of(GdtOrigin.FeatureDirection(Feature));
			return origin.Cross(feature).Unit().ToUnitVector();
		}

		protected override bool IsAngular
		{
			get { return true; }
		}

		/// <summary>the nominal angle in degrees (0 to 180) between the origin's and the feature's directions</summary>
		public override double ComputeNominal()
		{
			GdtVector3 origin = GdtVector3.Of(GdtOrigin.FeatureDirection(_originFeature));
			GdtVector3 feature = GdtVector3.Of(GdtOrigin.FeatureDirection(Feature));
			if (Dimension == GdtAngleDimension.TwoDim && _directionVector != null)
			{
				GdtVector3 axis = GdtVector3.Of(_directionVector).Unit();
				origin = origin.Across(axis);
				feature = feature.Across(axis);
			}
			if (origin.IsZero || feature.IsZero) return StatedNominal;
			return GdtDimensionMath.AngleDegrees(origin, feature);
		}

		public override GdtObjectCollection GetControllingFeatures()
		{
			return GdtDimensionMath.Controlling(Feature, _originFeature);
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			CheckOrigin(this, _originFeature, messages);
		}
	}

	/// <summary>the angle about the axis of CenterFeature between the feature and its origin feature</summary>
	public class GdtAngleBetweenCircular : GdtDimensionTolerance
	{
		GdtFeature _originFeature;
		GdtFeature _centerFeature;

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		public GdtFeature CenterFeature
		{
			get { return _centerFeature; }
			set { SetFeature(ref _centerFeature, value); }
		}

		protected override bool IsAngular
		{
			get { return true; }
		}

		/// <summary>
		/// The nominal angle in degrees (0 to 180) about the centre's axis from the origin to the feature; an origin plane
		/// through the axis counts by its direction across the axis.
		/// </summary>
		public override double ComputeNominal()
		{
			GdtOrigin center = GdtOrigin.Nominal(_centerFeature);
			GdtOrigin feature = GdtOrigin.Nominal(Feature);
			GdtOrigin origin = GdtOrigin.Nominal(_originFeature);
			if (center == null || feature == null || origin == null || center.Direction.IsZero) return StatedNominal;
			GdtVector3 axis = center.Direction;
			GdtVector3 toFeature = (feature.Point - center.Point).Across(axis);
			GdtVector3 toOrigin;
			if (origin.IsPlane)
			{
				toOrigin = axis.Cross(origin.Direction);
				if (toOrigin.Dot(toFeature) < 0.0) toOrigin = toOrigin * -1.0;
			}
			else toOrigin = (origin.Point - center.Point).Across(axis);
			if (toFeature.IsZero || toOrigin.IsZero) return StatedNominal;
			return GdtDimensionMath.AngleDegrees(toOrigin, toFeature);
		}

		public override GdtObjectCollection GetControllingFeatures()
		{
			GdtObjectCollection features = GdtDimensionMath.Controlling(Feature, _originFeature);
			if (_centerFeature != null && _centerFeature != Feature && !features.Contains(_centerFeature)) features.Add(_centerFeature);
			return features;
		}

		protected override void CheckRules(GdtStandard standard, List<string> messages)
		{
			base.CheckRules(standard, messages);
			CheckOrigin(this, _originFeature, messages);
		}
	}

	/// <summary>the angle between the members of a pattern</summary>
	public class GdtPatternAngleBetween : GdtDimensionTolerance
	{
		protected override bool IsAngular
		{
			get { return true; }
		}
	}

	/// <summary>a coordinate tolerance: the position of the feature along the part's X, Y or Z axis</summary>
	public class GdtCorTol : GdtDimensionTolerance
	{
		public enum GdtCorTolDirection
		{
			gdt_sX = 0,
			gdt_sY = 1,
			gdt_sZ = 2,
		}

		public GdtCorTolDirection Direction { get; set; }

		/// <summary>the part axis of the coordinate</summary>
		public GeoVector ComputeDirectionVector()
		{
			switch (Direction)
			{
			case GdtCorTolDirection.gdt_sY:
				return new GeoVector(0.0, 1.0, 0.0);
			case GdtCorTolDirection.gdt_sZ:
				return new GeoVector(0.0, 0.0, 1.0);
			default:
				return new GeoVector(1.0, 0.0, 0.0);
			}
		}

		/// <summary>the coordinate of the feature's nominal origin point along the axis</summary>
		public override double ComputeNominal()
		{
			GdtOrigin feature = GdtOrigin.Nominal(Feature);
			if (feature == null) return StatedNominal;
			GeoVector axis = ComputeDirectionVector();
			return feature.Point.Dot(new GdtVector3(axis.I, axis.J, axis.K));
		}
	}

	/// <summary>the thickness between the feature and its origin feature</summary>
	public class GdtThickness : GdtDimensionTolerance
	{
		GdtFeature _originFeature;

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		/// <summary>the nominal distance between the feature and its origin feature (as a 1D distance between)</summary>
		public override double ComputeNominal()
		{
			return GdtDimensionMath.Distance(Feature, _originFeature, GdtDistanceBetween.GdtDistanceDimension.k1dim, null, StatedNominal);
		}

		public override GdtObjectCollection GetControllingFeatures()
		{
			return GdtDimensionMath.Controlling(Feature, _originFeature);
		}
	}

	/// <summary>the feature is tangent to its origin feature</summary>
	public class GdtTangency : GdtAnnotation
	{
		GdtFeature _originFeature;

		public GdtFeature OriginFeature
		{
			get { return _originFeature; }
			set { SetFeature(ref _originFeature, value); }
		}

		public override GdtObjectCollection GetControllingFeatures()
		{
			return GdtDimensionMath.Controlling(Feature, _originFeature);
		}
	}

	/// <summary>a size constraint of a feature; constraints of one ConstraintType on a feature duplicate each other</summary>
	public class GdtSizeConstraint : GdtAnnotation
	{
		public int ConstraintType { get; set; }
	}

	/// <summary>the diameter of a circle, arc, cylinder, sphere or compound hole (its main bore)</summary>
	public class GdtDiameter : GdtDimensionTolerance
	{
		GdtSizeCharacteristicCollection _isoLowerCharacteristics = new GdtSizeCharacteristicCollection();
		GdtSizeCharacteristicCollection _isoUpperCharacteristics = new GdtSizeCharacteristicCollection();

		public bool IsIndependencyRequirement { get; set; }

		public bool IsEnvelopeRequirement { get; set; }

		public int TorusDimensionType { get; set; }

		/// <summary>the ISO size characteristics of the lower limit (the held collection: add to it to set them)</summary>
		public GdtSizeCharacteristicCollection GetIsoLowerCharacteristics()
		{
			return _isoLowerCharacteristics ?? (_isoLowerCharacteristics = new GdtSizeCharacteristicCollection());
		}

		public GdtSizeCharacteristicCollection GetIsoUpperCharacteristics()
		{
			return _isoUpperCharacteristics ?? (_isoUpperCharacteristics = new GdtSizeCharacteristicCollection());
		}

		/// <summary>twice the nominal radius; of the smallest member for a feature made of others</summary>
		public override double ComputeNominal()
		{
			double radius = GdtDimensionMath.Smallest(Feature, GdtDimensionMath.RoundRadius);
			return double.IsNaN(radius) ? StatedNominal : 2.0 * radius;
		}
	}

	/// <summary>the radius of a circle, arc, cylinder, sphere, fillet or compound hole (its main bore)</summary>
	public class GdtRadius : GdtDimensionTolerance
	{
		public int TorusDimensionType { get; set; }

		public override double ComputeNominal()
		{
			double radius = GdtDimensionMath.Smallest(Feature, GdtDimensionMath.RoundRadius);
			return double.IsNaN(radius) ? StatedNominal : radius;
		}
	}

	/// <summary>the length of an ellipse, slot or notch</summary>
	public class GdtLength : GdtDimensionTolerance
	{
		public int LengthType { get; set; }

		public override double ComputeNominal()
		{
			double length = GdtDimensionMath.Smallest(Feature, GdtDimensionMath.ShapeLength);
			return double.IsNaN(length) ? StatedNominal : length;
		}
	}

	/// <summary>the width of an ellipse, slot, notch or compound width</summary>
	public class GdtWidth : GdtDimensionTolerance
	{
		GdtSizeCharacteristicCollection _isoLowerCharacteristics = new GdtSizeCharacteristicCollection();
		GdtSizeCharacteristicCollection _isoUpperCharacteristics = new GdtSizeCharacteristicCollection();

		public bool IsIndependencyRequirement { get; set; }

		public bool IsEnvelopeRequirement { get; set; }

		public GdtSizeCharacteristicCollection GetIsoLowerCharacteristics()
		{
			return _isoLowerCharacteristics ?? (_isoLowerCharacteristics = new GdtSizeCharacteristicCollection());
		}

		public GdtSizeCharacteristicCollection GetIsoUpperCharacteristics()
		{
			return _isoUpperCharacteristics ?? (_isoUpperCharacteristics = new GdtSizeCharacteristicCollection());
		}

		public override double ComputeNominal()
		{
			double width = GdtDimensionMath.Smallest(Feature, GdtDimensionMath.ShapeWidth);
			return double.IsNaN(width) ? StatedNominal : width;
		}
	}

	/// <summary>the depth of a hole or extrude; ReferenceFeature is the member of the feature whose depth it is</summary>
	public class GdtDepth : GdtDimensionTolerance
	{
		GdtFeature _referenceFeature;

		public bool IsThreadDepth { get; set; }

		public GdtFeature ReferenceFeature
		{
			get { return _referenceFeature; }
			set { SetFeature(ref _referenceFeature, value); }
		}

		/// <summary>
		/// The nominal distance from the extrude's reference feature to its bottom; else between the reference feature
		/// and the feature's nominal origin (e.g. a bore's axis point at its entry and the bottom plane).
		/// </summary>
		public override double ComputeNominal()
		{
			GdtExtrude extrude = Feature as GdtExtrude;
			GdtFeature from = extrude != null ? extrude.GetReferenceFeature() : Feature;
			GdtFeature to = extrude != null ? (_referenceFeature ?? extrude.GetBottomFeature()) : _referenceFeature;
			if (from == null || to == null || from == to) return StatedNominal;
			return GdtDimensionMath.Distance(from, to, GdtDistanceBetween.GdtDistanceDimension.k1dim, null, StatedNominal);
		}
	}

	/// <summary>the full angle of a cone (half of it when IsHalfAngle)</summary>
	public class GdtConeAngle : GdtDimensionTolerance
	{
		public bool IsHalfAngle { get; set; }

		protected override bool IsAngular
		{
			get { return true; }
		}

		public override double ComputeNominal()
		{
			GeoCone cone = GdtDimensionMath.ConeOf(null, Feature);
			if (cone == null) return StatedNominal;
			double degrees = cone.FullAngle * 180.0 / Math.PI;
			return IsHalfAngle ? degrees / 2.0 : degrees;
		}
	}

	/// <summary>the angle of a cone or wedge</summary>
	public class GdtAngleSize : GdtDimensionTolerance
	{
		protected override bool IsAngular
		{
			get { return true; }
		}

		/// <summary>the cone's full angle; the stated nominal for a wedge (GeoWedge does not expose its angle)</summary>
		public override double ComputeNominal()
		{
			GeoCone cone = GdtDimensionMath.ConeOf(null, Feature);
			return cone == null ? StatedNominal : cone.FullAngle * 180.0 / Math.PI;
		}
	}

	/// <summary>the diameter of a counterbore; ReferenceFeature is its cylinder in the compound hole</summary>
	public class GdtCounterBore : GdtDimensionTolerance
	{
		GdtFeature _referenceFeature;
		GdtSizeCharacteristicCollection _isoLowerCharacteristics = new GdtSizeCharacteristicCollection();
		GdtSizeCharacteristicCollection _isoUpperCharacteristics = new GdtSizeCharacteristicCollection();

		public GdtFeature ReferenceFeature
		{
			get { return _referenceFeature; }
			set { SetFeature(ref _referenceFeature, value); }
		}

		public GdtSizeCharacteristicCollection GetIsoLowerCharacteristics()
		{
			return _isoLowerCharacteristics ?? (_isoLowerCharacteristics = new GdtSizeCharacteristicCollection());
		}

		public GdtSizeCharacteristicCollection GetIsoUpperCharacteristics()
		{
			return _isoUpperCharacteristics ?? (_isoUpperCharacteristics = new GdtSizeCharacteristicCollection());
		}

		/// <summary>the diameter of the reference cylinder; else of the largest bore of the feature</summary>
		public override double ComputeNominal()
		{
			double radius = _referenceFeature != null ? GdtDimensionMath.RoundRadius(_referenceFeature) : double.NaN;
			if (double.IsNaN(radius)) radius = GdtDimensionMath.Largest(Feature, GdtDimensionMath.RoundRadius);
			return double.IsNaN(radius) ? StatedNominal : 2.0 * radius;
		}
	}

	/// <summary>the angle of a countersink; ReferenceFeature is its cone in the compound hole</summary>
	public class GdtCounterSinkAngle : GdtDimensionTolerance
	{
		GdtFeature _referenceFeature;

		public GdtFeature ReferenceFeature
		{
			get { return _referenceFeature; }
			set { SetFeature(ref _referenceFeature, value); }
		}

		protected override bool IsAngular
		{
			get { return true; }
		}

		public override double ComputeNominal()
		{
			GeoCone cone = GdtDimensionMath.ConeOf(_referenceFeature, Feature);
			return cone == null ? StatedNominal : cone.FullAngle * 180.0 / Math.PI;
		}
	}

	/// <summary>the diameter of a countersink; ReferenceFeature is its cone in the compound hole</summary>
	public class GdtCounterSinkDiameter : GdtDimensionTolerance
	{
		GdtFeature _referenceFeature;

		public GdtFeature ReferenceFeature
		{
			get { return _referenceFeature; }
			set { SetFeature(ref _referenceFeature, value); }
		}

		/// <summary>
		/// The nominal diameter of the cone where it meets the hole's entry plane (the first plane among the reference
		/// feature, the feature and its members that is not the hole's bottom).
		/// </summary>
		public override double ComputeNominal()
		{
			GeoCone cone = GdtDimensionMath.ConeOf(_referenceFeature, Feature);
			GeoPlane plane = GdtDimensionMath.EntryPlaneOf(_referenceFeature, Feature);
			if (cone == null || plane == null) return StatedNominal;
			GdtVector3 axis = new GdtVector3(cone.I, cone.J, cone.K).UnitKeepingNaN();
			GdtVector3 normal = new GdtVector3(plane.I, plane.J, plane.K).UnitKeepingNaN();
			double across = axis.Dot(normal);
			if (Math.Abs(across) < 1e-12) return StatedNominal;
			GdtVector3 apex = new GdtVector3(cone.X, cone.Y, cone.Z);
			double along = (new GdtVector3(plane.X, plane.Y, plane.Z) - apex).Dot(normal) / across;
			return 2.0 * Math.Abs(along) * Math.Tan(cone.FullAngle / 2.0);
		}
	}

	/// <summary>one value of a chamfer, chosen by ChamferType</summary>
	public class GdtChamferDimension : GdtDimensionTolerance
	{
		/// <summary>
		/// OneByOne: its first distance; TwoByTwo: its second distance; OneByAngle: its angle; CX / XC: a distance by 45
		/// degrees written in either order (the verification takes them as one specification).
		/// </summary>
		public enum GdtChamferDimensionType
		{
			OneByOne = 0,
			TwoByTwo = 1,
			OneByAngle = 2,
			CX = 3,
			XC = 4,
		}

		public GdtChamferDimensionType ChamferType { get; set; }

		protected override bool IsAngular
		{
			get { return ChamferType == GdtChamferDimensionType.OneByAngle; }
		}

		/// <summary>the chamfer's value that ChamferType names, as GdtMedianPart writes it back</summary>
		public override double ComputeNominal()
		{
			GdtChamfer chamfer = Feature as GdtChamfer;
			if (chamfer == null) return StatedNominal;
			switch (ChamferType)
			{
			case GdtChamferDimensionType.TwoByTwo:
				return chamfer.NomDistance2;
			case GdtChamferDimensionType.OneByAngle:
				return chamfer.NomAngle;
			default:
				return chamfer.NomDistance1;
			}
		}
	}

	/// <summary>the nominal geometry of the dimensions: distances, directions, angles and sizes of features</summary>
	internal static class GdtDimensionMath
	{
		public static double AngleDegrees(GdtVector3 a, GdtVector3 b)
		{
			double cos = a.UnitKeepingNaN().Dot(b.UnitKeepingNaN());
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos))) * 180.0 / Math.PI;
		}

		/// <summary>
		/// The vector a distance between measures from the origin to the feature: along the given direction; along the
		/// normal of an origin (else feature) plane; across an origin (else feature) axis; for 2D across the features'
		/// axis; else the whole offset between the two origin points. False when a feature gives no origin.
		/// </summary>
		static bool Measured(GdtFeature feature, GdtFeature originFeature, GdtDistanceBetween.GdtDistanceDimension kind, GeoUnitVector given, out GdtVector3 measured)
		{
			measured = new GdtVector3();
			GdtOrigin target = GdtOrigin.Nominal(feature);
			GdtOrigin origin = GdtOrigin.Nominal(originFeature);
			if (target == null || origin == null) return false;
			GdtVector3 offset = target.Point - origin.Point;
			GdtVector3 along = GdtVector3.Of(given);
			if (along.IsZero && origin.IsPlane) along = origin.Direction;
			if (along.IsZero && target.IsPlane) along = target.Direction;
			if (!along.IsZero)
			{
				measured = along.Unit() * offset.Dot(along.Unit());
				return true;
			}
			if (origin.IsLine) measured = offset.Across(origin.Direction);
			else if (target.IsLine) measured = offset.Across(target.Direction);
			else if (kind == GdtDistanceBetween.GdtDistanceDimension.TwoDim && !(target.Direction.IsZero && origin.Direction.IsZero))
				measured = offset.Across(target.Direction.IsZero ? origin.Direction : target.Direction);
			else measured = offset;
			return true;
		}

		/// <summary>the nominal distance of a distance between (fallback when a feature gives no origin)</summary>
		public static double Distance(GdtFeature feature, GdtFeature originFeature, GdtDistanceBetween.GdtDistanceDimension kind, GeoUnitVector given, double fallback)
		{
			GdtVector3 measured;
			return Measured(feature, originFeature, kind, given, out measured) ? measured.Length : fallback;
		}

		/// <summary>the direction of a distance between: the given one, else the measured vector from the origin towards the feature</summary>
		public static GeoUnitVector DistanceDirection(GdtFeature feature, GdtFeature originFeature, GdtDistanceBetween.GdtDistanceDimension kind, GeoUnitVector given)
		{
			if (given != null && given.IsValid) return new GeoUnitVector(given.I, given.J, given.K);
			GdtVector3 measured;
			if (!Measured(feature, originFeature, kind, null, out measured) || measured.IsZero)
			{
				// coincident features: the normal or axis of the origin, else of the feature
				GdtOrigin origin = GdtOrigin.Nominal(originFeature);
				GdtOrigin target = GdtOrigin.Nominal(feature);
				measured = origin != null && !origin.Direction.IsZero ? origin.Direction : target != null ? target.Direction : new GdtVector3();
			}
			return measured.Unit().ToUnitVector();
		}

		/// <summary>the origin feature, when set and not the annotation's own feature</summary>
		public static GdtObjectCollection Controlling(GdtFeature feature, GdtFeature originFeature)
		{
			GdtObjectCollection features = new GdtObjectCollection();
			if (originFeature != null && originFeature != feature) features.Add(originFeature);
			return features;
		}

		/// <summary>the sub-features of a feature made of others, else the feature itself</summary>
		public static List<GdtFeature> Members(GdtFeature feature)
		{
			List<GdtFeature> members = new List<GdtFeature>();
			IGdtSubFeatures composed = feature as IGdtSubFeatures;
			GdtAppliedFeatureCollection subs = composed != null ? composed.GetSubFeatures() : null;
			if (subs != null)
			{
				foreach (GdtAppliedFeature sub in subs)
				{
					if (sub != null && sub.Feature != null && !members.Contains(sub.Feature)) members.Add(sub.Feature);
				}
			}
			else if (feature != null) members.Add(feature);
			return members;
		}

		public static IEnumerable<KeyValuePair<double, GdtFeature>> StableSort(List<KeyValuePair<double, GdtFeature>> items)
		{
			List<KeyValuePair<double, GdtFeature>> sorted = new List<KeyValuePair<double, GdtFeature>>(items);
			for (int ii = 1; ii < sorted.Count; ii++)
			{
				KeyValuePair<double, GdtFeature> item = sorted[ii];
				int jj = ii - 1;
				for (; jj >= 0 && sorted[jj].Key > item.Key; jj--) sorted[jj + 1] = sorted[jj];
				sorted[jj + 1] = item;
			}
			return sorted;
		}

		/// <summary>the value of a feature, or the smallest value of its members when it is made of others (NaN: none)</summary>
		public static double Smallest(GdtFeature feature, Func<GdtFeature, double> value)
		{
			return Extreme(feature, value, true);
		}

		public static double Largest(GdtFeature feature, Func<GdtFeature, double> value)
		{
			return Extreme(feature, value, false);
		}

		static double Extreme(GdtFeature feature, Func<GdtFeature, double> value, bool smallest)
		{
			if (feature == null) return double.NaN;
			double own = value(feature);
			if (!double.IsNaN(own) || !(feature is IGdtSubFeatures)) return own;
			double best = double.NaN;
			foreach (GdtFeature member in Members(feature))
			{
				if (member == feature) continue;
				double v = Extreme(member, value, smallest);
				if (!double.IsNaN(v) && (double.IsNaN(best) || (smallest ? v < best : v > best))) best = v;
			}
			return best;
		}

		/// <summary>the nominal radius of a circle, arc, cylinder, sphere or fillet (NaN for other features)</summary>
		public static double RoundRadius(GdtFeature feature)
		{
			GeoCircle circle = feature is GdtSimpleCircle ? ((GdtSimpleCircle)feature).GetNomCircle() : null;
			if (circle != null) return circle.R;
			GeoCylinder cylinder = feature is GdtSimpleCylinder ? ((GdtSimpleCylinder)feature).GetNomCylinder() : null;
			if (cylinder != null) return cylinder.R;
			GeoSphere sphere = feature is GdtSimpleSphere ? ((GdtSimpleSphere)feature).GetNomSphere() : null;
			if (sphere != null) return sphere.R;
			if (feature is GdtFillet) return ((GdtFillet)feature).Radius;
			return double.NaN;
		}

		/// <summary>the nominal shape of an ellipse, closed slot or notch (null for other features)</summary>
		static GeoOblong Oblong(GdtFeature feature)
		{
			if (feature is GdtSimpleEllipse) return ((GdtSimpleEllipse)feature).GetNomEllipse();
			if (feature is GdtSimpleClosedSlot) return ((GdtSimpleClosedSlot)feature).GetNomClosedSlot();
			if (feature is GdtSimpleNotch) return ((GdtSimpleNotch)feature).GetNomNotch();
			return null;
		}

		/// <summary>the nominal length of an ellipse, closed slot or notch (NaN for other features)</summary>
		public static double ShapeLength(GdtFeature feature)
		{
			GeoOblong oblong = Oblong(feature);
			return oblong != null ? oblong.Length : double.NaN;
		}

		/// <summary>the nominal width of an ellipse, closed or open slot, notch or compound width (NaN for other features)</summary>
		public static double ShapeWidth(GdtFeature feature)
		{
			GeoOblong oblong = Oblong(feature);
			if (oblong != null) return oblong.Width;
			GeoOpenSlot open = feature is GdtOpenSlot ? ((GdtOpenSlot)feature).GetNomOpenSlot() : null;
			if (open != null) return open.Width;
			GeoOpenSlot width = feature is GdtCompoundWidth ? ((GdtCompoundWidth)feature).GetNomCompoundWidth() : null;
			if (width != null) return width.Width;
			return double.NaN;
		}

		/// <summary>the candidates for a hole dimension's shape: the reference feature, the feature, and the feature's members</summary>
		static List<GdtFeature> Candidates(GdtFeature reference, GdtFeature feature)
		{
			List<GdtFeature> candidates = new List<GdtFeature>();
			if (reference != null) candidates.Add(reference);
			if (feature != null && !candidates.Contains(feature)) candidates.Add(feature);
			foreach (GdtFeature member in Members(feature))
			{
				if (!candidates.Contains(member)) candidates.Add(member);
			}
			return candidates;
		}

		/// <summary>the nominal cone of the first cone among the reference feature, the feature and its members</summary>
		public static GeoCone ConeOf(GdtFeature reference, GdtFeature feature)
		{
			foreach (GdtFeature candidate in Candidates(reference, feature))
			{
				GeoCone cone = candidate is GdtSimpleCone ? ((GdtSimpleCone)candidate).GetNomCone() : null;
				if (cone != null) return cone;
			}
			return null;
		}

		/// <summary>the nominal plane of the first plane among the reference feature, the feature and its members, the bottom of a compound hole excepted</summary>
		public static GeoPlane EntryPlaneOf(GdtFeature reference, GdtFeature feature)
		{
			GdtFeature bottom = feature is GdtCompoundHole ? ((GdtCompoundHole)feature).GetBottomFeature() : null;
			foreach (GdtFeature candidate in Candidates(reference, feature))
			{
				if (candidate == bottom) continue;
				GeoPlane plane = candidate is GdtSimplePlane ? ((GdtSimplePlane)candidate).GetNomPlane() : null;
				if (plane != null) return plane;
			}
			return null;
		}
	}
}
