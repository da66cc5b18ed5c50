/*
 * Detects two kinds of redundant tolerancing on a verified feature. Refinements are form or
 * orientation controls that are no tighter than a size, runout, position or symmetry control they
 * would refine. Duplicates are form, orientation or size controls of the same kind that constrain
 * the same thing. Each overload compares one typed annotation against another, choosing a branch
 * by the other's runtime type. On a hit it formats a localized resource message with both
 * annotation names and returns false. The message is stored once in the shared _messages
 * collection, and vfeat.Messages gets it only on that first sighting. A return of true means no
 * conflict was found. Duplicate hits also set vfeat.OverConstrained, and refinement hits do not.
 */
using System;
using System.Linq;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Resources;
using System.Globalization;

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Tests a cylindricity control against a diameter, radius or total runout control. The
        /// cylindricity is reported as a redundant refinement when its tolerance is not smaller
        /// than the other control's. Any other annotation type falls through and returns true.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtCylindricity cyl, GdtAnnotation other)
        {
            if (other is GdtDiameter)
            {
                GdtDiameter d = other as GdtDiameter;

                // The size span is the upper limit minus the lower limit. Example: limits 10.5 and
                // 10.0 give a span of 0.5, so cylindricity 0.5 is reported because equality
                // counts, while 0.25 passes.
                if (cyl.Tolerance >= (d.GetUpperLimit() - d.GetLowerLimit()))
                {
                    // A new CultureInfo is built from the current UI culture name for each lookup,
                    // so the text follows the UI language in effect when the check runs.
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String str = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String msg = String.Format(str, cyl.Name, d.Name);
                    // _messages outlives this call, so an identical text from this feature or any
                    // other is stored only once. A later feature that produces the same text still
                    // gets false returned, but the message is not added to its own list.
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            }
            else if (other is GdtRadius)
            {
                GdtRadius rdia = other as GdtRadius;
                // The radius limits are used as they stand, without doubling, so the span compared
                // here is the radial one.
                if (cyl.Tolerance >= (rdia.GetUpperLimit() - rdia.GetLowerLimit()))
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String str = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String msg = String.Format(str, cyl.Name, rdia.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            }
            else if (other is GdtTotalRunout)
            {
                GdtTotalRunout tr = other as GdtTotalRunout;
                // Against total runout, the cylindricity is compared with the runout tolerance
                // itself rather than with a span of limits.
                if (cyl.Tolerance >= (tr.Tolerance))
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String str = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String msg = String.Format(str, cyl.Name, tr.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests an orientation control against a position, composite position or symmetry control.
        /// The orientation is reported as a redundant refinement when it is at least as loose as
        /// the location control and the zones have compatible shape and direction. The position
        /// comparisons also require the same Modifier, but the symmetry comparison does not.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtOrientation ort, GdtAnnotation other)
        {
            if (other is GdtPosition)
            {
                GdtPosition pos = other as GdtPosition;

                // Planar orientation zones are compared only with a two-parallel-planes position
                // zone, and for that pairing the zone directions must also agree.
                if (ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_TWO_PARALLEL_PLANES ||
                    ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_ONE_PLANE)
                {
                    if (pos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_TWO_PARALLEL_PLANES)
                    {
                        GeoUnitVector uvort = GetPlanarZoneVector(vfeat.Feature, ort);
                        GeoUnitVector uvpos = GetPlanarZoneVector(vfeat.Feature, pos);
                        // For unit vectors the absolute dot product is the cosine of the angle
                        // between them. It therefore exceeds cos10 only when the two zone
                        // directions lie close to parallel, facing either way.
                        double ddot = Math.Abs(uvpos.Dot(uvort));
                        // Example: orientation 0.1 against position 0.1, with parallel zones and
                        // equal modifiers, is reported because equal tolerances count. Orientation
                        // 0.05 against 0.1 passes.
                        if (ort.Tolerance >= pos.Tolerance && ddot > cos10)
                        {
                            if (ort.Modifier == pos.Modifier)
                            {
                                CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                                String msg = String.Format(fmt, ort.Name, pos.Name);
                                if (!_messages.Contains(msg))
                                {
                                    _messages.Add(msg);
                                    vfeat.Messages.Add(msg);
                                }
                                return false;
                            }
                        }
                    }
                }
                // When the planar test above finds nothing, control reaches this branch. It
                // matches only cylindrical orientation zones, so a planar orientation still ends
                // at return true. Cylindrical zones are compared with no direction test.
                if (ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_CYLINDER &&
                    pos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_CYLINDER)
                {
                    if (ort.Tolerance >= pos.Tolerance && ort.Modifier == pos.Modifier)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        String msg = String.Format(fmt, ort.Name, pos.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        return false;
                    }
                }
            }
            else if (other is GdtCompositePosition)
            {
                // Composite position follows the same rules as plain position, and its ZoneType is
                // checked against the GdtPosition zone type values.
                GdtCompositePosition cpos = other as GdtCompositePosition;

                if (ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_TWO_PARALLEL_PLANES ||
                    ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_ONE_PLANE)
                {
                    if (cpos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_TWO_PARALLEL_PLANES)
                    {
                        GeoUnitVector uvort = GetPlanarZoneVector(vfeat.Feature, ort);
                        GeoUnitVector uvpos = GetPlanarZoneVector(vfeat.Feature, cpos);
                        double ddot = Math.Abs(uvpos.Dot(uvort));
                        if (ort.Tolerance >= cpos.Tolerance && ddot > cos10)
                        {
                            if (ort.Modifier == cpos.Modifier)
                            {
                                CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                                String msg = String.Format(fmt, ort.Name, cpos.Name);
                                if (!_messages.Contains(msg))
                                {
                                    _messages.Add(msg);
                                    vfeat.Messages.Add(msg);
                                }
                                return false;
                            }
                        }
                    }
                }
                if (ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_CYLINDER &&
                    cpos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_CYLINDER)
                {
                    // Cylindrical composite zones need only the tolerance ordering and equal
                    // modifiers.
                    if (ort.Tolerance >= cpos.Tolerance && ort.Modifier == cpos.Modifier)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        String msg = String.Format(fmt, ort.Name, cpos.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        return false;
                    }
                }
            }
            else if (other is GdtSymmetry)
            {
                // Symmetry is compared only when the orientation zone is planar. The symmetry's
                // own zone type is not checked; only its direction, taken from
                // GetPlanarZoneVector, is used.
                GdtSymmetry sym = other as GdtSymmetry;

                if (ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_TWO_PARALLEL_PLANES ||
                    ort.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_ONE_PLANE)
                {
                    GeoUnitVector uvort = GetPlanarZoneVector(vfeat.Feature, ort);
                    GeoUnitVector uvsym = GetPlanarZoneVector(vfeat.Feature, sym);

                    double ddot = Math.Abs(uvsym.Dot(uvort));
                    // Unlike the position branches, this branch does not require the two Modifier
                    // values to be equal.
                    if (ort.Tolerance >= sym.Tolerance && ddot > cos10)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        String msg = String.Format(fmt, ort.Name, sym.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Tests one position control against another on the same feature. A report needs a nonzero
        /// refinement value from DatumsRefinement, compatible zone shapes, the tolerance ordering
        /// explained below and equal modifiers.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtPosition pos, GdtAnnotation other)
        {
            if (other is GdtPosition)
            {
                GdtPosition pos2 = other as GdtPosition;
                // A value of 0 never produces a report. For the tolerance test, -1 treats pos as
                // the looser control and any other value treats pos2 as the looser one.
                int refinement = DatumsRefinement(pos, pos2);
                // Matching zone types always qualify, whatever the refinement value. Mixed shapes
                // qualify only in two pairings: refinement -1 with pos planar and pos2
                // cylindrical, or refinement 1 with pos cylindrical and pos2 planar.
                if (pos2.ZoneType == pos.ZoneType ||
                    ((refinement == -1 &&
                       pos2.ZoneType == GdtPosition.GdtPositionZoneType.GDT_CYLINDER &&
                       pos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_TWO_PARALLEL_PLANES) ||
                     (refinement == 1 &&
                       pos2.ZoneType == GdtPosition.GdtPositionZoneType.GDT_TWO_PARALLEL_PLANES &&
                       pos.ZoneType == GdtPosition.GdtPositionZoneType.GDT_CYLINDER)))
                {
                    // The tolerance test is read in the same direction as refinement. With
                    // refinement == -1, pos 0.2 against pos2 0.1 passes. With refinement == 1, pos2
                    // must be the looser one.
                    bool rt = refinement == -1 ? pos.Tolerance >= pos2.Tolerance : pos2.Tolerance >= pos.Tolerance;
                    // This refinement != 0 test is what excludes the same-zone-type case when
                    // DatumsRefinement returns 0, because the zone condition above admits that
                    // case for any refinement value.
                    if (refinement != 0 && rt &&
                        pos2.Modifier == pos.Modifier)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        // The argument order stays pos2, pos whichever way refinement points. The
                        // same pair checked in reverse order therefore formats a different string
                        // and is not deduplicated against this one.
                        String msg = String.Format(fmt, pos2.Name, pos.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Tests two straightness controls for duplication; both need equal zone type, per-unit
        /// length and free-state flag. Cylindrical zones, and plane zones on a simple plane, must
        /// also point the same way. Other plane-zone cases are reported without any direction test.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtStraightness str1, GdtAnnotation tol2)
        {
            // The exact runtime types must match, not just assignability, so annotations of two
            // different classes are never compared here even if one derives from the other.
            if (str1.GetType() == tol2.GetType())
            {
                GdtStraightness str2 = tol2 as GdtStraightness;
                if (str1.ZoneType == str2.ZoneType &&
                    str1.PerUnitLength == str2.PerUnitLength &&
                    str1.IsFreeState == str2.IsFreeState)
                {
                    if (str1.ZoneType == GdtStraightness.GdtStraightnessZoneType.GDT_CYLINDER ||
                        (str1.ZoneType == GdtStraightness.GdtStraightnessZoneType.GDT_PLANE &&
                         vfeat.Feature is GdtSimplePlane))
                    {
                        GeoUnitVector uv1 = str1.GetResolvedPlanarZoneVector();
                        GeoUnitVector uv2 = str2.GetResolvedPlanarZoneVector();
                        // Here the signed dot product is used, unlike in the orientation checks.
                        // Resolved vectors that point in opposite directions give a negative value
                        // and are not reported.
                        double ddot = uv1.Dot(uv2);
                        if (ddot > cos10)
                        {
                            CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String fmt = rm.GetString("DUPLICATE_CONTROL_FORM", ci);
                            String msg = String.Format(fmt, str1.Name,tol2.Name);
                            if (!_messages.Contains(msg))
                            {
                                _messages.Add(msg);
                                vfeat.Messages.Add(msg);
                            }
                            vfeat.OverConstrained = true;
                            return false;
                        }
                    }
                    else
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("DUPLICATE_CONTROL_FORM", ci);
                        String msg = String.Format(fmt, str1.Name, tol2.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        vfeat.OverConstrained = true;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Flatness duplicates need equal per-unit area and equal free-state flags. No zone or
        /// direction test applies, so two flatness controls that match on these are always
        /// reported.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtFlatness flt1, GdtAnnotation tol2)
        {
            if (flt1.GetType() == tol2.GetType())
            {
                GdtFlatness flt2 = tol2 as GdtFlatness;
                if (flt1.PerUnitArea == flt2.PerUnitArea &&
                    flt1.IsFreeState == flt2.IsFreeState)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_FORM", ci);
                    String msg = String.Format(fmt, flt1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A circularity duplicate depends only on an exact type match and an equal free-state
        /// flag.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCircularity cir1, GdtAnnotation tol2)
        {
            if (cir1.GetType() == tol2.GetType())
            {
                GdtCircularity cir2 = tol2 as GdtCircularity;
                if (cir1.IsFreeState == cir2.IsFreeState)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_FORM", ci);
                    String msg = String.Format(fmt, cir1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Cylindricity follows the circularity rule: an exact type match and an equal free-state
        /// flag are enough.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCylindricity cyl1, GdtAnnotation tol2)
        {
            if (cyl1.GetType() == tol2.GetType())
            {
                GdtCylindricity cyl2 = tol2 as GdtCylindricity;
                if (cyl1.IsFreeState == cyl2.IsFreeState)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_FORM", ci);
                    String msg = String.Format(fmt, cyl1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests two orientation controls for duplication, using errormsg from the caller as the
        /// resource key for the message. When ort1's own Feature is not a GdtSimplePlane,
        /// planar-zone pairs are decided by zone direction alone and return immediately. Every
        /// other case, including cylindrical zones and planar pairs whose ort1.Feature is a simple
        /// plane, is decided by the feature comparison further down.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtOrientation ort1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtOrientation)
            {
                GdtOrientation ort2 = tol2 as GdtOrientation;

                if (ort1.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_TWO_PARALLEL_PLANES ||
                    ort1.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_ONE_PLANE)
                {
                    if (ort2.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_TWO_PARALLEL_PLANES ||
                        ort2.ZoneType == GdtOrientation.GdtOrientationZoneType.GDT_ONE_PLANE)
                    {
                        if (!(ort1.Feature is GdtSimplePlane))
                        {
                            GeoUnitVector uv1 = GetPlanarZoneVector(vfeat.Feature, ort1);
                            GeoUnitVector uv2 = GetPlanarZoneVector(vfeat.Feature, ort2);
                            double ddot = Math.Abs(uv1.Dot(uv2));
                            if (ddot > cos10)
                            {
                                CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                String fmt = rm.GetString(errormsg, ci);
                                String msg = String.Format(fmt, ort1.Name, tol2.Name);
                                if (!_messages.Contains(msg))
                                {
                                    _messages.Add(msg);
                                    vfeat.Messages.Add(msg);
                                }
                                vfeat.OverConstrained = true;
                                return false;
                            }
                            // Planar zones that are not close to parallel are accepted here and
                            // never reach the feature comparison below.
                            return true;
                        }
                    }
                }

                // A null Feature on ort1 is treated as a duplicate outright. Otherwise Equals
                // decides, so two orientation controls on the same feature match whatever their
                // tolerances.
                if (ort1.Feature == null || ort1.Feature.Equals(ort2.Feature))
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString(errormsg, ci);
                    String msg = String.Format(fmt, ort1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as any size characteristic in the collection has a restricted
        /// portion, and false for an empty collection.
        /// </summary>
        private bool HasRestrictedPortion(GdtSizeCharacteristicCollection coll)
        {
            foreach (GdtSizeCharacteristic sc in coll)
            {
                if (sc.HasRestrictedPortion)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each overload reports a restricted portion when either the ISO lower or the ISO upper
        /// characteristic set of the annotation has one.
        /// </summary>
        private bool HasRestrictedPortion(GdtDiameter dia)
        {
            return HasRestrictedPortion(dia.GetIsoLowerCharacteristics()) ||
                   HasRestrictedPortion(dia.GetIsoUpperCharacteristics());
        }

        private bool HasRestrictedPortion(GdtCounterBore cb)
        {
            return HasRestrictedPortion(cb.GetIsoLowerCharacteristics()) ||
                   HasRestrictedPortion(cb.GetIsoUpperCharacteristics());
        }

        private bool HasRestrictedPortion(GdtWidth wid)
        {
            return HasRestrictedPortion(wid.GetIsoLowerCharacteristics()) ||
                   HasRestrictedPortion(wid.GetIsoUpperCharacteristics());
        }

        /// <summary>
        /// Tests a diameter against another diameter, a radius, a counterbore or a thickness, with
        /// separate rules for each type. Any other annotation type returns true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtDiameter dia1, GdtAnnotation tol2)
        {
            if (dia1.GetType() == tol2.GetType())
            {
                GdtDiameter dia2 = tol2 as GdtDiameter;
                bool flag = false;
                // For a pattern or torus the decision rests only on PatternTreatment or
                // TorusDimensionType, and restricted portions are not checked. For other features,
                // two diameters are duplicates only when neither one has a restricted portion.
                if (vfeat.Feature is GdtPattern)
                {
                    flag = dia1.PatternTreatment == dia2.PatternTreatment;
                }
                else if (vfeat.Feature is GdtTorus)
                {
                    flag = dia1.TorusDimensionType == dia2.TorusDimensionType;
                }
                else
                {
                    flag = !HasRestrictedPortion(dia1) && !HasRestrictedPortion(dia2);
                }
                if (flag)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                    String msg = String.Format(fmt, dia1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtRadius)
            {
                GdtRadius r2 = tol2 as GdtRadius;
                // Against a radius, only dia1's restricted portions are checked. On a torus the
                // two must also share TorusDimensionType.
                bool flag = !HasRestrictedPortion(dia1);
                if (vfeat.Feature is GdtTorus)
                {
                    if (dia1.TorusDimensionType != r2.TorusDimensionType)
                        flag = false;
                }
                if (flag)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                    String msg = String.Format(fmt, dia1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtCounterBore)
            {
                GdtCounterBore cb = tol2 as GdtCounterBore;
                // When the counterbore sits on a pattern, the feature of the pattern's first
                // sub-feature is examined instead. An empty pattern leaves f unchanged.
                GdtFeature f = cb.Feature;
                if(f is GdtPattern)
                {
                    GdtPattern pattern = f as GdtPattern;
                    GdtAppliedFeatureCollection coll0 = pattern.GetSubFeatures();
                    if(coll0.Count > 0)
                        f = coll0[0].Feature;
                }
                if(f is GdtCompoundHole)
                {
                    GdtCompoundHole cpd = f as GdtCompoundHole;
                    GdtAppliedFeatureCollection coll = cpd.GetSubFeatures();
                    // The loop finds the sub-feature cylinder with the smallest nominal radius,
                    // starting from 1e+100 so that any real radius is smaller. If that smallest
                    // cylinder is not a GdtSimpleCylinder, cylMin becomes null at that point and
                    // no later, larger cylinder replaces it.
                    double rmin = 1e+100;
                    GdtSimpleCylinder cylMin = null;
                    for (int i = 0; i < coll.Count; ++i)
                    {
                        GdtAppliedFeature afeat = coll[i];
                        if (afeat.Feature is GdtCylinder)
                        {
                            GdtCylinder cyl = afeat.Feature as GdtCylinder;
                            GeoCylinder geoCyl = cyl.GetNomCylinder();
                            if (geoCyl.R < rmin)
                            {
                                rmin = geoCyl.R;
                                cylMin = afeat.Feature as GdtSimpleCylinder;
                            }
                        }
                    }
                    // Inside a compound hole, the diameter duplicates the counterbore only when
                    // the counterbore's ReferenceFeature is that smallest cylinder and neither
                    // control has a restricted portion. A compound hole with no cylinders leaves
                    // cylMin null, so nothing is reported.
                    if (cylMin != null && cylMin.Equals(cb.ReferenceFeature)  &&
                        !HasRestrictedPortion(dia1) && !HasRestrictedPortion(cb))
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String fmt = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                        String msg = String.Format(fmt, dia1.Name, tol2.Name);
                        if (!_messages.Contains(msg))
                        {
                            _messages.Add(msg);
                            vfeat.Messages.Add(msg);
                        }
                        vfeat.OverConstrained = true;
                        return false;
                    }
                }
                else if (!HasRestrictedPortion(dia1) && !HasRestrictedPortion(cb))
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String fmt = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                    String msg = String.Format(fmt, dia1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtThickness)
            {
                // A thickness paired with a diameter is always reported, with no
                // restricted-portion or feature test.
                CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                String fmt = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                String msg = String.Format(fmt, dia1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }
    }
}
