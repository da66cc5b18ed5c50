/*
 * Propagates degree-of-freedom control between intersect features (lines, circles and points) and
 * the planes, cones and cylinders they are built from. It also checks runout and flatness
 * refinements. Each Parent2Subs or Subs2Parent method reads the X, Y, Z, Rx, Ry and size flags of
 * one feature and projects its frame axes onto the other feature's frame, using cos45 and cos10
 * dot-product thresholds, before setting the matching flags on the other feature. The Controlled
 * flags are only ever set to true here, so repeated passes can only add control. Conflicts are
 * reported by formatting a localized string from rm, storing it once in the shared _messages list
 * and in the feature's own Messages, and marking the feature OverConstrained.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using MidaVex;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Resources;

namespace MidaVex.GdtAnalysisSupport
{
    #region GD&T Single Part Tolerance Verification
    public partial class GdtSinglePartToleranceVerification
    {
        #region Intersect Constructors
        //------------------------------------------------------
        // Method:  IntersectLineSubs2Parent
        //------------------------------------------------------
        /// <summary>
        ///  Determine if two perpendicular planar features are coupled together.  The intersect
        ///  line and the 2 subfeatures act together to constrain the plane. 
        /// </summary>
        private void IntersectLineSubs2Parent(GdtVerifiedFeature intersect, GdtVerifiedFeature pln1, GdtVerifiedFeature pln2) {
            // U and V are the intersect line's X and Y directions in its own frame. Both plane
            // blocks below test a plane normal against these same two vectors.
            GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(intersect.FeatureReferenceFrame);
            GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(intersect.FeatureReferenceFrame);

            bool zOriginConstraint = false;
            // zOriginConstraint is filled in by PlaneZControls and can make the plane count as a controller
            // even when it has no Z controls.
            GdtAnnotationCollection zControls = PlaneZControls(pln1, ref zOriginConstraint);

            // bController records whether pln1 has at least one control that is not a tangency.
            // Each of the three loops only ever sets it, so one qualifying control in any of them
            // is enough.
            bool bController = false;
            bool zOriginConstraint2;
            GdtAnnotationCollection zControls2;
            // The plane is examined only when it is already Z controlled and has either a Z
            // control or a Z origin constraint. So the Rx and Ry loops below never run for a plane
            // with an empty zControls and a false zOriginConstraint, even when it carries Rx or Ry
            // controls.
            if(pln1.ZControlled){ //pln1 3 DFO
                if((zControls.Count > 0) || zOriginConstraint){ //pln1 has Z controls or it is on a neg plane sub
                    foreach (GdtAnnotation ctrl in zControls) { 
                        if(!(ctrl is GdtTangency)) { //not a tangency control = a full constraint
                            bController = true;
                            break;
                        }
                    }

                    foreach (GdtAnnotation ctrl in pln1.RxControls) {
                        if (!(ctrl is GdtTangency)) { 
                            bController = true;
                            break;
                        }
                    }

                    foreach (GdtAnnotation ctrl in pln1.RyControls) {
                        if (!(ctrl is GdtTangency)) { 
                            bController = true;
                            break;
                        }
                    }

                    // Tangency alone does not make the plane a controller. The plane qualifies
                    // through a non-tangency Z, Rx or Ry control, through zOriginConstraint, or through an Rx
                    // or Ry origin constraint.
                    if (bController || zOriginConstraint || pln1.RxOriginConstraint || pln1.RyOriginConstraint) { // pln1 is a controller
                        // The first qualifying plane fills FirstIntersectLinePlaneControl and a
                        // different plane fills SecondIntersectLinePlaneControl. Because pln1 is
                        // handled before pln2, pln1 takes the first slot when both slots start
                        // empty. A plane already held in either slot is not entered again, so the
                        // same plane met on a later call cannot count as two controllers.
                        if (intersect.FirstIntersectLinePlaneControl == null) {
                            intersect.FirstIntersectLinePlaneControl = pln1.Feature;
                        } else if (!pln1.Feature.Equals(intersect.FirstIntersectLinePlaneControl) && !pln1.Feature.Equals(intersect.SecondIntersectLinePlaneControl)) {
                            intersect.SecondIntersectLinePlaneControl = pln1.Feature;
                        }

                        // The line is fully located (X, Y, Rx and Ry) when it has its own X or Y
                        // controls plus at least one controlling plane, or when two distinct
                        // planes control it. Example: pln1 and pln2 both qualify and the line has
                        // no X or Y controls. pln1 fills the first slot and only one-plane
                        // handling runs; then pln2 fills the second slot and its block sets all
                        // four flags.
                        if ((intersect.XControls.Count > 0 && intersect.FirstIntersectLinePlaneControl != null) ||
                            (intersect.YControls.Count > 0 && intersect.FirstIntersectLinePlaneControl != null) || 
                            (intersect.FirstIntersectLinePlaneControl != null && intersect.SecondIntersectLinePlaneControl != null)) {
                            intersect.XControlled = true;
                            intersect.RyControlled = true;
                            intersect.YControlled = true;
                            intersect.RxControlled = true;
                        } else if (intersect.FirstIntersectLinePlaneControl!=null) { //if there is a x*Z, y*Z control, axis is located. Determine controlled dofs by the orientation of the plane to the datum reference frame
                            // With one controlling plane and no X or Y control on the line, the
                            // plane fixes only the translation and rotation tied to its normal W.
                            // A normal near neither U nor V sets nothing.
                            GeoUnitVector W = new GeoUnitVector(0, 0, 1).Transform(pln1.FeatureReferenceFrame);

                            // Example: W equal to U gives |W·U| = 1 and |W·V| = 0, so X and Ry are
                            // set. The U test is made first, so it wins whenever both dot products
                            // pass.
                            if (Math.Abs(W.Dot(U)) >= cos45) {
                                intersect.XControlled = true;
                                intersect.RyControlled = true;
                            } else if (Math.Abs(W.Dot(V)) >= cos45) {
                                intersect.YControlled = true;
                                intersect.RxControlled = true;
                            }
                        }
                    }
                }
            }
            
            // Both the origin flag and bController are reset before pln2, so nothing found for
            // pln1 carries into pln2's controller test.
            zOriginConstraint2 = false;
            zControls2 = PlaneZControls(pln2, ref zOriginConstraint2);

            bController = false;
            if(pln2.ZControlled){ //pln2 3 DFO
                if((zControls2.Count > 0) || zOriginConstraint2){ //pln2 has Z controls or it is on a neg plane sub
                    foreach (GdtAnnotation ctrl in zControls2) {
                        if (!(ctrl is GdtTangency)) { 
                            bController = true;
                            break;
                        }
                    }

                    foreach (GdtAnnotation ctrl in pln2.RxControls) {
                        if (!(ctrl is GdtTangency)) { 
                            bController = true;
                            break;
                        }
                    }

                    foreach (GdtAnnotation ctrl in pln2.RyControls) {
                        if (!(ctrl is GdtTangency)) { 
                            bController = true;
                            break;
                        }
                    }

                    // pln2 uses the same controller test and slot logic as pln1. When pln1 has
                    // already taken the first slot, pln2 becomes the second and the full-location
                    // branch fires.
                    if(bController || zOriginConstraint2 || pln2.RxOriginConstraint || pln2.RyOriginConstraint) { // pln2 is a controller
                        if (intersect.FirstIntersectLinePlaneControl==null) {
                            intersect.FirstIntersectLinePlaneControl = pln2.Feature;
                        } else if (!pln2.Feature.Equals(intersect.FirstIntersectLinePlaneControl) && !pln2.Feature.Equals(intersect.SecondIntersectLinePlaneControl)) {
                            intersect.SecondIntersectLinePlaneControl = pln2.Feature;
                        }

                        if ((intersect.XControls.Count > 0 && intersect.FirstIntersectLinePlaneControl != null) ||
                            (intersect.YControls.Count > 0 && intersect.FirstIntersectLinePlaneControl != null) || 
                            (intersect.FirstIntersectLinePlaneControl != null && intersect.SecondIntersectLinePlaneControl != null)) {
                            intersect.XControlled = true;
                            intersect.RyControlled = true;
                            intersect.YControlled = true;
                            intersect.RxControlled = true;
                        } else if (intersect.FirstIntersectLinePlaneControl != null) { //if there is a x*Z, y*Z control, axis is located. Determine controlled dofs by the orientation of the plane to the datum reference frame
                            // W is pln2's normal, tested against the same U and V taken from the
                            // line's frame at the start of the method.
                            GeoUnitVector W = new GeoUnitVector(0, 0, 1).Transform(pln2.FeatureReferenceFrame);
                            if (Math.Abs(W.Dot(U)) >= cos45) {
                                intersect.XControlled = true;
                                intersect.RyControlled = true;
                            } else if (Math.Abs(W.Dot(V)) >= cos45) {
                                intersect.YControlled = true;
                                intersect.RxControlled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine if parent-subfeature feature are coupled together.  The intersect line and 
        /// the subfeatures act together to constrain the circle.
        /// </summary>
        private void IntersectCircleParent2Subs(GdtVerifiedFeature intersect, GdtVerifiedFeature pln, GdtVerifiedFeature cone) {
            // The as casts expect pln.Feature to be a GdtPlane and cone.Feature a GdtCone. The I,
            // J, K components of the nominal cone give coneVector, the axis that each direction
            // test below is compared against.
            GdtPlane nomPln = pln.Feature as GdtPlane;
            GdtCone nomCone = cone.Feature as GdtCone;

            GeoPlane GP1 = nomPln.GetNomPlane();
            GeoCone GC1 = nomCone.GetNomCone();

            GeoUnitVector planeVector = new GeoUnitVector(GP1.I, GP1.J, GP1.K);
            GeoUnitVector coneVector = new GeoUnitVector(GC1.I, GC1.J, GC1.K);

            // A located direction of the intersect circle passes to the cone only when it is not
            // nearly parallel to the cone axis (|dot| < cos10). It is then assigned to whichever
            // cone axis, U or V, it lies within 45 degrees of, and the circle's X origin flag is
            // copied along with it.
            if (intersect.XControlled) {
                GeoUnitVector intersectVector = (new GeoUnitVector(1, 0, 0)).Transform(intersect.FeatureReferenceFrame);
                double EC = Math.Abs(intersectVector.Dot(coneVector));
                // Example: for a circle lying square to the cone axis, the X direction has dot 0
                // with the axis and passes. An X direction running along the axis gives 1 and is
                // skipped.
                if (Math.Abs(EC) < cos10) {
                    GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(cone.FeatureReferenceFrame);
                    GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(cone.FeatureReferenceFrame);

                    if (Math.Abs(U.Dot(intersectVector)) >= cos45) {
                        cone.XControlled = true;
                        cone.XOriginConstraint = intersect.XOriginConstraint;
                    }
                    if (Math.Abs(V.Dot(intersectVector)) >= cos45) {
                        cone.YControlled = true;
                        cone.YOriginConstraint = intersect.XOriginConstraint;
                    }
                }
            }
            // The Y block runs after the X block. When both map to the same cone axis, the origin
            // constraint copied here replaces the one copied from the X direction.
            if (intersect.YControlled) {
                GeoUnitVector intersectVector = (new GeoUnitVector(0, 1, 0)).Transform(intersect.FeatureReferenceFrame);
                double EC = Math.Abs(intersectVector.Dot(coneVector));
                if (Math.Abs(EC) < cos10) {
                    GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(cone.FeatureReferenceFrame);
                    GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(cone.FeatureReferenceFrame);

                    if (Math.Abs(U.Dot(intersectVector)) >= cos45) {
                        cone.XControlled = true;
                        cone.XOriginConstraint = intersect.YOriginConstraint;
                    }
                    if (Math.Abs(V.Dot(intersectVector)) >= cos45) {
                        cone.YControlled = true;
                        cone.YOriginConstraint = intersect.YOriginConstraint;
                    }
                }
            }
            if (intersect.SizeControlled) { // Control equality between the size controls of the intersect circle, and the subfeature.
                // The cone gains Z control only when the circle has explicit size controls and the
                // cone is itself size controlled. The checks that follow then look for size
                // controls that conflict with the circle's.
                if (intersect.SizeControls.Count > 0 && cone.SizeControlled) {
                    cone.ZControlled = true;
                    // coneAppliedFeatures lists the features built on the cone, which is where
                    // other intersect circles sharing this cone are found.
                    GdtObjectCollection coneAppliedFeatures = cone.Feature.GetAppliedFeatures();

                    string intersectName = intersect.Feature.Name;

                    if (cone.SizeControls.Count > 0) {
                        // When the cone has explicit size controls, any other intersect circle on
                        // the cone that also carries explicit size control duplicates this circle,
                        // and the message names both circles.
                        foreach (GdtObject feat in coneAppliedFeatures) {
                            if (feat is GdtIntersectCircle && !feat.Equals(intersect.Feature)) {
                                GdtVerifiedFeature intCircle = _sortedFeatures[feat as GdtFeature];
                                if (intCircle.SizeControlled && intCircle.SizeControls.Count > 0) {
                                    // The resource string is fetched for a culture built from the
                                    // current UI culture name, then formatted with the two names
                                    // as its arguments.
                                    CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                    string msgFmt = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCulture);
                                    string msg = string.Format(msgFmt, intersect.Feature.Name, intCircle.Feature.Name);
                                    // The text goes into _messages and cone.Messages only the
                                    // first time it appears during the run. OverConstrained,
                                    // however, is set on every match.
                                    if (!_messages.Contains(msg)) {
                                        _messages.Add(msg);
                                        cone.Messages.Add(msg);
                                    }
                                    cone.OverConstrained = true;
                                }
                            }
                        }
                    }
                    // A countersink-diameter or profile size control on the cone also conflicts
                    // with the circle's size control. It gets the same message, naming that
                    // control instead of a circle.
                    foreach (GdtAnnotation sizecontrol in cone.SizeControls) {
                        if (sizecontrol is GdtCounterSinkDiameter) {
                            CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            string msgFmt2 = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCulture);
                            string msg2 = string.Format(msgFmt2, intersect.Feature.Name, sizecontrol.Name);
                            if (!_messages.Contains(msg2)) {
                                _messages.Add(msg2);
                                cone.Messages.Add(msg2);
                            }
                            cone.OverConstrained = true;
                        } else if (sizecontrol is GdtProfile) {
                            CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            string msgFmt2 = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCulture);
                            string msg2 = string.Format(msgFmt2, intersect.Feature.Name, sizecontrol.Name);
                            if (!_messages.Contains(msg2)) {
                                _messages.Add(msg2);
                                cone.Messages.Add(msg2);
                            }
                            cone.OverConstrained = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the cone was X or Y controlled explicitly or controlled by
        /// 2 or more intersect lines or points.  These locations are important to know
        /// before evaluating the size relationship between the cone and intersect circle.
        /// </summary>
        private bool ConeXControlled(GdtVerifiedFeature cone) { // Look for duplicate size controls, and across intersect lines
            // The cone counts as located in X directly only when its XControlled flag comes with
            // an explicit X control or an X origin constraint. A flag set only by propagation,
            // such as by IntersectCircleParent2Subs with a false origin flag copied over, does not
            // count here.
            bool bControlled = cone.XControlled && (cone.XControls.Count > 0 || cone.XOriginConstraint);
            if (!bControlled) { // Feature coordinate system derived from applied features
                GdtObjectCollection afeats = cone.Feature.GetAppliedFeatures();
                GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(cone.FeatureReferenceFrame);
                // Otherwise, the first applied intersect point that is justified in a direction
                // whose axis lies within 45 degrees of the cone's U axis locates the cone in X.
                // The search stops at the first such point.
                for (int n = 0; n < afeats.Count; n++) { // Calculate from intersection points
                    // Each point's X, Y and Z axes are tried in that order. A point counts only
                    // through an axis it has located by an explicit control or origin constraint.
                    // The test is strict (> cos45), unlike the >= cos45 tests in the propagation
                    // methods. Each break leaves the for loop over applied features, not just the
                    // axis test.
                    if (afeats[n] is GdtIntersectPoint) {
                        GdtVerifiedFeature intPoint = _sortedFeatures[afeats[n] as GdtFeature];
                        GeoUnitVector intU = (new GeoUnitVector(1, 0, 0)).Transform(intPoint.FeatureReferenceFrame);
                        GeoUnitVector intV = (new GeoUnitVector(0, 1, 0)).Transform(intPoint.FeatureReferenceFrame);
                        GeoUnitVector intW = (new GeoUnitVector(0, 0, 1)).Transform(intPoint.FeatureReferenceFrame);

                        if (intPoint.XControlled) {
                            if (intPoint.XControls.Count > 0 || intPoint.XOriginConstraint) {
                                if (Math.Abs(U.Dot(intU)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                        // Example: a point whose V axis equals the cone's U and which has a Y
                        // control gives |U·intV| = 1, so the cone is located in X even though the
                        // point's own X is not controlled.
                        if (intPoint.YControlled) {
                            if (intPoint.YControls.Count > 0 || intPoint.YOriginConstraint) {
                                if (Math.Abs(U.Dot(intV)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                        if (intPoint.ZControlled) {
                            if (intPoint.ZControls.Count > 0 || intPoint.ZOriginConstraint) {
                                if (Math.Abs(U.Dot(intW)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return bControlled;
        }

        /// <summary>
        /// Determines if the cone was X or Y controlled explicitly or controlled by
        /// 2 or more intersect lines or points.  These locations are important to know
        /// before evaluating the size relationship between the cone and intersect circle.
        /// </summary>
        private bool ConeYControlled(GdtVerifiedFeature cone) { // Look for duplicate size controls, and across intersect lines
            // This mirrors ConeXControlled, with the cone's V axis tested against each point's
            // justified axes.
            bool bControlled = cone.YControlled && (cone.YControls.Count > 0 || cone.YOriginConstraint);
            // The result feeds IntersectCircleSubs2Parent, which passes the cone's V direction on
            // to an intersect circle only when this returns true.
            if (!bControlled) { // Feature coordinate system derived from applied features
                GdtObjectCollection afeats = cone.Feature.GetAppliedFeatures();
                GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(cone.FeatureReferenceFrame);
                for (int n = 0; n < afeats.Count; n++) { // Calculate from intersection points
                    if (afeats[n] is GdtIntersectPoint) {
                        GdtVerifiedFeature intPoint = _sortedFeatures[afeats[n] as GdtFeature];
                        GeoUnitVector intU = (new GeoUnitVector(1, 0, 0)).Transform(intPoint.FeatureReferenceFrame);
                        GeoUnitVector intV = (new GeoUnitVector(0, 1, 0)).Transform(intPoint.FeatureReferenceFrame);
                        GeoUnitVector intW = (new GeoUnitVector(0, 0, 1)).Transform(intPoint.FeatureReferenceFrame);

                        if (intPoint.XControlled) {
                            if (intPoint.XControls.Count > 0 || intPoint.XOriginConstraint) {
                                if (Math.Abs(V.Dot(intU)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                        if (intPoint.YControlled) {
                            if (intPoint.YControls.Count > 0 || intPoint.YOriginConstraint) {
                                if (Math.Abs(V.Dot(intV)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                        // A point's W axis counts as well: a point whose Z is located and whose W
                        // lies along the cone's V locates the cone in Y.
                        if (intPoint.ZControlled) {
                            if (intPoint.ZControls.Count > 0 || intPoint.ZOriginConstraint) {
                                if (Math.Abs(V.Dot(intW)) > cos45) {
                                    bControlled = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return bControlled;
        }

        /// <summary>
        /// Determines if the parent intersect circle belongs relative to the subfeatures.
        /// The subfeature can have up to 1 positional control.
        /// Example: Two x*Z, z*Y pairs of planes on a cone.  There is only one x,y control on the cone. Which plane
        /// subfeature gets it?  
        /// </summary>
        private void IntersectCircleSubs2Parent(GdtVerifiedFeature intersect, GdtVerifiedFeature pln, GdtVerifiedFeature cone) {
            // U and V are the intersect circle's own X and Y directions. Each located cone axis is
            // handed to whichever of them it lies within 45 degrees of.
            GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(intersect.FeatureReferenceFrame);
            GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(intersect.FeatureReferenceFrame);
            // Example: a cone frame rotated 90 degrees about its axis relative to the circle has
            // coneU equal to V. That gives |coneU·U| = 0 and |coneU·V| = 1, so the cone's X
            // location sets the circle's YControlled.
            if (ConeXControlled(cone)) {
                GeoUnitVector coneU = (new GeoUnitVector(1, 0, 0)).Transform(cone.FeatureReferenceFrame);
                if (Math.Abs(coneU.Dot(U)) >= cos45) {
                    intersect.XControlled = true;
                }
                if (Math.Abs(coneU.Dot(V)) >= cos45) {
                    intersect.YControlled = true;
                }
            }
            if (ConeYControlled(cone)) {
                GeoUnitVector coneV = (new GeoUnitVector(0, 1, 0)).Transform(cone.FeatureReferenceFrame);
                if (Math.Abs(coneV.Dot(U)) >= cos45) {
                    intersect.XControlled = true;
                }
                if (Math.Abs(coneV.Dot(V)) >= cos45) {
                    intersect.YControlled = true;
                }
            }
            // Size passes up only when the cone has explicit size controls. A SizeControlled flag
            // with no controls behind it, such as one set by propagation, is not enough.
            if (cone.SizeControlled && cone.SizeControls.Count > 0) { // Size controlled by subfeature
                intersect.SizeControlled = true;
            }
        }

        /// <summary> Determine if parent-subfeature feature are coupled together.  The plane and 
        /// the subfeatures act together to control it.
        /// </summary>
        private void IntersectPointParent2Subs(GdtVerifiedFeature intersect, GdtVerifiedFeature pln, GdtVerifiedFeature intfeat) {
            // planeVector is the plane's nominal normal. Each distance-between direction below is
            // compared against it.
            GdtPlane nomPln = pln.Feature as GdtPlane;
            GeoPlane GP1 = nomPln.GetNomPlane();
            GeoUnitVector planeVector = new GeoUnitVector(GP1.I, GP1.J, GP1.K);
            
            // The distance between subfeatures is parallel to primary axis
            GeoUnitVector axis = null;
            // intfeat.Feature is expected to be a GdtCone or GdtCylinder. axis comes from its
            // nominal I, J, K and is used only in the final Y-direction block.
            if (intfeat.Feature is GdtCone) {
                GdtCone cone = intfeat.Feature as GdtCone;
                GeoCone GC2 = cone.GetNomCone();
                axis = new GeoUnitVector(GC2.I, GC2.J, GC2.K);
            }
            if (intfeat.Feature is GdtCylinder) {
                GdtCylinder cyl = intfeat.Feature as GdtCylinder;
                GeoCylinder GC2 = cyl.GetNomCylinder();
                axis = new GeoUnitVector(GC2.I, GC2.J, GC2.K);
            }

            // planeJustifies says whether the plane locates the point through one of its own
            // controls, and origin holds that control's name for the messages. origin stays
            // "Origin" when no such control is found.
            bool planeJustifies = false;
            string origin = "Origin";

            for (int n = 0; n < pln.ZControls.Count; n++) { //intersect point with more than 1 intersect line as a justification
                if (!(pln.ZControls[n] is GdtTangency)) {
                    planeJustifies = true;
                    origin = pln.ZControls[n].Name;
                    break;
                }
            }

            if (!planeJustifies) { //if there isn't an explicit z control
                // Failing a Z control, the first Rx control that is an angle-between, orientation
                // or circular angle-between justifies the plane if the plane has any applied
                // GdtIntersectLine. The outer break means only that first orientation-type Rx
                // control is examined; later ones are not tried even when no intersect line was
                // found.
                for (int n = 0; n < pln.RxControls.Count; n++) {
                    if (pln.RxControls[n] is GdtAngleBetween || pln.RxControls[n] is GdtOrientation || pln.RxControls[n] is GdtAngleBetweenCircular) {
                        foreach(GdtFeature feat in pln.Feature.GetAppliedFeatures()) {
                            if(feat is GdtIntersectLine) {
                                planeJustifies = true;
                                origin = pln.RxControls[n].Name;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // Look for duplicate location controls
            if (planeJustifies || pln.ZOriginConstraint) { // Only for Intersection Lines as Controllers
                // The point's X, Y and Z controls are searched in that order for a
                // GdtDistanceBetween whose direction lies within 10 degrees of the plane normal
                // (strict > cos10). The !redundant guards stop all three searches at the first
                // hit. Such a distance runs along the direction the plane's own control or origin
                // constraint already fixes, so the plane is flagged over-constrained.
                string name = "Origin";
                bool redundant = false;
                if (!redundant && intersect.XControls.Count > 0) {
                    // if 2 or more distance between controls are aligned, it is redundant with the axis.
                    foreach (GdtAnnotation oc in intersect.XControls) {
                        if (oc is GdtDistanceBetween) {
                            GdtDistanceBetween dtb = oc as GdtDistanceBetween;
                            // Only the alignment of the measured direction with the plane normal
                            // matters here, so Math.Abs makes its sign irrelevant.
                            GeoUnitVector U = DistanceBetweenDirectionVector(dtb);
                            if (Math.Abs(U.Dot(planeVector)) > cos10) {
                                redundant = true;
                                name = dtb.Name;
                                break;
                            }
                        }
                    }
                }

                if (!redundant && intersect.YControls.Count > 0) {
                    // if 2 or more distance between controls are aligned, it is redundant with the axis.
                    foreach (GdtAnnotation oc in intersect.YControls) {
                        if (oc is GdtDistanceBetween) {
                            GdtDistanceBetween dtb = oc as GdtDistanceBetween;
                            GeoUnitVector U = DistanceBetweenDirectionVector(dtb);
                            if (Math.Abs(U.Dot(planeVector)) > cos10) {
                                redundant = true;
                                name = dtb.Name;
                                break;
                            }
                        }
                    }
                }

                if (!redundant && intersect.ZControls.Count > 0) {
                    // if 2 or more distance between controls are aligned, it is redundant with the axis.
                    foreach (GdtAnnotation oc in intersect.ZControls) {
                        if (oc is GdtDistanceBetween) {
                            GdtDistanceBetween dtb = oc as GdtDistanceBetween;
                            GeoUnitVector U = DistanceBetweenDirectionVector(dtb);
                            if (Math.Abs(U.Dot(planeVector)) > cos10) {
                                redundant = true;
                                name = dtb.Name;
                                break;
                            }
                        }
                    }
                }
                if (redundant) {
                    CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    string msgFmt = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCulture);
                    // The message pairs the distance control's name with origin. origin is the
                    // justifying plane control's name, or "Origin" when only pln.ZOriginConstraint
                    // led here.
                    string msg = string.Format(msgFmt, name, origin);
                    if (!_messages.Contains(msg)) {
                        _messages.Add(msg);
                        pln.Messages.Add(msg);
                    }
                    pln.OverConstrained = true;
                }
            }
            if (intersect.XControlled && intersect.YControlled && intersect.ZControlled) { // No refinements possible without all 3...
                // If the supporting feature is already fixed in Rx and Ry, the fully located point
                // also fixes its X and Y.
                if (intfeat.RxControlled && intfeat.RyControlled) {
                    intfeat.XControlled = true;
                    intfeat.YControlled = true;
                }

                // A plane not yet Z controlled gains Z control from the located point. A plane
                // that is already Z controlled is instead checked for a duplicate when the point
                // carries any explicit location control or origin flag.
                if (!pln.ZControlled) { //plane does not have z controls
                    pln.ZControlled = true;
                }
                else if (intersect.XControls.Count > 0 || intersect.XOriginConstraint || intersect.YControls.Count > 0 || intersect.YOriginConstraint || intersect.ZControls.Count > 0 || intersect.ZOriginConstraint) {
                    // Only a plane justified by its own control is reported. A plane that reached
                    // this code only through ZOriginConstraint produces no message here.
                    if (planeJustifies) { //plane is a NEG plane

                        // The message names the point's first Z control if there is one, else its
                        // first Y, else its first X. It uses "Origin" when only origin flags are
                        // set.
                        string controlName = "Origin";
                        if (intersect.ZControls.Count > 0) {
                            controlName = intersect.ZControls[0].Name;
                        } else if (intersect.YControls.Count > 0) {
                            controlName = intersect.YControls[0].Name;
                        } else if (intersect.XControls.Count > 0) {
                            controlName = intersect.XControls[0].Name;
                        }

                        CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string msgFmt = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCulture);
                        string msg = string.Format(msgFmt, controlName, origin);
                        if (!_messages.Contains(msg)) {
                            _messages.Add(msg);
                            pln.Messages.Add(msg);
                        }
                        pln.OverConstrained = true;
                    }
                }

                if (!(intfeat.XControlled && intfeat.YControlled)) { // Feature Coordinate System Derived from Applied Features
                    GdtObjectCollection afeats = intfeat.Feature.GetAppliedFeatures();
                    for (int n = 0; n < afeats.Count; n++) { // Calculate from intersection points
                        if (afeats[n] is GdtIntersectPoint && !afeats[n].Equals(intersect.Feature)) {
                            // IndexOf is used rather than the indexer, so applied points missing
                            // from _sortedFeatures are skipped. Any fully located point other than
                            // this intersect point locates the feature in X and Y.
                            int ip = _sortedFeatures.IndexOf(afeats[n] as GdtFeature);
                            if (ip >= 0) {
                                GdtVerifiedFeature sortPoint = _sortedFeatures[ip];
                                if (sortPoint != null)
                                    if (sortPoint.XControlled && sortPoint.YControlled && sortPoint.ZControlled) {
                                        intfeat.XControlled = true; //Circle can use planes it is composed of as outside controllers
                                        intfeat.YControlled = true;
                                    }
                            }
                        }
                    }
                }
            }

            // Only the point's Y direction is projected onto the supporting feature here, and this
            // runs whether or not the full-location block above did. The direction must not be
            // nearly parallel to the feature axis (|dot| < cos10). It is then given to whichever
            // of the feature's U or V it lies within 45 degrees of. Example: a Y direction square
            // to a cylinder axis and equal to the cylinder's U sets intfeat.XControlled.
            if (intersect.YControlled) { // to determine whether an intersect point is X or Y controlled
                GeoUnitVector axialIntersectVector = (new GeoUnitVector(0, 1, 0)).Transform(intersect.FeatureReferenceFrame);
                double YC = Math.Abs(axialIntersectVector.Dot(axis));
                if (Math.Abs(YC) < cos10) {
                    GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(intfeat.FeatureReferenceFrame);
                    GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(intfeat.FeatureReferenceFrame);

                    if (Math.Abs(U.Dot(axialIntersectVector)) >= cos45) {
                        intfeat.XControlled = true;
                    }
                    if (Math.Abs(V.Dot(axialIntersectVector)) >= cos45) {
                        intfeat.YControlled = true;
                    }
                }
            }
        }
        /// <summary> Determine if parent-subfeature feature are coupled together.  The plane and 
        /// the subfeatures act together to control it.
        /// </summary>
        private void IntersectPointSubs2Parent(GdtVerifiedFeature intersect, GdtVerifiedFeature pln, GdtVerifiedFeature intfeat) {
            GeoUnitVector U = (new GeoUnitVector(1, 0, 0)).Transform(intersect.FeatureReferenceFrame);
            GeoUnitVector V = (new GeoUnitVector(0, 1, 0)).Transform(intersect.FeatureReferenceFrame);

            // The point is marked Z controlled before any direction check, whatever the state of
            // pln or intfeat.
            intersect.ZControlled = true;

            // Only directions of intfeat located by an explicit control or origin constraint pass
            // to the point. Each goes to the point's U or V, whichever it lies within 45 degrees
            // of (>= cos45). Example: intfeat's X axis T equal to the point's V gives |T·U| = 0
            // and |T·V| = 1, so YControlled is set.
            if (intfeat.XControlled) {
                if (intfeat.XControls.Count > 0 || intfeat.XOriginConstraint) {
                    GeoUnitVector T = (new GeoUnitVector(1, 0, 0)).Transform(intfeat.FeatureReferenceFrame);
                    if (Math.Abs(T.Dot(U)) >= cos45) {
                        intersect.XControlled = true;
                    }
                    if (Math.Abs(T.Dot(V)) >= cos45) {
                        intersect.YControlled = true;
                    }
                }
            }
            // The Y direction is handled the same way after X, and both directions may end up
            // setting the same flag.
            if (intfeat.YControlled) {
                if (intfeat.YControls.Count > 0 || intfeat.YOriginConstraint) {
                    GeoUnitVector T = (new GeoUnitVector(0, 1, 0)).Transform(intfeat.FeatureReferenceFrame);
                    if (Math.Abs(T.Dot(U)) >= cos45) {
                        intersect.XControlled = true;
                    }
                    if (Math.Abs(T.Dot(V)) >= cos45) {
                        intersect.YControlled = true;
                    }
                }
            }
        }

        #endregion
        #region Refinement Compare

        /// <summary>
        /// Determine if tol2's constraints are refinements of tol1's constraints
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtAnnotation tol1, GdtAnnotation tol2) {
            // Any pair not matched by a more specific overload is accepted. Overloads are chosen
            // from the compile-time types of the arguments, so a runout held in a
            // GdtAnnotation-typed variable reaches this method and is accepted without checks.
            return true;
        }

        /// <summary>
        /// A circular runout followed by a total runout passes only when the circular tolerance is
        /// strictly smaller. Example: 0.02 circular with 0.05 total returns true; 0.05 with 0.05
        /// records REFINEMENT_TOLERANCE, naming the circular runout first, and returns false. Any
        /// other tol2 type returns true.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtCircularRunout cro, GdtAnnotation tol2) {
            if (tol2 is GdtTotalRunout) {
                GdtTotalRunout tro = tol2 as GdtTotalRunout;
                if (cro.Tolerance >= tro.Tolerance) {
                    CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    string msgFmt = rm.GetString("REFINEMENT_TOLERANCE", uiCulture);
                    string msg = string.Format(msgFmt, cro.Name, tro.Name);
                    if (!_messages.Contains(msg)) {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The same rule applies with the arguments reversed: a circular runout following a total
        /// runout fails unless its tolerance is strictly smaller. So in both overloads only
        /// circular &lt; total passes. A flatness must likewise be strictly smaller than the total
        /// runout: 0.01 flatness under 0.03 total passes, and 0.03 under 0.03 fails.
        /// </summary>
        private bool RefinementCompare(GdtVerifiedFeature vfeat, GdtTotalRunout tro, GdtAnnotation tol2) {
            if (tol2 is GdtCircularRunout) {
                GdtCircularRunout cro = tol2 as GdtCircularRunout;
                if (cro.Tolerance >= tro.Tolerance) {
                    CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    string msgFmt = rm.GetString("REFINEMENT_TOLERANCE", uiCulture);
                    string msg = string.Format(msgFmt, cro.Name, tro.Name);
                    // As in the other overload, the message is stored only once per run, while
                    // false is returned on every failing call.
                    if (!_messages.Contains(msg)) {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            } else if (tol2 is GdtFlatness) {
                GdtFlatness flat = tol2 as GdtFlatness;
                if (flat.Tolerance >= tro.Tolerance) {
                    CultureInfo uiCulture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                    string msgFmt = rm.GetString("REFINEMENT_TOLERANCE", uiCulture);
                    string msg = string.Format(msgFmt, flat.Name, tro.Name);
                    if (!_messages.Contains(msg)) {
                        _messages.Add(msg);
                        vfeat.Messages.Add(msg);
                    }
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
    #endregion
}
