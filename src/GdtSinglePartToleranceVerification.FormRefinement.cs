/*******************************************************************************
 * GdtSinglePartToleranceVerification
 *
 *    The tolerance verification class is a container for all the tolerance
 *    information of the single part that has been opened. It is a collection
 *    of all the tolerances and datum references that are stored in the part.
 *******************************************************************************/
using System;
using System.Collections;  // for the ArrayList class
using System.Linq;
using System.Text;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using System.Globalization;  // for the culture information
using System.Resources; // for the strings

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Decides whether a form tolerance on a verified feature is a refinement of another
        /// annotation on the same feature, with one overload each for straightness, flatness and
        /// circularity. Each overload tests the other annotation's runtime type in an if/else
        /// chain. For the matching type it compares the form tolerance's value with the other's
        /// tolerance value, or with the width of its limit range (upper minus lower). Some branches
        /// also require a zone type, equal modifiers, a simple plane feature or aligned zone
        /// vectors. When a rule matches, the REFINEMENT_TOLERANCE format is fetched through rm for
        /// the current UI culture and filled with the two names; the text is recorded once in the
        /// shared _messages list and on the feature, and the method returns false. True is returned
        /// when no rule matched, including for annotation types the chain doesn't list.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtStraightness str, GdtAnnotation tol)
        {
            // Only the first type test that succeeds is evaluated. An annotation whose branch
            // conditions fail returns true without trying later branches, so the order of this
            // chain decides which rule applies.
            if (tol is GdtOrientation)
            {
                
                GdtOrientation go = (tol as GdtOrientation);
                // remove from planar case because planar case doesn't have zones
                if (go.ZoneType == GdtOrientation.GdtOrientationZoneType.Distance && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.Distance)
                {
                    // With both zones of distance type, the straightness is flagged when its value
                    // is at least the orientation value and the modifiers are equal. For example,
                    // straightness 0.05 against orientation 0.02 with the same modifier gives 0.05
                    // >= 0.02, so a message is raised; equal values also count.
                    if (str.Tolerance >= go.Tolerance && go.Modifier == str.Modifier)
                    {
                        // The culture is rebuilt from the current UI culture name on every hit, so
                        // the message language follows whichever UI culture is active at the
                        // moment of the call.
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        // The straightness name fills the first format slot and the other
                        // annotation the second. Every branch keeps this order except where a
                        // per-unit control is put first.
                        String conflict = String.Format(resformat, str.Name, go.Name);
                        // _messages is shared by the whole verification, so a text already raised
                        // for another feature or pairing is not added again. In that case this
                        // feature's own Messages list also does not receive it, while the method
                        // still returns false.
                        if (!_messages.Contains(conflict))
                        {
                            _messages.Add(conflict);
                            vfeat.Messages.Add(conflict);
                        }
                        // False signals that a refinement was found, whether or not the message
                        // text was new.
                        return false;
                    }
                }
                else
                {
                    // want to eliminate cases where planar orientation controls are used to 
                    // refine cylindrical tolerances and cases where the angle vectors are close
                    if ((go.ZoneType == GdtOrientation.GdtOrientationZoneType.PlaneToPlane 
                        || go.ZoneType == GdtOrientation.GdtOrientationZoneType.CenterPlane) 
                        && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.PlanarZone)
                    {
                        // want to check if the vector of the straightness requirement is substantailly aligned withe vector of the orientation control
                        // and the tolerance and modifiers are the same, than the straightness is a refinment of that orientation control
                        GeoUnitVector str_vector = str.GetResolvedPlanarZoneVector();
                        // Reached when either zone is not a distance zone. The orientation's zone
                        // vector is resolved against the verified feature, while the straightness
                        // resolves its own. Both are GeoUnitVector values, so their dot product
                        // below is the cosine of the angle between them.
                        GeoUnitVector ori_vector = this.GetPlanarZoneVector(vfeat.Feature, go);
                        // The absolute value makes opposite directions count as aligned. For
                        // example, (0,0,1) and (0,0,-1) give a dot of -1, which becomes 1 and
                        // passes the threshold.
                        double abs_angle_cos = Math.Abs(str_vector.Dot(ori_vector)); // made abs_nagle_cos to compare two vectors regardless of a direction
                        // A larger cosine means a smaller angle, so abs_angle_cos > cos10 admits
                        // only nearly parallel zone vectors, and perpendicular vectors, giving 0,
                        // are rejected. The value and modifier rules are the same as in the
                        // distance case. When only one side has a distance zone, neither inner
                        // test matches and the method ends at return true.
                        if (str.Tolerance >= go.Tolerance && go.Modifier == str.Modifier && abs_angle_cos > cos10)
                        {
                            CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                            String conflict = String.Format(resformat, str.Name, go.Name);
                            if (!_messages.Contains(conflict))
                            {
                                _messages.Add(conflict);
                                vfeat.Messages.Add(conflict);
                            }
                            return false;
                        }
                    }
                    // This is independent of the previous if, but the two can't both match because
                    // they need different straightness zone types. Here the straightness must be
                    // on a simple plane feature and only the values are compared; modifiers are
                    // not checked.
                    if ((go.ZoneType == GdtOrientation.GdtOrientationZoneType.PlaneToPlane
                        || go.ZoneType == GdtOrientation.GdtOrientationZoneType.CenterPlane)
                        && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone)
                    {
                        // it'll cover the case of making cylindrical straightness a refinement of a planar orientation tolerance.
                        if(str.Tolerance >= go.Tolerance 
                            && str.Feature is GdtSimplePlane)
                        {
                            CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                            String conflict = String.Format(resformat, str.Name, go.Name);
                            if (!_messages.Contains(conflict))
                            {
                                _messages.Add(conflict);
                                vfeat.Messages.Add(conflict);
                            }
                            return false;
                        }
                    }
                }
            }
            else if (tol is GdtCircularRunout)
            {
                GdtCircularRunout gcr = (tol as GdtCircularRunout);
                // Circular runout flags only a straightness with a distance zone. A planar or
                // cylindrical zone straightness falls through to return true whatever the values.
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.Distance 
                    && str.Tolerance >= gcr.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gcr.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtCylindricity)
            {
                GdtCylindricity gct = (tol as GdtCylindricity);
                // Cylindricity requires a cylindrical zone straightness. For example, 0.03 against
                // 0.03 is flagged because equality satisfies >=.
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= gct.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gct.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtFlatness)
            {
                GdtFlatness gfl = (tol as GdtFlatness);
                // Flatness is tested against straightness with the same cylindrical zone and value
                // rule as cylindricity.
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone 
                    && str.Tolerance >= gfl.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gfl.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtDistanceBetween)
            {
                GdtDistanceBetween gdb = (tol as GdtDistanceBetween);
                // For limit-based annotations the compared value is the band width. Limits 10.2
                // and 9.8 give 0.4, so a straightness of 0.4 or more on a simple plane with a
                // cylindrical zone is flagged. The width is recomputed from GetUpperLimit and
                // GetLowerLimit on each call.
                if (str.Feature is GdtSimplePlane 
                    && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone 
                    && str.Tolerance >= gdb.GetUpperLimit() - gdb.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gdb.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtCompositeDistanceBetween)
            {
                GdtCompositeDistanceBetween gdc = (tol as GdtCompositeDistanceBetween);
                // The composite variant uses the same three conditions as the plain
                // distance-between branch, applied to its own limit range.
                if (str.Feature is GdtSimplePlane
                    && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= gdc.GetUpperLimit() - gdc.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gdc.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtAngleBetween)
            {
                GdtAngleBetween gab = (tol as GdtAngleBetween);
                // Angle limits are subtracted the same way, and the straightness value is compared
                // directly with that difference; no unit conversion happens here.
                if (str.Feature is GdtSimplePlane
                    && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= gab.GetUpperLimit() - gab.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gab.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtAngleBetweenCircular)
            {
                GdtAngleBetweenCircular gabc = (tol as GdtAngleBetweenCircular);
                // The circular angle variant follows the same rule as GdtAngleBetween.
                if (str.Feature is GdtSimplePlane
                    && str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= gabc.GetUpperLimit() - gabc.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gabc.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtDiameter)
            {
                GdtDiameter gdm = (tol as GdtDiameter);
                // Diameter and radius skip the simple plane check that the distance and angle
                // branches have; only the cylindrical zone and the limit width are tested. For
                // example, limits 20.1 and 19.9 give 0.2.
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= gdm.GetUpperLimit() - gdm.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gdm.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtRadius)
            {
                GdtRadius grd = (tol as GdtRadius);
                // Radius applies the identical rule to its own limit width.
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.CylindricalZone
                    && str.Tolerance >= grd.GetUpperLimit() - grd.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, grd.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtStraightness)
            {
                GdtStraightness other = (tol as GdtStraightness);
                // Two straightness controls are compared only when their zone types match;
                // differing zones return true. No modifier comparison is made between them.
                if (str.ZoneType == other.ZoneType)
                {
                    // Exactly one of the pair must be per unit length. That per-unit control is
                    // treated as the refinement when its value is at least the other's, so the
                    // direction of the comparison flips with which side carries PerUnitLength.
                    if (str.PerUnitLength && !other.PerUnitLength) 
                    {
                        // then str is a per unit length while other is not
                        if (str.Tolerance >= other.Tolerance)
                        {
                            CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                            String conflict = String.Format(resformat, str.Name, other.Name);
                            if (!_messages.Contains(conflict))
                            {
                                _messages.Add(conflict);
                                vfeat.Messages.Add(conflict);
                            }
                            return false;
                        }
                    } // other.Perunitlength becomes true => str.PerUnitLength becomes false
                    else if (!str.PerUnitLength && other.PerUnitLength)
                    {
                        // here, other becomes a refinement if the tolerance is right
                        if (other.Tolerance >= str.Tolerance)
                        {
                            CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                            // The names are swapped here, other first, so the per-unit control
                            // fills the first slot in both branches. If the same pair is also
                            // compared in the opposite order, both calls produce the same text and
                            // the shared _messages check keeps one copy.
                            String conflict = String.Format(resformat, other.Name, str.Name);
                            if (!_messages.Contains(conflict))
                            {
                                _messages.Add(conflict);
                                vfeat.Messages.Add(conflict);
                            }
                            return false;
                        }
                    } // and if both are un-concerned (one is straight as feature of size and other is straight line itself),
                    // there'll be no refinement
                }
            }
            else if (tol is GdtTotalRunout)
            {
                GdtTotalRunout gtr = (tol as GdtTotalRunout);
                // Total runout has no zone or feature condition: any straightness whose value is
                // at least the runout value is flagged.
                if (str.Tolerance >= gtr.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gtr.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (tol is GdtConcentricity)
            {
                // Concentricity flags only a distance zone straightness, like circular runout,
                // with the plain value comparison.
                GdtConcentricity gcn = (tol as GdtConcentricity);
                // remove from planar case because planar case doesn't have zones
                if (str.ZoneType == GdtStraightness.GdtStraightnessZoneType.Distance
                    && str.Tolerance >= gcn.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, str.Name, gcn.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            // Reached when the annotation type isn't listed or its branch conditions failed; true
            // means no refinement was found for this pair.
            return true;

        }

        /// <summary>
        /// The flatness overload uses the same message and return convention but no zone-type
        /// tests; the other annotation's type, the values, and in one branch the feature type
        /// decide.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtFlatness flt, GdtAnnotation other)
        {
            // both are flatness
            if (other is GdtFlatness)
            {
                GdtFlatness other_flt = (other as GdtFlatness);
                // This pairing mirrors straightness per unit length: exactly one side must be per
                // unit area, and that side is flagged when its value is at least the whole-surface
                // value. If both or neither are per unit area, the branch returns true.
                if (flt.PerUnitArea && !other_flt.PerUnitArea) // flt is per unit area, other is not
                {
                    // flt can be a refinement if its tolerance value is macthed.
                    if (flt.Tolerance >= other_flt.Tolerance)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        String conflict = String.Format(resformat, flt.Name, other_flt.Name);
                        if (!_messages.Contains(conflict))
                        {
                            _messages.Add(conflict);
                            vfeat.Messages.Add(conflict);
                        }
                        return false; // found refinement
                    }
                }
                else if (!flt.PerUnitArea && other_flt.PerUnitArea) // other is per unit area, flt is not
                {
                    // other can be a refinement into flt if its tolerance value is matched.
                    if (other_flt.Tolerance >= flt.Tolerance)
                    {
                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                        // other.Name and other_flt.Name name the same object. Putting it first
                        // keeps the per-unit-area control in the first slot, matching the branch
                        // above when the pair is seen in the opposite order.
                        String conflict = String.Format(resformat, other.Name, flt.Name);
                        
                        if (!_messages.Contains(conflict))
                        {
                            _messages.Add(conflict);
                            vfeat.Messages.Add(conflict);
                        }
                        return false; // found refinement
                    }
                }
            }
            else if (other is GdtOrientation)
            {
                GdtOrientation other_orn = (other as GdtOrientation);
                // Only plane-to-plane or center-plane orientation zones count, and the flatness
                // must be on a simple plane. For example, flatness 0.1 against an orientation
                // value of 0.05 is flagged; modifiers are not compared.
                if ((other_orn.ZoneType == GdtOrientation.GdtOrientationZoneType.PlaneToPlane 
                    || other_orn.ZoneType == GdtOrientation.GdtOrientationZoneType.CenterPlane)
                    && (flt.Tolerance >= other_orn.Tolerance && flt.Feature is GdtSimplePlane))
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_orn.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtDistanceBetween)
            {
                GdtDistanceBetween other_dt = (other as GdtDistanceBetween);
                // Unlike the straightness overload, the limit-based branches here need no feature
                // or zone check. The flatness value is compared straight with upper minus lower:
                // 0.3 against limits 5.1 and 4.9, a width of 0.2, is flagged.
                if (flt.Tolerance >= other_dt.GetUpperLimit()-other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtCompositeDistanceBetween)
            {
                // The composite distance branch applies the identical width comparison to its own
                // limits.
                GdtCompositeDistanceBetween other_dt = (other as GdtCompositeDistanceBetween);
                if (flt.Tolerance >= other_dt.GetUpperLimit() - other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtAngleBetween)
            {
                // Angle limits are differenced and compared without conversion, as in the distance
                // branches.
                GdtAngleBetween other_dt = (other as GdtAngleBetween);
                if (flt.Tolerance >= other_dt.GetUpperLimit() - other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtAngleBetweenCircular)
            {
                // The circular angle variant repeats the GdtAngleBetween rule.
                GdtAngleBetweenCircular other_dt = (other as GdtAngleBetweenCircular);
                if (flt.Tolerance >= other_dt.GetUpperLimit() - other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtTotalRunout)
            {
                GdtTotalRunout other_tro = (other as GdtTotalRunout);
                // Total runout compares values alone, with no feature or zone condition.
                if (flt.Tolerance >= other_tro.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, flt.Name, other_tro.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            // True means no listed rule matched. Annotation types such as circular runout or
            // cylindricity are not handled by this overload and always reach here.
            return true;
        }

        /// <summary>
        /// The circularity overload compares against runout, cylindricity and size tolerances with
        /// no zone, modifier or feature conditions, so only the value comparison decides.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtCircularity cir, GdtAnnotation other)
        {
            if (other is GdtCircularRunout)
            {
                GdtCircularRunout other_cro = (other as GdtCircularRunout);
                // Circularity 0.02 against circular runout 0.05 gives 0.02 >= 0.05 false, so
                // nothing is recorded and the chain ends at return true.
                if (cir.Tolerance >= other_cro.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, cir.Name, other_cro.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtCylindricity)
            {
                GdtCylindricity other_clt = (other as GdtCylindricity);
                // Cylindricity is compared value to value, with equal values counting as a
                // refinement.
                if (cir.Tolerance >= other_clt.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, cir.Name, other_clt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtDiameter)
            {
                GdtDiameter other_dt = (other as GdtDiameter);
                // Diameter and radius use the width of their limits. Limits 12.05 and 11.95 give
                // 0.1, so a circularity of 0.1 or more is flagged.
                if (cir.Tolerance >= other_dt.GetUpperLimit() - other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, cir.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtRadius)
            {
                GdtRadius other_dt = (other as GdtRadius);
                // Radius follows the diameter rule with its own limits.
                if (cir.Tolerance >= other_dt.GetUpperLimit() - other_dt.GetLowerLimit())
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, cir.Name, other_dt.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            else if (other is GdtTotalRunout)
            {
                GdtTotalRunout other_tro = (other as GdtTotalRunout);
                // Total runout is handled like circular runout, comparing the two tolerance values
                // directly.
                if (cir.Tolerance >= other_tro.Tolerance)
                {
                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String resformat = rm.GetString("REFINEMENT_TOLERANCE", ci);
                    String conflict = String.Format(resformat, cir.Name, other_tro.Name);
                    if (!_messages.Contains(conflict))
                    {
                        _messages.Add(conflict);
                        vfeat.Messages.Add(conflict);
                    }
                    return false;
                }
            }
            // Straightness, flatness, orientation and other unlisted annotation types always yield
            // true in this overload.
            return true;
        }
    }
}
