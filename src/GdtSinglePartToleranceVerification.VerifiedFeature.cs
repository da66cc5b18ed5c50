using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Resources;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MidaVex.GdtAnalysisSupport
{
	public partial class GdtSinglePartToleranceVerification
	{
		static ResourceManager rm = new ResourceManager("GdtAnalysisSupport.GdtAnalysisSupport", Assembly.GetExecutingAssembly());
		static Type spfType = Type.GetType("MidaVex.GdtAnalysis.GdtSurfaceProfile,GDTAnalysis.NET");
		static Type depthType = Type.GetType("MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET");
		static Type radType = Type.GetType("MidaVex.GdtAnalysis.GdtRadius,GDTAnalysis.NET");
		static Type diaType = Type.GetType("MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET");
		static Type lenType = Type.GetType("MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET");
		static Type widType = Type.GetType("MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET");
		static Type csaType = Type.GetType("MidaVex.GdtAnalysis.GdtCounterSinkAngle,GDTAnalysis.NET");
		static Type caType = Type.GetType("MidaVex.GdtAnalysis.GdtConeAngle,GDTAnalysis.NET");
		static Type thkType = Type.GetType("MidaVex.GdtAnalysis.GdtThickness,GDTAnalysis.NET");
		
		/// <summary>
		/// Flattens a pattern into its leaf features, recursing through nested patterns so that
		/// only non-pattern features are appended to feats. Features are added in sub-feature
		/// order, and nothing is deduplicated, so a feature reached through two patterns is added
		/// twice.
		/// </summary>
		void ExpandPattern(GdtPattern pat, GdtFeatureCollection feats)
		{
				GdtAppliedFeatureCollection subfeats = pat.GetSubFeatures();
				for (int i = 0; i < subfeats.Count; i++)
				{
				  GdtPattern subPat = subfeats[i].Feature as GdtPattern;
				  if (subPat != null)
					 ExpandPattern(subPat, feats);
				  else
					 feats.Add(subfeats[i].Feature);
				}
		}

		/// <summary>
		/// Resolves the planar tolerance-zone direction in order of precedence. First comes the
		/// feature's own point-method vector, then that of the first sub-feature of a non-row
		/// pattern, and last the direction resolved from the annotation. The result is left invalid
		/// when none of these yields a valid vector, and a null feature goes straight to the
		/// annotation.
		/// </summary>
		GeoUnitVector GetPlanarZoneVector(GdtFeature feat, GdtAnnotation anno)
		{
			GeoUnitVector zd = new GeoUnitVector();
			if (feat != null)
			{
				GeoPoint p = new GeoPoint(); GeoUnitVector uv = new GeoUnitVector();
				// Both p and uv are filled by the call. The vector is used only when the origin
				// type is the point method and the vector is valid.
				if (feat.DistanceBetweenOriginData(GdtActualNominal.kActual, p, uv) == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod && uv.IsValid)
					zd = uv;
				else if (feat is GdtPattern)
				{
					GdtPattern subPat = feat as GdtPattern;
					GdtAppliedFeatureCollection subfeats = subPat.GetSubFeatures();
					// Empty patterns and row patterns are skipped. Only the first sub-feature
					// stands in for the whole pattern.
					if (subfeats.Count > 0 && subPat.PatternType() != GdtPattern.GdtPatternType.kRow)
					{
						GdtFeature firstSub = subfeats[0].Feature;
						if (firstSub != null && firstSub.DistanceBetweenOriginData(GdtActualNominal.kActual, p, uv) == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
							if (uv.IsValid)
								zd = uv;
					}
				}
			}
			// Annotation directions are consulted only when the feature gave no valid vector, so a
			// feature vector always wins over the annotation.
			if (!zd.IsValid)
			{  //Get zone direction from annotation
				// Orientation, position and composite position resolve a GeoVector that is copied
				// into zd component by component. Symmetry supplies a unit vector directly. Any
				// other annotation type leaves zd invalid.
				if (anno is GdtOrientation)
				{
					GdtOrientation orien = anno as GdtOrientation;
					GeoVector pzv = orien.GetResolvedPlanarZoneVector();
					zd.IJK(pzv.I, pzv.J, pzv.K);
				}
				else if (anno is GdtPosition)
				{
					GdtPosition posn = anno as GdtPosition;
					GeoVector pzv = posn.GetResolvedPlanarZoneVector();
					zd.IJK(pzv.I, pzv.J, pzv.K);
				}
				else if (anno is GdtCompositePosition)
				{
					GdtCompositePosition cposn = anno as GdtCompositePosition;
					GeoVector pzv = cposn.GetResolvedPlanarZoneVector();
					zd.IJK(pzv.I, pzv.J, pzv.K);
				}
				else if (anno is GdtSymmetry)
				{
					GdtSymmetry symm = anno as GdtSymmetry;
					zd = symm.GetZoneDirection();
				}
			}
			return zd;
		}
		/// <summary>
		/// Spacing direction for a distance-between, chosen by its dimension. For 2-dim it is the
		/// direction between the origin feature's point and the feature's point. For 1-dim it is
		/// the explicit direction, falling back to the feature's point-method vector. Otherwise,
		/// and for a 2-dim definition with no origin feature, it is the explicit direction,
		/// falling back to the origin feature's vector and then the feature's vector. The result
		/// can be invalid.
		/// </summary>
		public static GeoUnitVector DistanceBetweenDirectionVector(GdtDistanceBetween distb)
		{
			// Get the direction vector for the spacing between definition.  This is different from the 
			// the association vector because for a line..line size constraint spacing is not along the
			// direction of the feature.
			GeoUnitVector sdv = new GeoUnitVector();
			if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.k2dim && distb.OriginFeature != null) //XY>XY
			{
				// Need to consider pattern of direction can be labeled as origin feature in this case.
				// For 2 dimensional spacing between we need to re-evaluate the spacing vector because just because
				// there is an explicit direction vector doesn't mean that it represents the spacing between.
				GeoPoint p = new GeoPoint();
				GeoUnitVector uv = new GeoUnitVector();
				distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, uv);
				GeoPoint p2 = new GeoPoint();
				distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.kActual, p2, uv);
				// p holds the feature's point and p2 the origin feature's point. Only the two
				// points matter here, because uv is written by both calls.
				sdv = new GeoUnitVector(p2, p);
			}
			else if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.k1dim)  //X,Y,Z direction of distance between a line to a line, line to pattern of lines, line to cylinder, etc
			{
				sdv = distb.GetDirectionVector();
				if (!sdv.IsValid)
				{
					// Direction explicitly defined, maybe just line feature with direction defined but distance significant associated to another feature.
					// Determine spacing between directions along the direction of the feature or the distance between the feature(s):
					// e.g. a hole with 2 cylinders to a pattern of 2 sets of holes, several need to be considered.  Datum association is made to the first cylinder
					// and the directional datum association to the second, but the directions we consider will be computed along the 1st cylinder and from the first feature to the second set of holes.
					GeoPoint p = new GeoPoint();
					GeoUnitVector feature_uv = new GeoUnitVector();      // Direction of applicable datum will be ignored most likely driven by cylinder and or line
					GeoUnitVector testUV = new GeoUnitVector();

					// Purposely keep the order here test first then the else.  This gives us the feature direction first, and if that fails, the actual feature to feature.
					GdtFeature.GdtDistanceBetweenOriginType returnTestType1 = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feature_uv);
					GdtFeature.GdtDistanceBetweenOriginType returnTestType2 = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, testUV);
					if (returnTestType2 == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = testUV;
					else
						sdv = feature_uv;
				}
			}
			else  
			{
				// Distance Between distance dimension '1d' was not found, but find shortest distance between feature...still use the applicable
				// dir vectors if this is a line -line situation but distance between is true 3dim
				sdv = distb.GetDirectionVector();
				// The fallback runs only when both features are present. Otherwise the explicit
				// direction is returned as is, even when invalid.
				if (!sdv.IsValid  && distb.OriginFeature!=null && distb.Feature!=null)
				{
					GeoPoint p = new GeoPoint();
					GeoUnitVector feat1_uv = new GeoUnitVector();
					GeoUnitVector feat2_uv = new GeoUnitVector();
					GdtFeature.GdtDistanceBetweenOriginType returnTypeFirstFeat = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feat1_uv);
					GdtFeature.GdtDistanceBetweenOriginType returnTypeSecondFeat = distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feat2_uv);
					// The origin feature's point-method vector takes precedence over the feature's
					// own vector.
					if (returnTypeSecondFeat == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = feat2_uv;
					else if (returnTypeFirstFeat == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = feat1_uv;
				}
			}
			return sdv;
		}
		/// <summary>
		/// Same selection rules as DistanceBetweenDirectionVector, but for composite
		/// distance-between. A 2-dim definition with no origin feature drops to the last branch.
		/// There, with the origin still null, it returns only the explicit direction.
		/// </summary>
		GeoUnitVector CompositeDistanceBetweenDirectionVector(GdtCompositeDistanceBetween distb)
		{
			// Get the direction vector for the spacing between definition.  This is different from the 
			// the association vector because for a line..line size constraint spacing is not along the
			// direction of the feature.
			GeoUnitVector sdv = new GeoUnitVector();
			if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.k2dim && distb.OriginFeature != null) //XY>XY
			{
				// Need to consider pattern of direction can be labeled as origin feature in this case.
				// For 2 dimensional spacing between we need to re-evaluate the spacing vector because just because
				// there is an explicit direction vector doesn't mean that it represents the spacing between.
				GeoPoint p = new GeoPoint();
				GeoUnitVector uv = new GeoUnitVector();
				distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, uv);
				GeoPoint p2 = new GeoPoint();
				distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.kActual, p2, uv);
				sdv = new GeoUnitVector(p2, p);
			}
			else if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.k1dim)  //X,Y,Z direction of distance between a line to a line, line to pattern of lines, line to cylinder, etc
			{
				sdv = distb.GetDirectionVector();
				if (!sdv.IsValid)
				{
					// Direction explicitly defined, maybe just line feature with direction defined but distance significant associated to another feature.
					// Determine spacing between directions along the direction of the feature or the distance between the feature(s):
					// e.g. a hole with 2 cylinders to a pattern of 2 sets of holes, several need to be considered.  Datum association is made to the first cylinder
					// and the directional datum association to the second, but the directions we consider will be computed along the 1st cylinder and from the first feature to the second set of holes.
					GeoPoint p = new GeoPoint();
					GeoUnitVector feature_uv = new GeoUnitVector();      // Direction of applicable datum will be ignored most likely driven by cylinder and or line
					GeoUnitVector testUV = new GeoUnitVector();

					// Purposely keep the order here test first then the else.  This gives us the feature direction first, and if that fails, the actual feature to feature.
					GdtFeature.GdtDistanceBetweenOriginType returnTestType1 = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feature_uv);
					GdtFeature.GdtDistanceBetweenOriginType returnTestType2 = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, testUV);
					if (returnTestType2 == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = testUV;
					else
						sdv = feature_uv;
				}
			}
			else
			{
				// Distance Between distance dimension '1d' was not found, but find shortest distance between feature...still use the applicable
				// dir vectors if this is a line -line situation but distance between is true 3dim
				sdv = distb.GetDirectionVector();
				// Unlike the non-composite version, only the origin feature is checked for null
				// here.
				if (!sdv.IsValid && distb.OriginFeature != null)
				{
					GeoPoint p = new GeoPoint();
					GeoUnitVector feat1_uv = new GeoUnitVector();
					GeoUnitVector feat2_uv = new GeoUnitVector();
					GdtFeature.GdtDistanceBetweenOriginType returnTypeFirstFeat = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feat1_uv);
					GdtFeature.GdtDistanceBetweenOriginType returnTypeSecondFeat = distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.kActual, p, feat2_uv);
					if (returnTypeSecondFeat == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = feat2_uv;
					else if (returnTypeFirstFeat == GdtFeature.GdtDistanceBetweenOriginType.kPointMethod)
						sdv = feat1_uv;
				}
			}
			return sdv;
		}
		/// <summary>
		/// True when testFeat is the origin feature itself or one of the direct sub-features of a
		/// compound-hole origin. Only one level of sub-features is searched. testFeat must be
		/// non-null, because Equals is called on it.
		/// </summary>
		bool IsOriginFeature(GdtFeature testFeat, GdtFeature originFeature)
		{
			bool iso = false;
			if (testFeat.Equals(originFeature))
				iso = true;
			else if (originFeature is GdtCompoundHole)
			{
				GdtCompoundHole ch = originFeature as GdtCompoundHole;
				GdtAppliedFeatureCollection subf = ch.GetSubFeatures();
				// The loop stops at the first match.
				for (int i = 0; iso == false && i < subf.Count; i++)
					if (testFeat.Equals(subf[i].Feature))
						iso = true;
			}
			return iso;
		}
	}

	/// <summary>
	/// Per-feature verification record. For form, size and each of the six degrees of freedom it
	/// holds a controlled flag and the annotations that control it. The translational and
	/// rotational axes also carry an origin-constraint flag. The flags and the collections are
	/// independent: setting a flag adds no annotation, and adding an annotation sets no flag.
	/// </summary>
	[Guid("DD689E21-D62B-4D4F-8132-708869AA59AB")]
	public class GdtVerifiedFeature
	{
		GdtFeature _feature;
		/// <summary>
		/// The reference frame and all the collections are created here and exposed through
		/// get-only properties. Callers fill them in place rather than replacing them.
		/// </summary>
		GeoTransform _featureReferenceFrame = new GeoTransform();
		bool _formControlled = false;
		GdtAnnotationCollection _formControls = new GdtAnnotationCollection();
		bool _sizeControlled = false;
		GdtAnnotationCollection _sizeControls = new GdtAnnotationCollection();
		bool _XControlled = false;
		GdtAnnotationCollection _XControls = new GdtAnnotationCollection();
		bool _XOriginConstraint=false;
		bool _YControlled = false;
		GdtAnnotationCollection _YControls = new GdtAnnotationCollection();
		bool _YOriginConstraint = false;
		bool _ZControlled = false;
		GdtAnnotationCollection _ZControls = new GdtAnnotationCollection();
		bool _ZOriginConstraint = false;
		bool _RxControlled = false;
		GdtAnnotationCollection _RxControls = new GdtAnnotationCollection();
		bool _RxOriginConstraint = false;
		bool _RyControlled = false;
		GdtAnnotationCollection _RyControls = new GdtAnnotationCollection();
		bool _RyOriginConstraint = false;
		bool _RzControlled = false;
		GdtAnnotationCollection _RzControls = new GdtAnnotationCollection();
		bool _RzOriginConstraint = false;
		GdtMessageCollection _messages = new GdtMessageCollection();
		bool _OverConstrained = false;
		// A line..line constraint that requires more than just an abs constraint
		ArrayList _requiredSizeContraints=new ArrayList();  //of subtype GdtVerifiedFeature

		GdtFeature _firstIntersectLinePlaneControl;
		GdtFeature _secondIntersectLinePlaneControl;
		
		public GdtVerifiedFeature()
		{
		}
		public GdtFeature Feature
		{
			get
			{
				return _feature;
			}
			set
			{
				_feature = value;
			}
		}
		public GeoTransform FeatureReferenceFrame
		{
			get
			{
				return _featureReferenceFrame;
			}
		}
		public bool FormControlled
		{
			get
			{
				return _formControlled;
			}
			set
			{
				_formControlled = value;
			}
		}
		public GdtAnnotationCollection FormControls
		{
			get
			{
				return _formControls;
			}
		}
		public bool SizeControlled
		{
			get
			{
				return _sizeControlled;
			}
			set
			{
				_sizeControlled = value;
			}
		}
		public GdtAnnotationCollection SizeControls
		{
			get
			{
				return _sizeControls;
			}
		}
		public bool XControlled
		{
			get
			{
				return _XControlled;
			}
			set
			{
				_XControlled = value;
			}
		}
		public GdtAnnotationCollection XControls
		{
			get
			{
				return _XControls;
			}
		}
		public bool XOriginConstraint
		{
			get
			{
				return _XOriginConstraint;
			}
			set
			{
				_XOriginConstraint=value;
			}
		}
		public bool YControlled
		{
			get
			{
				return _YControlled;
			}
			set
			{
				_YControlled = value;
			}
		}
		public GdtAnnotationCollection YControls
		{
			get
			{
				return _YControls;
			}
		}
		public bool YOriginConstraint
		{
			get
			{
				return _YOriginConstraint;
			}
			set
			{
				_YOriginConstraint = value;
			}
		}
		public bool ZControlled
		{
			get
			{
				return _ZControlled;
			}
			set
			{
				_ZControlled = value;
			}
		}
		public GdtAnnotationCollection ZControls
		{
			get
			{
				return _ZControls;
			}
		}
		public bool ZOriginConstraint
		{
			get
			{
				return _ZOriginConstraint;
			}
			set
			{
				_ZOriginConstraint = value;
			}
		}
		public bool RxControlled
		{
			get
			{
				return _RxControlled;
			}
			set
			{
				_RxControlled = value;
			}
		}
		public GdtAnnotationCollection RxControls
		{
			get
			{
				return _RxControls;
			}
		}
		public bool RxOriginConstraint
		{
			get
			{
				return _RxOriginConstraint;
			}
			set
			{
				_RxOriginConstraint = value;
			}
		}
		public bool RyControlled
		{
			get
			{
				return _RyControlled;
			}
			set
			{
				_RyControlled = value;
			}
		}
		public GdtAnnotationCollection RyControls
		{
			get
			{
				return _RyControls;
			}
		}
		public bool RyOriginConstraint
		{
			get
			{
				return _RyOriginConstraint;
			}
			set
			{
				_RyOriginConstraint = value;
			}
		}
		public bool RzControlled
		{
			get
			{
				return _RzControlled;
			}
			set
			{
				_RzControlled = value;
			}
		}
		public GdtAnnotationCollection RzControls
		{
			get
			{
				return _RzControls;
			}
		}
		public bool RzOriginConstraint
		{
			get
			{
				return _RzOriginConstraint;
			}
			set
			{
				_RzOriginConstraint = value;
			}
		}
		public GdtMessageCollection Messages
		{
			get
			{
				return _messages;
			}
		}
		public bool OverConstrained
		{
			get
			{
				return _OverConstrained;
			}
			set
			{
				_OverConstrained = value;
			}
		}
		public ArrayList RequiredSizeConstraint
		{
			get
			{
				return _requiredSizeContraints;
			}
		}
		internal GdtFeature FirstIntersectLinePlaneControl
		{
			get
			{
				return _firstIntersectLinePlaneControl;
			}
			set
			{
				_firstIntersectLinePlaneControl = value;
			}
		}
		internal GdtFeature SecondIntersectLinePlaneControl
		{
			get
			{
				return _secondIntersectLinePlaneControl;
			}
			set
			{
				_secondIntersectLinePlaneControl = value;
			}
		}


	}
	/// <summary>
	/// Ordered list of verified features, which can be looked up by position, by record, or by the
	/// GdtFeature they wrap.
	/// </summary>
	[Guid("66E5969C-1A5E-45F2-A5DD-D145A2C69B4F")]
	public class GdtVerifiedFeatureCollection : System.Collections.CollectionBase
	{
		public void Add(GdtVerifiedFeature feat)
		{
			this.List.Add(feat);
		}
		public void Remove(int index)
		{
			this.List.RemoveAt(index);
		}
		public GdtVerifiedFeature this[int index]
		{
			get
			{
				return (GdtVerifiedFeature)List[index];
			}
		}
		/// <summary>
		/// Returns the first record whose Feature equals feat, or null when there is none.
		/// </summary>
		public GdtVerifiedFeature this[GdtFeature feat]
		{
			get
			{
				int i = IndexOf(feat);
				if (i >= 0 && i < Count)
					return (GdtVerifiedFeature)List[i];
				else
					return null;
			}
		}
		/// <summary>
		/// Inserts this collection's items into myCollection at index. For example, if myCollection
		/// holds [m0,m1,m2], this holds [t0,t1] and index is 1, the result is [m0,t0,t1,m1,m2].
		/// With index 3 the result is [m0,m1,m2,t0,t1].
		/// </summary>
		public void CopyTo(GdtVerifiedFeatureCollection myCollection, int index)
		{
			Array mArray = Array.CreateInstance(typeof(GdtVerifiedFeature), Count + myCollection.Count);
			for (int i = 0; i < myCollection.Count; i++)
				mArray.SetValue(myCollection[i], i < index ? i : i + Count);

			List.CopyTo(mArray, index);
			// Clearing only after the copy keeps myCollection's items available while the array is
			// built.
			myCollection.Clear();
			for (int i = 0; i < mArray.Length; i++)
				myCollection.Add((GdtVerifiedFeature)mArray.GetValue(i));
		}
		public void Insert(int index, GdtVerifiedFeature value)
		{
			List.Insert(index, value);
		}

		public int IndexOf(GdtVerifiedFeature value)
		{
			return (List.IndexOf(value));
		}
		/// <summary>
		/// Linear search by wrapped feature that returns the first match or -1. Every stored record
		/// must have its Feature set, since Equals is called on it.
		/// </summary>
		public int IndexOf(GdtFeature value)
		{
			int index = -1;
			for (int i = 0; index == -1 && i < Count; i++)
				if (this[i].Feature.Equals(value))
					index = i;
			return index;
		}
		public bool Contains(GdtVerifiedFeature value)
		{
			return (List.Contains(value));
		}
		public void Remove(GdtVerifiedFeature value)
		{
			List.Remove(value);
		}
	}
}
