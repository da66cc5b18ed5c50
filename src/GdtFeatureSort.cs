/*
 * Orders GdtFeatureSortWrapper objects for the solver. It works as an IComparer whose Compare runs
 * seven tests in a fixed order, and the first test that gives a non-zero result decides. The tests
 * look at control and reference dependencies, datum labels, measurement origins, applied
 * sub-features, best-fit planes and, last of all, the feature's position in the part. Each helper
 * returns 0 to pass the decision on to the next one. The only state is the part given to the
 * constructor, and only the final position test reads it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// Dependency sorter class for the GdtFeatures to determine the order to use them in the solver.
	/// </summary>
	[GuidAttribute("4AF1E2C0-32FB-41A3-BA5A-ABC7E9999596")]
	class GdtFeatureSort : IComparer
	{
		/// <summary>
		/// Part whose Features order is the last tie-breaker; when it is null, CompareOrderInPart
		/// returns 0.
		/// </summary>
		GdtPart _part;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public GdtFeatureSort( GdtPart part )
		{
			_part = part;
		}
		
		/// <summary>
		/// Compare method
		/// </summary>
		public int Compare(object x, object y)
		{
			// Both arguments are expected to be GdtFeatureSortWrapper instances, because the
			// helpers read their members directly.
			int result = 0;
			GdtFeatureSortWrapper xfeat = x as GdtFeatureSortWrapper;
			GdtFeatureSortWrapper yfeat = y as GdtFeatureSortWrapper;
			
			// The order of these checks sets their priority: a direct control or reference
			// dependency overrides datum labels, origins and part order, so changing the sequence
			// changes the solver order.
			if( result == 0 ) result = CompareToleranceFeatures(xfeat, yfeat);
			if( result == 0 ) result = CompareSubFeatures(xfeat, yfeat);
			if( result == 0 ) result = CompareIfDatums(xfeat, yfeat);
			if( result == 0 ) result = CompareIfOrigins(xfeat, yfeat);
			if( result == 0 ) result = CompareIfSubFeature(xfeat, yfeat);
			if( result == 0 ) result = CompareBestfitSub(xfeat, yfeat);
			if( result == 0 ) result = CompareOrderInPart(xfeat, yfeat);

			return result;
		}
		
		/// <summary>
		/// Determines if one feature is among the controlling features of the other.
		/// </summary>
		private int CompareToleranceFeatures( GdtFeatureSortWrapper x, GdtFeatureSortWrapper y )
		{
			bool xinylist = false;
			bool yinxlist = false;
			// If y controls x, the result is 1, so a controlling feature sorts ahead of the
			// feature it controls. Mutual control, or no control either way, gives 0 and leaves
			// the decision to later checks.
			yinxlist = x.GetControllingFeatures().Contains(y.Feature);
			xinylist= y.GetControllingFeatures().Contains(x.Feature);
			
			if( !xinylist && !yinxlist )
				return 0;
			else if( xinylist && yinxlist )
				return 0;
			else if( yinxlist )
				return 1;
			else
				return -1;
		}
		
		/// <summary>
		/// Determines if one feature is supposed to be evaluated before the other.
		/// </summary>
		private int CompareSubFeatures( GdtFeatureSortWrapper x, GdtFeatureSortWrapper y )
		{
			bool xinylist = false;
			bool yinxlist = false;
			
			// Scans x's references for y. Null pairs are skipped, and references listed as not
			// required are ignored, so an optional reference never forces an order. The loop stops
			// as soon as a match is found.
			GdtPersistancePairCollection refFeatures = x.ReferencedFeatures();
			GdtObjectCollection notRequiredRefFeatures = x.GetNotRequiredReferenceFeatures();
			for(int i=0; !yinxlist && i<refFeatures.Count; i++)
			{
				GdtPersistancePair pp = refFeatures[i];
				if(pp != null)
				{
					if(!notRequiredRefFeatures.Contains(pp.NamedObject as GdtObject) && pp.NamedObject.Equals(y.Feature))
						yinxlist = true;
				}
			}
			
			GdtPersistancePairCollection refFeaturesy = y.ReferencedFeatures();
			GdtObjectCollection notRequiredRefFeaturesy = y.GetNotRequiredReferenceFeatures();
			for(int j=0; !xinylist && j<refFeaturesy.Count; j++)
			{
				GdtPersistancePair pp = refFeaturesy[j];
				if(pp != null)
				{
					if(!notRequiredRefFeaturesy.Contains(pp.NamedObject as GdtObject) && pp.NamedObject.Equals(x.Feature))
						xinylist = true;
				}
			}
			
			// Same mapping as CompareToleranceFeatures: a feature that the other one requires
			// sorts first, and a two-way or absent reference gives 0.
			if( !xinylist && !yinxlist )
				return 0;
			else if( xinylist && yinxlist )
				return 0;
			else if( yinxlist )
				return 1;
			else
				return -1;
		}
		
		/// <summary>
		/// Determines if one datum should be evaluated before the other.
		/// </summary>
		private int CompareIfDatums( GdtFeatureSortWrapper x, GdtFeatureSortWrapper y )
		{
			// Picks the "smallest" datum label on x: shortest first, then by string.Compare
			// between labels of equal length. Example: labels "AB", "C", "B" give "AB", then "C"
			// (it is shorter), then "B" (same length, compares lower).
			GdtObjectCollection xfeatureAnns = x.AppliedAnnotations();
			bool xDatum = false;
			string xLabel = "";
			for(int index=0; index<xfeatureAnns.Count; index++)
			{
				if(xfeatureAnns[index] is GdtDatum)
				{
					xDatum = true;
					if( xLabel == "" )
						xLabel = (xfeatureAnns[index] as GdtDatum).DatumIdentifier;
					else if( (xfeatureAnns[index] as GdtDatum).DatumIdentifier.Length < xLabel.Length )
						xLabel = (xfeatureAnns[index] as GdtDatum).DatumIdentifier;
					else if( (xfeatureAnns[index] as GdtDatum).DatumIdentifier.Length == xLabel.Length && string.Compare((xfeatureAnns[index] as GdtDatum).DatumIdentifier, xLabel) < 0 )
						xLabel = (xfeatureAnns[index] as GdtDatum).DatumIdentifier;
				}
			}
			
			GdtObjectCollection yfeatureAnns = y.AppliedAnnotations();
			bool yDatum = false;
			String yLabel = "";
			for(int index=0; index<yfeatureAnns.Count; index++)
			{
				if(yfeatureAnns[index] is GdtDatum)
				{
					yDatum = true;
					if( yLabel == "" )
						yLabel = (yfeatureAnns[index] as GdtDatum).DatumIdentifier;
					else if( (yfeatureAnns[index] as GdtDatum).DatumIdentifier.Length < yLabel.Length )
						yLabel = (yfeatureAnns[index] as GdtDatum).DatumIdentifier;
					else if( (yfeatureAnns[index] as GdtDatum).DatumIdentifier.Length == yLabel.Length && string.Compare((yfeatureAnns[index] as GdtDatum).DatumIdentifier, yLabel) < 0 )
						yLabel = (yfeatureAnns[index] as GdtDatum).DatumIdentifier;
				}
			}
			
			// A feature carrying a datum sorts before one without. Between two datum features, the
			// shorter label wins, so "B" precedes "AA", and labels of equal length fall back to
			// string.Compare, so "A" precedes "B".
			if( !xDatum && !yDatum )
				return 0;
			else if( !xDatum && yDatum )
				return 1;
			else if( xDatum && !yDatum )
				return -1;
			else
			{
				if( xLabel.Length < yLabel.Length )
					return -1;
				else if ( xLabel.Length > yLabel.Length )
					return 1;
				else
					return String.Compare(xLabel, yLabel);
			}
		}
		
		/// <summary>
		/// Determines which feature comes before the other depending on what measurement origins they are.
		/// </summary>
		private int CompareIfOrigins( GdtFeatureSortWrapper x, GdtFeatureSortWrapper y )
		{
			// x counts as an origin when any distance, composite distance, angle or tangency
			// annotation on it names x itself as OriginFeature. The loop ends at the first match.
			GdtObjectCollection xfeatureAnns = x.GetAppliedAnnotations();
			bool xOrigin = false;
			for(int j=0; !xOrigin && j<xfeatureAnns.Count; j++)
			{
				if( xfeatureAnns[j] is GdtDistanceBetween )
				{
					GdtDistanceBetween d = xfeatureAnns[j] as GdtDistanceBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(x.Feature) )
						xOrigin = true;
				}
				else if( xfeatureAnns[j] is GdtCompositeDistanceBetween )
				{
					GdtCompositeDistanceBetween d = xfeatureAnns[j] as GdtCompositeDistanceBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(x.Feature) )
						xOrigin = true;
				}
				else if( xfeatureAnns[j] is GdtAngleBetween )
				{
					GdtAngleBetween d = xfeatureAnns[j] as GdtAngleBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(x.Feature) )
						xOrigin = true;
				}
				else if( xfeatureAnns[j] is GdtTangency )
				{
					GdtTangency d = xfeatureAnns[j] as GdtTangency;
					if( d.OriginFeature != null && d.OriginFeature.Equals(x.Feature) )
						xOrigin = true;
				}
			}
			
			GdtObjectCollection yfeatureAnns = y.GetAppliedAnnotations();
			bool yOrigin = false;
			for( int k=0; !yOrigin && k<yfeatureAnns.Count; k++)
			{
				if( yfeatureAnns[k] is GdtDistanceBetween )
				{
					GdtDistanceBetween d = yfeatureAnns[k] as GdtDistanceBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(y.Feature) )
						yOrigin = true;
				}
				else if( yfeatureAnns[k] is GdtCompositeDistanceBetween )
				{
					GdtCompositeDistanceBetween d = yfeatureAnns[k] as GdtCompositeDistanceBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(y.Feature) )
						yOrigin = true;
				}
				else if( yfeatureAnns[k] is GdtAngleBetween )
				{
					GdtAngleBetween d = yfeatureAnns[k] as GdtAngleBetween;
					if( d.OriginFeature != null && d.OriginFeature.Equals(y.Feature) )
						yOrigin = true;
				}
				else if( yfeatureAnns[k] is GdtTangency )
				{
					GdtTangency d = yfeatureAnns[k] as GdtTangency;
					if( d.OriginFeature != null && d.OriginFeature.Equals(y.Feature) )
						yOrigin = true;
				}
			}
			
			// An origin feature sorts before a non-origin feature. When both are distinct origins,
			// a feature that appears in the other's origin chain goes first; otherwise the result
			// is 0.
			if( !xOrigin && yOrigin )
				return 1;
			else if( xOrigin && !yOrigin )
				return -1;
			else if( xOrigin && yOrigin && !x.Feature.Equals(y.Feature) )
			{
				if( x.GetOriginChainFeatures().Contains(y.Feature) )
					return 1;
				else if( y.GetOriginChainFeatures().Contains(x.Feature) )
					return -1;
				else
					return 0;
			}
			else
				return 0;
		}
		
		/// <summary>
		/// Determines if one feature has subfeatures that are controlling it and the other does not.
		/// </summary>
		private int CompareIfSubFeature( GdtFeatureSortWrapper x, GdtFeatureSortWrapper y )
		{
			// A feature "has subfeatures" when GetAppliedFeatures returns any entries.
			GdtObjectCollection xfeatures = x.GetAppliedFeatures();
			bool xSub = false;
			if( xfeatures.Count > 0 )
				xSub = true;
			
			GdtObjectCollection yfeatures = y.GetAppliedFeatures();
			bool ySub = false;
			if( yfeatures.Count > 0 )
				ySub = true;
			
			// The feature with subfeatures sorts first, but only if it carries no distance,
			// composite distance or angle annotation. With such an annotation, or when both or
			// neither have subfeatures, the result is 0. Tangency annotations do not block the
			// ordering here.
			if( !xSub && ySub )
			{
				bool dimorangle = false;
				foreach( GdtAnnotation a in y.GetAppliedAnnotations() )
				{
					if( a is GdtDistanceBetween || a is GdtCompositeDistanceBetween || a is GdtAngleBetween )
					{
						dimorangle = true;
						break;
					}
				}
				if( !dimorangle )
					return 1;
			}
			else if( xSub && !ySub )
			{
				bool dimorangle = false;
				foreach( GdtAnnotation a in x.GetAppliedAnnotations() )
				{
					if( a is GdtDistanceBetween || a is GdtCompositeDistanceBetween || a is GdtAngleBetween )
					{
						dimorangle = true;
						break;
					}
				}
				if( !dimorangle )
					return -1;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Determines if one of the features is a bestfit plane that depends on the other.
		/// </summary>
		private int CompareBestfitSub( GdtFeatureSortWrapper xfeat, GdtFeatureSortWrapper yfeat )
		{
			int result = 0;
			
			GdtFeatureSortWrapper bestfit = null;
			GdtFeatureSortWrapper sub = null;
			bool bestfitIsX = true;
			// This check only acts when exactly one of the two is a GdtBestfitPlane; two planes,
			// or none, give 0.
			if( !(xfeat.Feature is GdtBestfitPlane) || !(yfeat.Feature is GdtBestfitPlane) )
			{
				if( xfeat.Feature is GdtBestfitPlane )
				{
					bestfit = xfeat;
					sub = yfeat;
				}
				else if ( yfeat.Feature is GdtBestfitPlane )
				{
					bestfit = yfeat;
					sub = xfeat;
					bestfitIsX = false;
				}
				
				if(bestfit != null && sub != null)
				{
					// If any feature the plane references is among the other feature's controlling
					// features, the plane sorts first. The result is -1 when the plane is x and 1
					// when it is y.
					GdtPersistancePairCollection features = bestfit.ReferencedFeatures();
					GdtObjectCollection controlFeatures = sub.GetControllingFeatures();
					foreach(GdtPersistancePair pp in features)
					{
						if(pp != null && controlFeatures.Contains(pp.NamedObject as GdtObject))
						{
							result = bestfitIsX ? -1 : 1;
							break;
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Compares the orders of two features stored in the parts features array.
		/// </summary>
		private int CompareOrderInPart(GdtFeatureSortWrapper x, GdtFeatureSortWrapper y)
		{
			// Final tie-break on each feature's index in _part. Example: indices 2 and 5 give -1,
			// so x stays ahead. Equal indices, or a missing part or feature list, give 0.
			if( _part != null && _part.Features != null && x != null && y != null )
			{
				int indx = x.GetPartIndex(_part);
				int indy = y.GetPartIndex(_part);
				
				if( indx < indy )
					return -1;
				else if ( indx > indy )
					return 1;
			}
			return 0;
		}
	}
}
