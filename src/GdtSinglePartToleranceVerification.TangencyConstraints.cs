/*
 * Works out which degrees of freedom of one verified feature are removed by tangency annotations,
 * by reading the state of the features those tangencies connect it to. TangencyConstraints
 * collects the tolerances applied to the feature and keeps only the tangencies. It looks up each
 * tangency's other end in _sortedFeatures, then branches on whether the feature being checked is a
 * plane, a cylinder or a sphere; other feature kinds are left untouched. Each branch tests
 * directions against the cos10 and cos45 thresholds and the partner's X, Y, Z, Rx, Ry and size
 * flags, then sets flags on the checked feature and records the responsible tangency in the
 * matching control list. Flags are only ever set to true and every append is guarded by a Contains
 * check, so its conclusions depend on how far each partner had already been resolved when it runs.
 */
using System;
using System.Resources;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using System.Globalization;

namespace MidaVex.GdtAnalysisSupport
{
    //---------------------------------------------------------------------------
    // Class GdtSinglePartToleranceVerification
    //
    // Required dependencies:
    //      interop.gdtanalysis
    //      system.collections
    //--------------------------------------------------------------------------- 
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// vfeat is both read and written: its Feature and FeatureReferenceFrame drive the geometry
        /// tests, and its control flags, control lists, Messages and OverConstrained receive the
        /// results. Nothing is returned; the effect is the change to vfeat and to the shared
        /// _messages list.
        /// </summary>
        private void TangencyConstraints(GdtVerifiedFeature vfeat)
        {
            // AppliedTolerances fills this collection with the annotations applied to the feature;
            // after filtering, it is the input to every branch below.
            GdtObjectCollection applications = new GdtObjectCollection();
            AppliedTolerances(vfeat.Feature, applications);
            // Walking backwards means RemoveAt only shifts entries already visited; a forward loop
            // with RemoveAt would skip the element that slides into the removed slot. Afterwards
            // every entry is a GdtTangency, so the later "as GdtTangency" casts never yield null.
            for (int i = applications.Count - 1; i >= 0; i--)
            {
                if (!(applications[i] is GdtTangency))
                {
                    applications.RemoveAt(i);
                }
            }

            // With no tangency applied, the method ends without touching vfeat.
            if (applications.Count > 0)
            {
                // A parallel, tangent plane may remove the matching feature's size degree of freedom
                // Note: Unequal bilateral tangents about a plane or feature center may not remove the y-direction degree of freedom between two parallel, opposing, tangent planes
                if (vfeat.Feature is GdtPlane)
                {
                    // Gathers tangencies whose partner is located well enough to constrain this
                    // plane; despite the name, its entries end up as Rx, Ry and Z controls, never
                    // as X controls.
                    GdtAnnotationCollection tangenciesToRemoveX = new GdtAnnotationCollection();
                    // cylinders and tangenciesToRemoveSize are always appended together, so
                    // cylinders[i] is the partner reached through tangenciesToRemoveSize[i]; the
                    // offset check further down depends on that pairing, so keep them in step.
                    GdtFeatureCollection cylinders = new GdtFeatureCollection();
                    GdtAnnotationCollection tangenciesToRemoveSize = new GdtAnnotationCollection();

                    for (int i = 0; i < applications.Count; i++)
                    {
                        GdtTangency tangency = applications[i] as GdtTangency;
                        // The tangency may name this plane at either end, so the partner is
                        // whichever end is not vfeat.Feature, resolved to its verified state
                        // through _sortedFeatures. A null lookup result means the partner is
                        // skipped for every test below.
                        GdtVerifiedFeature partner = vfeat.Feature.Equals(tangency.Feature) ? _sortedFeatures[tangency.OriginFeature] : _sortedFeatures[tangency.Feature];
                        if (partner != null)
                        {
                            // A partner that is controlled in x, y and size qualifies directly,
                            // whatever its shape.
                            if (partner.XControlled && partner.YControlled && partner.SizeControlled)
                            {
                                tangenciesToRemoveX.Add(tangency);
                            }
                            else if (partner.XControlled || partner.YControlled)
                            {
                                // Constrained in x- or y-direction
                                if (partner.SizeControlled && partner.Feature is GdtCylinder)
                                {
                                    // Only a size-controlled cylinder that is located in x or y,
                                    // but not fully, reaches here. Its local axes are compared
                                    // with this plane's nominal normal to find which located
                                    // direction faces the plane.
                                    GdtPlane plane1 = vfeat.Feature as GdtPlane;
                                    GeoPlane nomPlane1 = plane1.GetNomPlane();
                                    GeoUnitVector normal1 = new GeoUnitVector(nomPlane1.I, nomPlane1.J, nomPlane1.K);

                                    // Transforming the unit x and y axes by the partner's
                                    // FeatureReferenceFrame gives the partner's own x and y
                                    // directions for comparison with normal1.
                                    GeoUnitVector xDir2 = new GeoUnitVector(1.0, 0.0, 0.0).Transform(partner.FeatureReferenceFrame);
                                    GeoUnitVector yDir2 = new GeoUnitVector(0.0, 1.0, 0.0).Transform(partner.FeatureReferenceFrame);

                                    // An absolute dot product above cos10 means the axis is close
                                    // to parallel or anti-parallel to the normal, so the normal's
                                    // sign does not matter. The y test runs only when the x test
                                    // fails, so a tangency is considered for at most one axis
                                    // here.
                                    if (partner.XControlled && Math.Abs(xDir2.Dot(normal1)) > cos10)
                                    {
                                        // x-tangency
                                        for (int j = 0; j < partner.XControls.Count; j++)
                                        {
                                            // The tangency is added once, at the first
                                            // non-tangency x control of the partner.
                                            if (!(partner.XControls[j] is GdtTangency))
                                            {
                                                tangenciesToRemoveX.Add(tangency);
                                                break;
                                            }
                                        }
                                    }
                                    else if (partner.YControlled && Math.Abs(yDir2.Dot(normal1)) > cos10)
                                    {
                                        // y-tangency
                                        for (int j = 0; j < partner.YControls.Count; j++)
                                        {
                                            // As with x, a partner whose y controls are all
                                            // tangencies does not qualify; one control of another
                                            // kind is needed, and break stops the tangency from
                                            // being added more than once.
                                            if (!(partner.YControls[j] is GdtTangency))
                                            {
                                                tangenciesToRemoveX.Add(tangency);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // This test is independent of the one above. Every size-controlled
                        // cylinder partner is remembered for the parallel-plane offset check, even
                        // when its tangency was also added to tangenciesToRemoveX.
                        if (partner != null && partner.SizeControlled && partner.Feature is GdtCylinder)
                        {
                            cylinders.Add(partner.Feature);
                            tangenciesToRemoveSize.Add(tangency);
                        }
                    }

                    // A plane tangency or two tangencies on a datum center plane is sized by another feature
                    if (tangenciesToRemoveX.Count == 1)
                    {
                        // With exactly one qualifying tangency, the partner is looked up again so
                        // that the rotation it controls can be chosen from the partner's origin
                        // geometry.
                        GdtTangency tangency2 = tangenciesToRemoveX[0] as GdtTangency;
                        GdtVerifiedFeature partner = vfeat.Feature.Equals(tangency2.Feature) ? _sortedFeatures[tangency2.OriginFeature] : _sortedFeatures[tangency2.Feature];

                        if (partner != null && (partner.XControlled || partner.YControlled) && partner.SizeControlled)
                        {
                            // point and direction are passed to DistanceBetweenOriginData, whose
                            // return value reports what kind of origin the partner has. direction
                            // is read only when that kind is a line.
                            GeoPoint point = new GeoPoint();
                            GeoUnitVector direction = new GeoUnitVector();
                            if (partner.Feature != null && partner.Feature.DistanceBetweenOriginData(GdtActualNominal.gdtActualNominal, point, direction) == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginLines)
                            {
                                if (partner.XControlled || partner.YControlled)
                                {
                                    // This plane's local x axis is compared with the partner's
                                    // origin line. An absolute dot product above cos45 means the
                                    // line runs mostly along x and the tangency is booked as an Rx
                                    // control; otherwise it is booked as Ry.
                                    GeoUnitVector xDir = new GeoUnitVector(1.0, 0.0, 0.0).Transform(vfeat.FeatureReferenceFrame);
                                    if (Math.Abs(xDir.Dot(direction)) > cos45)
                                    {
                                        vfeat.RxControlled = true;
                                        if (!vfeat.RxControls.Contains(tangenciesToRemoveX[0]))
                                        {
                                            vfeat.RxControls.Add(tangenciesToRemoveX[0]);
                                        }
                                    }
                                    else
                                    {
                                        vfeat.RyControlled = true;
                                        if (!vfeat.RyControls.Contains(tangenciesToRemoveX[0]))
                                        {
                                            vfeat.RyControls.Add(tangenciesToRemoveX[0]);
                                        }
                                    }
                                }
                            }
                            // Tangent to a 1-degree-of-freedom-removing feature is also controls size
                            vfeat.ZControlled = true;
                            // Z is set whenever the partner passes the x-or-y and size test, even
                            // when the origin was not a line and no rotation was recorded above.
                            if (!vfeat.ZControls.Contains(tangenciesToRemoveX[0]))
                            {
                                vfeat.ZControls.Add(tangenciesToRemoveX[0]);
                            }
                        }
                    }
                    else if (tangenciesToRemoveX.Count > 1)
                    {
                        // Two or more qualifying tangencies control both rotations and the offset
                        // together, so all three flags are set and each tangency is recorded in
                        // each of the three lists.
                        vfeat.RxControlled = true;
                        vfeat.RyControlled = true;
                        vfeat.ZControlled = true;
                        for (int i = 0; i < tangenciesToRemoveX.Count; i++)
                        {
                            if (!vfeat.RxControls.Contains(tangenciesToRemoveX[i]))
                            {
                                vfeat.RxControls.Add(tangenciesToRemoveX[i]);
                            }
                            if (!vfeat.RyControls.Contains(tangenciesToRemoveX[i]))
                            {
                                vfeat.RyControls.Add(tangenciesToRemoveX[i]);
                            }
                            if (!vfeat.ZControls.Contains(tangenciesToRemoveX[i]))
                            {
                                vfeat.ZControls.Add(tangenciesToRemoveX[i]);
                            }
                        }
                    }
                    // The cylinder route is tried only when nothing above controlled the offset.
                    // In that route this plane is tangent to a size-controlled cylinder, a second
                    // offset-controlled plane is tangent to the same cylinder, and the two planes
                    // sit one diameter apart.
                    if (!vfeat.ZControlled)
                    {
                        for (int i = 0; i < cylinders.Count; i++)
                        {
                            // cylinders[i] pairs with tangenciesToRemoveSize[i], which is the
                            // tangency between this plane and that cylinder. That tangency, not
                            // the one found on the cylinder, is the one recorded as the Z control.
                            GdtFeature cylinder = cylinders[i];
                            GdtObjectCollection cylApps = new GdtObjectCollection();
                            // The cylinder's own applied tolerances are scanned; entries that are
                            // not tangencies fail the type test and are passed over.
                            AppliedTolerances(cylinder, cylApps);
                            foreach (GdtObject obj in cylApps)
                            {
                                // Tangent, parallel planes will also remove size degree-of-freedom for a feature with a diameter interpretation
                                if (obj is GdtTangency)
                                {
                                    GdtTangency tol = obj as GdtTangency;
                                    // parallel tolerances are applied to the cylinder, not the plane
                                    GdtFeature otherFeature = null;
                                    // Takes whichever end of the tangency is not the cylinder; if
                                    // the cylinder is at neither end, otherFeature stays null and
                                    // the condition below rejects it.
                                    if (cylinder.Equals(tol.Feature))
                                    {
                                        otherFeature = tol.OriginFeature;
                                    }
                                    else if (cylinder.Equals(tol.OriginFeature))
                                    {
                                        otherFeature = tol.Feature;
                                    }
                                    GdtVerifiedFeature vf = _sortedFeatures[otherFeature];
                                    // The far plane must be a different plane from this one and
                                    // must already have its offset controlled, because its
                                    // position is what carries over to this plane.
                                    if (otherFeature != null && otherFeature is GdtPlane && !otherFeature.Equals(vfeat.Feature) && vf != null && vf.ZControlled)
                                    {
                                        GeoPoint planePoint = new GeoPoint();
                                        GeoUnitVector planeNormal = new GeoUnitVector();
                                        GeoPoint otherPoint = new GeoPoint();
                                        GeoUnitVector otherNormal = new GeoUnitVector();
                                        // Both planes must report a plane-type origin; only then
                                        // are their origin points and normals used.
                                        if (vfeat.Feature.DistanceBetweenOriginData(GdtActualNominal.gdtActualNominal, planePoint, planeNormal) == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes &&
                                            otherFeature.DistanceBetweenOriginData(GdtActualNominal.gdtActualNominal, otherPoint, otherNormal) == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes)
                                        {
                                            GeoPlane plane = new GeoPlane();
                                            // A GeoPlane is built from this plane's origin point
                                            // and normal, so that Distance can measure how far the
                                            // other plane's origin point lies from it.
                                            plane.XYZIJK(planePoint.X, planePoint.Y, planePoint.Z, planeNormal.I, planeNormal.J, planeNormal.K);
                                            GdtCylinder cylinder1 = cylinder as GdtCylinder;
                                            GeoCylinder nomCylinder = cylinder1.GetNomCylinder();
                                            // The planes must be nearly parallel (absolute dot
                                            // product above cos10), and their spacing must equal
                                            // the cylinder's nominal diameter within 1e-5. For
                                            // example, with R = 5 and the other point 10.000004
                                            // from this plane, |10.000004 - 10| = 0.000004 is
                                            // under 1e-5 and Z is set; at 10.1 it is not.
                                            if (Math.Abs(planeNormal.Dot(otherNormal)) > cos10 && Math.Abs(plane.Distance(otherPoint) - nomCylinder.R * 2.0) < 1e-5)
                                            {
                                                vfeat.ZControlled = true;
                                                if (!vfeat.ZControls.Contains(tangenciesToRemoveSize[i]))
                                                {
                                                    vfeat.ZControls.Add(tangenciesToRemoveSize[i]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Stops at the first cylinder that set Z. The inner foreach is not cut
                            // short, but the Contains guard keeps repeated matches from adding the
                            // same tangency twice.
                            if (vfeat.ZControlled) { break; }
                        }
                    }
                }
                else if (vfeat.Feature is GdtCylinder)
                {
                    // Opposing, bilateral tangencies to planes or to features that remove 1-dof about the same axis, mid-plane, or center point will remove the size-dof of the feature being evaluated
                    if (applications.Count > 1)
                    {
                        // sizeDof turns true at the first pair of partners found to be a set
                        // distance apart. Both loop conditions test it, so the pair search ends at
                        // once.
                        bool sizeDof = false;
                        for (int i = 0; !sizeDof && i < applications.Count; i++)
                        {
                            for (int j = i + 1; !sizeDof && j < applications.Count; j++)
                            {
                                // Each unordered pair (i, j) with i < j is examined once; with
                                // three tangencies the pairs are (0,1), (0,2) and (1,2).
                                GdtTangency tangency = applications[i] as GdtTangency;
                                GdtVerifiedFeature partner1 = vfeat.Feature.Equals(tangency.Feature) ? _sortedFeatures[tangency.OriginFeature] : _sortedFeatures[tangency.Feature];
                                tangency = applications[j] as GdtTangency;
                                GdtVerifiedFeature partner2 = vfeat.Feature.Equals(tangency.Feature) ? _sortedFeatures[tangency.OriginFeature] : _sortedFeatures[tangency.Feature];

                                // If one partner's offset is fixed by a distance-between
                                // annotation whose other end is the second partner, the two
                                // partners are a known distance apart and the cylinder fitting
                                // between them has a fixed size. A pair with a partner that is
                                // not among the sorted features is skipped.
                                if (partner1 != null && partner2 != null && partner1.ZControlled && partner1.ZControls.Count > 0)
                                {
                                    for (int k = 0; k < partner1.ZControls.Count; k++)
                                    {
                                        if (partner1.ZControls[k] is GdtDistanceBetween)
                                        {
                                            GdtDistanceBetween distance = partner1.ZControls[k] as GdtDistanceBetween;
                                            if (partner2.Feature.Equals(distance.OriginFeature) || partner2.Feature.Equals(distance.Feature))
                                            {
                                                sizeDof = true;
                                            }
                                        }
                                    }
                                }

                                // This is the same test with the roles swapped, because the
                                // distance-between annotation may be recorded in the Z controls of
                                // either partner.
                                if (partner1 != null && partner2 != null && partner2.ZControlled && partner2.ZControls.Count > 0)
                                {
                                    for (int k = 0; k < partner2.ZControls.Count; k++)
                                    {
                                        if (partner2.ZControls[k] is GdtDistanceBetween)
                                        {
                                            GdtDistanceBetween distance = partner2.ZControls[k] as GdtDistanceBetween;
                                            if (partner1.Feature.Equals(distance.OriginFeature) || partner1.Feature.Equals(distance.Feature))
                                            {
                                                sizeDof = true;
                                            }
                                        }
                                    }
                                }

                                // If no distance-between links the pair, the compound tests are
                                // tried. Partners for which IsCompoundWidthSub returns the same
                                // compound width take that width's size control, and partners that
                                // share one compound wedge count as size-controlled outright.
                                if (!sizeDof && partner1 != null && partner2 != null)
                                {
                                    GdtCompoundWidth compWidth1 = IsCompoundWidthSub(partner1.Feature);
                                    GdtCompoundWidth compWidth2 = IsCompoundWidthSub(partner2.Feature);
                                    // compWidth1 must be non-null, so two partners that both
                                    // return null are not treated as a match.
                                    if (compWidth1 != null && compWidth1.Equals(compWidth2))
                                    {
                                        GdtVerifiedFeature verifiedWidth = _sortedFeatures[compWidth1];
                                        if (verifiedWidth != null)
                                        {
                                            // Only the width's own size flag is copied; if the
                                            // width has no verified entry, sizeDof stays false.
                                            sizeDof = verifiedWidth.SizeControlled;
                                        }
                                    }
                                    GdtCompoundWedge compWedge1 = IsCompoundWedgeSub(partner1.Feature);
                                    GdtCompoundWedge compWedge2 = IsCompoundWedgeSub(partner2.Feature);
                                    // A shared compound wedge sets sizeDof without checking the
                                    // wedge's own state, unlike the width case.
                                    if (compWedge1 != null && compWedge1.Equals(compWedge2))
                                    {
                                        sizeDof = true;
                                    }
                                }
                            }
                        }
                        if (sizeDof)
                        {
                            // Every tangency on the cylinder is recorded as a size control, not
                            // only the pair that proved it.
                            vfeat.SizeControlled = true;
                            for (int i = 0; i < applications.Count; i++)
                            {
                                if (!vfeat.SizeControls.Contains(applications[i] as GdtAnnotation))
                                {
                                    vfeat.SizeControls.Add(applications[i] as GdtAnnotation);
                                }
                            }
                        }
                    }

                    // Tangents about parallel, orthogonal planes remove x,y degrees-of-freedom
                    GdtAnnotationCollection tangencies = new GdtAnnotationCollection();
                    // tangencies collects plane partners that control both rotations;
                    // tangenciesRemovingSize collects plane partners whose offset is pinned. A
                    // partner can be in both.
                    GdtAnnotationCollection tangenciesRemovingSize = new GdtAnnotationCollection();
                    // Holds the origin normal of the first rotation-controlled plane partner that
                    // reports a plane origin. Each later normal is compared only with this first
                    // one, not with one another.
                    GeoUnitVector paraX0Normal = null;
                    // Stays true until a later normal has an absolute dot product with the first
                    // that falls below cos10. With one usable normal, or none, it remains true.
                    bool paraX0 = true;
                    // Counts plane partners whose offset is controlled, whether or not their
                    // rotations are; it is read only by the non-parallel case after the loop.
                    int zControlCount = 0;
                    for (int i = 0; i < applications.Count; i++)
                    {
                        GdtTangency tangency = applications[i] as GdtTangency;
                        GdtVerifiedFeature partner = vfeat.Feature.Equals(tangency.Feature) ? _sortedFeatures[tangency.OriginFeature] : _sortedFeatures[tangency.Feature];
                        if (partner != null && partner.Feature is GdtPlane)
                        {
                            // Only a plane partner that controls both rotations contributes its
                            // normal to the parallelism test and counts toward the two-plane rules
                            // after the loop.
                            if (partner.RxControlled && partner.RyControlled)
                            {
                                tangencies.Add(tangency);
                                GeoPoint point = new GeoPoint();
                                GeoUnitVector normal = new GeoUnitVector();
                                if (partner.Feature != null && partner.Feature.DistanceBetweenOriginData(GdtActualNominal.gdtActualNominal, point, normal) == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes)
                                {
                                    if (paraX0Normal == null)
                                    {
                                        paraX0Normal = normal;
                                    }
                                    else if (Math.Abs(paraX0Normal.Dot(normal)) < cos10)
                                    {
                                        paraX0 = false;
                                    }
                                }
                            }

                            if (partner.ZControlled)
                            {
                                zControlCount++;
                            }

                            // A plane partner pinned by a Z origin constraint, or controlled in
                            // offset and in both rotations, locates the cylinder along that
                            // plane's normal.
                            if (partner.ZOriginConstraint || (partner.ZControlled && partner.RxControlled && partner.RyControlled))
                            {
                                tangenciesRemovingSize.Add(tangency);
                                GeoPoint point = new GeoPoint();
                                GeoUnitVector normal = new GeoUnitVector();
                                if (partner.Feature != null && partner.Feature.DistanceBetweenOriginData(GdtActualNominal.gdtActualNominal, point, normal) == GdtFeature.GdtDistanceBetweenOriginType.DistanceBetweenOriginPlanes)
                                {
                                    // The cylinder's local x axis is compared with the partner's
                                    // normal. When the normal runs mostly along x (absolute dot
                                    // above cos45), the plane locates the cylinder in x and
                                    // controls Ry; otherwise it locates y and controls Rx.
                                    GeoUnitVector xDir = new GeoUnitVector(1.0, 0.0, 0.0).Transform(vfeat.FeatureReferenceFrame);
                                    // Tangent planes are not precisely parallel
                                    if (Math.Abs(xDir.Dot(normal)) > cos45)
                                    {
                                        // The control is booked under applications[0], the first
                                        // tangency on the cylinder, whichever tangency actually
                                        // matched here.
                                        vfeat.RyControlled = true;
                                        if (!vfeat.RyControls.Contains(applications[0] as GdtAnnotation))
                                        {
                                            vfeat.RyControls.Add(applications[0] as GdtAnnotation);
                                        }

                                        // Overconstrained? Control location is duplicated?
                                        if (vfeat.XControlled && vfeat.XControls.Count > 0 && partner.ZControls.Count > 0)
                                        {
                                            // This check runs before XControlled is set below, so
                                            // it sees only x controls recorded earlier. Tangencies
                                            // and profiles are skipped in both lists, so only the
                                            // first control of another kind on each side is
                                            // compared.
                                            GdtAnnotation control = null;
                                            foreach (GdtAnnotation ann in vfeat.XControls)
                                            {
                                                if (!(ann is GdtTangency) && !(ann is GdtProfile))
                                                {
                                                    control = ann;
                                                    break;
                                                }
                                            }

                                            GdtAnnotation control2 = null;
                                            foreach (GdtAnnotation ann in partner.ZControls)
                                            {
                                                if (!(ann is GdtTangency) && !(ann is GdtProfile))
                                                {
                                                    control2 = ann;
                                                    break;
                                                }
                                            }

                                            // Two different controls of that kind mean the
                                            // cylinder's x position is set both directly and
                                            // through the plane's offset. The message names that
                                            // earlier control and applications[0].
                                            if (control != null && control2 != null && !control.Equals(control2))
                                            {
                                                // The resource string is fetched for the current UI
                                                // culture and then filled with the two annotation
                                                // names.
                                                CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                                string message = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                                                string str = string.Format(message, control.Name, applications[0].Name);
                                                // _messages holds each text once. vfeat.Messages
                                                // receives the text only when it is new to
                                                // _messages, while OverConstrained is set either
                                                // way.
                                                if (!_messages.Contains(str))
                                                {
                                                    _messages.Add(str);
                                                    vfeat.Messages.Add(str);
                                                }
                                                vfeat.OverConstrained = true;
                                            }
                                        }

                                        // X is set after the duplicate test, so the test above
                                        // compared against earlier x controls only.
                                        vfeat.XControlled = true;
                                        if (!vfeat.XControls.Contains(applications[0] as GdtAnnotation))
                                        {
                                            vfeat.XControls.Add(applications[0] as GdtAnnotation);
                                        }
                                    }
                                    else
                                    {
                                        // This mirrors the x case for a normal that runs mostly
                                        // along the cylinder's y: Rx is controlled and y is
                                        // located, again under applications[0].
                                        vfeat.RxControlled = true;
                                        if (!vfeat.RxControls.Contains(applications[0] as GdtAnnotation))
                                        {
                                            vfeat.RxControls.Add(applications[0] as GdtAnnotation);
                                        }

                                        // Overconstrained? Control location is duplicated?
                                        if (vfeat.YControlled && vfeat.YControls.Count > 0 && partner.ZControls.Count > 0)
                                        {
                                            // The same duplicate-location test as for x, applied
                                            // to the cylinder's y controls against the partner's
                                            // offset controls.
                                            GdtAnnotation control = null;
                                            foreach (GdtAnnotation ann in vfeat.YControls)
                                            {
                                                if (!(ann is GdtTangency) && !(ann is GdtProfile))
                                                {
                                                    control = ann;
                                                    break;
                                                }
                                            }

                                            GdtAnnotation control2 = null;
                                            foreach (GdtAnnotation ann in partner.ZControls)
                                            {
                                                if (!(ann is GdtTangency) && !(ann is GdtProfile))
                                                {
                                                    control2 = ann;
                                                    break;
                                                }
                                            }

                                            if (control != null && control2 != null && !control.Equals(control2))
                                            {
                                                CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                                string message = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                                                string str = string.Format(message, control.Name, applications[0].Name);
                                                if (!_messages.Contains(str))
                                                {
                                                    _messages.Add(str);
                                                    vfeat.Messages.Add(str);
                                                }
                                                vfeat.OverConstrained = true;
                                            }
                                        }

                                        vfeat.YControlled = true;
                                        if (!vfeat.YControls.Contains(applications[0] as GdtAnnotation))
                                        {
                                            vfeat.YControls.Add(applications[0] as GdtAnnotation);
                                        }
                                    }
                                }
                            }
                        }
                        else if (partner != null && partner.Feature is GdtSphere)
                        {
                            // A tangent sphere whose size is controlled also controls the
                            // cylinder's size through this tangency.
                            if (partner.SizeControlled)
                            {
                                vfeat.SizeControlled = true;
                                if (!vfeat.SizeControls.Contains(tangency))
                                {
                                    vfeat.SizeControls.Add(tangency);
                                }
                            }
                            // Fixed unit axes, used both to pick each of the sphere's located axes
                            // and to measure the result in the cylinder's frame.
                            GeoUnitVector xDir0 = new GeoUnitVector(1.0, 0.0, 0.0);
                            GeoUnitVector yDir0 = new GeoUnitVector(0.0, 1.0, 0.0);
                            GeoUnitVector zDir0 = new GeoUnitVector(0.0, 0.0, 1.0);
                            if (partner.XControlled)
                            {
                                // A sphere axis counts only when it has at least one control that
                                // is not a tangency; an axis held only by tangencies is passed
                                // over.
                                bool dimControl = false;
                                int j = 0;
                                while (!dimControl && j < partner.XControls.Count)
                                {
                                    // if sizeControlled or dimension-to-dimension, assume size or dimension to be measured is available/available datum
                                    if (!(partner.XControls[j] is GdtTangency))
                                    {
                                        dimControl = true;
                                    }
                                    j++;
                                }
                                if (dimControl)
                                {
                                    // The sphere's x axis is carried through the sphere's frame
                                    // and back through the cylinder's frame, and its largest
                                    // absolute component decides which cylinder axis it lines up
                                    // with. For v = (0.2, 0.9, 0.4) the y test wins. On a tie x is
                                    // chosen, because its test comes first and uses >=. When z is
                                    // largest, neither branch runs and nothing is recorded.
                                    GeoUnitVector v = xDir0.Transform(partner.FeatureReferenceFrame).InverseTransform(vfeat.FeatureReferenceFrame);
                                    if (Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(yDir0)) && Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        // The first location along x becomes an X control. If X is
                                        // already controlled by something else, or by more than
                                        // this one tangency, the extra constraint controls Ry
                                        // instead. When XControls holds only this tangency,
                                        // nothing more is added, so the same tangency is not
                                        // counted again.
                                        if (!vfeat.XControlled)
                                        {
                                            vfeat.XControlled = true;
                                            if (!vfeat.XControls.Contains(tangency))
                                            {
                                                vfeat.XControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.XControls.Contains(tangency) || vfeat.XControls.Count > 1)
                                        {
                                            vfeat.RyControlled = true;
                                            if (!vfeat.RyControls.Contains(tangency))
                                            {
                                                vfeat.RyControls.Add(tangency);
                                            }
                                        }
                                    }
                                    else if (Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        // The same rule applies along y: a first location sets Y,
                                        // and a further one controls Rx.
                                        if (!vfeat.YControlled)
                                        {
                                            vfeat.YControlled = true;
                                            if (!vfeat.YControls.Contains(tangency))
                                            {
                                                vfeat.YControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.YControls.Contains(tangency) || vfeat.YControls.Count > 1)
                                        {
                                            vfeat.RxControlled = true;
                                            if (!vfeat.RxControls.Contains(tangency))
                                            {
                                                vfeat.RxControls.Add(tangency);
                                            }
                                        }
                                    }
                                }
                            }
                            // The sphere's y axis, and its z axis below, go through the same
                            // non-tangency test, frame mapping and X/Ry or Y/Rx rules as its x
                            // axis.
                            if (partner.YControlled)
                            {
                                bool dimControl = false;
                                int j = 0;
                                while (!dimControl && j < partner.YControls.Count)
                                {
                                    if (!(partner.YControls[j] is GdtTangency))
                                    {
                                        dimControl = true;
                                    }
                                    j++;
                                }

                                if (dimControl)
                                {
                                    GeoUnitVector v = yDir0.Transform(partner.FeatureReferenceFrame).InverseTransform(vfeat.FeatureReferenceFrame);
                                    if (Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(yDir0)) && Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        if (!vfeat.XControlled)
                                        {
                                            vfeat.XControlled = true;
                                            if (!vfeat.XControls.Contains(tangency))
                                            {
                                                vfeat.XControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.XControls.Contains(tangency) || vfeat.XControls.Count > 1)
                                        {
                                            vfeat.RyControlled = true;
                                            if (!vfeat.RyControls.Contains(tangency))
                                            {
                                                vfeat.RyControls.Add(tangency);
                                            }
                                        }
                                    }
                                    else if (Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        if (!vfeat.YControlled)
                                        {
                                            vfeat.YControlled = true;
                                            if (!vfeat.YControls.Contains(tangency))
                                            {
                                                vfeat.YControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.YControls.Contains(tangency) || vfeat.YControls.Count > 1)
                                        {
                                            vfeat.RxControlled = true;
                                            if (!vfeat.RxControls.Contains(tangency))
                                            {
                                                vfeat.RxControls.Add(tangency);
                                            }
                                        }
                                    }
                                }
                            }
                            if (partner.ZControlled)
                            {
                                bool dimControl = false;
                                int j = 0;
                                while (!dimControl && j < partner.ZControls.Count)
                                {
                                    if (!(partner.ZControls[j] is GdtTangency))
                                    {
                                        dimControl = true;
                                    }
                                    j++;
                                }

                                if (dimControl)
                                {
                                    // A sphere z axis can land on the cylinder's x or y; a result
                                    // dominated by z records nothing.
                                    GeoUnitVector v = zDir0.Transform(partner.FeatureReferenceFrame).InverseTransform(vfeat.FeatureReferenceFrame);
                                    if (Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(yDir0)) && Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        if (!vfeat.XControlled)
                                        {
                                            vfeat.XControlled = true;
                                            if (!vfeat.XControls.Contains(tangency))
                                            {
                                                vfeat.XControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.XControls.Contains(tangency) || vfeat.XControls.Count > 1)
                                        {
                                            vfeat.RyControlled = true;
                                            if (!vfeat.RyControls.Contains(tangency))
                                            {
                                                vfeat.RyControls.Add(tangency);
                                            }
                                        }
                                    }
                                    else if (Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(zDir0)))
                                    {
                                        if (!vfeat.YControlled)
                                        {
                                            vfeat.YControlled = true;
                                            if (!vfeat.YControls.Contains(tangency))
                                            {
                                                vfeat.YControls.Add(tangency);
                                            }
                                        }
                                        else if (!vfeat.YControls.Contains(tangency) || vfeat.YControls.Count > 1)
                                        {
                                            vfeat.RxControlled = true;
                                            if (!vfeat.RxControls.Contains(tangency))
                                            {
                                                vfeat.RxControls.Add(tangency);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // With two or more rotation-controlled plane partners, parallel normals locate
                    // the cylinder along one direction only. Otherwise both rotations are
                    // controlled, and x and y are also located when more than one plane partner
                    // has a controlled offset.
                    if (tangencies.Count > 1)
                    {
                        if (paraX0)
                        {
                            // paraX0Normal picks the direction. Mostly along the cylinder's x sets
                            // X and Ry; otherwise it sets Y and Rx. Both are recorded under
                            // applications[0].
                            GeoUnitVector xDir = new GeoUnitVector(1.0, 0.0, 0.0).Transform(vfeat.FeatureReferenceFrame);
                            if (Math.Abs(xDir.Dot(paraX0Normal)) > cos45)
                            {
                                vfeat.RyControlled = true;
                                if (!vfeat.RyControls.Contains(applications[0] as GdtAnnotation))
                                {
                                    vfeat.RyControls.Add(applications[0] as GdtAnnotation);
                                }

                                vfeat.XControlled = true;
                                if (!vfeat.XControls.Contains(applications[0] as GdtAnnotation))
                                {
                                    vfeat.XControls.Add(applications[0] as GdtAnnotation);
                                }
                            }
                            else
                            {
                                vfeat.RxControlled = true;
                                if (!vfeat.RxControls.Contains(applications[0] as GdtAnnotation))
                                {
                                    vfeat.RxControls.Add(applications[0] as GdtAnnotation);
                                }

                                vfeat.YControlled = true;
                                if (!vfeat.YControls.Contains(applications[0] as GdtAnnotation))
                                {
                                    vfeat.YControls.Add(applications[0] as GdtAnnotation);
                                }
                            }

                            // In the parallel case, two or more offset-pinned plane partners also
                            // control the size, with no check on how the cylinder is located.
                            if (tangenciesRemovingSize.Count > 1)
                            {
                                vfeat.SizeControlled = true;
                                for (int i = 0; i < tangenciesRemovingSize.Count; i++)
                                {
                                    if (!vfeat.SizeControls.Contains(tangenciesRemovingSize[i]))
                                    {
                                        vfeat.SizeControls.Add(tangenciesRemovingSize[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unilateral, non-parallel tangencies to flat planes remove x,y,and size-dof from the cylinder
                            if (zControlCount > 1)
                            {
                                // x and y are located only when zControlCount exceeds one, and
                                // that count includes plane partners that are not in tangencies.
                                // The rotations are set either way, and every tangency in
                                // tangencies is recorded against them.
                                vfeat.XControlled = true;
                                vfeat.YControlled = true;
                            }
                            vfeat.RxControlled = true;
                            vfeat.RyControlled = true;
                            foreach (GdtTangency tangency in tangencies)
                            {
                                if (zControlCount > 1)
                                {
                                    if (!vfeat.XControls.Contains(tangency))
                                    {
                                        vfeat.XControls.Add(tangency);
                                    }
                                    if (!vfeat.YControls.Contains(tangency))
                                    {
                                        vfeat.YControls.Add(tangency);
                                    }
                                }
                                if (!vfeat.RxControls.Contains(tangency))
                                {
                                    vfeat.RxControls.Add(tangency);
                                }
                                if (!vfeat.RyControls.Contains(tangency))
                                {
                                    vfeat.RyControls.Add(tangency);
                                }
                            }
                        }
                    }
                    // This size test runs whether or not the planes were parallel. Two or more
                    // offset-pinned plane partners control the size only when the cylinder is
                    // already located in x or y by a control that is not a tangency.
                    if (tangenciesRemovingSize.Count > 1)
                    {
                        bool xOrY = false;
                        // Both loops stop at the first control that is not a tangency; the y loop
                        // does not start once the x loop has found one.
                        for (int k = 0; !xOrY && k < vfeat.XControls.Count; k++)
                        {
                            // if sizeControlled or tangencyctoldim, assume size or dimension to be measured is available/available datum
                            if (!(vfeat.XControls[k] is GdtTangency))
                            {
                                xOrY = true;
                            }
                        }
                        for (int k = 0; !xOrY && k < vfeat.YControls.Count; k++)
                        {
                            // if sizeControlled assume size is available
                            if (!(vfeat.YControls[k] is GdtTangency))
                            {
                                xOrY = true;
                            }
                        }

                        if (xOrY)
                        {
                            vfeat.SizeControlled = true;
                            // The foreach casts each entry to GdtTangency, which holds because
                            // only tangencies from applications are added to
                            // tangenciesRemovingSize.
                            foreach (GdtTangency tangency in tangenciesRemovingSize)
                            {
                                if (!vfeat.SizeControls.Contains(tangency))
                                {
                                    vfeat.SizeControls.Add(tangency);
                                }
                            }
                        }
                    }
                }
                else if (vfeat.Feature is GdtSphere)
                {
                    // A sphere takes location and size only from tangent cylinders; tangencies to
                    // other partner kinds are ignored.
                    for (int i = 0; i < applications.Count; i++)
                    {
                        GdtTangency tangency = applications[i] as GdtTangency;
                        GdtVerifiedFeature partner = vfeat.Feature.Equals(tangency.Feature) ? _sortedFeatures[tangency.OriginFeature] : _sortedFeatures[tangency.Feature];
                        if (partner != null && partner.Feature is GdtCylinder)
                        {
                            // A cylinder whose size is controlled also controls the sphere's size
                            // through this tangency.
                            if (partner.SizeControlled)
                            {
                                vfeat.SizeControlled = true;
                                if (!vfeat.SizeControls.Contains(tangency))
                                {
                                    vfeat.SizeControls.Add(tangency);
                                }
                            }
                            GeoUnitVector xDir0 = new GeoUnitVector(1.0, 0.0, 0.0);
                            GeoUnitVector yDir0 = new GeoUnitVector(0.0, 1.0, 0.0);
                            GeoUnitVector zDir0 = new GeoUnitVector(0.0, 0.0, 1.0);
                            // Unlike the cylinder branch, a located cylinder axis is used without
                            // checking what kind of control locates it. Only the cylinder's x and
                            // y axes are examined, and a match can land on the sphere's x, y or z.
                            // Every match is a plain location, never a rotation.
                            if (partner.XControlled)
                            {
                                // The largest absolute component of the cylinder's x axis in the
                                // sphere's frame picks the sphere axis, with ties going to x, then
                                // y, then z by test order. For v = (0.0, 0.6, 0.8) z wins and the
                                // tangency becomes a Z control.
                                GeoUnitVector v = xDir0.Transform(partner.FeatureReferenceFrame).InverseTransform(vfeat.FeatureReferenceFrame);
                                if (Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(yDir0)) && Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(zDir0)))
                                {
                                    vfeat.XControlled = true;
                                    if (!vfeat.XControls.Contains(tangency))
                                    {
                                        vfeat.XControls.Add(tangency);
                                    }
                                }
                                else if (Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(zDir0)))
                                {
                                    vfeat.YControlled = true;
                                    if (!vfeat.YControls.Contains(tangency))
                                    {
                                        vfeat.YControls.Add(tangency);
                                    }
                                }
                                else if (Math.Abs(v.Dot(zDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(zDir0)) >= Math.Abs(v.Dot(yDir0)))
                                {
                                    vfeat.ZControlled = true;
                                    if (!vfeat.ZControls.Contains(tangency))
                                    {
                                        vfeat.ZControls.Add(tangency);
                                    }
                                }
                            }
                            if (partner.YControlled)
                            {
                                // The cylinder's y axis gets the same mapping. If both cylinder
                                // axes map onto the same sphere axis, the Contains guard stores
                                // the tangency only once.
                                GeoUnitVector v = yDir0.Transform(partner.FeatureReferenceFrame).InverseTransform(vfeat.FeatureReferenceFrame);
                                if (Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(yDir0)) && Math.Abs(v.Dot(xDir0)) >= Math.Abs(v.Dot(zDir0)))
                                {
                                    vfeat.XControlled = true;
                                    if (!vfeat.XControls.Contains(tangency))
                                    {
                                        vfeat.XControls.Add(tangency);
                                    }
                                }
                                else if (Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(yDir0)) >= Math.Abs(v.Dot(zDir0)))
                                {
                                    vfeat.YControlled = true;
                                    if (!vfeat.YControls.Contains(tangency))
                                    {
                                        vfeat.YControls.Add(tangency);
                                    }
                                }
                                else if (Math.Abs(v.Dot(zDir0)) >= Math.Abs(v.Dot(xDir0)) && Math.Abs(v.Dot(zDir0)) >= Math.Abs(v.Dot(yDir0)))
                                {
                                    vfeat.ZControlled = true;
                                    if (!vfeat.ZControls.Contains(tangency))
                                    {
                                        vfeat.ZControls.Add(tangency);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
