/*
 * Decides whether a second tolerance annotation conflicts with a first one on the same verified
 * feature. The overload is chosen by the static type of the first annotation. Each overload
 * returns true when the pair is accepted. On a conflict it returns false: it looks up a format
 * string from rm under a resource key, fills it with the two annotation names, and records the
 * text in the shared _messages list and on the feature. It also sets the feature's OverConstrained
 * flag. Position checks use DatumsRefinement, HasDefinedDatum and DatumCollectionSame to compare
 * datum tiers, and several overloads compare planar or line zone vectors against the cos10
 * threshold.
 */
using System;
using System.Resources;
using System.Text;

using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        #region Duplicates used by GdtAnnotaion.verify
        /// <summary>
        /// A thickness conflicts with another thickness, with a radius, and with a diameter for
        /// which HasRestrictedPortion is false. Every other annotation returns true, including a
        /// diameter that has a restricted portion. The same-type case reports under the caller's
        /// errormsg key. The diameter and radius cases always report under DUPLICATE_CONTROL_SIZE,
        /// so errormsg is not used for them.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtThickness thk1, GdtAnnotation tol2, string errormsg)
        {
            if (thk1.GetType() == tol2.GetType()) // impossible, should have been trapped at an earlier stage
            {
                // The exact-type test above guarantees this cast succeeds, so thk2 is not null
                // here.
                GdtThickness thk2 = tol2 as GdtThickness;
                // The culture is rebuilt from the current UI culture name on each report, so
                // rm.GetString picks the resource text for whatever UI language is active when the
                // conflict is found. The format string receives two arguments: the first
                // annotation's name, then the second's.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, thk1.Name, thk2.Name);
                // _messages is shared by every call on this verifier, so identical text is
                // recorded once. When the text is already present, it is not appended to this
                // feature's Messages either, though OverConstrained is still set below.
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtDiameter)
            {
                GdtDiameter dia2 = tol2 as GdtDiameter;
                // A diameter limited to a restricted portion passes silently; only an unrestricted
                // one is reported against the thickness.
                if (!HasRestrictedPortion(dia2))
                {
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                    string msg = string.Format(resstr, thk1.Name, dia2.Name);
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
                // A radius is reported against any thickness with no further test, unlike the
                // diameter branch above.
                GdtRadius rad2 = tol2 as GdtRadius;
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString("DUPLICATE_CONTROL_SIZE", ci);
                string msg = string.Format(resstr, thk1.Name, rad2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            // Reached for a diameter with a restricted portion and for every annotation type not
            // tested above.
            return true;
        }

        /// <summary>
        /// Circular runout conflicts only with an annotation of exactly the same runtime type.
        /// GetType equality excludes derived types, and every other annotation returns true without
        /// a message.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCircularRunout cro1, GdtAnnotation tol2, string errormsg)
        {
            if (cro1.GetType() == tol2.GetType()) // impossible, should have been trapped at an earlier stage
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, cro1.Name, tol2.Name);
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

        /// <summary>
        /// Total runout uses the same exact-type rule, so a total runout paired with a circular
        /// runout passes through this overload.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtTotalRunout tro1, GdtAnnotation tol2, string errormsg)
        {
            if (tro1.GetType() == tol2.GetType()) // impossible, should have been trapped at an earlier stage
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, tro1.Name, tol2.Name);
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

        /// <summary>
        /// For a position, an exact-type position is reported unless the datum refinement rule or
        /// the planar orientation test accepts it. A composite position can only be accepted by the
        /// planar orientation test. Symmetry, concentricity and distance-between always conflict,
        /// and all other types return true. Every report uses the caller's errormsg key.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtPosition pos1, GdtAnnotation tol2, string errormsg)
        {

            if (pos1.GetType() == tol2.GetType())
            {

                GdtPosition pos2 = tol2 as GdtPosition;
                // The sign of refinement tells which position has datums defined at the first tier
                // where only one of them does; zero sends the pair straight to the zone checks
                // below.
                int refinement = DatumsRefinement(pos1, pos2);
                if (refinement != 0)
                {
                    // A refining pair passes when the zone shapes match, or when the cylindrical
                    // zone sits on the side with more datums. For example, with refinement = -1,
                    // pos2 has the extra datum, so a planar pos1 with a cylindrical pos2 passes.
                    // The mirrored pairing falls through to the checks below.
                    if (pos1.ZoneType == pos2.ZoneType ||
                        (refinement == -1 && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Planar && pos2.ZoneType == GdtPosition.GdtPositionZoneType.Cylindrical) ||
                        (refinement == 1 && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Cylindrical && pos2.ZoneType == GdtPosition.GdtPositionZoneType.Planar))
                    {
                        return true;
                    }
                }
                // Two planar zones reach this test only when refinement is zero, because a nonzero
                // refinement with equal zone types has already returned true. Math.Abs makes
                // opposite zone vectors count as the same orientation.
                if (pos1.ZoneType == pos2.ZoneType && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                {
                    GeoUnitVector uv1 = GetPlanarZoneVector(vfeat.Feature, pos1);
                    GeoUnitVector uv2 = GetPlanarZoneVector(vfeat.Feature, pos2);
                    // The comparison is strict. Vectors (0,0,1) and (0,0,-1) give an absolute dot
                    // of 1 and are reported. Vectors (1,0,0) and (0,1,0) give 0 and pass. An
                    // absolute dot exactly equal to cos10 also passes.
                    if (Math.Abs(uv1.Dot(uv2)) > cos10)
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                        string resstr = rm.GetString(errormsg, ci);
                        string msg = string.Format(resstr, pos1.Name, tol2.Name);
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
                    // Every other zone pairing is reported. That covers mismatched zone types that
                    // the refinement rule did not accept, and two cylindrical or other non-planar
                    // zones of the same type when refinement is zero.
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString(errormsg, ci);
                    string msg = string.Format(resstr, pos1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtCompositePosition)
            {

                // No datum refinement is computed for a composite position, so any non-planar or
                // mismatched zone on either side is reported by the else branch.
                GdtCompositePosition pos2 = tol2 as GdtCompositePosition;
                if (pos1.ZoneType == pos2.ZoneType && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                {
                    GeoUnitVector uv1 = GetPlanarZoneVector(vfeat.Feature, pos1);
                    GeoUnitVector uv2 = GetPlanarZoneVector(vfeat.Feature, pos2);
                    if (Math.Abs(uv1.Dot(uv2)) > cos10)
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                        string resstr = rm.GetString(errormsg, ci);
                        string msg = string.Format(resstr, pos1.Name, tol2.Name);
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
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString(errormsg, ci);
                    string msg = string.Format(resstr, pos1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtSymmetry || tol2 is GdtConcentricity)
            {
                // Symmetry and concentricity conflict with a position regardless of zones or
                // datums.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, pos1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtDistanceBetween)
            {
                // A distance-between is also reported unconditionally, with the same key and name
                // arguments as the branch above.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, pos1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            // Reached for two planar zones whose vectors differ by more than the threshold, and
            // for every annotation type not tested above.
            return true;
        }

        /// <summary>
        /// Walks the datum tiers of both positions in the order primary, secondary, tertiary. It
        /// returns -1 when pos2 alone has datums at the first tier where exactly one side is
        /// defined, 1 when pos1 alone does, and 0 otherwise. It moves to the next tier only when
        /// both current tiers are defined and DatumCollectionSame holds. Example: pos1 on A|B and
        /// pos2 on A|B|C match on the first two tiers; then only pos2 has a tertiary, so the result
        /// is -1.
        /// </summary>
        private int DatumsRefinement(GdtPosition pos1, GdtPosition pos2)
        {

            int refinement = 0;
            GdtAppliedDatumCollection primarydc1 = pos1.GetPrimaryDatums();
            GdtAppliedDatumCollection primarydc2 = pos2.GetPrimaryDatums();
            // Two defined but different primaries yield 0, because neither else-if below matches
            // when both sides are defined; two empty primaries also yield 0.
            if (HasDefinedDatum(primarydc1) && HasDefinedDatum(primarydc2) && DatumCollectionSame(primarydc1, primarydc2))
            {
                GdtAppliedDatumCollection secondarydc1 = pos1.GetSecondaryDatums();
                GdtAppliedDatumCollection secondarydc2 = pos2.GetSecondaryDatums();
                // Two empty secondaries end the walk with 0, so tertiaries are compared only after
                // two matching defined tiers.
                if (HasDefinedDatum(secondarydc1) && HasDefinedDatum(secondarydc2) && DatumCollectionSame(secondarydc1, secondarydc2))
                {
                    GdtAppliedDatumCollection tertiarydc1 = pos1.GetTertiaryDatums();
                    GdtAppliedDatumCollection tertiarydc2 = pos2.GetTertiaryDatums();
                    // Both tertiaries defined or both empty leaves refinement at 0, even if the
                    // defined tertiaries differ.
                    if (!HasDefinedDatum(tertiarydc1) && HasDefinedDatum(tertiarydc2))
                    {
                        refinement = -1;
                    }
                    else if (HasDefinedDatum(tertiarydc1) && !HasDefinedDatum(tertiarydc2))
                    {
                        refinement = 1;
                    }
                }
                else if (!HasDefinedDatum(secondarydc1) && HasDefinedDatum(secondarydc2))
                {
                    refinement = -1;
                }
                else if (HasDefinedDatum(secondarydc1) && !HasDefinedDatum(secondarydc2))
                {
                    refinement = 1;
                }
            }
            else if (!HasDefinedDatum(primarydc1) && HasDefinedDatum(primarydc2))
            {
                refinement = -1;
            }
            else if (HasDefinedDatum(primarydc1) && !HasDefinedDatum(primarydc2))
            {
                refinement = 1;
            }

            return refinement;
        }

        /// <summary>
        /// When the collection uses a common datum group, it is defined as soon as any group holds
        /// at least one entry, and an empty group list gives false. In that case the collection's
        /// own Count is not consulted; otherwise Count alone decides.
        /// </summary>
        private bool HasDefinedDatum(GdtAppliedDatumCollection dc)
        {
            if (dc.IsUsingCommonDatumGroup)
            {
                foreach (GdtCommonDatumGroup grp in dc.CommonDatumGroup)
                {
                    if (grp.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return (dc.Count > 0);
            }
        }

        private bool DatumCollectionSame(GdtAppliedDatumCollection dc1, GdtAppliedDatumCollection dc2)
        {
            // Tier equality is whatever GdtPartComparer.CompareDatums decides; DatumsRefinement
            // calls this only after both collections are known to be defined.
            return GdtPartComparer.CompareDatums(dc1, dc2);
        }

        /// <summary>
        /// Composite positions follow the position rules without the datum refinement step. An
        /// exact-type composite or any position tol2 is reported unless both zones are planar and
        /// their vectors differ by more than the threshold. Symmetry, concentricity and
        /// distance-between always conflict, and other types return true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCompositePosition pos1, GdtAnnotation tol2, string errormsg)
        {
            if (pos1.GetType() == tol2.GetType())
            {
                GdtCompositePosition pos2 = tol2 as GdtCompositePosition;
                // Mismatched zone types, or two non-planar zones, go to the else branch and are
                // reported with no orientation test.
                if (pos1.ZoneType == pos2.ZoneType && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                {
                    GeoUnitVector uv1 = GetPlanarZoneVector(vfeat.Feature, pos1);
                    GeoUnitVector uv2 = GetPlanarZoneVector(vfeat.Feature, pos2);
                    if (Math.Abs(uv1.Dot(uv2)) > cos10)
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                        string resstr = rm.GetString(errormsg, ci);
                        string msg = string.Format(resstr, pos1.Name, tol2.Name);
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
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString(errormsg, ci);
                    string msg = string.Format(resstr, pos1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtPosition)
            {
                // This branch runs only after the exact-type test has failed, so it handles a
                // position tol2 whose runtime type differs from pos1's, using the same planar
                // test.
                GdtPosition pos2 = tol2 as GdtPosition;
                if (pos1.ZoneType == pos2.ZoneType && pos1.ZoneType == GdtPosition.GdtPositionZoneType.Planar)
                {
                    GeoUnitVector uv1 = GetPlanarZoneVector(vfeat.Feature, pos1);
                    GeoUnitVector uv2 = GetPlanarZoneVector(vfeat.Feature, pos2);
                    if (Math.Abs(uv1.Dot(uv2)) > cos10)
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                        string resstr = rm.GetString(errormsg, ci);
                        string msg = string.Format(resstr, pos1.Name, tol2.Name);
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
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString(errormsg, ci);
                    string msg = string.Format(resstr, pos1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtSymmetry || tol2 is GdtConcentricity)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, pos1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtDistanceBetween)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, pos1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            // Reached for planar pairs with clearly different orientations and for annotation
            // types not listed above.
            return true;
        }

        /// <summary>
        /// Concentricity conflicts with another concentricity, a position, a symmetry, a composite
        /// position or a distance-between, and every other type returns true. The three branches
        /// differ only in the types they match and report identically under errormsg.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtConcentricity conc1, GdtAnnotation tol2, string errormsg)
        {
            if (conc1.GetType() == tol2.GetType())
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, conc1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtPosition || tol2 is GdtSymmetry || tol2 is GdtCompositePosition)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, conc1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtDistanceBetween)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, conc1.Name, tol2.Name);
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

        /// <summary>
        /// Symmetry mirrors the concentricity rules with the two roles swapped. A symmetry and
        /// concentricity pair is therefore reported from either side, and so is a pairing with a
        /// position, a composite position or a distance-between.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtSymmetry sym1, GdtAnnotation tol2, string errormsg)
        {
            if (sym1.GetType() == tol2.GetType())
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, sym1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtPosition || tol2 is GdtCompositePosition || tol2 is GdtConcentricity)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, sym1.Name, tol2.Name);
                if (!_messages.Contains(msg))
                {
                    _messages.Add(msg);
                    vfeat.Messages.Add(msg);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            else if (tol2 is GdtDistanceBetween)
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                string resstr = rm.GetString(errormsg, ci);
                string msg = string.Format(resstr, sym1.Name, tol2.Name);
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

        /// <summary>
        /// Conflicts are decided by comparing the six flags filled by NominalDOFs. Two profiles
        /// conflict when all six flags agree, unless both are line profiles whose resolved zone
        /// vectors point in clearly different directions. A distance-between conflicts when any of
        /// hasnox, hasnoy or hasnoz is false, and other types return true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtProfile prf1, GdtAnnotation tol2, string errormsg)
        {
            // Every flag starts true and is passed by ref, so a flag that NominalDOFs leaves
            // untouched counts as true below.
            bool hasnox = true;
            bool hasnoy = true;
            bool hasnoz = true;
            bool hasnoi = true;
            bool hasnoj = true;
            bool hasnok = true;
            prf1.NominalDOFs(ref hasnox, ref hasnoy, ref hasnoz, ref hasnoi, ref hasnoj, ref hasnok);
            if (tol2 is GdtProfile)
            {
                GdtProfile prf2 = tol2 as GdtProfile;

                // The second profile's flags start true for the same reason, so the two sets are
                // comparable flag by flag.
                bool hasnox2 = true;
                bool hasnoy2 = true;
                bool hasnoz2 = true;
                bool hasnoi2 = true;
                bool hasnoj2 = true;
                bool hasnok2 = true;
                prf2.NominalDOFs(ref hasnox2, ref hasnoy2, ref hasnoz2, ref hasnoi2, ref hasnoj2, ref hasnok2);

                // A single differing flag, such as hasnoz true on one profile and false on the
                // other, lets the pair pass without a message.
                if (hasnox == hasnox2 && hasnoy == hasnoy2 && hasnoz == hasnoz2 && hasnoi == hasnoi2 && hasnoj == hasnoj2 && hasnok == hasnok2)
                {
                    bool send_same_msg = true;
                    if (prf1 is GdtLineProfile && prf2 is GdtLineProfile) // planar/cylindrical zones can be different
                    {
                        GdtLineProfile lprf1 = prf1 as GdtLineProfile;
                        GdtLineProfile lprf2 = prf2 as GdtLineProfile;
                        bool bFailed = false;
                        // Only the I, J and K components of each returned line are used; they
                        // become unit vectors for the orientation test.
                        GeoLine glz1 = lprf1.GetResolvedZoneVector(ref bFailed);
                        GeoLine glz2 = lprf2.GetResolvedZoneVector(ref bFailed);
                        GeoUnitVector uglz1 = new GeoUnitVector(glz1.I, glz1.J, glz1.K);
                        GeoUnitVector uglz2 = new GeoUnitVector(glz2.I, glz2.J, glz2.K);
                        // Unlike the position overloads, an absolute dot exactly equal to cos10
                        // keeps send_same_msg true, so the pair is reported.
                        if (Math.Abs(uglz1.Dot(uglz2)) < cos10) // not the same orientation
                        {
                            send_same_msg = false;
                        }
                    }
                    // Every profile pair with matching flags arrives here as a conflict unless the
                    // line-profile test cleared send_same_msg.
                    if (send_same_msg)
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                        string resstr = rm.GetString(errormsg, ci);
                        string msg = string.Format(resstr, prf1.Name, tol2.Name);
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
            else if (tol2 is GdtDistanceBetween)
            {
                // Only the first three flags matter here. A profile with hasnox, hasnoy and hasnoz
                // all true passes whatever its hasnoi, hasnoj and hasnok values are.
                if (hasnox == false || hasnoy == false || hasnoz == false)
                {
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name);
                    string resstr = rm.GetString(errormsg, ci);
                    string msg = string.Format(resstr, prf1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }

            // Reached for profiles whose flags differ, line profiles with clearly different
            // orientations, a distance-between whose first three flags are all true, and every
            // other annotation type.
            return true;
        }
        #endregion
    }
}
