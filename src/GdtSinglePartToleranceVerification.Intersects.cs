/*
 * Propagates position and rotation control flags (Z, Rx, Ry, X, Y) between derived GD&T features
 * and the source features they are built from, finding each source's verified wrapper in
 * _sortedFeatures. Each handler (best-fit plane, intersect point, plane, circle and line) checks
 * the types of its sources, looks up their verified entries and, when both are found, runs a
 * parent-to-subs step and then a subs-to-parent step. The intersect-line step also reports
 * duplicated location controls to the shared _messages list and to the affected feature's
 * Messages, and sets OverConstrained. Every step changes the verified features in place, so its
 * result depends on flags set earlier in processing. PlaneZControls gathers a plane's Z controls
 * together with those of best-fit planes and compound widths or wedges applied to it.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Xml.Schema;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>
    /// This class is used to verify a GD&T Setup against a set of an single part's features. 
    /// Please not that this class does not verify the tolerance results, but only determines
    /// if a setup is well-contrained, overconstrained, or underconstrained
    /// </summary>
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Handles the control constraints from features controlled by a Best Fit Plane
        /// </summary>
        /// <param name="vfeat">The feature.</param>
        private void BestfitPlane(GdtVerifiedFeature vfeat)
        {
            // Precondition: vfeat.Feature must be a GdtBestfitPlane, because the result of the
            // as-cast is dereferenced at once on the next line.
            GdtBestfitPlane bfp = vfeat.Feature as GdtBestfitPlane;
            GdtAppliedFeatureCollection subfeatures = bfp.GetSubFeatures();
            for (int i = 0; i < subfeatures.Count; i++)
            {
                GdtAppliedFeature af = subfeatures[i];
                // A sub-feature that has no verified entry gives an index of -1 and is skipped.
                int index = _sortedFeatures.IndexOf(af.Feature);
                if (index >= 0)
                {
                    // Only plane sub-features inherit flags from the best-fit plane; sub-features
                    // of any other type are left as they are.
                    if (af.Feature is GdtPlane)
                    {
                        GdtVerifiedFeature vplane = _sortedFeatures[index];
                        // Each of these three lines works as a logical OR and can only turn a flag
                        // on. Example: a plane with ZControlled false under a best-fit plane with
                        // ZControlled true becomes true, while a plane already at true stays true
                        // even if the best-fit plane is false.
                        vplane.ZControlled = (vplane.ZControlled) ? vplane.ZControlled : vfeat.ZControlled;
                        vplane.RxControlled = (vplane.RxControlled) ? vplane.RxControlled : vfeat.RxControlled;
                        vplane.RyControlled = (vplane.RyControlled) ? vplane.RyControlled : vfeat.RyControlled;
                    }                   
                }
            }
        }
        /// <summary>
        /// Handles the control constraints from features controlled by an Intersect Point
        /// </summary>
        /// <param name="vfeat">The feature.</param>
        private void IntersectPoint(GdtVerifiedFeature vfeat)
        {
            // Precondition: vfeat.Feature must be a GdtIntersectPoint, since ip is used without a
            // null check.
            GdtIntersectPoint ip = vfeat.Feature as GdtIntersectPoint;
            GdtAppliedFeature feat1 = ip.GetFeature1();
            GdtAppliedFeature feat2 = ip.GetFeature2();
            if (feat1 != null)
            {
                // Both sources must be a cone, a cylinder or a plane before any flags are passed
                // on.
                if ((feat1.Feature is GdtCone || feat1.Feature is GdtCylinder || feat1.Feature is GdtPlane))
                {
                    if (feat2 != null)
                    {
                        if ((feat2.Feature is GdtCone || feat2.Feature is GdtCylinder || feat2.Feature is GdtPlane))
                        {
                            // The six type checks below sort the two sources into slots by type.
                            // When both sources have the same type, the second one overwrites the
                            // first, so a plane-plane pair leaves cone and cyl null and is dropped
                            // at the next checks.
                            GdtCone cone = null;
                            GdtCylinder cyl = null;
                            GdtPlane pln = null;
                            if (feat1.Feature is GdtCone) cone = feat1.Feature as GdtCone;
                            if (feat2.Feature is GdtCone) cone = feat2.Feature as GdtCone;
                            if (feat1.Feature is GdtCylinder) cyl = feat1.Feature as GdtCylinder;
                            if (feat2.Feature is GdtCylinder) cyl = feat2.Feature as GdtCylinder;
                            if (feat1.Feature is GdtPlane) pln = feat1.Feature as GdtPlane;
                            if (feat2.Feature is GdtPlane) pln = feat2.Feature as GdtPlane;
                            // Only a plane paired with a cone or with a cylinder goes on;
                            // plane-plane and cone-cylinder pairs propagate nothing here.
                            if (pln != null)
                            {
                                if ((cone != null || cyl != null))
                                {
                                    int idx1 = _sortedFeatures.IndexOf(pln);
                                    // One of the two sources is the plane, so at this point
                                    // exactly one of cone and cyl is set and the ternary picks
                                    // that one.
                                    int idx2 = (cone != null) ? _sortedFeatures.IndexOf(cone) : _sortedFeatures.IndexOf(cyl);
                                    if (idx1 >= 0 && idx2 >= 0)
                                    {
                                        GdtVerifiedFeature vpln = _sortedFeatures[idx1];
                                        GdtVerifiedFeature vconeOrCyl = _sortedFeatures[idx2];
                                        // Parent-to-subs runs first, so flags pushed down from the
                                        // intersect point are already on the sub-features when
                                        // they report back up.
                                        IntersectPointParent2Subs(vfeat, vpln, vconeOrCyl);
                                        IntersectPointSubs2Parent(vfeat, vpln, vconeOrCyl);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles the control constraints from features controlled by an Intersect Plane
        /// </summary>
        /// <param name="vfeat">The feature.</param>
        private void IntersectPlane(GdtVerifiedFeature vfeat)
        {
            // Precondition: vfeat.Feature must be a GdtIntersectPlane.
            GdtIntersectPlane ipl = vfeat.Feature as GdtIntersectPlane;
            GdtAppliedFeature feat1 = ipl.GetFeature1();
            GdtAppliedFeature feat2 = ipl.GetFeature2();
            // Both sources must be a cone or a cylinder; a null source or a plane stops the
            // handler here.
            if (feat1 != null && (feat1.Feature is GdtCone || feat1.Feature is GdtCylinder)
                && feat2 != null && (feat2.Feature is GdtCone || feat2.Feature is GdtCylinder))
            {
                GdtCone cone = null;
                GdtCylinder cyl = null;
                if (feat1.Feature is GdtCone) cone = feat1.Feature as GdtCone;
                if (feat2.Feature is GdtCone) cone = feat2.Feature as GdtCone;
                if (feat1.Feature is GdtCylinder) cyl = feat1.Feature as GdtCylinder;
                if (feat2.Feature is GdtCylinder) cyl = feat2.Feature as GdtCylinder;
                // Only a mixed pair passes this check. Two cones or two cylinders fill one slot
                // twice and leave the other slot null.
                if (cone != null && cyl != null)
                {
                    int idx1 = _sortedFeatures.IndexOf(cone);
                    int idx2 = _sortedFeatures.IndexOf(cyl);
                    if (idx1 >= 0 && idx2 >= 0)
                    {
                        GdtVerifiedFeature vcone = _sortedFeatures[idx1];
                        GdtVerifiedFeature vcyl = _sortedFeatures[idx2];
                        // The push down to the cone runs before the pull back from it, matching
                        // the order used by the other handlers.
                        IntersectPlaneParent2Subs(vfeat, vcone, vcyl);
                        IntersectPlaneSubs2Parent(vfeat, vcone, vcyl);
                    }
                }
            }
        }
        /// <summary>
        /// Check the plane propagation to the cone or cylinder constraints
        /// If the plane Z constrained, then the cone or cylinder constraints are analyzed.
        /// </summary>
        /// <param name="intersect">The intersect vertical plane.</param>
        /// <param name="cone">The cone.</param>
        /// <param name="cyl">The cyl.</param>
        private void IntersectPlaneParent2Subs(GdtVerifiedFeature intersect, GdtVerifiedFeature cone, GdtVerifiedFeature cyl)
        {
            // The intersect plane's Z control is pushed down to the cone. The flag is only ever
            // set here, never cleared.
            if (intersect.ZControlled) // Intersect plane constrained vertically
            {
                cone.ZControlled = true;
            }
        }
        /// <summary>
        /// Check the cone or cylinder propagation to the intersect vertical plane constraints
        /// If the cone is vertically constrained, then the vertical plane is vertically constrained
        /// </summary>
        /// <param name="intersect">The intersect vertical plane.</param>
        /// <param name="cone">The cone.</param>
        /// <param name="cyl">The cyl.</param>
        private void IntersectPlaneSubs2Parent(GdtVerifiedFeature intersect, GdtVerifiedFeature cone, GdtVerifiedFeature cyl)
        {
            // A cone that is Z controlled makes the intersect plane Z controlled; like the step
            // above, this only sets the flag.
            if (cone.ZControlled)
            {
                intersect.ZControlled = true;
            }
        }

        /// <summary>
        /// Handles the control constraints from features controlled by an Intersect Circle
        /// </summary>
        /// <param name="vfeat">The feature.</param>
        private void IntersectCircle(GdtVerifiedFeature vfeat)
        {
            // Precondition: vfeat.Feature must be a GdtIntersectCircle. The plane comes back as a
            // bare GdtFeature, while the intersected feature comes wrapped in a GdtAppliedFeature.
            GdtIntersectCircle ic = vfeat.Feature as GdtIntersectCircle;
            GdtFeature pln = ic.GetPlaneFeature();
            GdtAppliedFeature appliedcone = ic.GetIntersectFeature();
            // Only a plane cut with a cone qualifies; any other combination leaves all flags
            // unchanged.
            if (pln != null && pln is GdtPlane && appliedcone != null && appliedcone.Feature is GdtCone)
            {
                GdtPlane pln2 = pln as GdtPlane;
                GdtCone cone = appliedcone.Feature as GdtCone;
                int idx1 = _sortedFeatures.IndexOf(pln2);
                int idx2 = _sortedFeatures.IndexOf(cone);
                if (idx1 >= 0 && idx2 >= 0)
                {
                    GdtVerifiedFeature vpln = _sortedFeatures[idx1];
                    GdtVerifiedFeature vcone = _sortedFeatures[idx2];
                    // Parent-to-subs runs first, then subs-to-parent, as in the other intersect
                    // handlers.
                    IntersectCircleParent2Subs(vfeat, vpln, vcone);
                    IntersectCircleSubs2Parent(vfeat, vpln, vcone);
                }
            }
        }

        /// <summary>
        /// Handles the control constraints from features controlled by an Intersect Line
        /// </summary>
        /// <param name="vfeat">The feature.</param>
        private void IntersectLine(GdtVerifiedFeature vfeat)
        {
            // Precondition: vfeat.Feature must be a GdtIntersectLine.
            GdtIntersectLine il = vfeat.Feature as GdtIntersectLine;
            GdtAppliedFeature pln1 = il.GetPlaneFeature1();
            GdtAppliedFeature pln2 = il.GetPlaneFeature2();
            // Both sources of the line must be planes, and both must have verified entries
            // (checked just below).
            if (pln1 != null && pln1.Feature is GdtPlane && pln2 != null && pln2.Feature is GdtPlane)
            {
                GdtPlane plane1 = pln1.Feature as GdtPlane;
                GdtPlane plane2 = pln2.Feature as GdtPlane;
                int idx1 = _sortedFeatures.IndexOf(plane1);
                int idx2 = _sortedFeatures.IndexOf(plane2);
                if (idx1 >= 0 && idx2 >= 0)
                {
                    GdtVerifiedFeature vpln1 = _sortedFeatures[idx1];
                    GdtVerifiedFeature vpln2 = _sortedFeatures[idx2];
                    // Parent-to-subs runs first, so the plane flags it sets are already in place
                    // when the planes' controls are checked back against the line.
                    IntersectLineParent2Subs(vfeat, vpln1, vpln2);
                    IntersectLineSubs2Parent(vfeat, vpln1, vpln2);
                }
            }
        }
        /// <summary>
        /// Handles the parent to subs propagation to the control constraints from the planes from the intersect line
        /// </summary>
        /// <param name="intersect">The intersect line verified feature.</param>
        /// <param name="pln1">The first plane verified feature.</param>
        /// <param name="pln2">The second plane verified feature.</param>
        private void IntersectLineParent2Subs(GdtVerifiedFeature intersect, GdtVerifiedFeature pln1, GdtVerifiedFeature pln2)
        {
            // The planes' nominal normals serve two purposes: they are compared with
            // distance-between directions to spot duplicated location controls, and they are used
            // in the perpendicularity test at the end of the method.
            GdtPlane plane1 = pln1.Feature as GdtPlane;
            GdtPlane plane2 = pln2.Feature as GdtPlane;
            GeoPlane nomplane1 = plane1.GetNomPlane();
            GeoPlane nomplane2 = plane2.GetNomPlane();
            GeoUnitVector norm1 = new GeoUnitVector(nomplane1.I, nomplane1.J, nomplane1.K);
            GeoUnitVector norm2 = new GeoUnitVector(nomplane2.I, nomplane2.J, nomplane2.K);
            // For each distance-between X control on the line, the code checks whether its
            // direction is close to either plane's normal. The absolute dot product must exceed
            // cos10, so opposite directions count as well. If that plane already has a
            // non-tangency Z control or an origin constraint, the line's control repeats the
            // plane's location control.
            if (intersect.XControlled)
            {
                for (int i = 0; i < intersect.XControls.Count; i++)
                {
                    if (intersect.XControls[i] is GdtDistanceBetween)
                    {
                        // This is the measuring direction of the distance-between control. A
                        // control with any other type adds no direction check here.
                        GeoUnitVector distDir = DistanceBetweenDirectionVector(intersect.XControls[i] as GdtDistanceBetween);
                        // These ifs have no braces, so each one governs only the statement that
                        // follows it, and the block runs only when all three conditions hold.
                        if (pln1.ZControlled) // We only want to check the Z constraints
                            if (pln1.ZControls.Count > 0 || pln1.ZOriginConstraint) // If there are Z constraints for the plane
                                if (Math.Abs(distDir.Dot(norm1)) > cos10)
                                {
                                    string name = "";
                                    // An origin constraint on its own already counts as
                                    // constrained. If every Z control is a tangency, the loop
                                    // finds nothing and name stays empty in the message.
                                    bool constrained = pln1.ZOriginConstraint;                                    
                                    // Tangency controls are skipped, and the first non-tangency Z
                                    // control supplies the name. Finding one always marks the
                                    // plane as constrained.
                                    for (int k = 0; k < pln1.ZControls.Count; k++)
                                    {
                                        if (pln1.ZControls[k] is GdtTangency)
                                            continue;
                                        else
                                        {
                                            constrained = true;
                                            name = pln1.ZControls[k].Name;
                                            break;
                                        }
                                    }
                                    if (constrained)
                                    {
                                        // The message comes from the DUPLICATE_CONTROL_LOCATION
                                        // resource in the current UI culture. Argument {0} is the
                                        // line's control name and {1} is the plane's control name.
                                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                        string format = rm.GetString("DUPLICATE_CONTROL_LOCATION", ci);
                                        string message = string.Format(format, intersect.XControls[i].Name, name);
                                        // An identical message is stored only once in _messages
                                        // and in the plane's Messages, but OverConstrained is set
                                        // every time this branch is reached.
                                        if (!_messages.Contains(message))
                                        {
                                            _messages.Add(message);
                                            pln1.Messages.Add(message);
                                        }
                                        pln1.OverConstrained = true;
                                    }                                    
                                }
                        // This check mirrors the one above for the second plane, using its own
                        // normal and Z controls.
                        if (pln2.ZControlled)
                            if (pln2.ZControls.Count > 0 || pln2.ZOriginConstraint)
                                if (Math.Abs(distDir.Dot(norm2)) > cos10)
                                {
                                    string name = "";
                                    bool constrained = pln2.ZOriginConstraint;
                                    for (int k = 0; k < pln2.ZControls.Count; k++)
                                    {
                                        if (pln2.ZControls[k] is GdtTangency)
                                            continue;
                                        else
                                        {
                                            constrained = true;
                                            name = pln2.ZControls[k].Name;
                                            break;
                                        }
                                    }
                                    if (constrained)
                                    {
                                        CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                        string format = rm.GetString("DUPLICATE_CONTROL_LOCATION", ci);
                                        string message = string.Format(format, intersect.XControls[i].Name, name);
                                        if (!_messages.Contains(message))
                                        {
                                            _messages.Add(message);
                                            pln2.Messages.Add(message);
                                        }
                                        pln2.OverConstrained = true;
                                    }
                                }
                    }
                }
            }
            // Y controls get the same duplicate check as X controls. Here, though, the plane needs
            // at least one entry in ZControls, so an origin constraint with no Z controls does not
            // enter this branch, while it does in the X branch.
            if (intersect.YControlled)
            {
                for (int i = 0; i < intersect.YControls.Count; i++)
                {
                    if (intersect.YControls[i] is GdtDistanceBetween)
                    {
                        GeoUnitVector distDir = DistanceBetweenDirectionVector(intersect.YControls[i] as GdtDistanceBetween);
                        // This single condition takes the place of the two nested ifs used in the
                        // X branch.
                        if (pln1.ZControlled && pln1.ZControls.Count > 0)
                            if (Math.Abs(distDir.Dot(norm1)) > cos10)
                            {
                                string name = "";
                                bool constrained = pln1.ZOriginConstraint;
                                for (int k = 0; k < pln1.ZControls.Count; k++)
                                {
                                    if (pln1.ZControls[k] is GdtTangency)
                                        continue;
                                    else
                                    {
                                        constrained = true;
                                        name = pln1.ZControls[k].Name;
                                        break;
                                    }
                                }
                                if (constrained)
                                {
                                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                    string format = rm.GetString("DUPLICATE_CONTROL_LOCATION", ci);
                                    // The message names the line's Y control, while the plane side
                                    // uses its first non-tangency Z control.
                                    string message = string.Format(format, intersect.YControls[i].Name, name);
                                    if (!_messages.Contains(message))
                                    {
                                        _messages.Add(message);
                                        pln1.Messages.Add(message);
                                    }
                                    pln1.OverConstrained = true;
                                }                                
                            }
                        // This check mirrors the one above for the second plane.
                        if (pln2.ZControlled && pln2.ZControls.Count > 0)
                            if (Math.Abs(distDir.Dot(norm2)) > cos10)
                            {
                                string name = "";
                                bool constrained = pln2.ZOriginConstraint;
                                for (int k = 0; k < pln2.ZControls.Count; k++)
                                {
                                    if (pln2.ZControls[k] is GdtTangency)
                                        continue;
                                    else
                                    {
                                        constrained = true;
                                        name = pln2.ZControls[k].Name;
                                        break;
                                    }
                                }
                                if (constrained)
                                {
                                    CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                    string format = rm.GetString("DUPLICATE_CONTROL_LOCATION", ci);
                                    string message = string.Format(format, intersect.YControls[i].Name, name);
                                    if (!_messages.Contains(message))
                                    {
                                        _messages.Add(message);
                                        pln2.Messages.Add(message);
                                    }
                                    pln2.OverConstrained = true;
                                }                                
                            }
                    }
                }
            }
            // When the line is fixed in both X and Y, both planes become Z controlled. A plane
            // with any Rx or Ry control becomes both Rx and Ry controlled.
            if (intersect.XControlled && intersect.YControlled) // +V
            { // horizontal intersection with two horizontal planes -> Z controlled for both
                pln1.ZControlled = true;
                pln2.ZControlled = true;
                if (pln1.RxControls.Count > 0 || pln1.RyControls.Count > 0)
                    pln1.RxControlled = pln1.RyControlled = true;
                if (pln2.RxControls.Count > 0 || pln2.RyControls.Count > 0)
                    pln2.RxControlled = pln2.RyControlled = true;
                // Look for the other intercept line that are not coaxial with the original intersect line and if it is movable into a position by being XY constrained, then the orientation and Z are good.
                //    Check the other plane, see if it has Rx, Ry controls, go to sub-plane and see if XY constrained
                // Also when the intersect line has XY constraints on it
                GdtObjectCollection planeAF = pln1.Feature.GetAppliedFeatures();
                for (int j = 0; j < planeAF.Count; j++)
                {
                    // The line being processed is excluded by comparing each entry with
                    // intersect.Feature.
                    if (planeAF[j] is GdtIntersectLine && !planeAF[j].Equals(intersect.Feature)) // check the other possible intersect features that have been applied to plane
                    {
                        // Coaxial lines are skipped because they lie on the same axis as this line
                        // and add no new location.
                        if (IsCoaxial(intersect.Feature as GdtIntersectLine, planeAF[j] as GdtIntersectLine)) // prune the intersect lines that are coaxial
                            continue;
                        else
                        {
                            // Applied features with no verified entry give -1 and are ignored.
                            int index = _sortedFeatures.IndexOf(planeAF[j] as GdtFeature);
                            if (index >= 0)
                            {
                                GdtVerifiedFeature otherline = _sortedFeatures[index];
                                if (otherline != null)
                                {
                                    GdtVerifiedFeature otherplane = null;
                                    GdtIntersectLine otherIntersect = otherline.Feature as GdtIntersectLine;
                                    GdtAppliedFeature otherLinePlane = otherIntersect.GetPlaneFeature1();
                                    // The other line's partner plane is whichever of its two
                                    // planes is not the first plane. If neither equals the first
                                    // plane, the second source wins because it is assigned last.
                                    // Here _sortedFeatures is indexed by the feature itself rather
                                    // than by position.
                                    if (otherLinePlane != null && otherLinePlane.Feature != null && otherLinePlane.Feature is GdtPlane && (!otherLinePlane.Feature.Equals(pln1.Feature))) otherplane = _sortedFeatures[otherLinePlane.Feature];
                                    otherLinePlane = otherIntersect.GetPlaneFeature2();
                                    if (otherLinePlane != null && otherLinePlane.Feature != null && otherLinePlane.Feature is GdtPlane && (!otherLinePlane.Feature.Equals(pln1.Feature))) otherplane = _sortedFeatures[otherLinePlane.Feature];
                                    // The && operator binds tighter than ||, so this reads: (other
                                    // line has X and Y controls) or (other line has an X or Y
                                    // control, and otherplane has Z controls, and this line has an
                                    // X or Y control). Example: the other line has only an X
                                    // control, its plane has one Z control and this line has a Y
                                    // control, so the condition is true.
                                    if ((otherline.XControls.Count > 0 && otherline.YControls.Count > 0) || (otherline.XControls.Count > 0 || otherline.YControls.Count > 0) && (otherplane != null && otherplane.ZControls.Count > 0) && (intersect.XControls.Count > 0 || intersect.YControls.Count > 0))
                                    {   // intersect line has an XY constraint
                                        pln1.ZControlled = true;
                                        // The first plane needs both Rx and Ry flags and controls.
                                        // Then, if the other line is fully XY controlled, an
                                        // angle-between on either rotation means the plane's
                                        // orientation is constrained twice.
                                        if (pln1.RxControlled && pln1.RxControls.Count > 0 && pln1.RyControlled && pln1.RyControls.Count > 0)
                                        {
                                            if (otherline.XControls.Count > 0 && otherline.YControls.Count > 0)
                                            {
                                                bool alreadyrot = false;
                                                // The Ry scan runs only if the Rx scan found no
                                                // angle-between control, because both loops test
                                                // alreadyrot.
                                                for (int z = 0; !alreadyrot && z < pln1.RxControls.Count; z++)
                                                {
                                                    if (pln1.RxControls[z] is GdtAngleBetween || pln1.RxControls[z] is GdtAngleBetweenCircular)
                                                    {
                                                        alreadyrot = true;
                                                        break;
                                                    }
                                                }
                                                for (int z = 0; !alreadyrot && z < pln1.RyControls.Count; z++)
                                                {
                                                    if (pln1.RyControls[z] is GdtAngleBetween || pln1.RyControls[z] is GdtAngleBetweenCircular)
                                                    {
                                                        alreadyrot = true;
                                                        break;
                                                    }
                                                }
                                                if (alreadyrot)
                                                {  // Angle between was used and the orientation constraint was already used.
                                                    pln1.OverConstrained = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Intersect line has XY constraints on it, then the rx, ry can't be used to constrain XY but only to Z.
                                            pln1.RxControlled = true;
                                            pln1.RyControlled = true;
                                        }
                                    }

                                    else if (otherline.XControlled && otherline.XControls.Count > 0)
                                    {
                                        // Reached only when the test at 382 failed. A fully
                                        // oriented first plane plus an X control on the other line
                                        // fixes that line's Y as well.
                                        if (pln1.RxControlled && pln1.RxControls.Count > 0 && pln1.RyControlled && pln1.RyControls.Count > 0)
                                            otherline.YControlled = true;
                                    }
                                    else if (otherline.YControlled && otherline.YControls.Count > 0)
                                    {
                                        // Mirror of the case above: a Y control on the other line
                                        // plus a fully oriented plane fixes its X.
                                        if (pln1.RxControlled && pln1.RxControls.Count > 0 && pln1.RyControlled && pln1.RyControls.Count > 0)
                                            otherline.XControlled = true;
                                    }
                                }
                            }
                        }
                    }

                    // This check sits inside the loop over the first plane's applied features but
                    // outside the intersect-line test. It therefore runs once for each applied
                    // feature of any type, and never when the plane has no applied features. The
                    // message de-duplication keeps the report to a single entry.
                    if (intersect.XControls.Count > 0 || intersect.YControls.Count > 0) // one of them must be constrained
                    {
                        // Both planes must carry Z controls; only non-tangency ones count below.
                        if (pln1.ZControls.Count > 0 && pln2.ZControls.Count > 0) // for interactive application, the intersect line must have at least one of these non-tangent constraints
                        {
                            bool zpln1ctl = false;
                            bool zpln2ctl = false;
                            bool xyctl = false;
                            string namepln1 = "";
                            string lineControlName = "";
                            // Only the first plane's first non-tangency Z control is named in the
                            // message. For the second plane, the code records only whether such a
                            // control exists.
                            for (int i = 0; i < pln1.ZControls.Count; i++)
                            {
                                if (pln1.ZControls[i] is GdtTangency)
                                    continue;
                                else
                                {
                                    zpln1ctl = true;
                                    namepln1 = pln1.ZControls[i].Name;
                                    break;
                                }
                            }
                            for (int i = 0; i < pln2.ZControls.Count; i++)
                            {
                                if (pln2.ZControls[i] is GdtTangency)
                                    continue;
                                else
                                {
                                    zpln2ctl = true;
                                    break;
                                }
                            }
                            // X controls are searched before Y controls, and the Y loop runs only
                            // if no non-tangency X control was found, so lineControlName comes
                            // from X when possible.
                            for (int i = 0; i < intersect.XControls.Count; i++)
                            {
                                if (intersect.XControls[i] is GdtTangency)
                                    continue;
                                else
                                {
                                    xyctl = true;
                                    lineControlName = intersect.XControls[i].Name;
                                    break;
                                }
                            }
                            for (int i = 0; !xyctl && i < intersect.YControls.Count; i++)
                            {
                                if (intersect.YControls[i] is GdtTangency)
                                    continue;
                                else
                                {
                                    xyctl = true;
                                    lineControlName = intersect.YControls[i].Name;
                                    break;
                                }
                            }
                            // The line counts as over-constrained when it has its own non-tangency
                            // X or Y control and both planes also have non-tangency Z controls.
                            if (xyctl && zpln1ctl && zpln2ctl)
                            {
                                CultureInfo ci = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                string format = rm.GetString("DUPLICATE_CONTROL_LOCATION", ci);
                                string message = string.Format(format, lineControlName, namepln1);
                                if (!_messages.Contains(message))
                                {
                                    _messages.Add(message);
                                    intersect.Messages.Add(message);
                                }
                                intersect.OverConstrained = true;
                            }
                        }
                    }
                }
                // Repeats the scan for the second plane with different tests. The outer test uses
                // the other line's XControlled and YControlled flags, and the orientation-reuse
                // check runs only when the second plane is fully Rx and Ry controlled.
                GdtObjectCollection pln2AF = pln2.Feature.GetAppliedFeatures();
                for (int j = 0; j < pln2AF.Count; j++)
                {
                    // One combined condition skips non-lines, the line itself and coaxial lines.
                    if (pln2AF[j] is GdtIntersectLine && !pln2AF[j].Equals(intersect.Feature) && !IsCoaxial(intersect.Feature as GdtIntersectLine, pln2AF[j] as GdtIntersectLine)) // check the other possible intersect features that have been applied to plane
                    {
                        int index = _sortedFeatures.IndexOf(pln2AF[j] as GdtFeature);
                        if (index >= 0)
                        {
                            GdtVerifiedFeature otherline = _sortedFeatures[index];
                            if (otherline != null)
                            {
                                // An other line that is fully XY controlled pins the second plane
                                // in Z.
                                if (otherline.XControlled && otherline.YControlled)
                                {  // intersect line has an XY constraint
                                    pln2.ZControlled = true;
                                    if (pln2.RxControlled && pln2.RxControls.Count > 0 && pln2.RyControlled && pln2.RyControls.Count > 0)
                                    {
                                        GdtVerifiedFeature otherplane = null;
                                        GdtIntersectLine otherIntersect = otherline.Feature as GdtIntersectLine;
                                        GdtAppliedFeature otherLinePlane = otherIntersect.GetPlaneFeature1();
                                        // The partner plane is chosen as in the first-plane scan,
                                        // excluding the second plane instead.
                                        if (otherLinePlane != null && otherLinePlane.Feature != null && otherLinePlane.Feature is GdtPlane && (!otherLinePlane.Feature.Equals(pln2.Feature))) otherplane = _sortedFeatures[otherLinePlane.Feature];
                                        otherLinePlane = otherIntersect.GetPlaneFeature2();
                                        if (otherLinePlane != null && otherLinePlane.Feature != null && otherLinePlane.Feature is GdtPlane && (!otherLinePlane.Feature.Equals(pln2.Feature))) otherplane = _sortedFeatures[otherLinePlane.Feature];

                                        // Uses the same precedence grouping as the test for the
                                        // first plane. It decides whether an angle-between on the
                                        // second plane's rotations marks it as over-constrained.
                                        if ((otherline.XControls.Count > 0 && otherline.YControls.Count > 0) || (otherline.XControls.Count > 0 || otherline.YControls.Count > 0) && otherplane != null && otherplane.ZControls.Count > 0 && (intersect.XControls.Count > 0 || intersect.YControls.Count > 0))
                                        {   // intersect line has an XY constraint
                                            bool alreadyrot = false;
                                            for (int z = 0; !alreadyrot && z < pln2.RxControls.Count; z++)
                                            {
                                                if (pln2.RxControls[z] is GdtAngleBetween || pln2.RxControls[z] is GdtAngleBetweenCircular)
                                                {
                                                    alreadyrot = true;
                                                    break;
                                                }
                                            }
                                            for (int z = 0; !alreadyrot && z < pln2.RyControls.Count; z++)
                                            {
                                                if (pln2.RyControls[z] is GdtAngleBetween || pln2.RyControls[z] is GdtAngleBetweenCircular)
                                                {
                                                    alreadyrot = true;
                                                    break;
                                                }
                                            }
                                            if (alreadyrot)
                                            {  // Angle between was used and the orientation constraint was already used.
                                                pln2.OverConstrained = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This branch belongs to the orientation test at 516. When
                                        // the second plane lacks full Rx and Ry controls, it is
                                        // still marked rotation controlled because the other line
                                        // is fully XY controlled.
                                        pln2.RxControlled = true;
                                        pln2.RyControlled = true;
                                    }
                                }
                                else
                                {
                                    // Unlike the first-plane scan, an X or Y origin constraint on
                                    // the other line also counts here, not only explicit controls.
                                    if (otherline.XControlled && (otherline.XOriginConstraint || otherline.XControls.Count > 0))
                                    {
                                        if (pln2.RxControlled && pln2.RxControls.Count > 0 && pln2.RyControlled && pln2.RyControls.Count > 0)
                                            otherline.YControlled = true;
                                    }
                                    else if (otherline.YControlled)
                                    {
                                        // Mirror of the X case: a Y-located other line gains X
                                        // control once the second plane is fully oriented.
                                        if (otherline.YOriginConstraint || otherline.YControls.Count > 0)
                                        {
                                            if (pln2.RxControlled && pln2.RxControls.Count > 0 && pln2.RyControlled && pln2.RyControls.Count > 0)
                                                otherline.XControlled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This test runs whether or not the line has X or Y controls. When the absolute dot
            // product of the normals is below this tiny tolerance, the planes are treated as
            // perpendicular and all four rotation flags are set.
            if (Math.Abs(norm1.Dot(norm2)) < 1.7453292519934434e-06)
            {  // Perpendicular horizontal planes, intersect line is XYZ Rot constrained
                pln1.RxControlled = true;
                pln1.RyControlled = true;
                pln2.RxControlled = true;
                pln2.RyControlled = true;
            }
        }

        /// <summary>
        /// Determines if the intersect lines are coaxial
        /// </summary>
        /// <param name="i1">The i1.</param>
        /// <param name="i2">The i2.</param>
        /// <returns></returns>
        private bool IsCoaxial(GdtIntersectLine i1, GdtIntersectLine i2)
        {
            // Two lines are coaxial when their directions are parallel, in either sense because of
            // the absolute dot product above 0.999999, and a point of the second line lies within
            // 1e-6 of the first line. Example: two lines along Z, with the second passing through
            // (0,0,5), are coaxial; moved to (0,0.001,0), they are not.
            bool isCoaxial = false;
            GeoLine line1 = i1.GetNomLine();
            GeoLine line2 = i2.GetNomLine();
            // If either nominal line is invalid, the result is false, so such lines are never
            // pruned as coaxial by the caller.
            if (line1.IsValid && line2.IsValid)
            {
                GeoVector unit1 = new GeoVector(line1.I, line1.J, line1.K);
                GeoVector unit2 = new GeoVector(line2.I, line2.J, line2.K);
                if (Math.Abs(unit1.Dot(unit2)) > 0.999999)
                {
                    if (line1.Distance(new GeoPoint(line2.X, line2.Y, line2.Z)) < (1.0e-6))
                    {
                        isCoaxial = true;
                    }
                }
            }
            return isCoaxial;
        }

        /// <summary>
        /// This method looks at the Z axis controls of the plane and all its applied features and adds the Z controls.
        /// </summary>
        /// <param name="pln">The plane</param>
        /// <param name="origConstraint">if set to <c>true</c> returns true implies original constraint.</param>
        /// <returns>The Z Controls</returns>
        private GdtAnnotationCollection PlaneZControls(GdtVerifiedFeature pln, ref bool origConstraint)
        {
            // origConstraint starts from the plane's own origin constraint and is only ever
            // switched on below, never off.
            origConstraint = pln.ZOriginConstraint;
            GdtAnnotationCollection ann = new GdtAnnotationCollection();
            // The annotations are gathered into a new collection rather than added to
            // pln.ZControls, so repeated calls do not grow the plane's own list.
            foreach (GdtAnnotation gan in pln.ZControls) ann.Add(gan);
            GdtObjectCollection appliedFeatures = pln.Feature.GetAppliedFeatures();
            foreach (GdtObject af in appliedFeatures)
            {
                if (af is GdtBestfitPlane)
                {
                    // Applied features are looked up by feature; a null verified entry is skipped.
                    GdtVerifiedFeature subfeatureBfp = _sortedFeatures[af as GdtFeature];
                    if (subfeatureBfp != null)
                    {
                        foreach (GdtAnnotation gan in subfeatureBfp.ZControls) ann.Add(gan);
                        // This works as an OR: a best-fit plane's origin constraint sets the flag,
                        // but never clears one already set.
                        origConstraint = (origConstraint) ? origConstraint : subfeatureBfp.ZOriginConstraint;
                    }
                }
                else if (af is GdtIntersectLine)
                {
                    // An intersect line adds no annotations of its own. It can only set
                    // origConstraint, and only when it is fully X, Y, Rx and Ry controlled.
                    GdtVerifiedFeature subfeatureIl = _sortedFeatures[af as GdtFeature];
                    // Appliedfeatures is rep of a plane, and planes all XYRZ controlled with angular Rx, Ry controls and there is an intersect line applied the resulting intersect line is XY control
                    if (subfeatureIl != null && subfeatureIl.XControlled && subfeatureIl.YControlled && subfeatureIl.RxControlled && subfeatureIl.RyControlled)
                    {
                        // Only the plane's Rx controls are examined. Any one angle-between,
                        // angularity, profile or circular angle-between marks the origin as
                        // constrained.
                        foreach (GdtAnnotation gan in pln.RxControls)
                        {
                            if (gan is GdtAngleBetween || gan is GdtAngularity || gan is GdtProfile || gan is GdtAngleBetweenCircular)
                            {
                                origConstraint = true;
                                break;
                            }
                        }
                    }
                }
                else if (af is GdtCompoundWidth)
                {
                    GdtVerifiedFeature cw = _sortedFeatures[af as GdtFeature];
                    // A compound width adds its Z and size controls only when both its ZControlled
                    // and SizeControlled flags are set. The same annotation can appear more than
                    // once, since no de-duplication is done.
                    if (cw != null && cw.ZControlled && cw.SizeControlled)
                    {
                        foreach (GdtAnnotation gan in cw.ZControls)
                            ann.Add(gan);
                        foreach (GdtAnnotation gan in cw.SizeControls)
                            ann.Add(gan);
                        origConstraint = origConstraint ? origConstraint : cw.ZOriginConstraint;
                    }
                }
                else if (af is GdtCompoundWedge)
                {
                    GdtVerifiedFeature cw = _sortedFeatures[af as GdtFeature];
                    // This handles a compound wedge with the same rule as a compound width: both
                    // flags must be set before its Z and size controls are added.
                    if (cw != null && cw.ZControlled && cw.SizeControlled)
                    {
                        foreach (GdtAnnotation gan in cw.ZControls)
                            ann.Add(gan);
                        foreach (GdtAnnotation gan in cw.SizeControls)
                            ann.Add(gan);
                        origConstraint = origConstraint ? origConstraint : cw.ZOriginConstraint;
                    }
                }
            }
            // The caller gets the combined annotations, and the plane's origin status comes back
            // through the ref argument.
            return ann;
        }
    }
}
