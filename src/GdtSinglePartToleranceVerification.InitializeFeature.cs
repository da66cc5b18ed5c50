/*
 * Prepares a verified feature for single-part tolerance checking. It branches on the runtime type
 * of the feature to build a local reference frame from the nominal geometry, mark which
 * translations, rotations, form and size count as controlled, and list the size dimension types
 * still required as System.Type values. Z comes from the nominal axis or normal. X comes,
 * depending on the branch, from the geometry's own longitude or direction, from a distance-between
 * dimension reaching the feature from another feature, from the caller's xdirection, or from an
 * arbitrary perpendicular. Compound holes scan their subfeatures to count counterbores,
 * countersinks and depths, and patterns recurse into their first member and adopt its frame.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport {
    // GdtSinglePartToleranceVerification Class
    public partial class GdtSinglePartToleranceVerification {

        //-----------------------------------------------------------
        public static void InitializeFeature(GdtVerifiedFeature vfeat,
                                             GeoVector xdirection) {
            
            // Only the size-constraint list is cleared on entry. The controlled flags are not
            // reset: apart from the extrude branch, which writes all of them, and a few explicit
            // assignments, the branches only set flags to true, so a flag already true on entry
            // stays true.
            vfeat.RequiredSizeConstraint.Clear();

            // The type tests run in the order written and only the first matching branch runs, so
            // a feature matching several tests is handled by the earliest one. A feature matching
            // none leaves the frame and flags unchanged and the constraint list empty.
            if (vfeat.Feature is GdtSimpleCircle) {
                GdtSimpleCircle circleFeature = vfeat.Feature as GdtSimpleCircle;
                GeoCircle nomCircle = circleFeature.GetNomCircle();
                
                // The frame origin is the nominal circle's X, Y, Z position.
                GeoPoint origin = 
                    new GeoPoint ( nomCircle.X,
                                   nomCircle.Y,
                                   nomCircle.Z );
                    
                // The nominal I, J, K components give the Z axis of the feature frame.
                GeoVector zVector = 
                    new GeoVector ( nomCircle.I,
                                    nomCircle.J,
                                    nomCircle.K );

                // Fallback X axis: some vector perpendicular to Z from PerpVector, kept only when
                // neither xdirection nor a usable dimension direction replaces it.
                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    // (Z × d) × Z equals d(Z·Z) − Z(Z·d), the part of the caller's direction
                    // perpendicular to Z, scaled by Z's squared length. Example: Z=(0,0,1),
                    // d=(1,0,1) gives Z×d=(0,1,0), then (0,1,0)×Z=(1,0,0).
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                GdtObjectCollection annotations = 
                    new GdtObjectCollection();
                // Collects the annotations applied to the feature into the new empty collection.
                // Only GdtDistanceBetween entries are used below, and a usable one overrides the
                // xdirection result.
                AppliedTolerances(vfeat.Feature, annotations);
                
                foreach (GdtAnnotation dimension in annotations) {
                    // Only distances whose origin feature is some other feature are considered, so
                    // a dimension measured from this feature does not steer its own frame.
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        // The dimension's direction comes back as a unit vector with a validity
                        // flag and is copied into a plain GeoVector for the cross products.
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        GeoVector xvector = 
                            new GeoVector ( xvectorasv.I,
                                            xvectorasv.J,
                                            xvectorasv.K );
                        // A direction is used only when IsValid and its cross product with Z is
                        // longer than 1e-06. For Z=(0,0,1) and a direction (0,0,2) the cross
                        // product is zero, so that dimension is skipped. The first usable
                        // direction, projected perpendicular to Z as for xdirection, wins and ends
                        // the loop.
                        if (xvectorasv.IsValid &&
                            zVector.Cross(xvector).Length() > 1e-06) { 
                            xVector = zVector.Cross(xvector).Cross(
                                                    zVector);
                            break;
                        }
                    }
                }
                
                // Y = Z × X completes a right-handed set: Z=(0,0,1) and X=(1,0,0) give Y=(0,1,0).
                GeoVector yVector = zVector.Cross(xVector);
                    
                // The frame is written from origin, X and Y only; zVector is not passed and serves
                // here just to derive X and Y.
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Every circle kind marks Z and Rz as controlled; the type checks below add more.
                vfeat.ZControlled = true;
                vfeat.RzControlled = true;
                // A threaded GdtCircle or GdtArc gets form and size marked controlled, which
                // suppresses the diameter requirement below. A circle that is neither type gets
                // Rx, Ry and form instead.
                if (circleFeature is GdtCircle) {
                    GdtCircle nomCircleFeature = 
                        circleFeature as GdtCircle;
                    if (nomCircleFeature.IsThreaded) {
                        vfeat.FormControlled = true;
                        vfeat.SizeControlled = true;
                    }
                } else if (circleFeature is GdtArc) {
                    GdtArc nomArcFeature = circleFeature as GdtArc;
                    if (nomArcFeature.IsThreaded) {
                        vfeat.FormControlled = true;
                        vfeat.SizeControlled = true;
                    }
                } else {
                    vfeat.RxControlled = true;
                    vfeat.RyControlled = true;
                    vfeat.FormControlled = true;
                }
                // A diameter is required only when size is not controlled, which also counts a
                // true value left from before the call.
                if (!vfeat.SizeControlled) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                        "MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"));
                }

            } else if (vfeat.Feature is GdtSimpleClosedSlot) {
                GdtSimpleClosedSlot slotFeature = 
                    vfeat.Feature as GdtSimpleClosedSlot;
                // Closed slots skip xdirection and applied dimensions entirely; their frame comes
                // only from the nominal slot.
                GeoClosedSlot nomClosedSlot = 
                    slotFeature.GetNomClosedSlot();

                GeoPoint origin = 
                    new GeoPoint ( nomClosedSlot.X,
                                   nomClosedSlot.Y,
                                   nomClosedSlot.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomClosedSlot.I,
                                    nomClosedSlot.J,
                                    nomClosedSlot.K );

                // The slot's longitude components give X directly, without projection onto the
                // plane normal to Z.
                GeoVector xVector = 
                    new GeoVector ( nomClosedSlot.LongitudeI,
                                    nomClosedSlot.LongitudeJ,
                                    nomClosedSlot.LongitudeK );
                
                GeoVector yVector = zVector.Cross(xVector);

                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Closed slots mark only Z as controlled.
                vfeat.ZControlled = true;
                // isBlind stays false for anything but a GdtCompoundClosedSlot3D, so only that
                // kind can require a depth.
                bool isBlind = false;
                if (vfeat.Feature is GdtClosedSlot3D) {
                    GdtClosedSlot3D slot3DFeature = 
                        vfeat.Feature as GdtClosedSlot3D;
                } else if (vfeat.Feature is GdtCompoundClosedSlot3D) {
                    GdtCompoundClosedSlot3D ccs3DFeature = 
                        vfeat.Feature as GdtCompoundClosedSlot3D;
                    isBlind = ccs3DFeature.IsBlind;
                }
                // Every closed slot requires a length and a width; a blind compound slot adds a
                // depth, for three entries.
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET"));
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET"));
                if (isBlind) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"));
                }

            } else if (vfeat.Feature is GdtSimpleNotch) {
                GdtSimpleNotch notchFeature = 
                    vfeat.Feature as GdtSimpleNotch;
                // Notches build their frame like closed slots: nominal position, nominal axis as
                // Z, longitude as X.
                GeoNotch nomNotch = notchFeature.GetNomNotch();

                GeoPoint origin = 
                    new GeoPoint ( nomNotch.X,
                                   nomNotch.Y,
                                   nomNotch.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomNotch.I,
                                    nomNotch.J,
                                    nomNotch.K );

                // The notch's longitude components give X directly; xdirection and dimensions play
                // no part.
                GeoVector xVector = 
                    new GeoVector ( nomNotch.LongitudeI,
                                    nomNotch.LongitudeJ,
                                    nomNotch.LongitudeK );
                
                GeoVector yVector = zVector.Cross(xVector);

                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Notches mark Z, X and Ry as controlled, more than closed slots, which mark only
                // Z.
                vfeat.ZControlled = true;
                vfeat.XControlled = true;
                vfeat.RyControlled = true;
                // isBlind becomes true only for a blind GdtCompoundNotch; a GdtNotch leaves it
                // false.
                bool isBlind = false;
                if (vfeat.Feature is GdtNotch) {
                    GdtNotch notch3DFeature = 
                        vfeat.Feature as GdtNotch;
                } else if (vfeat.Feature is GdtCompoundNotch) {
                    GdtCompoundNotch cn3DFeature = 
                        vfeat.Feature as GdtCompoundNotch;
                    isBlind = cn3DFeature.IsBlind;
                }
                // Length and width are always required; depth is added only for a blind compound
                // notch.
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET"));
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET"));
                if (isBlind) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"));
                }

            } else if (vfeat.Feature is GdtSimpleCone) {
                GdtSimpleCone coneFeature = vfeat.Feature as GdtSimpleCone;
                // The cone's nominal position and axis give origin and Z. X is chosen exactly as
                // for circles: PerpVector, then xdirection, then the first usable distance-between
                // direction.
                GeoCone nomCone = coneFeature.GetNomCone();
                
                GeoPoint origin = 
                    new GeoPoint ( nomCone.X,
                                   nomCone.Y,
                                   nomCone.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomCone.I,
                                    nomCone.J,
                                    nomCone.K );

                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                GdtObjectCollection annotations = 
                    new GdtObjectCollection();
                AppliedTolerances(vfeat.Feature, annotations);
                
                // Same dimension scan as for circles: other-origin distances only, valid and more
                // than 1e-06 from parallel to Z, first match wins.
                foreach (GdtAnnotation dimension in annotations) {
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        GeoVector xvector = 
                            new GeoVector ( xvectorasv.I,
                                            xvectorasv.J,
                                            xvectorasv.K );
                        if (xvectorasv.IsValid &&
                            zVector.Cross(xvector).Length() > 1e-06) { 
                            xVector = zVector.Cross(xvector).Cross(
                                                    zVector);
                            break;
                        }
                    }
                }
                
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // ZControlled is explicitly set to false, overwriting any true value from before
                // the call, while Rz is marked controlled.
                vfeat.ZControlled = false;
                vfeat.RzControlled = true;
                
                // The cone angle is required unless some GdtCompoundHole among the features
                // returned by GetAppliedFeatures reports this cone as its bottom feature. The loop
                // does not stop at the first match, but one match is enough to clear the flag.
                GdtObjectCollection appliedFeatures =
                    coneFeature.GetAppliedFeatures();
                bool hasNoCompoundHole = true;
                for (int i=0; i < appliedFeatures.Count; i++) {
                    if (appliedFeatures[i] is GdtCompoundHole) {
                        GdtCompoundHole chFeature =
                            appliedFeatures[i] as GdtCompoundHole;
                        if (coneFeature.Equals(
                                chFeature.GetBottomFeature())) {
                            hasNoCompoundHole = false;
                        }
                    }
                }
                if (hasNoCompoundHole) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtConeAngle,GDTAnalysis.NET"));
                }

            } else if (vfeat.Feature is GdtSimpleCylinder) {
                
                // Cylinders use the nominal axis as Z. X comes either from a compound slot or
                // notch the cylinder belongs to, or from the usual dimension scan.
                GdtSimpleCylinder cylinderFeature = 
                    vfeat.Feature as GdtSimpleCylinder;
                GeoCylinder nomCyl = 
                    cylinderFeature.GetNomCylinder();
            
                GeoPoint origin = 
                    new GeoPoint ( nomCyl.X,
                                   nomCyl.Y,
                                   nomCyl.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomCyl.I,
                                    nomCyl.J,
                                    nomCyl.K );
                
                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                // IsCompoundSubFeature returns a feature or null. When the result is a compound
                // closed slot or compound notch, X comes from that feature's longitude, the
                // xdirection result is discarded, and distance dimensions are not consulted.
                GdtFeature compoundsubfeature = IsCompoundSubFeature(
                                                    cylinderFeature);
                if (compoundsubfeature != null &&
                    (compoundsubfeature is GdtCompoundClosedSlot3D ||
                     compoundsubfeature is GdtCompoundNotch)) {
                    if (compoundsubfeature is GdtCompoundClosedSlot3D) {
                        GdtCompoundClosedSlot3D cs3dfeature =
                            compoundsubfeature as GdtCompoundClosedSlot3D;
                        GeoClosedSlot nomClosedSlot =
                            cs3dfeature.GetNomClosedSlot();
                        // Unlike the dimension path, this longitude is used as is, without
                        // projection onto the plane normal to Z.
                        xVector = new GeoVector(nomClosedSlot.LongitudeI,
                                                nomClosedSlot.LongitudeJ,
                                                nomClosedSlot.LongitudeK);
                    } else {
                        GdtCompoundNotch cn3dfeature =
                            compoundsubfeature as GdtCompoundNotch;
                        GeoNotch nomNotch =
                            cn3dfeature.GetNomNotch();
                        xVector = new GeoVector(nomNotch.LongitudeI,
                                                nomNotch.LongitudeJ,
                                                nomNotch.LongitudeK);
                    }
                } else {
                    // With no slot or notch owner, X follows the same dimension rule as circles
                    // and cones.
                    GdtObjectCollection annotations = 
                        new GdtObjectCollection();
                    AppliedTolerances(vfeat.Feature, annotations);
                
                    foreach (GdtAnnotation dimension in annotations) {
                        if (dimension is GdtDistanceBetween && 
                            (!vfeat.Feature.Equals(
                                ((GdtDistanceBetween)dimension).OriginFeature))) {
                            GeoUnitVector xvectorasv =
                                DistanceBetweenDirectionVector(
                                    dimension as GdtDistanceBetween); 
                            GeoVector xvector = 
                                new GeoVector ( xvectorasv.I,
                                                xvectorasv.J,
                                                xvectorasv.K );
                            if (xvectorasv.IsValid &&
                                zVector.Cross(xvector).Length() > 1e-06) { 
                                xVector = zVector.Cross(xvector).Cross(
                                                        zVector);
                                break;
                            }
                        }
                    }
                }
                
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Cylinders mark Z and Rz as controlled, like circles, but never Rx or Ry.
                vfeat.ZControlled = true;
                vfeat.RzControlled = true;
                // Only a threaded GdtCylinder marks form and size controlled. Any other cylinder
                // needs a diameter unless SizeControlled was already true.
                if (cylinderFeature is GdtCylinder) {
                    GdtCylinder nomCylinder = 
                        cylinderFeature as GdtCylinder;
                    if (nomCylinder.IsThreaded) {
                        vfeat.FormControlled = true;
                        vfeat.SizeControlled = true;
                    }
                }
                if (!vfeat.SizeControlled) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                "MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"));
                }
            } else if (vfeat.Feature is GdtSimpleEllipse) {
                GdtSimpleEllipse ellipseFeature = 
                    vfeat.Feature as GdtSimpleEllipse;
                // Ellipses take X from the nominal longitude, like slots, so xdirection and
                // dimensions do not affect them.
                GeoEllipse nomEllipse = 
                    ellipseFeature.GetNomEllipse();

                GeoPoint origin = 
                    new GeoPoint ( nomEllipse.X,
                                   nomEllipse.Y,
                                   nomEllipse.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomEllipse.I,
                                    nomEllipse.J,
                                    nomEllipse.K );

                GeoVector xVector = 
                    new GeoVector ( nomEllipse.LongitudeI,
                                    nomEllipse.LongitudeJ,
                                    nomEllipse.LongitudeK );
                
                GeoVector yVector = zVector.Cross(xVector);

                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Only Z is marked controlled; a length and a width are both required.
                vfeat.ZControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtLength,GDTAnalysis.NET"));
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtSimpleLine) {
                GdtSimpleLine lineFeature = vfeat.Feature as GdtSimpleLine;
                // Lines choose X like circles: PerpVector, then xdirection, then the first usable
                // distance-between direction.
                GeoLine nomLine = lineFeature.GetNomLine();
                
                GeoPoint origin = 
                    new GeoPoint ( nomLine.X,
                                   nomLine.Y,
                                   nomLine.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomLine.I,
                                    nomLine.J,
                                    nomLine.K );

                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                GdtObjectCollection annotations = 
                    new GdtObjectCollection();
                AppliedTolerances(vfeat.Feature, annotations);
                
                foreach (GdtAnnotation dimension in annotations) {
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        GeoVector xvector = 
                            new GeoVector ( xvectorasv.I,
                                            xvectorasv.J,
                                            xvectorasv.K );
                        if (xvectorasv.IsValid &&
                            zVector.Cross(xvector).Length() > 1e-06) { 
                            xVector = zVector.Cross(xvector).Cross(
                                                    zVector);
                            break;
                        }
                    }
                }
                
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Lines mark Z and Rz as controlled.
                vfeat.ZControlled = true;
                vfeat.RzControlled = true;
                // SizeControlled is set, so nothing is added to RequiredSizeConstraint. Form is
                // marked controlled for every line kind except a GdtLine.
                vfeat.SizeControlled = true;
                if (!(vfeat.Feature is GdtLine)) {
                    vfeat.FormControlled = true;
                }

            } else if (vfeat.Feature is GdtSimplePlane) {
                GdtSimplePlane planeFeature = 
                    vfeat.Feature as GdtSimplePlane;
                GeoPlane nomPlane = planeFeature.GetNomPlane();
                
                GeoPoint origin = 
                    new GeoPoint ( nomPlane.X,
                                   nomPlane.Y,
                                   nomPlane.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomPlane.I,
                                    nomPlane.J,
                                    nomPlane.K );

                // A plane's X axis comes only from PerpVector; xdirection and dimensions are
                // ignored for planes.
                GeoVector xVector = zVector.PerpVector();
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Planes mark X, Y and Rz plus size as controlled, and no size constraint is
                // required for any plane.
                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.RzControlled = true;
                vfeat.SizeControlled = true;
                // Form is marked controlled unless the feature is a GdtPlane.
                if (planeFeature is GdtPlane) {
                    GdtPlane nomPlaneFeature = 
                        planeFeature as GdtPlane;
                } else {
                    vfeat.FormControlled = true;
                }

            } else if (vfeat.Feature is GdtOpenSlot) {
                GdtOpenSlot slotFeature = vfeat.Feature as GdtOpenSlot;
                GeoOpenSlot nomSlot = slotFeature.GetNomOpenSlot();
                
                GeoPoint origin = 
                    new GeoPoint ( nomSlot.X,
                                   nomSlot.Y,
                                   nomSlot.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomSlot.I,
                                    nomSlot.J,
                                    nomSlot.K );

                // Open slots, like planes, take X only from PerpVector.
                GeoVector xVector = zVector.PerpVector();
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Open slots mark X, Y, Rz and form as controlled and require one width.
                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.RzControlled = true;
                vfeat.FormControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtCompoundWidth) {
                GdtCompoundWidth cwFeature = vfeat.Feature as GdtCompoundWidth;
                GeoOpenSlot nomCompoundWidth = cwFeature.GetNomCompoundWidth();
                
                GeoPoint origin = 
                    new GeoPoint ( nomCompoundWidth.X,
                                   nomCompoundWidth.Y,
                                   nomCompoundWidth.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomCompoundWidth.I,
                                    nomCompoundWidth.J,
                                    nomCompoundWidth.K );

                // A compound width is handled exactly like an open slot, but its nominal geometry
                // comes from GetNomCompoundWidth.
                GeoVector xVector = zVector.PerpVector();
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.RzControlled = true;
                vfeat.FormControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtWidth,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtCompoundWedge) {
                GdtCompoundWedge wdFeature = 
                    vfeat.Feature as GdtCompoundWedge;
                // Compound wedges take X from the nominal wedge direction, with no projection and
                // no xdirection or dimension input.
                GeoWedge nomCompoundWedge = wdFeature.GetNomCompoundWedge();
                
                GeoPoint origin = 
                    new GeoPoint ( nomCompoundWedge.X,
                                   nomCompoundWedge.Y,
                                   nomCompoundWedge.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( nomCompoundWedge.I,
                                    nomCompoundWedge.J,
                                    nomCompoundWedge.K );

                GeoVector xVector = 
                    new GeoVector ( nomCompoundWedge.DirectionI,
                                    nomCompoundWedge.DirectionJ,
                                    nomCompoundWedge.DirectionK );
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Wedges mark X, Y, Rz and form as controlled and require an angle size.
                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.RzControlled = true;
                vfeat.FormControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtAngleSize,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtSimplePoint) {
                GdtSimplePoint pointFeature = vfeat.Feature as GdtSimplePoint;
                GeoPoint nomPoint = pointFeature.GetNomPoint();
                // A point has no axis of its own, so Z comes from its nominal vector.
                GeoUnitVector zVectorZ = pointFeature.GetNomVector();
                    
                GeoPoint origin = 
                    new GeoPoint ( nomPoint.X,
                                   nomPoint.Y,
                                   nomPoint.Z );
                    
                GeoVector zVector = 
                    new GeoVector ( zVectorZ.I,
                                    zVectorZ.J,
                                    zVectorZ.K );

                // X starts as a perpendicular of that vector or the projected xdirection; the
                // dimension directions collected below may replace both X and Z.
                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                GdtObjectCollection annotations = 
                    new GdtObjectCollection();
                AppliedTolerances(vfeat.Feature, annotations);
                // Up to two dimension directions are collected, where the other branches take one.
                GeoVector firstDimVector = null;
                GeoVector secondDimVector = null;
                
                foreach (GdtAnnotation dimension in annotations) {
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        GeoVector xvector = 
                            new GeoVector ( xvectorasv.I,
                                            xvectorasv.J,
                                            xvectorasv.K );
                        // The first valid direction fills firstDimVector. The next valid one fills
                        // secondDimVector even if it is parallel to the first, and the scan then stops.
                        if (xvectorasv.IsValid && firstDimVector==null ) {
                            firstDimVector = xvector;
                        } else if (xvectorasv.IsValid &&
                                   secondDimVector==null) {
                            secondDimVector = xvector;
                            break;
                        }
                    }
                }
                // With two directions whose cross product is longer than 1e-06, X is the first and
                // Z is their cross product, replacing the nominal vector. Example: first (1,0,0)
                // and second (0,1,0) give Z=(0,0,1) and then Y=(0,1,0).
                if (firstDimVector!=null && 
                    secondDimVector!=null && 
                    firstDimVector.Cross(secondDimVector).Length() > 1e-06) {
                    // superfluous dimensions
                    xVector = firstDimVector;
                    zVector = firstDimVector.Cross(secondDimVector);
                } else if (firstDimVector!=null &&
                           firstDimVector.Cross(zVector).Length() > 1e-06) {
                    // normal along with one dimension
                    xVector = firstDimVector;
                    // With one usable direction f not parallel to the nominal vector n, X is f and
                    // Z is (f × n) × f, the part of n perpendicular to f. Example: f=(1,0,0),
                    // n=(1,0,1) gives f×n=(0,−1,0) and Z=(0,0,1). If neither case holds, the
                    // earlier X and the nominal Z stay.
                    zVector = firstDimVector.Cross(zVector).Cross(firstDimVector);
                }
                // Y is recomputed from whichever Z and X the cases above left.
                GeoVector yVector = zVector.Cross(xVector);
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Points mark all three rotations and size as controlled, and form too unless the
                // feature is a GdtPoint. No translation flag is set and no size is required.
                vfeat.RxControlled = true;
                vfeat.RyControlled = true;
                vfeat.RzControlled = true;
                vfeat.SizeControlled = true;
                if (!(vfeat.Feature is GdtPoint)) {
                    vfeat.FormControlled = true;
                }
                
            } else if (vfeat.Feature is GdtSimpleSphere) {
                GdtSimpleSphere sphereFeature = 
                    vfeat.Feature as GdtSimpleSphere;
                GeoSphere nomSphere = sphereFeature.GetNomSphere();
                
                GeoPoint origin = 
                    new GeoPoint ( nomSphere.X,
                                   nomSphere.Y,
                                   nomSphere.Z );
                    
                // A sphere has no axis, so Z is fixed to (0,0,1) and X starts as a perpendicular
                // of it or the projected xdirection.
                GeoVector zVector = new GeoVector( 0.0, 0.0, 1.0 );

                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                // Y is computed from the starting X before the dimension scans, which may replace
                // X and Y separately.
                GeoVector yVector = zVector.Cross(xVector);

                GdtObjectCollection annotations = 
                    new GdtObjectCollection();
                AppliedTolerances(vfeat.Feature, annotations);
                
                // First pass: the first valid direction, with no parallel test, is written into
                // xVector in place through IJK, and Y becomes some perpendicular of it.
                foreach (GdtAnnotation dimension in annotations) {
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        if (xvectorasv.IsValid) {
                            xVector.IJK ( xvectorasv.I,
                                          xvectorasv.J,
                                          xvectorasv.K );
                            yVector = xVector.PerpVector();
                            break;
                        }
                    }
                }
                // Second pass, again from the start: the first valid direction whose cross product
                // with the new X is longer than 1e-06 becomes Y as given, without projection. If
                // none exists, Y keeps its first-pass value. With directions (1,0,0) then (0,1,0),
                // the first is skipped as parallel, so X=(1,0,0) and Y=(0,1,0).
                foreach (GdtAnnotation dimension in annotations) {
                    if (dimension is GdtDistanceBetween && 
                        (!vfeat.Feature.Equals(
                            ((GdtDistanceBetween)dimension).OriginFeature))) {
                        GeoUnitVector xvectorasv =
                            DistanceBetweenDirectionVector(
                                dimension as GdtDistanceBetween); 
                        GeoVector xvector = 
                            new GeoVector ( xvectorasv.I,
                                            xvectorasv.J,
                                            xvectorasv.K );
                        if (xvectorasv.IsValid &&
                            xVector.Cross(xvector).Length() > 1e-06) { 
                            yVector = xvector;
                            break;
                        }
                    }
                }
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // Spheres mark all rotations as controlled, leave translations as they were, and
                // require one diameter.
                vfeat.RxControlled = true;
                vfeat.RyControlled = true;
                vfeat.RzControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtFillet) {

                // No frame is built for fillets. All six degrees of freedom and form are marked
                // controlled, and a radius is required.
                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.ZControlled = true;
                vfeat.RxControlled = true;
                vfeat.RyControlled = true;
                vfeat.RzControlled = true;
                vfeat.FormControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtRadius,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtChamfer) {

                // Chamfers are handled like fillets, but two GdtChamferDimension entries are
                // added, so the list holds that type twice.
                vfeat.XControlled = true;
                vfeat.YControlled = true;
                vfeat.ZControlled = true;
                vfeat.RxControlled = true;
                vfeat.RyControlled = true;
                vfeat.RzControlled = true;
                vfeat.FormControlled = true;
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtChamferDimension,GDTAnalysis.NET"));
                vfeat.RequiredSizeConstraint.Add(Type.GetType(
                    "MidaVex.GdtAnalysis.GdtChamferDimension,GDTAnalysis.NET"));

            } else if (vfeat.Feature is GdtCompoundHole) {
                // A compound hole's requirements come from its subfeatures: the smallest cylinder
                // sets the frame and may count as threaded, and the counters collected during the
                // scan decide how many entries are added afterwards.
                GdtCompoundHole chFeature =
                    vfeat.Feature as GdtCompoundHole;
                GdtAppliedFeatureCollection subfeatures =
                    chFeature.GetSubFeatures();
                // countCones, countPlanes and countCylinders drive the number of countersink,
                // depth and counterbore entries added after the scan.
                int countCones = 0;
                int countPlanes = 0;
                // Blindness adds a depth only when the hole is blind and also has a bottom
                // feature.
                bool isBlind = chFeature.IsBlind &&
                               (chFeature.GetBottomFeature() != null);
                // When there are no subfeatures, isThreaded stays true, so no diameter is
                // required and the frame is left untouched.
                bool isThreaded = true;
                int countCylinders = 0;
                if (subfeatures != null) {
                    // With subfeatures present, a diameter is required unless a threaded cone or a
                    // threaded cylinder sets isThreaded back to true.
                    isThreaded = false;
                    GdtSimpleCylinder smallestCylinder = null;
                    // radius starts at 9.99999e+100, so the first cylinder whose R is below it
                    // becomes the smallest.
                    double radius = 9.99999e+100;
                    for (int i=0; i<subfeatures.Count; i++) {
                        // Each subfeature falls into at most one branch of this else-if chain,
                        // tested in order, so a GdtCone never reaches the later GdtSimpleCone
                        // test. Planes and cones equal to the bottom feature are skipped; each
                        // other plane counts as one step needing a depth.
                        if (subfeatures[i].Feature is GdtPlane &&
                            (!subfeatures[i].Feature.Equals(
                                chFeature.GetBottomFeature()))) {
                            countPlanes = countPlanes + 1;
                        } else if (subfeatures[i].Feature is GdtSimpleCylinder) {
                            countCylinders = countCylinders + 1;
                            GdtSimpleCylinder cyl = 
                                subfeatures[i].Feature as
                                GdtSimpleCylinder;
                            GeoCylinder nomCylinder = 
                                cyl.GetNomCylinder();
                            // Cylinders are counted while the smallest radius is tracked. One
                            // whose radius is not smaller but within 1e-05 of the current smallest
                            // is uncounted again, so radii 5, 3, 3 give countCylinders 2 and a
                            // smallest R of 3.
                            if (nomCylinder.R < radius) {
                                radius = nomCylinder.R;
                                smallestCylinder = cyl;
                            } else {
                                if (Math.Abs(nomCylinder.R - radius) < 1e-05) {
                                    countCylinders = countCylinders - 1;
                                }
                            }
                        } else if (subfeatures[i].Feature is GdtCone &&
                                   (!subfeatures[i].Feature.Equals(
                                        chFeature.GetBottomFeature()))) {
                            // isThreaded takes this cone's IsThreaded value. When it is true,
                            // form and size are marked controlled; otherwise the cone is counted
                            // as a countersink. A later cone overwrites the value.
                            isThreaded = ((GdtCone)
                                             (subfeatures[i].Feature)).IsThreaded;
                            if (isThreaded) {
                                vfeat.FormControlled = true;
                                vfeat.SizeControlled = true;
                            } else {
                                countCones = countCones + 1;
                            }
                        } else if (subfeatures[i].Feature is GdtSimpleCone &&
                                   (!subfeatures[i].Feature.Equals(
                                        chFeature.GetBottomFeature()))) {
                            // could be sunk hole or threaded hole
                            countCones = countCones + 1;
                        }
                    }
                    // The frame is built from the smallest cylinder, treated as the main bore.
                    // With no cylinder among the subfeatures, no frame is written and no
                    // degree-of-freedom flags are set here.
                    if (smallestCylinder != null) {
                        GeoCylinder nomCylinder = 
                            smallestCylinder.GetNomCylinder();
                    
                        GeoPoint origin = 
                            new GeoPoint ( nomCylinder.X,
                                           nomCylinder.Y,
                                           nomCylinder.Z );
                    
                        GeoVector zVector = 
                            new GeoVector ( nomCylinder.I,
                                            nomCylinder.J,
                                            nomCylinder.K );
                
                        // X follows the usual order: PerpVector of the bore axis, then the
                        // projected xdirection, then a usable distance-between direction.
                        GeoVector xVector = zVector.PerpVector();
                        if (xdirection!=null) {
                            xVector = zVector.Cross(xdirection).Cross(zVector);
                        }

                        GdtObjectCollection annotations = 
                            new GdtObjectCollection();
                        // Dimensions are gathered for the compound hole itself, not for the bore
                        // cylinder, so distances to the hole steer X.
                        AppliedTolerances(vfeat.Feature, annotations);
                
                        foreach (GdtAnnotation dimension in annotations) {
                            if (dimension is GdtDistanceBetween && 
                                (!vfeat.Feature.Equals(
                                     ((GdtDistanceBetween)dimension).OriginFeature))) {
                                GeoUnitVector xvectorasv =
                                    DistanceBetweenDirectionVector(
                                      dimension as GdtDistanceBetween); 
                                GeoVector xvector = 
                                    new GeoVector ( xvectorasv.I,
                                                    xvectorasv.J,
                                                    xvectorasv.K );
                                if (xvectorasv.IsValid &&
                                    zVector.Cross(xvector).Length() > 1e-06) { 
                                    xVector = zVector.Cross(xvector).Cross(
                                                            zVector);
                                    break;
                                }
                            }
                        }
                
                        // Y = Z × X, using the bore axis as Z.
                        GeoVector yVector = zVector.Cross(xVector);
                    
                        vfeat.FeatureReferenceFrame.Transform(
                            origin, xVector, yVector);

                        // Only Z and Rz are marked controlled for a compound hole, from its main
                        // bore.
                        vfeat.ZControlled = true;
                        vfeat.RzControlled = true;
                        if (smallestCylinder is GdtCylinder) {
                            GdtCylinder nomCylinderFeature = 
                                smallestCylinder as GdtCylinder;
                            // A threaded main bore clears the diameter requirement. Form and size
                            // are marked controlled only when the scan finds no subfeature other
                            // than the main bore and GdtPlanes.
                            if (nomCylinderFeature.IsThreaded) {
                                isThreaded = true;
                                bool hasfemalefeature = false;
                                // The scan stops at the first subfeature that is neither a
                                // GdtPlane nor the main bore, so any cone or second cylinder
                                // blocks the form and size marks.
                                for (int i=0; 
                                     (!hasfemalefeature && i<subfeatures.Count); 
                                     i++) {
                                    if (!(subfeatures[i].Feature is GdtPlane) &&
                                        !smallestCylinder.Equals(subfeatures[i].Feature)) {
                                        hasfemalefeature = true;
                                    }
                                }
                                if (!hasfemalefeature) {
                                    vfeat.FormControlled = true;
                                    vfeat.SizeControlled = true;
                                }
                            }
                        }
                    }
                }
                // The diameter requirement follows the final isThreaded value after both the
                // subfeature scan and the main-bore check.
                if (!isThreaded) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                     "MidaVex.GdtAnalysis.GdtDiameter,GDTAnalysis.NET"));
                }
                // Each countersink cone adds an angle and a diameter, so two cones give four
                // entries.
                for (int i=0; i < countCones; i++) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                     "MidaVex.GdtAnalysis.GdtCounterSinkAngle,GDTAnalysis.NET"));
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                     "MidaVex.GdtAnalysis.GdtCounterSinkDiameter,GDTAnalysis.NET"));
                }
                // Each non-bottom plane adds one depth.
                for (int i=0; i < countPlanes; i++) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                     "MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"));
                }
                // A blind hole with a bottom feature adds one more depth on top of the per-plane
                // depths.
                if (isBlind) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                     "MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"));
                }
                // Unless the hole type is CounterSunk, every cylinder beyond the first adds a
                // counterbore. With zero or one cylinder the loop runs zero times.
                if (!(chFeature.CompoundType() ==
                      GdtCompoundHole.GdtCompoundHoleType.CounterSunk)) {
                    for (int i=0; i < (countCylinders - 1); i++) {
                        vfeat.RequiredSizeConstraint.Add(Type.GetType(
                            "MidaVex.GdtAnalysis.GdtCounterBore,GDTAnalysis.NET"));
                    }
                }
                // SizeControlled is recomputed from the list, overwriting any true value set for
                // threaded cones or bores: the hole counts as size-controlled only when nothing is
                // required. Example: two cylinders of different radius, one non-bottom plane and
                // one unthreaded cone, in a hole that is neither blind nor CounterSunk, give
                // Diameter, CounterSinkAngle, CounterSinkDiameter, Depth and CounterBore. That is
                // five entries, so SizeControlled is false.
                vfeat.SizeControlled = (vfeat.RequiredSizeConstraint.Count == 0);
                
            } else if (vfeat.Feature is GdtExtrude) {
                GdtExtrude exFeature = 
                    vfeat.Feature as GdtExtrude;
                // Every flag is reset to false first; this is the only branch that clears them
                // all.
                vfeat.XControlled = false;
                vfeat.YControlled = false;
                vfeat.ZControlled = false;
                vfeat.RxControlled = false;
                vfeat.RyControlled = false;
                vfeat.RzControlled = false;
                vfeat.FormControlled = false;
                // Size counts as controlled unless the extrude is blind and has both a reference
                // feature and a bottom feature.
                vfeat.SizeControlled = !(
                    exFeature.IsBlind &&
                    (exFeature.GetReferenceFeature() != null) &&
                    (exFeature.GetBottomFeature() != null));
                            
                // Z comes from the extrude's nominal normal. X starts as a perpendicular of it or
                // the projected xdirection.
                GeoUnitVector zVectorZ = exFeature.GetNomNormal();
                
                GeoVector zVector = 
                    new GeoVector ( zVectorZ.I,
                                    zVectorZ.J,
                                    zVectorZ.K );

                GeoVector xVector = zVector.PerpVector();
                if (xdirection!=null) {
                    xVector = zVector.Cross(xdirection).Cross(zVector);
                }

                GeoVector yVector = zVector.Cross(xVector);
                
                // The origin stays default-constructed unless a plane subfeature supplies one.
                GeoPoint origin = new GeoPoint();
                GdtAppliedFeatureCollection subfeatures = 
                    exFeature.GetSubFeatures();

                // The first GdtPlane subfeature sets the origin at its nominal point and orients X
                // from its normal n: Y = Z × n and X = Y × Z, the part of n perpendicular to Z.
                // Example: Z=(0,0,1) and n=(1,0,0) give Y=(0,1,0) and X=(1,0,0).
                for (int i=0; i < subfeatures.Count; i++) {
                    GdtAppliedFeature pfeat = subfeatures[i];
                    if (pfeat.Feature as GdtPlane != null) {
                        GdtPlane planeFeature = pfeat.Feature as GdtPlane;
                        GeoPlane nomPlane = planeFeature.GetNomPlane();
                        origin = 
                            new GeoPoint ( nomPlane.X,
                                         nomPlane.Y,
                                         nomPlane.Z );
                        xVector = 
                            new GeoVector ( nomPlane.I,
                                        nomPlane.J,
                                        nomPlane.K );
                        yVector = zVector.Cross(xVector);
                        xVector = yVector.Cross(zVector);
                        break;
                    }
                }
                    
                vfeat.FeatureReferenceFrame.Transform(
                    origin, xVector, yVector);

                // A depth is required whenever the extrude is blind, independent of the reference
                // and bottom features tested above.
                if (exFeature.IsBlind) {
                    vfeat.RequiredSizeConstraint.Add(Type.GetType(
                        "MidaVex.GdtAnalysis.GdtDepth,GDTAnalysis.NET"));
                }

            } else if (vfeat.Feature is GdtPattern) {

                GdtPattern ptFeature = 
                    vfeat.Feature as GdtPattern;
                GdtAppliedFeatureCollection subfeatures = 
                    ptFeature.GetSubFeatures();

                // An empty pattern leaves the frame unchanged and sets no flags or required sizes.
                if (subfeatures.Count > 0) {
                    // The first member is initialized on a fresh GdtVerifiedFeature, recursively
                    // and with the same xdirection, only to obtain its frame. Its flags and
                    // required sizes are not copied to the pattern.
                    GdtVerifiedFeature firstvfeature = 
                                       new GdtVerifiedFeature();
                    firstvfeature.Feature = subfeatures[0].Feature;
                    InitializeFeature(firstvfeature, xdirection);
                    // The images of the default point and of the unit X and Y vectors under the
                    // member's frame become the pattern's origin and axes, so the pattern shares
                    // its first member's frame.
                    GeoPoint origin = new GeoPoint().Transform(
                        firstvfeature.FeatureReferenceFrame);
                    GeoVector xVector = new GeoVector(1.0,0.0,0.0)
                        .Transform(firstvfeature.FeatureReferenceFrame);
                    GeoVector yVector = new GeoVector(0.0,1.0,0.0)
                        .Transform(firstvfeature.FeatureReferenceFrame);
                    
                    vfeat.FeatureReferenceFrame.
                        Transform(origin, xVector, yVector);
                    
                }
            }
        }
    }
}
