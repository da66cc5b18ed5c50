/*
 * Checks a tolerance already applied to a verified feature against a second annotation on the same
 * feature and reports when the two control the same thing. Each DuplicateCompare overload handles
 * one kind of first tolerance, and C# picks the overload from the static type of the first
 * tolerance argument. The second annotation is tested by runtime type in a fixed order of
 * branches. On a conflict, the method builds a localized message from the resource manager rm
 * using the key in errormsg, records it in the class-level _messages collection and in the
 * feature's Messages, sets OverConstrained and returns false. If no branch finds a conflict, it
 * returns true.
 */
using System;
using System.Linq;
using System.Text;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Globalization;
using System.Resources;

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Handles a plain distance-between as the first tolerance. The second annotation may be
        /// another distance, a composite distance, a position, a symmetry or profile, a width, a
        /// length or a depth. Each kind has its own conflict test, and the method returns at the
        /// first conflict. Any other annotation type skips every branch and yields true.
        /// </summary>
        private Boolean DuplicateCompare(GdtVerifiedFeature vfeat, GdtDistanceBetween distb1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtDistanceBetween)
            {
                Boolean isDepth = false;
                Boolean isWidth = false;
                Boolean isLength = false;
                // The type test just above ensures this cast succeeds, so distb2 is never null
                // here.
                GdtDistanceBetween distb2 = tol2 as GdtDistanceBetween;
                // Each call overwrites the three flags, so after this condition they describe
                // distb2 (or distb1 if the first call fails), never both. Branches that test a
                // flag must call ControlsSize on distb1 alone.
                if (ControlsSize(vfeat, distb1, ref isDepth, ref isWidth, ref isLength)
                    && ControlsSize(vfeat, distb2, ref isDepth, ref isWidth, ref isLength))
                {
                    // A culture is built from the current UI culture's name so that rm.GetString
                    // returns the text for the errormsg key in that language. String.Format then
                    // fills the two annotation names into its first two placeholders. Every
                    // conflict branch below repeats these three steps.
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, distb2.Name);
                    // The shared _messages collection decides whether the text is new. If a pair's
                    // message was already recorded on any earlier call, it is not added again to
                    // this feature's Messages.
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    // OverConstrained is set even when the message was already recorded, so the
                    // flag does not depend on whether the text was new.
                    vfeat.OverConstrained = true;
                    return false;
                }
                else
                {
                    // Reached when at least one of the pair does not control size. The pair then
                    // conflicts only if their directions lie within ten degrees of each other.
                    GeoUnitVector distb1Dir = DistanceBetweenDirectionVector(distb1);
                    GeoUnitVector distb2Dir = DistanceBetweenDirectionVector(distb2);
                    // Math.Abs makes opposite directions count as parallel. For example,
                    // dimensions along (1,0,0) and (-1,0,0) give a dot product of -1 and an
                    // absolute value of 1, which passes the test. Directions ninety degrees apart
                    // give 0 and do not conflict.
                    if (Math.Abs(distb1Dir.Dot(distb2Dir)) > cos10)
                    {
                        CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String culturemsg = rm.GetString(errormsg, info);
                        String msg = String.Format(culturemsg, distb1.Name, distb2.Name);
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
            else if (tol2 is GdtCompositeDistanceBetween)
            {
                // Against a composite distance, no size check is made. Only the angle between the
                // dimension direction and the composite's direction decides the result.
                GdtCompositeDistanceBetween dbc = tol2 as GdtCompositeDistanceBetween;
                GeoUnitVector distb1Dir = DistanceBetweenDirectionVector(distb1);
                GeoUnitVector composDir = CompositeDistanceBetweenDirectionVector(dbc);
                if (Math.Abs(distb1Dir.Dot(composDir)) > cos10)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtPosition || tol2 is GdtCompositePosition)
            {
                // Planar is only a starting value. Both branches below overwrite it with the zone
                // type of the actual position tolerance.
                GdtPosition.GdtPositionZoneType zt = GdtPosition.GdtPositionZoneType.Planar;
                if (tol2 is GdtPosition)
                {
                    GdtPosition pos = tol2 as GdtPosition;
                    zt = pos.ZoneType;
                }
                else if (tol2 is GdtCompositePosition)
                {
                    GdtCompositePosition gcompos = tol2 as GdtCompositePosition;
                    zt = gcompos.ZoneType;
                }
                // A planar position zone conflicts only if its zone direction is nearly parallel
                // to the dimension. A zone of any other type goes to the else branch and always
                // conflicts, whatever the direction.
                if (zt == GdtPosition.GdtPositionZoneType.Planar)
                {
                    GeoUnitVector distb1Dir = DistanceBetweenDirectionVector(distb1);
                    // The zone vector is taken from the feature together with the tolerance, so
                    // the same position tolerance can give different directions on different
                    // features.
                    GeoUnitVector posVec = GetPlanarZoneVector(vfeat.Feature, tol2);
                    if (Math.Abs(distb1Dir.Dot(posVec)) > cos10)
                    {
                        CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        String culturemsg = rm.GetString(errormsg, info);
                        String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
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
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtSymmetry || tol2 is GdtProfile)
            {
                // Both symmetry and profile are handled through their shared datum-bearing form,
                // so one path serves both.
                GdtWithDatums prof = tol2 as GdtWithDatums;
                // All six flags start true before NominalDOFs fills them through ref. Only the x,
                // y and z flags are tested below, and a false value there is what makes the
                // direction test run for that axis.
                Boolean dofx1 = true;
                Boolean dofy1 = true;
                Boolean dofz1 = true;
                Boolean dofu1 = true;
                Boolean dofv1 = true;
                Boolean dofw1 = true;
                prof.NominalDOFs(ref dofx1, ref dofy1, ref dofz1, ref dofu1, ref dofv1, ref dofw1);
                // When VerifyNominalDatums yields no transform, the whole branch is skipped and
                // the method falls through to return true.
                GeoTransform datxf = prof.VerifyNominalDatums();
                if (datxf != null)
                {
                    GeoUnitVector dbvec = DistanceBetweenDirectionVector(distb1);
                    // This test runs only when at least one of the x, y and z flags was cleared.
                    // If all three stay true, the pair is never reported.
                    if (!dofx1 || !dofy1 || !dofz1)
                    {
                        Boolean proceed = false;
                        if (!dofx1)
                        {
                            GeoUnitVector xdir = new GeoUnitVector(1.0, 0.0, 0.0);
                            // The axis is carried through the inverse of the datum transform, so
                            // that it can be compared with the dimension direction by a dot
                            // product.
                            GeoUnitVector dbxvec = xdir.InverseTransform (datxf);
                            // The threshold here is the looser cos45 rather than cos10. A
                            // dimension lying along the mapped axis gives 1, which passes. One at
                            // sixty degrees gives 0.5, which stays under cos45, about 0.707.
                            if (Math.Abs(dbvec.Dot(dbxvec)) > cos45)
                            {
                                proceed = true;
                            }
                        }
                        if (!dofy1)
                        {
                            GeoUnitVector ydir = new GeoUnitVector(0.0, 1.0, 0.0);
                            GeoUnitVector dbyvec = ydir.InverseTransform(datxf);
                            if (Math.Abs(dbvec.Dot(dbyvec)) > cos45)
                            {
                                proceed = true;
                            }
                        }
                        if (!dofz1)
                        {
                            GeoUnitVector zdir = new GeoUnitVector(0.0, 0.0, 1.0);
                            GeoUnitVector dbzvec = zdir.InverseTransform(datxf);
                            if (Math.Abs(dbvec.Dot(dbzvec)) > cos45)
                            {
                                proceed = true;
                            }
                        }
                        // Any one of the three axis tests is enough to report the conflict. The
                        // flag only gathers them so that the message is built once.
                        if (proceed)
                        {
                            CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            String culturemsg = rm.GetString(errormsg, info);
                            String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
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
            }
            else if (tol2 is GdtWidth)
            {
                // The flags are declared fresh in each size branch, so values from another branch
                // cannot leak in.
                Boolean isDepth = false;
                Boolean isWidth = false;
                Boolean isLength = false;
                // Here the flags come from distb1 only. A width tolerance conflicts with a
                // dimension that controls width.
                if (ControlsSize(vfeat, distb1, ref isDepth, ref isWidth, ref isLength) && isWidth)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtLength)
            {
                Boolean isDepth = false;
                Boolean isWidth = false;
                Boolean isLength = false;
                // A length tolerance conflicts with a dimension that controls length.
                if (ControlsSize(vfeat, distb1, ref isDepth, ref isWidth, ref isLength) && isLength)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtDepth)
            {
                Boolean isDepth = false;
                Boolean isWidth = false;
                Boolean isLength = false;
                // A depth tolerance conflicts with a dimension that controls depth.
                if (ControlsSize(vfeat, distb1, ref isDepth, ref isWidth, ref isLength) && isDepth)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            // This point is reached when the second annotation is of an unlisted type or when none
            // of the branch tests found a conflict.
            return true;
        }
        /// <summary>
        /// Handles a composite distance-between as the first tolerance. Unlike the plain overload,
        /// it makes no size checks at all. A plain or composite second distance conflicts only when
        /// the two directions lie within the cos10 angle. A position, symmetry or composite
        /// position conflicts unconditionally. Every other type, profile included, returns true.
        /// </summary>
        private Boolean DuplicateCompare(GdtVerifiedFeature vfeat, GdtCompositeDistanceBetween distb1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtDistanceBetween)
            {
                GdtDistanceBetween distb2 = tol2 as GdtDistanceBetween;
                // The composite direction comes from its own helper, while the second distance
                // uses the plain helper, so each tolerance's direction is derived in the way that
                // suits its type.
                GeoUnitVector distb1Dir = CompositeDistanceBetweenDirectionVector(distb1);
                GeoUnitVector distb2Dir = DistanceBetweenDirectionVector(distb2);
                if (Math.Abs(distb1Dir.Dot(distb2Dir)) > cos10)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtCompositeDistanceBetween)
            {
                GdtCompositeDistanceBetween distb2 = tol2 as GdtCompositeDistanceBetween;
                GeoUnitVector distb1Dir = CompositeDistanceBetweenDirectionVector(distb1);
                GeoUnitVector distb2Dir = CompositeDistanceBetweenDirectionVector(distb2);
                if (Math.Abs(distb1Dir.Dot(distb2Dir)) > cos10)
                {
                    CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    String culturemsg = rm.GetString(errormsg, info);
                    String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
                    if (!_messages.Contains(msg))
                    {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            else if (tol2 is GdtPosition || tol2 is GdtSymmetry || tol2 is GdtCompositePosition)
            {
                CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                String culturemsg = rm.GetString(errormsg, info);
                String msg = String.Format(culturemsg, distb1.Name, tol2.Name);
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
        /// Any second angle-between on the same feature counts as a duplicate. No geometry is
        /// examined, so the two angles' directions or values play no part.
        /// </summary>
        private Boolean DuplicateCompare(GdtVerifiedFeature vfeat, GdtAngleBetween angb1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtAngleBetween)
            {
                CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                String culturemsg = rm.GetString(errormsg, info);
                String msg = String.Format(culturemsg, angb1.Name, tol2.Name);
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
        /// Same rule as for plain angles, but it matches only the circular form. A plain
        /// angle-between as the second annotation therefore returns true here.
        /// </summary>
        private Boolean DuplicateCompare(GdtVerifiedFeature vfeat, GdtAngleBetweenCircular angb1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtAngleBetweenCircular)
            {
                CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                String culturemsg = rm.GetString(errormsg, info);
                String msg = String.Format(culturemsg, angb1.Name, tol2.Name);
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
        /// Any second GdtCorTol on the feature is reported, with no geometric comparison.
        /// Annotations of any other type are not treated as duplicates of it.
        /// </summary>
        private Boolean DuplicateCompare(GdtVerifiedFeature vfeat, GdtCorTol cor1, GdtAnnotation tol2, String errormsg)
        {
            if (tol2 is GdtCorTol)
            {
                CultureInfo info = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                String culturemsg = rm.GetString(errormsg, info);
                String msg = String.Format(culturemsg, cor1.Name, tol2.Name);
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
