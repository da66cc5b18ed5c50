/*
 * Compares two GDT annotations attribute by attribute and records each mismatch as a
 * GdtAnnotationAttribute entry in one differences collection. The public Compare first checks
 * attributes shared by all annotations and by geometric tolerances. It then runs a chain of type
 * tests that hands the pair to a private Compare overload for its concrete kind, and finally
 * compares datum references when both annotations carry them. Every private overload appends to
 * the same _diffs collection, which Compare clears at the start of each call, so a call's result
 * is whatever the collection holds when it returns. Numbers are compared with an absolute
 * tolerance and directions with a dot-product threshold, while two option flags decide whether
 * names and user attribute IDs take part.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// This class helps to compare two GDT annotations.
	/// </summary>
	[Guid("36CF8269-8D29-4410-B360-322236596D16")]
	public class GdtAnnotationComparer
	{
		/// <summary>
		/// Absolute tolerance for numeric comparisons. Most checks record a difference only when
		/// two values differ by more than it: 10.0005 against 10.0 differs by 0.0005 and matches,
		/// while 10.002 against 10.0 differs by 0.002 and is recorded. The projected-zone checks in
		/// CompareDatumCollection and CompareProjectedZoneIndividualDatum instead require a
		/// difference below it, so a gap equal to _tol matches in the Compare overloads but not in
		/// those two methods.
		/// </summary>
		private const double _tol = 1e-3;
		/// <summary>
		/// Threshold for direction comparisons. For unit vectors the dot product is the cosine of
		/// the angle between them. The checks take its absolute value, so a reversed vector (dot
		/// -0.999) matches just as an aligned one (dot 0.999) does. A direction difference is
		/// recorded only when the absolute dot product falls below this value, for example at 0.99.
		/// </summary>
		private const double cos5 = 0.99619469809174553230103500552708;

		/// <summary>
		/// Holds the differences of the last Compare call; each call clears it first.
		/// </summary>
		private GdtAnnotationAttributesCollection _diffs;
		/// <summary>
		/// Holds the first argument of the most recent Compare call and is null until Compare runs;
		/// callers read it through Annotation1.
		/// </summary>
		private GdtAnnotation _annotation1;
		/// <summary>
		/// Holds the second argument of the most recent Compare call, set together with
		/// _annotation1.
		/// </summary>
		private GdtAnnotation _annotation2;

		/// <summary>
		/// Read by Compare on every call. It is false by default, so names are ignored unless a
		/// caller turns it on before comparing.
		/// </summary>
		private bool _compareNames;
		/// <summary>
		/// Gates the user attribute checks on the applied features and on the origin features of
		/// distance, thickness, angle and composite distance dimensions. It is false by default.
		/// </summary>
		private bool _compareUserAttributeIDs;


		/// <summary>
		/// Creates a GdtAnnotationComparer object.
		/// </summary>
		public GdtAnnotationComparer()
		{
			// The differences collection is created once here and kept for the comparer's whole
			// lifetime; each Compare call empties it.
			_diffs = new GdtAnnotationAttributesCollection();
		}

		/// <summary>
		/// GDT Annotation difference property.
		/// <para>
		/// <br>Namespace: MidaVex.GdtAnalysisSupport</br>
		/// <br>Assembly: GdtAnalysisSupport.NET.dll</br>
		/// <br>Version: 15.26.0.0</br>
		/// </para>
		/// </summary>
		public GdtAnnotationAttributesCollection Differences
		{
			// Returns the comparer's single collection instance rather than a copy. A reference
			// kept by a caller therefore changes when the next Compare call clears and refills it.
			get { return _diffs; }
		}


		/// <summary>
		/// GdtAnnotation1 property.
		/// <para>
		/// <br>Namespace: MidaVex.GdtAnalysisSupport</br>
		/// <br>Assembly: GdtAnalysisSupport.NET.dll</br>
		/// <br>Version: 15.26.0.0</br>
		/// </para>
		/// </summary>
		public GdtAnnotation Annotation1
		{
			// Set only by Compare. In every entry, the first value string is taken from this
			// annotation.
			get { return _annotation1; }
			// The private setter means the pair can change only through Compare, which keeps it
			// matched to the contents of Differences.
			private set
			{
				_annotation1 = value;
			}
		}

		/// <summary>
		/// GdtAnnotation2 property.
		/// <para>
		/// <br>Namespace: MidaVex.GdtAnalysisSupport</br>
		/// <br>Assembly: GdtAnalysisSupport.NET.dll</br>
		/// <br>Version: 15.26.0.0</br>
		/// </para>
		/// </summary>
		public GdtAnnotation Annotation2
		{
			get { return _annotation2; }
			// Private for the same reason as Annotation1: only Compare assigns the pair.
			private set
			{
				_annotation2 = value;
			}
		}

		/// <summary>
		/// Defines whether name comparison should be included in the output.
		/// </summary>
		public bool CompareNames
		{
			// Takes effect on the next Compare call; changing it does not alter entries already in
			// Differences.
			get { return _compareNames; }
			set { _compareNames = value; }
		}

		/// <summary>
		/// Defines whether user attibute ID comparison should be included in the output.
		/// </summary>
		public bool CompareUserAttributeIDs
		{
			// Like CompareNames, this is read during Compare, so it must be set before the call it
			// should affect.
			get { return _compareUserAttributeIDs; }
			set { _compareUserAttributeIDs = value; }
		}



		/// <summary>
		/// <para>
		/// Compares two GdtAnnotations and returns the result in a GdtAnnotationAttributesCollection.
		/// </para>
		/// <para>
		/// <b>Parameters:</b>
		/// </para>
		/// <list type="table">
		/// <listheader>
		///		<term>Term</term>
		///		<description>Description</description>
		/// </listheader>
		/// <item>
		///		<term>first</term>
		///		<description>the first GdtAnnotation.</description>
		/// </item>
		/// <item>
		///		<term>second</term>
		///		<description>the second GdtAnnotation.</description>
		/// </item>
		/// </list>
		/// <para>
		/// <b>Return:</b>
		/// <br>true if the annotations are same, false otherwise.</br>
		/// </para>
		/// <para>
		/// <br>Namespace: MidaVex.GdtAnalysisSupport</br>
		/// <br>Assembly: GdtAnalysisSupport.NET.dll</br>
		/// <br>Version: 15.26.0.0</br>
		/// </para>
		/// </summary>
		public bool Compare(GdtAnnotation first, GdtAnnotation second)
		{
			// Both annotations must be non-null, because their members are read below without
			// checks. They are stored first so that Annotation1 and Annotation2 describe the pair
			// behind whatever this call leaves in Differences.
			Annotation1 = first;
			Annotation2 = second;
			// Clearing before any check keeps entries from an earlier call out of this result.
			// This matters because the return value is derived only from the collection's count at
			// the end.
			_diffs.Clear();
			// Starts as a match and is set to false at the end only if some check, here or in a
			// private overload, added an entry.
			bool match = true;
			// A name mismatch is recorded only when CompareNames is set. When it is recorded, it
			// also makes the method return false.
			if (_compareNames && first.Name != second.Name)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Name, first.Name, second.Name));
			}
			// The is tests return false for a null Feature, so this block and the next run only
			// when both annotations have a feature of the same kind. Pattern features are compared
			// only by their number of sub-features, and the entry records the two feature names
			// rather than the counts.
			if ((first.Feature is GdtPattern) && (second.Feature is GdtPattern))
			{
				GdtPattern pattern1 = first.Feature as GdtPattern;
				GdtPattern pattern2 = second.Feature as GdtPattern;
				GdtAppliedFeatureCollection subFeats1 = pattern1.GetSubFeatures();
				GdtAppliedFeatureCollection subFeats2 = pattern2.GetSubFeatures();
				if (subFeats1.Count != subFeats2.Count)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureCount, first.Feature.Name, second.Feature.Name));
				}
			}
			// Fillets and chamfers are compared by the number of CAD references on each feature. A
			// fillet paired with a chamfer passes neither test, so nothing is added here.
			if (((first.Feature is GdtFillet) && (second.Feature is GdtFillet)) || ((first.Feature is GdtChamfer) && (second.Feature is GdtChamfer)))
			{
				if (first.Feature.GetCadReferences().Count != second.Feature.GetCadReferences().Count)
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureCount, first.Feature.Name, second.Feature.Name));
			}
			// The type tests above need no null check, but this line reads UserAttribute directly,
			// so it checks both features for null explicitly. It runs only when
			// CompareUserAttributeIDs is set.
			if (_compareUserAttributeIDs && ((first.Feature != null) && (second.Feature != null)) && first.Feature.UserAttribute != second.Feature.UserAttribute)
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceFeatureUserAttribute, first.Feature.Name, second.Feature.Name));
			// Boolean flags are recorded as the strings TRUE and FALSE so that the entry shows
			// both sides.
			if (first.IsFreeState != second.IsFreeState)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FreeState, first.IsFreeState ? "TRUE" : "FALSE", second.IsFreeState ? "TRUE" : "FALSE"));
			}
			if (first.IsStatistical != second.IsStatistical)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.StatisticalTolerance, first.IsStatistical ? "TRUE" : "FALSE", second.IsStatistical ? "TRUE" : "FALSE"));
			}
			if (first.IsToBeInspected != second.IsToBeInspected)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToBeInspected, first.IsToBeInspected ? "TRUE" : "FALSE", second.IsToBeInspected ? "TRUE" : "FALSE"));
			}
			// The pattern zone treatment values are not written out: the entry only marks the
			// attribute as different, with both value strings empty.
			if (first.PatternZoneTreatment != second.PatternZoneTreatment)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PatternZoneTreatment, "", ""));
			}

			// Check type specific
			if ((first is GdtGeometricTolerance) && (second is GdtGeometricTolerance))
			{
				GdtGeometricTolerance tol1 = first as GdtGeometricTolerance;
				GdtGeometricTolerance tol2 = second as GdtGeometricTolerance;
				if (tol1.IsoIntersectPlaneIndicator != tol2.IsoIntersectPlaneIndicator)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoIntersectPlaneIndicator, tol1.IsoIntersectPlaneIndicator ? "TRUE" : "FALSE", tol2.IsoIntersectPlaneIndicator ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoIntersectPlaneIndicator && tol1.IsoIntersectPlaneIndicatorDatum.DatumIdentifier != tol2.IsoIntersectPlaneIndicatorDatum.DatumIdentifier)
				{
					// GetDatumIdentifierString turns a missing datum or identifier into an empty
					// string for the recorded values.
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoIntersectPlaneIndicatorDatum, GetDatumIdentifierString(tol1.IsoIntersectPlaneIndicatorDatum), GetDatumIdentifierString(tol2.IsoIntersectPlaneIndicatorDatum)));
				}
				else if (tol1.IsoIntersectPlaneIndicator && tol1.IsoIntersectPlaneIndicatorSymbol != tol2.IsoIntersectPlaneIndicatorSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoIntersectPlaneIndicatorSymbol, "", ""));
				}
				if (tol1.IsoOrientationPlaneIndicator != tol2.IsoOrientationPlaneIndicator)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoOrientationPlaneIndicator, tol1.IsoOrientationPlaneIndicator ? "TRUE" : "FALSE", tol2.IsoOrientationPlaneIndicator ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoOrientationPlaneIndicator && tol1.IsoOrientationPlaneIndicatorDatum.DatumIdentifier != tol2.IsoOrientationPlaneIndicatorDatum.DatumIdentifier)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoOrientationPlaneIndicatorDatum, GetDatumIdentifierString(tol1.IsoOrientationPlaneIndicatorDatum), GetDatumIdentifierString(tol2.IsoOrientationPlaneIndicatorDatum)));
				}
				else if (tol1.IsoOrientationPlaneIndicator && tol1.IsoOrientationPlaneIndicatorSymbol != tol2.IsoOrientationPlaneIndicatorSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoOrientationPlaneIndicatorSymbol, "", ""));
				}
				if (tol1.IsoDirectionFeatureIndicator != tol2.IsoDirectionFeatureIndicator)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoDirectionFeatureIndicator, tol1.IsoDirectionFeatureIndicator ? "TRUE" : "FALSE", tol2.IsoDirectionFeatureIndicator ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoDirectionFeatureIndicator && tol1.IsoDirectionFeatureIndicatorDatum.DatumIdentifier != tol2.IsoDirectionFeatureIndicatorDatum.DatumIdentifier)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoDirectionFeatureIndicatorDatum, GetDatumIdentifierString(tol1.IsoDirectionFeatureIndicatorDatum), GetDatumIdentifierString(tol2.IsoDirectionFeatureIndicatorDatum)));
				}
				else if (tol1.IsoDirectionFeatureIndicator && tol1.IsoDirectionFeatureIndicatorSymbol != tol2.IsoDirectionFeatureIndicatorSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoDirectionFeatureIndicatorSymbol, "", ""));
				}
				if (tol1.IsoCollectionPlaneIndicator != tol2.IsoCollectionPlaneIndicator)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoCollectionPlaneIndicator, tol1.IsoCollectionPlaneIndicator ? "TRUE" : "FALSE", tol2.IsoCollectionPlaneIndicator ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoCollectionPlaneIndicator && tol1.IsoCollectionPlaneIndicatorDatum.DatumIdentifier != tol2.IsoCollectionPlaneIndicatorDatum.DatumIdentifier)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoCollectionPlaneIndicatorDatum, GetDatumIdentifierString(tol1.IsoCollectionPlaneIndicatorDatum), GetDatumIdentifierString(tol2.IsoCollectionPlaneIndicatorDatum)));
				}
				else if (tol1.IsoCollectionPlaneIndicator && tol1.IsoCollectionPlaneIndicatorSymbol != tol2.IsoCollectionPlaneIndicatorSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoCollectionPlaneIndicatorSymbol, "", ""));
				}
				// Associated and reference tolerance specifications have no datum. Only the flag
				// is compared, and the symbol as well when both flags are on.
				if (tol1.IsoAssociatedToleranceSpec != tol2.IsoAssociatedToleranceSpec)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoAssociatedToleranceSpec, tol1.IsoAssociatedToleranceSpec ? "TRUE" : "FALSE", tol2.IsoAssociatedToleranceSpec ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoAssociatedToleranceSpec && tol1.IsoAssociatedToleranceSpecSymbol != tol2.IsoAssociatedToleranceSpecSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoAssociatedToleranceSpecSymbol, "", ""));
				}
				if (tol1.IsoReferenceToleranceSpec != tol2.IsoReferenceToleranceSpec)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoReferenceToleranceSpec, tol1.IsoReferenceToleranceSpec ? "TRUE" : "FALSE", tol2.IsoReferenceToleranceSpec ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoReferenceToleranceSpec && tol1.IsoReferenceToleranceSpecSymbol != tol2.IsoReferenceToleranceSpecSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoReferenceToleranceSpecSymbol, "", ""));
				}
				// Derived feature, united feature, any cross section, any longitudinal section and
				// reciprocity are plain flags, and no further detail behind them is compared.
				if (tol1.IsoDerivedFeature != tol2.IsoDerivedFeature)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoDerivedFeature, tol1.IsoDerivedFeature ? "TRUE" : "FALSE", tol2.IsoDerivedFeature ? "TRUE" : "FALSE"));
				}
				if (tol1.IsoParameterSpec != tol2.IsoParameterSpec)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoParameterSpec, tol1.IsoParameterSpec ? "TRUE" : "FALSE", tol2.IsoParameterSpec ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoParameterSpec && tol1.IsoParameterSpecSymbol != tol2.IsoParameterSpecSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoParameterSpecSymbol, "", ""));
				}
				if (tol1.IsoUnitedFeature != tol2.IsoUnitedFeature)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoUnitedFeature, tol1.IsoUnitedFeature ? "TRUE" : "FALSE", tol2.IsoUnitedFeature ? "TRUE" : "FALSE"));
				}
				if (tol1.IsoThreadedFeatureIdentifier != tol2.IsoThreadedFeatureIdentifier)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoThreadedFeatureIdentifier, tol1.IsoThreadedFeatureIdentifier ? "TRUE" : "FALSE", tol2.IsoThreadedFeatureIdentifier ? "TRUE" : "FALSE"));
				}
				else if (tol1.IsoThreadedFeatureIdentifier && tol1.IsoThreadedFeatureIdentifierSymbol != tol2.IsoThreadedFeatureIdentifierSymbol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoThreadedFeatureIdentifierSymbol, "", ""));
				}
				if (tol1.IsoAnyCrossSection != tol2.IsoAnyCrossSection)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoAnyCrossSection, tol1.IsoAnyCrossSection ? "TRUE" : "FALSE", tol2.IsoAnyCrossSection ? "TRUE" : "FALSE"));
				}
				if (tol1.IsoAnyLongitudinalSection != tol2.IsoAnyLongitudinalSection)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoAnyLongitudinalSection, tol1.IsoAnyLongitudinalSection ? "TRUE" : "FALSE", tol2.IsoAnyLongitudinalSection ? "TRUE" : "FALSE"));
				}
				if (tol1.IsoReciprocity != tol2.IsoReciprocity)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoReciprocity, tol1.IsoReciprocity ? "TRUE" : "FALSE", tol2.IsoReciprocity ? "TRUE" : "FALSE"));
				}
				if (tol1.HasSecondTolerance != tol2.HasSecondTolerance)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.HasSecondTolerance, tol1.HasSecondTolerance ? "TRUE" : "FALSE", tol2.HasSecondTolerance ? "TRUE" : "FALSE"));
				}
				// This test depends only on the first annotation's flag. When the flags differ and
				// the first annotation has a second tolerance, a SecondTolerance entry can follow
				// the HasSecondTolerance entry if the values also differ by more than _tol.
				if (tol1.HasSecondTolerance && Math.Abs(tol1.SecondTolerance - tol2.SecondTolerance) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.SecondTolerance, tol1.SecondTolerance.ToString(), tol2.SecondTolerance.ToString()));
				}
				// Both identifier checks record under FromToIdentifiers, so a pair that differs in
				// both identifiers produces two entries of the same attribute with different
				// values.
				if (tol1.GetTolerance1Identifier() != tol2.GetTolerance1Identifier())
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FromToIdentifiers, tol1.GetTolerance1Identifier(), tol2.GetTolerance1Identifier()));
				}
				if (tol1.GetTolerance2Identifier() != tol2.GetTolerance2Identifier())
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FromToIdentifiers, tol1.GetTolerance2Identifier(), tol2.GetTolerance2Identifier()));
				}
				// The filter definition is compared exactly as a string, with no tolerance.
				if (tol1.IsoFilterDefinition != tol2.IsoFilterDefinition)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsoFilterDefinition, tol1.IsoFilterDefinition, tol2.IsoFilterDefinition));
				}
				if (tol1.IsoOrientationOnly != tol2.IsoOrientationOnly)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.OrientationOnly, tol1.IsoOrientationOnly ? "TRUE" : "FALSE", tol2.IsoOrientationOnly ? "TRUE" : "FALSE"));
				}
			}
			// Only the first branch of this chain whose type test both annotations pass will run.
			// Annotations of different kinds match no branch, so no kind-specific entry is added
			// for them. The call below resolves at compile time to the private overload taking
			// GdtDimensionTolerance, because that overload is a closer match than the public
			// GdtAnnotation one. The other branches that call Compare choose their overloads the
			// same way.
			if ((first is GdtDimensionTolerance) && (second is GdtDimensionTolerance))
			{
				GdtDimensionTolerance tol1 = first as GdtDimensionTolerance;
				GdtDimensionTolerance tol2 = second as GdtDimensionTolerance;
				Compare(tol1, tol2);
			}
			else if ((first is GdtDatum) && (second is GdtDatum))
			{
				GdtDatum d1 = first as GdtDatum;
				GdtDatum d2 = second as GdtDatum;

				// Datums are compared only by their identifier string.
				if (d1.DatumIdentifier != d2.DatumIdentifier)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumIdentifier, d1.DatumIdentifier, d2.DatumIdentifier));
				}
			}
			else if ((first is GdtFlatness) && (second is GdtFlatness))
			{
				GdtFlatness tol1 = first as GdtFlatness;
				GdtFlatness tol2 = second as GdtFlatness;
				Compare(tol1, tol2);
			}
			else if ((first is GdtStraightness) && (second is GdtStraightness))
			{
				GdtStraightness tol1 = first as GdtStraightness;
				GdtStraightness tol2 = second as GdtStraightness;
				Compare(tol1, tol2);
			}
			else if ((first is GdtCircularity) && (second is GdtCircularity))
			{
				// Circularity, cylindricity and both runouts have no private overload. Only their
				// tolerance values are compared, inline, and the numbers are recorded.
				GdtCircularity tol1 = first as GdtCircularity;
				GdtCircularity tol2 = second as GdtCircularity;
				if (Math.Abs(tol1.Tolerance - tol2.Tolerance) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, tol1.Tolerance.ToString(), tol2.Tolerance.ToString()));
				}
			}
			else if ((first is GdtCylindricity) && (second is GdtCylindricity))
			{
				GdtCylindricity tol1 = first as GdtCylindricity;
				GdtCylindricity tol2 = second as GdtCylindricity;
				if (Math.Abs(tol1.Tolerance - tol2.Tolerance) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, tol1.Tolerance.ToString(), tol2.Tolerance.ToString()));
				}
			}
			else if ((first is GdtOrientation) && (second is GdtOrientation))
			{
				GdtOrientation tol1 = first as GdtOrientation;
				GdtOrientation tol2 = second as GdtOrientation;
				Compare(tol1, tol2);
			}
			else if ((first is GdtCircularRunout) && (second is GdtCircularRunout))
			{
				GdtCircularRunout tol1 = first as GdtCircularRunout;
				GdtCircularRunout tol2 = second as GdtCircularRunout;
				if (Math.Abs(tol1.Tolerance - tol2.Tolerance) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, tol1.Tolerance.ToString(), tol2.Tolerance.ToString()));
				}
			}
			else if ((first is GdtTotalRunout) && (second is GdtTotalRunout))
			{
				GdtTotalRunout tol1 = first as GdtTotalRunout;
				GdtTotalRunout tol2 = second as GdtTotalRunout;
				if (Math.Abs(tol1.Tolerance - tol2.Tolerance) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, tol1.Tolerance.ToString(), tol2.Tolerance.ToString()));
				}
			}
			else if ((first is GdtProfile) && (second is GdtProfile))
			{
				GdtProfile tol1 = first as GdtProfile;
				GdtProfile tol2 = second as GdtProfile;
				Compare(tol1, tol2);
			}
			else if ((first is GdtCompositeLineProfile) && (second is GdtCompositeLineProfile))
			{
				GdtCompositeLineProfile tol1 = first as GdtCompositeLineProfile;
				GdtCompositeLineProfile tol2 = second as GdtCompositeLineProfile;
				Compare(tol1, tol2);
			}
			else if ((first is GdtSymmetry) && (second is GdtSymmetry))
			{
				GdtSymmetry tol1 = first as GdtSymmetry;
				GdtSymmetry tol2 = second as GdtSymmetry;
				Compare(tol1, tol2);
			}
			else if ((first is GdtConcentricity) && (second is GdtConcentricity))
			{
				GdtConcentricity tol1 = first as GdtConcentricity;
				GdtConcentricity tol2 = second as GdtConcentricity;
				Compare(tol1, tol2);
			}
			else if ((first is GdtPosition) && (second is GdtPosition))
			{
				GdtPosition tol1 = first as GdtPosition;
				GdtPosition tol2 = second as GdtPosition;
				Compare(tol1, tol2);
			}
			else if ((first is GdtCompositePosition) && (second is GdtCompositePosition))
			{
				GdtCompositePosition tol1 = first as GdtCompositePosition;
				GdtCompositePosition tol2 = second as GdtCompositePosition;
				Compare(tol1, tol2);
			}
			else if ((first is GdtCompositeSurfaceProfile) && (second is GdtCompositeSurfaceProfile))
			{
				GdtCompositeSurfaceProfile tol1 = first as GdtCompositeSurfaceProfile;
				GdtCompositeSurfaceProfile tol2 = second as GdtCompositeSurfaceProfile;
				Compare(tol1, tol2);
			}
			// This test sits outside the chain above. Any pair of annotations that both carry
			// datums therefore has its datum references compared in addition to the kind-specific
			// checks.
			if ((first is GdtWithDatums) && (second is GdtWithDatums))
			{
				GdtWithDatums wd1 = first as GdtWithDatums;
				GdtWithDatums wd2 = second as GdtWithDatums;
				Compare(wd1, wd2);
			}

			// No check returns early from this method; each one adds to _diffs. The result is
			// false exactly when at least one entry was recorded, including a name entry from the
			// optional check.
			if (_diffs.Count > 0)
				match = false;

			return match;
		}


		/// <summary>
		/// Returns the identifier to show in an entry: the datum's DatumIdentifier, or an empty
		/// string when the datum or its identifier is null.
		/// </summary>
		private string GetDatumIdentifierString(GdtDatum datum)
		{
			string identifier = string.Empty;
			if ((datum != null) && (datum.DatumIdentifier != null))
				identifier = datum.DatumIdentifier;
			return identifier;
		}

		/// <summary>
		/// Compares the three datum tiers in order: primary, secondary, tertiary. Each tier passes
		/// its datum collection plus that tier's any-cross-section, any-longitudinal-section,
		/// contacting-feature and free-state flags for both annotations. Any mismatch within a tier
		/// adds a single entry with empty values for that tier, without saying which detail
		/// differed.
		/// </summary>
		private void Compare(GdtWithDatums first, GdtWithDatums second)
		{
			GdtAppliedDatumCollection d1 = first.GetPrimaryDatums();
			GdtAppliedDatumCollection d2 = second.GetPrimaryDatums();
			if (!CompareDatumCollection(d1, d2, first.PrimaryAnyCrossSection, second.PrimaryAnyCrossSection, first.PrimaryAnyLongitudinalSection, second.PrimaryAnyLongitudinalSection, 
				first.PrimaryContactingFeature, second.PrimaryContactingFeature, first.PrimaryIsFreeState, second.PrimaryIsFreeState))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PrimaryDatums, "", ""));
			}
			d1 = first.GetSecondaryDatums();
			d2 = second.GetSecondaryDatums();
			if (!CompareDatumCollection(d1, d2, first.SecondaryAnyCrossSection, second.SecondaryAnyCrossSection, first.SecondaryAnyLongitudinalSection, second.SecondaryAnyLongitudinalSection, 
				first.SecondaryContactingFeature, second.SecondaryContactingFeature, first.SecondaryIsFreeState, second.SecondaryIsFreeState))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.SecondaryDatums, "", ""));
			}
			d1 = first.GetTertiaryDatums();
			d2 = second.GetTertiaryDatums();
			if (!CompareDatumCollection(d1, d2, first.TertiaryAnyCrossSection, second.TertiaryAnyCrossSection, first.TertiaryAnyLongitudinalSection, second.TertiaryAnyLongitudinalSection, 
				first.TertiaryContactingFeature, second.TertiaryContactingFeature, first.TertiaryIsFreeState, second.TertiaryIsFreeState))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.TertiaryDatums, "", ""));
			}
		}

		/// <summary>
		/// Compares the lower-tier values of composite positions: the lower-tier tolerance and
		/// modifier, the projected zone, which datum tiers repeat in the lower tier, and the
		/// lower-tier statistical flag. Differences in the lower-tier tolerance and modifier are
		/// recorded with empty value strings.
		/// </summary>
		private void Compare(GdtCompositePosition first, GdtCompositePosition second)
		{
			if (Math.Abs(first.ToleranceLowerTier - second.ToleranceLowerTier) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceLowerTier, "", ""));
			}
			if (first.ModifierLowerTier != second.ModifierLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeModifierlowerTier, "", ""));
			}
			// Projected zone pattern shared with the position and orientation overloads. Differing
			// enable flags are recorded on their own. Height and from-top direction are compared
			// only when both zones are enabled, so two disabled zones with different stored
			// heights still match.
			if (first.ProjectedZoneEnabled != second.ProjectedZoneEnabled) 
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZone, first.ProjectedZoneEnabled ? "TRUE" : "FALSE", second.ProjectedZoneEnabled ? "TRUE" : "FALSE"));
			}
			else if (first.ProjectedZoneEnabled && second.ProjectedZoneEnabled)
			{
				if (Math.Abs(first.ProjectedZoneValue - second.ProjectedZoneValue) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZoneHeight, "", ""));
				}
				if (first.ProjectedZoneFromTop != second.ProjectedZoneFromTop)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsProjectedZoneFromTop, first.ProjectedZoneFromTop ? "TRUE" : "FALSE", second.ProjectedZoneFromTop ? "TRUE" : "FALSE"));
				}
			}
			if (first.PrimaryInLowerTier != second.PrimaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatPrimaryDatum, first.PrimaryInLowerTier ? "TRUE" : "FALSE", second.PrimaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.SecondaryInLowerTier != second.SecondaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatSecondaryDatum, first.SecondaryInLowerTier ? "TRUE" : "FALSE", second.SecondaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.TertiaryInLowerTier != second.TertiaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatTertiaryDatum, first.TertiaryInLowerTier ? "TRUE" : "FALSE", second.TertiaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.IsStatisticalLowerTier != second.IsStatisticalLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.StatisticalToleranceLowerTier, first.IsStatisticalLowerTier ? "TRUE" : "FALSE", second.IsStatisticalLowerTier ? "TRUE" : "FALSE"));
			}
		}

		/// <summary>
		/// Position tolerance checks cover the value, zone type, material condition modifier,
		/// projected zone and optional maximum tolerance. Zone type and modifier mismatches carry
		/// empty value strings because only the fact of the difference is recorded.
		/// </summary>
		private void Compare(GdtPosition first, GdtPosition second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.ZoneType != second.ZoneType)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceZoneType, "", ""));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			if (first.ProjectedZoneEnabled != second.ProjectedZoneEnabled) 
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZone, first.ProjectedZoneEnabled ? "TRUE" : "FALSE", second.ProjectedZoneEnabled ? "TRUE" : "FALSE"));
			}
			else if (first.ProjectedZoneEnabled && second.ProjectedZoneEnabled)
			{
				if (Math.Abs(first.ProjectedZoneValue - second.ProjectedZoneValue) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZoneHeight, "", ""));
				}
				if (first.ProjectedZoneFromTop != second.ProjectedZoneFromTop)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsProjectedZoneFromTop, first.ProjectedZoneFromTop ? "TRUE" : "FALSE", second.ProjectedZoneFromTop ? "TRUE" : "FALSE"));
				}
			}
			// Maximum tolerance pattern. Differing flags are recorded as TRUE/FALSE. When both
			// flags are set, the values must agree within _tol, and when neither is set the stored
			// values are ignored. For example, 0.2 against 0.25 with both flags on adds one
			// MaxTolerance entry, here with empty value strings.
			if (first.IsMaxTolerance != second.IsMaxTolerance)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.IsMaxTolerance ? "TRUE" : "FALSE", second.IsMaxTolerance ? "TRUE" : "FALSE"));
			}
			else if (first.IsMaxTolerance && second.IsMaxTolerance && Math.Abs(first.MaxTolerance - second.MaxTolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, "", ""));
			}
		}

		/// <summary>
		/// Concentricity and symmetry are compared on the same three items: tolerance value,
		/// material condition modifier and maximum tolerance.
		/// </summary>
		private void Compare(GdtConcentricity first, GdtConcentricity second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			if (first.IsMaxTolerance != second.IsMaxTolerance)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.IsMaxTolerance ? "TRUE" : "FALSE", second.IsMaxTolerance ? "TRUE" : "FALSE"));
			}
			else if (first.IsMaxTolerance && second.IsMaxTolerance && Math.Abs(first.MaxTolerance - second.MaxTolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, "", ""));
			}
		}

		/// <summary>
		/// Same checks as the concentricity overload, with the same empty strings for the modifier
		/// and maximum tolerance values.
		/// </summary>
		private void Compare(GdtSymmetry first, GdtSymmetry second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			if (first.IsMaxTolerance != second.IsMaxTolerance)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.IsMaxTolerance ? "TRUE" : "FALSE", second.IsMaxTolerance ? "TRUE" : "FALSE"));
			}
			else if (first.IsMaxTolerance && second.IsMaxTolerance && Math.Abs(first.MaxTolerance - second.MaxTolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, "", ""));
			}
		}

		/// <summary>
		/// Composite profiles are compared on their lower-tier values: tolerance, outer tolerance,
		/// repeated datum tiers, statistical flag and dynamic profile flag. Numeric and
		/// dynamic-profile mismatches carry empty value strings.
		/// </summary>
		private void Compare(GdtCompositeSurfaceProfile first, GdtCompositeSurfaceProfile second)
		{
			if (Math.Abs(first.ToleranceLowerTier - second.ToleranceLowerTier) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceLowerTier, "", ""));
			}
			if (Math.Abs(first.OuterToleranceValueLowerTier - second.OuterToleranceValueLowerTier) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.OuterToleranceLowerTier, "", ""));
			}
			if (first.PrimaryInLowerTier != second.PrimaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatPrimaryDatum, first.PrimaryInLowerTier ? "TRUE" : "FALSE", second.PrimaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.SecondaryInLowerTier != second.SecondaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatSecondaryDatum, first.SecondaryInLowerTier ? "TRUE" : "FALSE", second.SecondaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.TertiaryInLowerTier != second.TertiaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatTertiaryDatum, first.TertiaryInLowerTier ? "TRUE" : "FALSE", second.TertiaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.IsStatisticalLowerTier != second.IsStatisticalLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.StatisticalToleranceLowerTier, first.IsStatisticalLowerTier ? "TRUE" : "FALSE", second.IsStatisticalLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.IsDynamicProfileLowerTier != second.IsDynamicProfileLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DynamicProfile, "", ""));
			}
		}

		/// <summary>
		/// Same lower-tier checks as the composite surface profile overload, applied to composite
		/// line profiles.
		/// </summary>
		private void Compare(GdtCompositeLineProfile first, GdtCompositeLineProfile second)
		{
			if (Math.Abs(first.ToleranceLowerTier - second.ToleranceLowerTier) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceLowerTier, "", ""));
			}
			if (Math.Abs(first.OuterToleranceValueLowerTier - second.OuterToleranceValueLowerTier) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.OuterToleranceLowerTier, "", ""));
			}
			if (first.PrimaryInLowerTier != second.PrimaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatPrimaryDatum, first.PrimaryInLowerTier ? "TRUE" : "FALSE", second.PrimaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.SecondaryInLowerTier != second.SecondaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatSecondaryDatum, first.SecondaryInLowerTier ? "TRUE" : "FALSE", second.SecondaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.TertiaryInLowerTier != second.TertiaryInLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompositeRepeatTertiaryDatum, first.TertiaryInLowerTier ? "TRUE" : "FALSE", second.TertiaryInLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.IsStatisticalLowerTier != second.IsStatisticalLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.StatisticalToleranceLowerTier, first.IsStatisticalLowerTier ? "TRUE" : "FALSE", second.IsStatisticalLowerTier ? "TRUE" : "FALSE"));
			}
			if (first.IsDynamicProfileLowerTier != second.IsDynamicProfileLowerTier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DynamicProfile, "", ""));
			}
		}

		/// <summary>
		/// For profile tolerances, the tolerance and outer tolerance entries carry empty value
		/// strings, unlike the other overloads that record the numbers. A line profile paired with
		/// a surface profile is reported as a type difference. Only two line profiles have their
		/// zone directions compared.
		/// </summary>
		private void Compare(GdtProfile first, GdtProfile second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, "", ""));
			}
			if (Math.Abs(first.OuterToleranceValue - second.OuterToleranceValue) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProfileOuterTolerance, "", ""));
			}
			if ((first is GdtLineProfile) && (second is GdtSurfaceProfile) ||
				(first is GdtSurfaceProfile) && (second is GdtLineProfile))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProfileType, "", ""));
			}
			if ((first is GdtLineProfile) && (second is GdtLineProfile))
			{
				GdtLineProfile tol1 = first as GdtLineProfile;
				GdtLineProfile tol2 = second as GdtLineProfile;
				bool hasFlipped = false;
				// The resolved zone directions are taken from the I, J and K components of the
				// returned lines and rebuilt as unit vectors. The dot product below is therefore
				// the cosine of the angle between the two zones, and it is compared against cos5
				// regardless of sign.
				GeoLine line1 = tol1.GetResolvedZoneVector(ref hasFlipped);
				GeoLine line2 = tol2.GetResolvedZoneVector(ref hasFlipped);
				GeoUnitVector u1 = new GeoUnitVector(line1.I, line1.J, line1.K);
				GeoUnitVector u2 = new GeoUnitVector(line2.I, line2.J, line2.K);
				if (Math.Abs(u1.Dot(u2)) < cos5)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceZoneDirection, "", ""));
				}
			}
			// Offset zone, variable angle and dynamic profile are compared exactly, with no
			// tolerance, and their differences carry empty strings.
			if (first.OffsetZone != second.OffsetZone)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.OffsetZone, "", ""));
			}
			if (first.VariableAngle != second.VariableAngle)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.VariableAngle, "", ""));
			}
			if (first.IsDynamicProfile != second.IsDynamicProfile)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DynamicProfile, "", ""));
			}
		}

		/// <summary>
		/// Orientation tolerances use the same value, zone type, modifier, projected zone and
		/// maximum tolerance checks as position, plus a tangent plane flag. Here, a differing
		/// maximum tolerance records both values.
		/// </summary>
		private void Compare(GdtOrientation first, GdtOrientation second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.ZoneType != second.ZoneType)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceZoneType, "", ""));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			if (first.ProjectedZoneEnabled != second.ProjectedZoneEnabled) 
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZone, first.ProjectedZoneEnabled ? "TRUE" : "FALSE", second.ProjectedZoneEnabled ? "TRUE" : "FALSE"));
			}
			else if (first.ProjectedZoneEnabled && second.ProjectedZoneEnabled)
			{
				if (Math.Abs(first.ProjectedZoneValue - second.ProjectedZoneValue) > _tol)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ProjectedZoneHeight, "", ""));
				}
				if (first.ProjectedZoneFromTop != second.ProjectedZoneFromTop)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsProjectedZoneFromTop, first.ProjectedZoneFromTop ? "TRUE" : "FALSE", second.ProjectedZoneFromTop ? "TRUE" : "FALSE"));
				}
			}
			if (first.IsTangentPlane != second.IsTangentPlane)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsTangentPlane, first.IsTangentPlane ? "TRUE" : "FALSE", second.IsTangentPlane ? "TRUE" : "FALSE"));
			}
			if (first.IsMaxTolerance != second.IsMaxTolerance)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.IsMaxTolerance ? "TRUE" : "FALSE", second.IsMaxTolerance ? "TRUE" : "FALSE"));
			}
			else if (first.IsMaxTolerance && second.IsMaxTolerance && Math.Abs(first.MaxTolerance - second.MaxTolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.MaxTolerance.ToString(), second.MaxTolerance.ToString()));
			}
			// Records a kind change only between angularity and either parallelism or
			// perpendicularity. A parallelism paired with a perpendicularity does not meet this
			// test.
			if (((first is GdtAngularity) && ((second is GdtParallelism) || (second is GdtPerpendicularity))) ||
				((second is GdtAngularity) && ((first is GdtParallelism) || (first is GdtPerpendicularity))))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.OrientationType, "", ""));
			}
		}

		/// <summary>
		/// Straightness checks cover the tolerance, modifier, per-unit-length flag and distance,
		/// maximum tolerance, and zone type with its direction.
		/// </summary>
		private void Compare(GdtStraightness first, GdtStraightness second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			// Per-unit-length pattern: differing flags are recorded alone, and the distances are
			// compared only when both flags are set.
			if (first.PerUnitLength != second.PerUnitLength)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitLength, first.PerUnitLength ? "TRUE" : "FALSE", second.PerUnitLength ? "TRUE" : "FALSE"));
			}
			else if (first.PerUnitLength && second.PerUnitLength && Math.Abs(first.PerUnitLengthDistance - second.PerUnitLengthDistance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitLengthLength, first.PerUnitLengthDistance.ToString(), second.PerUnitLengthDistance.ToString()));
			}
			if (first.IsMaxTolerance != second.IsMaxTolerance)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.IsMaxTolerance ? "TRUE" : "FALSE", second.IsMaxTolerance ? "TRUE" : "FALSE"));
			}
			else if (first.IsMaxTolerance && second.IsMaxTolerance && Math.Abs(first.MaxTolerance - second.MaxTolerance) > _tol)
			{

				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaxTolerance, first.MaxTolerance.ToString(), second.MaxTolerance.ToString()));
			}
			// Zone directions are compared only when both zones are planar; when the zone types
			// differ, only the type entry is recorded. For planar zones, the absolute dot product
			// of the resolved vectors must reach cos5, so opposite directions count as the same.
			if (first.ZoneType != second.ZoneType)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceZoneType, "", ""));
			}
			else if ((first.ZoneType == GdtStraightness.GdtStraightnessZoneType.Planar) 
				&& (second.ZoneType == GdtStraightness.GdtStraightnessZoneType.Planar)
				&& (Math.Abs(first.GetResolvedPlanarZoneVector().Dot(second.GetResolvedPlanarZoneVector())) < cos5))
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceZoneDirection, "", ""));
			}
		}

		/// <summary>
		/// Flatness checks cover the tolerance, modifier and per-unit-area settings.
		/// </summary>
		private void Compare(GdtFlatness first, GdtFlatness second)
		{
			if (Math.Abs(first.Tolerance - second.Tolerance) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.Tolerance.ToString(), second.Tolerance.ToString()));
			}
			if (first.Modifier != second.Modifier)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MaterialConditionModifier, "", ""));
			}
			// Per-unit-area detail is compared only when both flags are set and the area types
			// agree. Circular areas compare the diameter, and rectangular areas compare length and
			// width separately, each recorded as PerUnitAreaArea, so a rectangle differing on both
			// sides adds two entries. Other area types compare nothing further.
			if (first.PerUnitArea != second.PerUnitArea)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitArea, first.PerUnitArea ? "TRUE" : "FALSE", second.PerUnitArea ? "TRUE" : "FALSE"));
			}
			else if (first.PerUnitArea && second.PerUnitArea)
			{
				if (first.PerUnitAreaType != second.PerUnitAreaType)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitAreaType, "", ""));
				}
				else
				{
					if ((first.PerUnitAreaType == GdtFlatness.GdtPerUnitAreaType.Circular) && (second.PerUnitAreaType == GdtFlatness.GdtPerUnitAreaType.Circular))
					{
						if (Math.Abs(first.PerUnitAreaDiameter - second.PerUnitAreaDiameter) > _tol)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitAreaArea, first.PerUnitAreaDiameter.ToString(), second.PerUnitAreaDiameter.ToString()));
						}
					}
					else if ((first.PerUnitAreaType == GdtFlatness.GdtPerUnitAreaType.Rectangular) && (second.PerUnitAreaType == GdtFlatness.GdtPerUnitAreaType.Rectangular))
					{
						if (Math.Abs(first.PerUnitAreaLength - second.PerUnitAreaLength) > _tol)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitAreaArea, first.PerUnitAreaLength.ToString(), second.PerUnitAreaLength.ToString()));
						}
						if (Math.Abs(first.PerUnitAreaWidth - second.PerUnitAreaWidth) > _tol)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PerUnitAreaArea, first.PerUnitAreaWidth.ToString(), second.PerUnitAreaWidth.ToString()));
						}
					}
				}
			}
		}

		/// <summary>
		/// Dimension tolerances are compared in three steps: first the tolerance values according
		/// to the dimension type, then the nominal value, then checks for particular dimension
		/// kinds. Most entries in the type and nominal checks are marked IsAngle when the first
		/// annotation is an angle-between, cone angle, circular angle-between or angle size
		/// dimension, so a reader can tell that their values are angles.
		/// </summary>
		private void Compare(GdtDimensionTolerance first, GdtDimensionTolerance second)
		{
			// When the types differ, only the type entry is recorded; the type-specific tolerance
			// values are compared only when the types are equal.
			if (first.Type != second.Type)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionType, first.Type.ToString(), second.Type.ToString()));
			}
			else
			{
				if ((first.Type == GdtDimensionTolerance.GdtDimensionType.Plus_Minus) 
					|| (first.Type == GdtDimensionTolerance.GdtDimensionType.Nominal))
				{
					if (Math.Abs(first.PlusTolerance - second.PlusTolerance) > _tol)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PlusTolerance, first.PlusTolerance.ToString(), second.PlusTolerance.ToString()));
						// Sets IsAngle on the entry just added, which is the last one in the
						// collection. The result depends only on the first annotation's type.
						_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
					if (Math.Abs(first.MinusTolerance - second.MinusTolerance) > _tol)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MinusTolerance, first.MinusTolerance.ToString(), second.MinusTolerance.ToString()));
						_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
				}
				else if ((first.Type == GdtDimensionTolerance.GdtDimensionType.InBlock)
					|| (first.Type == GdtDimensionTolerance.GdtDimensionType.OutBlock))
				{
					// Block tolerances are compared by their decimal places, an exact integer
					// comparison, and recorded under Tolerance.
					if (first.BlockToleranceDecimalPlaces != second.BlockToleranceDecimalPlaces)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.BlockToleranceDecimalPlaces.ToString(), second.BlockToleranceDecimalPlaces.ToString()));
						_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
				}
				else if ((first.Type == GdtDimensionTolerance.GdtDimensionType.LimitsAndFits_OD)
					|| (first.Type == GdtDimensionTolerance.GdtDimensionType.LimitsAndFits_ID))
				{
					// When the first annotation has a non-empty ID or OD code, the combined code
					// and the ID code are compared, which can add up to two Tolerance entries.
					// When both of its codes are null or empty, only the OD codes are compared, so
					// an empty code against a non-empty one in the second annotation is still
					// recorded.
					if ((!string.IsNullOrEmpty(first.LimitsAndFitsIdCode)) || (!string.IsNullOrEmpty(first.LimitsAndFitsOdCode)))
					{
						if (first.LimitsAndFitsCode != second.LimitsAndFitsCode)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.LimitsAndFitsCode, second.LimitsAndFitsCode));
							_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
						}
						if (first.LimitsAndFitsIdCode != second.LimitsAndFitsIdCode)
						{

							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.LimitsAndFitsIdCode, second.LimitsAndFitsIdCode));
							_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
						}
					}
					else if (first.LimitsAndFitsOdCode != second.LimitsAndFitsOdCode)
					{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Tolerance, first.LimitsAndFitsOdCode, second.LimitsAndFitsOdCode));
							_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
				}
				else if (first.Type == GdtDimensionTolerance.GdtDimensionType.Limits)
				{
					// Limits are recorded under the PlusTolerance and MinusTolerance attributes:
					// the upper limit as plus and the lower limit as minus.
					if (Math.Abs(first.UpperLimit - second.UpperLimit) > _tol)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.PlusTolerance, first.UpperLimit.ToString(), second.UpperLimit.ToString()));
						_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
					if (Math.Abs(first.LowerLimit - second.LowerLimit) > _tol)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.MinusTolerance, first.LowerLimit.ToString(), second.LowerLimit.ToString()));
						_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
					}
				}
			}
			// The nominal value is compared for every dimension pair regardless of type, so two
			// dimensions of different types can add both a type entry and a nominal entry.
			// Example: nominal values of 25.000 and 25.004 differ by 0.004 and are recorded.
			if (Math.Abs(first.ComputeNominal() - second.ComputeNominal()) > _tol)
			{
				_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.NominalDimension, first.ComputeNominal().ToString(), second.ComputeNominal().ToString()));
				_diffs[_diffs.Count - 1].IsAngle = ((first is GdtAngleBetween) || (first is GdtConeAngle) || (first is GdtAngleBetweenCircular) || (first is GdtAngleSize));
			}
			if ((first is GdtDistanceBetween) && (second is GdtDistanceBetween))
			{
				GdtDistanceBetween dim1 = first as GdtDistanceBetween;
				GdtDistanceBetween dim2 = second as GdtDistanceBetween;
				// Origin user attributes are compared only when the option is on and both origin
				// features exist.
				if (_compareUserAttributeIDs && ((dim1.OriginFeature != null) && (dim2.OriginFeature != null)) && (dim1.OriginFeature.UserAttribute != dim2.OriginFeature.UserAttribute))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsOriginFeatureUserAttribute, "", ""));
				// A new GdtPartComparer decides whether the two measured features count as the
				// same. If they do, the feature and origin feature usages are compared directly.
				// If not, the usages are compared crosswise, first feature against second origin,
				// and a swap entry is always added, so two dimensions measured in opposite order
				// still have their usages checked by role.
				GdtPartComparer comp = new GdtPartComparer();
				if (comp.CompareFeatures(dim1.Feature, dim2.Feature))
				{
					if ((dim1.FeatureFosUsage != dim2.FeatureFosUsage) ||
						(dim1.OriginFeatureFosUsage != dim2.OriginFeatureFosUsage))
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureOfSizeUsage, "", ""));
					}
				}
				else
				{
					if ((dim1.FeatureFosUsage != dim2.OriginFeatureFosUsage) ||
						(dim1.OriginFeatureFosUsage != dim2.FeatureFosUsage))
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureOfSizeUsage, "", ""));
					}
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceOriginFeatureSwap, "", ""));
				}
				// Same direction test as for the zone vectors: the absolute dot product of the two
				// direction vectors must reach cos5.
				if (Math.Abs(dim1.GetDirectionVector().Dot(dim2.GetDirectionVector())) < cos5)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsDirection, "", ""));
				}
			}

			// Thickness dimensions compare only the origin user attribute and whether the measured
			// features match. A mismatch in the features is reported as an origin/feature swap
			// entry.
			if ((first is GdtThickness) && (second is GdtThickness))
			{
				GdtThickness tk1 = first as GdtThickness;
				GdtThickness tk2 = second as GdtThickness;
				if (_compareUserAttributeIDs && ((tk1.OriginFeature != null) && (tk2.OriginFeature != null)) && (tk1.OriginFeature.UserAttribute != tk2.OriginFeature.UserAttribute))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsOriginFeatureUserAttribute, "", ""));
				GdtPartComparer comp = new GdtPartComparer();
				if (!comp.CompareFeatures(tk1.Feature, tk2.Feature))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceOriginFeatureSwap, "", ""));

			}
			else if ((first is GdtAngleBetween) && (second is GdtAngleBetween))
			{
				GdtAngleBetween angle1 = first as GdtAngleBetween;
				GdtAngleBetween angle2 = second as GdtAngleBetween;
				if (_compareUserAttributeIDs && (angle1.OriginFeature != null) && (angle2.OriginFeature != null) && angle1.OriginFeature.UserAttribute != angle2.OriginFeature.UserAttribute)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsOriginFeatureUserAttribute, "", ""));
					// Both annotations are angle-between dimensions on this path, so IsAngle is
					// set directly to true.
					_diffs[_diffs.Count - 1].IsAngle = true;
				}
				GdtPartComparer comp = new GdtPartComparer();
				if (!comp.CompareFeatures(angle1.Feature, angle2.Feature))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ToleranceOriginFeatureSwap, "", ""));
			}
			else if ((first is GdtAngleBetweenCircular) && (second is GdtAngleBetweenCircular))
			{
				GdtAngleBetweenCircular angle1 = first as GdtAngleBetweenCircular;
				GdtAngleBetweenCircular angle2 = second as GdtAngleBetweenCircular;
				// Circular angle dimensions compare only the sub-feature counts of their center
				// features, and only when both centers are patterns.
				if ((angle1.CenterFeature is GdtPattern) && (angle2.CenterFeature is GdtPattern))
				{
					GdtPattern pattern1 = angle1.CenterFeature as GdtPattern;
					GdtPattern pattern2 = angle2.CenterFeature as GdtPattern;
					GdtAppliedFeatureCollection subFeats1 = pattern1.GetSubFeatures();
					GdtAppliedFeatureCollection subFeats2 = pattern2.GetSubFeatures();
					if (subFeats1.Count != subFeats2.Count)
					{
						_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureCount, angle1.CenterFeature.Name, angle2.CenterFeature.Name));
					}
				}
			}
			else if ((first is GdtCompositeDistanceBetween) && (second is GdtCompositeDistanceBetween))
			{
				// Composite distance dimensions compare origin user attributes, feature-of-size
				// usages at the outer and intra-feature levels, the direction, the intra-feature
				// tolerance, and finally the chain of located features. Each of the two usage
				// checks can add its own FeatureOfSizeUsage entry.
				GdtCompositeDistanceBetween tol1 = first as GdtCompositeDistanceBetween;
				GdtCompositeDistanceBetween tol2 = second as GdtCompositeDistanceBetween;
				if (_compareUserAttributeIDs && ((tol1.OriginFeature != null) && (tol2.OriginFeature != null)) && (tol1.OriginFeature.UserAttribute != tol2.OriginFeature.UserAttribute))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsOriginFeatureUserAttribute, "", ""));
				if (_compareUserAttributeIDs && ((tol1.OriginFeatureIntraFeature != null) && (tol2.OriginFeatureIntraFeature != null)) && (tol1.OriginFeatureIntraFeature.UserAttribute != tol2.OriginFeatureIntraFeature.UserAttribute))
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsOriginIntraFeatureUserAttribute, "", ""));
				if ((tol1.FeatureFosUsage != tol2.FeatureFosUsage) ||
					(tol1.OriginFeatureFosUsage != tol2.OriginFeatureFosUsage))
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureOfSizeUsage, "", ""));
				}
				if ((tol1.OriginFeatureFosUsageIntraFeature != tol2.OriginFeatureFosUsageIntraFeature) ||
					(tol1.FeatureFosUsageIntraFeature != tol2.FeatureFosUsageIntraFeature))
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.FeatureOfSizeUsage, "", ""));
				}
				if (Math.Abs(tol1.GetDirectionVector().Dot(tol2.GetDirectionVector())) < cos5)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsDirection, "", ""));
				}
				// Intra-feature tolerances follow the same type branches as the outer tolerance
				// above. Any mismatch adds one CompDimensionInnerTol entry with empty values; plus
				// and minus, or upper and lower, are checked together.
				if (tol1.TypeIntraFeature != tol2.TypeIntraFeature)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionType, tol1.TypeIntraFeature.ToString(), tol2.TypeIntraFeature.ToString()));
				}
				else
				{
					if ((tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.Plus_Minus)
						|| (tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.Nominal))
					{
						if ((Math.Abs(tol1.PlusToleranceIntraFeature - tol2.PlusToleranceIntraFeature) > _tol)
							|| (Math.Abs(tol1.MinusToleranceIntraFeature - tol2.MinusToleranceIntraFeature) > _tol))
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompDimensionInnerTol, "", ""));
						}
					}
					else if ((tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.InBlock)
						|| (tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.OutBlock))
					{
						if (tol1.BlockToleranceDecimalPlacesIntraFeature != tol2.BlockToleranceDecimalPlacesIntraFeature)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompDimensionInnerTol, "", ""));
						}
					}
					else if ((tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.LimitsAndFits_OD)
						|| (tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.LimitsAndFits_ID))
					{
						if (tol1.LimitsAndFitsCodeIntraFeature != tol2.LimitsAndFitsCodeIntraFeature)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompDimensionInnerTol, "", ""));
						}
					}
					else if (tol1.TypeIntraFeature == GdtDimensionTolerance.GdtDimensionType.Limits)
					{
						if ((Math.Abs(tol1.UpperLimitIntraFeature - tol2.UpperLimitIntraFeature) > _tol)
							|| (Math.Abs(tol1.LowerLimitIntraFeature - tol2.LowerLimitIntraFeature) > _tol))
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.CompDimensionInnerTol, "", ""));
						}
					}

				}
				// check dims
				GdtObjectCollection chainLeads1 = new GdtObjectCollection();
				GdtObjectCollection chainLeads2 = new GdtObjectCollection();
				GdtObjectCollection dims1 = new GdtObjectCollection();
				GdtObjectCollection dims2 = new GdtObjectCollection();
				// DisplaySortChain fills the two collections passed in. The loop below pairs
				// chainLeads[i] with dims[i], so it relies on dims having an entry for each chain
				// lead.
				tol1.DisplaySortChain(chainLeads1, dims1);
				tol2.DisplaySortChain(chainLeads2, dims2);
				// The locating dimension of each annotation is reused as a calculator: the loop
				// sets its origin and feature to each chain pair, reads ComputeNominal, and then
				// clears both again.
				GdtDistanceBetween locDim1 = tol1.FeatureLocatingDistanceBetween();
				GdtDistanceBetween locDim2 = tol2.FeatureLocatingDistanceBetween();
				// Chains of different length are recorded as one nominal entry with empty values,
				// and no link is compared.
				if (chainLeads1.Count != chainLeads2.Count)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.NominalDimension, "", ""));
					_diffs[_diffs.Count - 1].IsAngle = false;
				}
				else
				{
					// Links are compared in order. The first link whose nominal values differ by
					// more than _tol is recorded with both values, both locating dimensions are
					// reset, and the method returns, so at most one link entry is added. For
					// example, a first pair measuring 10.0 and 10.0 passes, and a next pair of
					// 20.0 against 20.01 stops the loop there.
					for (int i = 0; i < chainLeads1.Count; ++i)
					{
						locDim1.OriginFeature = chainLeads1[i] as GdtFeature;
						locDim1.Feature = dims1[i] as GdtFeature;
						locDim2.OriginFeature = chainLeads2[i] as GdtFeature;
						locDim2.Feature = dims2[i] as GdtFeature;
						if (Math.Abs(locDim1.ComputeNominal() - locDim2.ComputeNominal()) > _tol)
						{
							_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.NominalDimension, locDim1.ComputeNominal().ToString(), locDim2.ComputeNominal().ToString()));
							_diffs[_diffs.Count - 1].IsAngle = false;
							// The reset is repeated before returning so that the early exit, like
							// the normal path below, leaves both locating dimensions with null
							// features.
							locDim1.OriginFeature = null;
							locDim1.Feature = null;
							locDim2.OriginFeature = null;
							locDim2.Feature = null;
							return;
						}
						locDim1.OriginFeature = null;
						locDim1.Feature = null;
						locDim2.OriginFeature = null;
						locDim2.Feature = null;
					}
				}
			}

			else if ((first is GdtDiameter) && (second is GdtDiameter))
			{
				// Diameters and widths compare independency and envelope requirements along with
				// their lower and upper ISO characteristic lists. A difference in either list adds
				// a single Iso14405Characteristics entry.
				GdtDiameter d1 = first as GdtDiameter;
				GdtDiameter d2 = second as GdtDiameter;

				if (d1.IsIndependencyRequirement != d2.IsIndependencyRequirement)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IndependencyRequirement, "", ""));
				}
				if (d1.IsEnvelopeRequirement != d2.IsEnvelopeRequirement)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.EnvelopeRequirement, "", ""));
				}
				if (!CompareIsoCharacteristics(d1.GetIsoLowerCharacteristics(), d2.GetIsoLowerCharacteristics()) || !CompareIsoCharacteristics(d1.GetIsoUpperCharacteristics(), d2.GetIsoUpperCharacteristics()))
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Iso14405Characteristics, "", ""));
				}
			}
			else if ((first is GdtWidth) && (second is GdtWidth))
			{
				GdtWidth d1 = first as GdtWidth;
				GdtWidth d2 = second as GdtWidth;

				if (d1.IsIndependencyRequirement != d2.IsIndependencyRequirement)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IndependencyRequirement, "", ""));
				}
				if (d1.IsEnvelopeRequirement != d2.IsEnvelopeRequirement)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.EnvelopeRequirement, "", ""));
				}
				if (!CompareIsoCharacteristics(d1.GetIsoLowerCharacteristics(), d2.GetIsoLowerCharacteristics()) || !CompareIsoCharacteristics(d1.GetIsoUpperCharacteristics(),  d2.GetIsoUpperCharacteristics()))
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.Iso14405Characteristics, "", ""));
				}
			}
			else if ((first is GdtLength) && (second is GdtLength))
			{
				// Length, depth and cone angle dimensions each add one flag or type check of their
				// own, recorded with empty value strings.
				GdtLength d1 = first as GdtLength;
				GdtLength d2 = second as GdtLength;
				if (d1.LengthType != d2.LengthType)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DimensionsLengthType, "", ""));
				}
			}
			else if ((first is GdtDepth) && (second is GdtDepth))
			{
				GdtDepth d1 = first as GdtDepth;
				GdtDepth d2 = second as GdtDepth;

				if (d1.IsThreadDepth != d2.IsThreadDepth)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.ThreadDepthDimension, "", ""));
				}
			}
			else if ((first is GdtConeAngle) && (second is GdtConeAngle))
			{
				GdtConeAngle c1 = first as GdtConeAngle;
				GdtConeAngle c2 = second as GdtConeAngle;

				if (c1.IsHalfAngle != c2.IsHalfAngle)
				{
					_diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.IsHalfAngle, "", ""));
				}
			}
		}


		/// <summary>
		/// Compares two characteristic lists element by element in order. The counts must be equal,
		/// and at each index the characteristic, the restricted-portion flag and the restricted
		/// portion within _tol must all match. Two empty lists match, while counts of 2 and 3 fail
		/// without entering the loop. Restricted portion values are compared even when neither side
		/// has a restricted portion.
		/// </summary>
		private bool CompareIsoCharacteristics(GdtSizeCharacteristicCollection coll1, GdtSizeCharacteristicCollection coll2)
		{
			bool match = coll1.Count == coll2.Count;
			for (int i = 0; match && (i<coll1.Count); ++i)
			{
				if ((coll1[i].Characteristic != coll2[i].Characteristic) ||
					(coll1[i].HasRestrictedPortion != coll2[i].HasRestrictedPortion) ||
					(Math.Abs(coll1[i].RestrictedPortion - coll2[i].RestrictedPortion) > _tol))
				{
					match = false;
				}
			}
			return match;
		}



		/// <summary>
		/// Returns true only if every nested condition holds. match starts false and is assigned
		/// only inside the innermost block, so any failing outer condition returns false. The
		/// checks run in this order: datum count and the four tier flags, the projected zone flag,
		/// projected value and direction when projected, orientation-only, variable distance and
		/// translation modifier, degree-of-constraint overrides, and finally either the common
		/// datum groups or the individual datums.
		/// </summary>
		private bool CompareDatumCollection(GdtAppliedDatumCollection dc1, GdtAppliedDatumCollection dc2, bool anycrosssection1, bool anycrosssection2, bool anylongitudinalsection1, bool anylongitudinalsection2, bool contactingfeature1, bool contactingfeature2, bool isfreestate1, bool isfreestate2)
		{
			bool match = false;

			int c1 = dc1.Count;
			int c2 = dc2.Count;
			if (c1 == c2 && anycrosssection1 == anycrosssection2 && anylongitudinalsection1 == anylongitudinalsection2 && contactingfeature1 == contactingfeature2 && isfreestate1 == isfreestate2 && dc1.IsProjectedZone == dc2.IsProjectedZone)
			{
				// The projected tolerance must differ by less than _tol. Projected value and
				// direction count only when the collection is a projected zone, since the flags
				// were already found equal above.
				if (!dc1.IsProjectedZone || Math.Abs(dc1.ProjectedToleranceValue - dc2.ProjectedToleranceValue) < _tol)
				{
					if (!dc1.IsProjectedZone || dc1.IsProjectedFromTop == dc2.IsProjectedFromTop)
					{
						if (dc1.IsOrientationOnly == dc2.IsOrientationOnly && dc1.IsDistanceVariable == dc2.IsDistanceVariable && dc1.TranslationModifier == dc2.TranslationModifier)
						{
							bool hasAnyUnitOverride1 = false;
							bool hasUnitOverride1X = false;
							bool hasUnitOverride1Y = false;
							bool hasUnitOverride1Z = false;
							bool hasAnyRotOverride1 = false;
							bool hasRotOverride1X = false;
							bool hasRotOverride1Y = false;
							bool hasRotOverride1Z = false;

							bool hasAnyUnitOverride2 = false;
							bool hasUnitOverride2X = false;
							bool hasUnitOverride2Y = false;
							bool hasUnitOverride2Z = false;
							bool hasAnyRotOverride2 = false;
							bool hasRotOverride2X = false;
							bool hasRotOverride2Y = false;
							bool hasRotOverride2Z = false;
							// GetOverrideDOCs reports the override flags through its ref
							// arguments, which is why every flag is initialized to false before
							// the call.
							dc1.GetOverrideDOCs(ref hasAnyUnitOverride1, ref hasUnitOverride1X, ref hasUnitOverride1Y, ref hasUnitOverride1Z, ref hasAnyRotOverride1, ref hasRotOverride1X, ref hasRotOverride1Y, ref hasRotOverride1Z);
							dc2.GetOverrideDOCs(ref hasAnyUnitOverride2, ref hasUnitOverride2X, ref hasUnitOverride2Y, ref hasUnitOverride2Z, ref hasAnyRotOverride2, ref hasRotOverride2X, ref hasRotOverride2Y, ref hasRotOverride2Z);
							// The individual X/Y/Z unit and rotation overrides count only when
							// some unit or rotation override exists.
							match = hasAnyUnitOverride1 == hasAnyUnitOverride2 && hasAnyRotOverride1 == hasAnyRotOverride2;
							if (match && (hasAnyUnitOverride1 || hasAnyRotOverride1))
							{
								match = hasUnitOverride1X == hasUnitOverride2X && hasUnitOverride1Y == hasUnitOverride2Y && hasUnitOverride1Z == hasUnitOverride2Z && hasAnyRotOverride1 == hasAnyRotOverride2 && hasRotOverride1X == hasRotOverride2X && hasRotOverride1Y == hasRotOverride2Y && hasRotOverride1Z == hasRotOverride2Z;
							}
							// Both collections must agree on whether they use a common datum group
							// before either comparison path is taken.
							match = match && dc1.IsUsingCommonDatumGroup == dc2.IsUsingCommonDatumGroup;
							if (match && dc1.IsUsingCommonDatumGroup)
							{
								// With a common datum group, the comparison covers the group
								// usage, the number of groups, and each group's usage, size and
								// datums by position. c1 is reused for the group count, so the
								// collection's own datums are not compared on this path.
								match = match && dc1.CommonDatumGroup.Usage == dc2.CommonDatumGroup.Usage;
								c1 = dc1.CommonDatumGroup.Count;
								c2 = dc2.CommonDatumGroup.Count;
								match = match && c1 == c2;
								for (int i = 0; match && i < c1; ++i)
								{
									GdtCommonDatumGroup cdg1 = dc1.CommonDatumGroup[i];
									GdtCommonDatumGroup cdg2 = dc2.CommonDatumGroup[i];

									match = match && cdg1.Usage == cdg2.Usage && cdg1.Count == cdg2.Count;

									for (int j = 0; match && j < cdg1.Count; ++j)
									{
										// Datums in a group match by identifier, modifier, usage,
										// free state and projected zone. The first mismatch clears
										// match and exits the inner loop, and the outer loop
										// condition then stops as well.
										if ((cdg1[j].Datum.DatumIdentifier != cdg2[j].Datum.DatumIdentifier) ||
											(cdg1[j].Modifier != cdg2[j].Modifier) ||
											(cdg1[j].Usage != cdg2[j].Usage) ||
											(cdg1[j].IsFreeState != cdg2[j].IsFreeState) ||
											(!CompareProjectedZoneIndividualDatum(cdg1[j], cdg2[j])))
										{
											match = false;
											break;
										}
									}
								}
							}
							else
							{
								// only compare the individual datums if not using common datum group
								for (int i = 0; match && i < c1; ++i)
								{
									if (dc1 != null && dc2 != null)
									{
										// Individual datums are matched by position with the same
										// five checks as group members, so datums listed in a
										// different order count as different.
										if ((dc1[i].Datum.DatumIdentifier != dc2[i].Datum.DatumIdentifier) ||
											(dc1[i].Modifier != dc2[i].Modifier) ||
											(dc1[i].Usage != dc2[i].Usage) ||
											(dc1[i].IsFreeState != dc2[i].IsFreeState) ||
											(!CompareProjectedZoneIndividualDatum(dc1[i], dc2[i])))
										{
											match = false;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			return match;
		}
		/// <summary>
		/// Compares the projected zones of two applied datums. The flags must agree, and when the
		/// zones are projected, the from-top direction must match and the zone value and near side
		/// must each differ by less than _tol. Two non-projected datums match regardless of their
		/// stored values.
		/// </summary>
		private bool CompareProjectedZoneIndividualDatum(GdtAppliedDatum datum1, GdtAppliedDatum datum2)
		{
			bool match = datum1.IsProjectedZone == datum2.IsProjectedZone;
			if (match && datum1.IsProjectedZone)
			{
				match = datum1.IsProjectedZoneFromTop == datum2.IsProjectedZoneFromTop && Math.Abs(datum1.ProjectedZoneValue - datum2.ProjectedZoneValue) < _tol && Math.Abs(datum1.ProjectedZoneNearSide - datum2.ProjectedZoneNearSide) < _tol;
			}
			return match;
		}
	}
}
