/*
 * Collects the annotations that apply to a feature of a part and decides whether given tolerances
 * control a feature's size or its rotation and translation along a direction. VerifyTolerances
 * checks each unsuppressed annotation of _part against any standard and copies the error strings
 * of failing ones into _messages. AppliedTolerances walks recursively from a feature into its
 * applied patterns, compound holes and extrudes, and into the cylinders of a compound hole. A
 * visited collection is shared across the whole walk, and RemoveCompoundAnnotation drops hole
 * annotations that point at the wrong sub-feature. The ControlsSize overloads sort a tolerance
 * into depth, width or length using the FindAdditionalCompound helpers, while ControlsR and
 * ControlsT compare axis vectors with vecR against one fixed dot-product threshold.
 */
using System;


using MidaVex.Geometry;

using GdtObject = MidaVex.GdtAnalysis.GdtObject;
using GdtObjectCollection = MidaVex.GdtAnalysis.GdtObjectCollection;
using GdtFeature = MidaVex.GdtAnalysis.GdtFeature;
using GdtCompoundHole = MidaVex.GdtAnalysis.GdtCompoundHole;
using GdtAppliedFeature = MidaVex.GdtAnalysis.GdtAppliedFeature;
using GdtAppliedFeatureCollection = MidaVex.GdtAnalysis.GdtAppliedFeatureCollection;
using GdtSimpleCylinder = MidaVex.GdtAnalysis.GdtSimpleCylinder;
using GdtPattern = MidaVex.GdtAnalysis.GdtPattern;
using GdtDiameter = MidaVex.GdtAnalysis.GdtDiameter;
using IMeasurePoints = MidaVex.GdtAnalysis.IMeasurePoints;

namespace MidaVex.GdtAnalysisSupport {
public partial class GdtSinglePartToleranceVerification {
    // Methods
    private void VerifyTolerances() {
        // Suppressed annotations are skipped entirely. Messages are gathered only when
        // CheckPerStandard returns false, and every error string of that annotation is appended in
        // order.
        for (int i = 0; i < _part.Annotations.Count; i++) {
            if (!_part.Annotations[i].IsSuppressed) {
                if (!_part.Annotations[i].CheckPerStandard(GdtObject.GdtStandard.Any_Standard, true)) {
                    GdtAnalysis.ErrorMessageCollection msgs = _part.Annotations[i].ErrorMessages;
                    // The message count is read once before the inner loop runs.
                    long cnt = msgs.Count;
                    for (int j = 0; j < cnt; j++) {
                        this._messages.Add(msgs[j].ErrorString);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Public entry point. It starts a fresh visited set and passes eliminatePatTols as false, so
    /// pattern-controlling annotations on feat itself are kept. Results are appended to the
    /// caller's collection, which is not cleared first.
    /// </summary>
    public static void AppliedTolerances(GdtAnalysis.GdtFeature feat, GdtAnalysis.GdtObjectCollection applied) {
        GdtFeatureCollection checkFeatures = new GdtFeatureCollection();
        AppliedTolerances(feat, applied, false, checkFeatures);
    }

    /// <summary>
    /// Returns true for a diameter or radius whose pattern treatment is EachProvided, and for any
    /// pattern angle-between annotation. Every other type returns false, and so does a null
    /// argument, because the is tests fail on null.
    /// </summary>
    private static bool PatternControl(GdtAnalysis.GdtAnnotation anno) {
        bool cntrl = false;
        if (anno is GdtAnalysis.GdtDiameter) {
            GdtAnalysis.GdtDiameter tol = anno as GdtAnalysis.GdtDiameter;
            cntrl = tol.PatternTreatment == GdtAnalysis.GdtDimensionTolerance.GdtPatternTreatmentType.EachProvided;
        } else if (anno is GdtAnalysis.GdtRadius) {
            GdtAnalysis.GdtRadius tol = anno as GdtAnalysis.GdtRadius;
            cntrl = tol.PatternTreatment == GdtAnalysis.GdtDimensionTolerance.GdtPatternTreatmentType.EachProvided;
        } else if (anno is GdtAnalysis.GdtPatternAngleBetween) {
            cntrl = true;
        }
        return cntrl;
    }

    /// <summary>
    /// Recursive worker. The checkFeatures collection acts as a visited set shared by every level
    /// of the recursion. A feature reached by two paths therefore contributes its annotations once,
    /// and cyclic references end the walk.
    /// </summary>
    private static void AppliedTolerances(GdtAnalysis.GdtFeature feat, GdtAnalysis.GdtObjectCollection applied, bool eliminatePatTols, GdtFeatureCollection checkFeatures) {
        // Verify that feat has not been checked before.
        if (checkFeatures.Contains(feat) == true) {
            return;
        }
        // The feature is marked before any recursion, so a later call that reaches it again
        // returns at once.
        checkFeatures.Add(feat);
        // Get annotations with feature as tolerance feature or feature of size.
        GdtAnalysis.GdtObjectCollection applied1 = feat.GetAppliedAnnotations();
        for (int i = 0; i < applied1.Count; i++) {
            // Statistical dimension tolerances are left out, except chamfer dimensions, which pass
            // this filter whatever their type.
            if (applied1[i] is GdtAnalysis.GdtDimensionTolerance) {
                if (applied1[i] is GdtAnalysis.GdtChamferDimension) {
                    // do not exclude chamfer dimensions
                }
                else {
                    GdtAnalysis.GdtDimensionTolerance tol = applied1[i] as GdtAnalysis.GdtDimensionTolerance;
                    if (tol.Type == GdtAnalysis.GdtDimensionTolerance.GdtDimensionType.Statistical) {
                        // Skip statistical dimensions.
                        continue;
                    }
                }
            }
            // When eliminatePatTols is true, annotations that PatternControl flags are dropped.
            // The Contains test keeps the collection free of duplicates, so each annotation stays
            // at the position where it was first added.
            if (eliminatePatTols == false || PatternControl(applied1[i] as GdtAnalysis.GdtAnnotation) == false) {
                if (applied.Contains(applied1[i]) == false) {
                    applied.Add(applied1[i]);
                }
            }
        }
        // Get annotations with features that are parts of this feature.
        GdtAnalysis.GdtObjectCollection applied2 = feat.GetAppliedFeatures();
        // Get annotations on the sub features.
        for (int i = 0; i < applied2.Count; i++) {
            // Patterns are walked with eliminatePatTols true. The flag applies only to the
            // pattern's own annotations, because its sub-features receive the flag chosen by their
            // own type.
            if (applied2[i] is GdtAnalysis.GdtPattern) {
                AppliedTolerances(applied2[i] as GdtFeature, applied, true, checkFeatures);
            } else if (applied2[i] is GdtAnalysis.GdtCompoundHole) {
                // The count is recorded so that only annotations added by this recursive call are
                // inspected and possibly removed afterwards.
                int i_count = applied.Count;
                AppliedTolerances(applied2[i] as GdtAnalysis.GdtFeature, applied, false, checkFeatures);
                // Verify that features referenced by dimensions on the compound hole are the same as the referenced features in the compound hole.
                for (int j = applied.Count - 1; j >= i_count; j--) {
                    if (applied[j] is GdtAnalysis.GdtCounterBore) {
                        GdtAnalysis.GdtCounterBore cb = applied[j] as GdtAnalysis.GdtCounterBore;
                        // Counterbore, countersink angle, countersink diameter and depth
                        // annotations are removed when RemoveCompoundAnnotation finds that their
                        // reference feature does not match feat's place in this compound hole.
                        // Here feat is passed as the sub-feature.
                        if (RemoveCompoundAnnotation(cb.ReferenceFeature, cb.Feature, feat, applied2[i] as GdtAnalysis.GdtCompoundHole)) {
                            applied.RemoveAt(j);
                        }
                    }
                    else if (applied[j] is GdtAnalysis.GdtCounterSinkAngle) {
                        GdtAnalysis.GdtCounterSinkAngle csa = applied[j] as GdtAnalysis.GdtCounterSinkAngle;
                        if (RemoveCompoundAnnotation(csa.ReferenceFeature, csa.Feature, feat, applied2[i] as GdtAnalysis.GdtCompoundHole)) {
                            applied.RemoveAt(j);
                        }
                    }
                    else if (applied[j] is GdtAnalysis.GdtCounterSinkDiameter) {
                        GdtAnalysis.GdtCounterSinkDiameter csd = applied[j] as GdtAnalysis.GdtCounterSinkDiameter;
                        if (RemoveCompoundAnnotation(csd.ReferenceFeature, csd.Feature, feat, applied2[i] as GdtAnalysis.GdtCompoundHole)) {
                            applied.RemoveAt(j);
                        }
                    }
                    else if (applied[j] is GdtAnalysis.GdtDepth) {
                        GdtAnalysis.GdtDepth dep = applied[j] as GdtAnalysis.GdtDepth;
                        if (RemoveCompoundAnnotation(dep.ReferenceFeature, dep.Feature, feat, applied2[i] as GdtAnalysis.GdtCompoundHole)) {
                            applied.RemoveAt(j);
                        }
                    }
                }
            } else if (applied2[i] is GdtAnalysis.GdtExtrude) {
                GdtAnalysis.GdtExtrude exv = applied2[i] as GdtAnalysis.GdtExtrude;
                // An extrude is walked only when feat is neither its reference feature nor its
                // bottom feature.
                if (feat.Equals(exv.GetReferenceFeature()) == false && feat.Equals(exv.GetBottomFeature()) == false) {
                    int i_count = applied.Count;
                    AppliedTolerances(applied2[i] as GdtAnalysis.GdtFeature, applied, false, checkFeatures);
                    // Eliminate special extrude depth dimension if verfied is not the bottom feature
                    for (int j = applied.Count - 1; j >= i_count; j--) {
                        if (applied[j] is GdtAnalysis.GdtDepth) {
                            if (exv.GetBottomFeature().Equals(feat) == false) {
                                applied.RemoveAt(j);
                            }
                        }
                    }
                }
            }
        }
        // For a compound hole, the diameters of its simple cylinder sub-features are also
        // gathered. Because the visited set is shared, a cylinder already reached earlier in the
        // walk contributes nothing here.
        if (feat is GdtCompoundHole) {
            // Get diameters of the cylinders within the compound hole
            GdtCompoundHole compHole = feat as GdtCompoundHole;
            foreach (GdtAppliedFeature sub in compHole.GetSubFeatures()) {
                if (sub.Feature is GdtSimpleCylinder) {
                    // A separate collection is used so that only GdtDiameter objects from the
                    // cylinder walk reach applied. Its other annotations are discarded.
                    GdtObjectCollection applied3 = new GdtObjectCollection();
                    AppliedTolerances(sub.Feature, applied3, false, checkFeatures);
                    foreach (GdtObject fi in applied3) {
                        if (fi is GdtDiameter && applied.Contains(fi) == false) {
                            applied.Add(fi);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when an annotation on a compound hole should be dropped. For a pattern, it
    /// finds the index of refFeature among the sub-features of the pattern's first compound hole,
    /// then the index of subFeature in compoundHole, and returns true if the two differ. Example:
    /// refFeature at index 1 and subFeature at index 0 gives true.
    /// </summary>
    internal static bool RemoveCompoundAnnotation(GdtFeature refFeature, GdtFeature tolFeature, GdtFeature subFeature, GdtCompoundHole compoundHole) {
        bool retval = false;
        if (tolFeature is GdtPattern) {
            GdtPattern p = tolFeature as GdtPattern;
            GdtAppliedFeatureCollection subs = p.GetSubFeatures();
            int where = -1;
            // An empty pattern, or one whose first member is not a compound hole, leaves where at
            // -1. The result is then false.
            if (subs.Count > 0) {
                if (subs[0].Feature is GdtCompoundHole) {
                    // Get the first compound hole in the pattern
                    GdtCompoundHole ch = (subs[0].Feature as GdtCompoundHole);
                    GdtAppliedFeatureCollection feats = ch.GetSubFeatures();
                    // The search stops at the first match, so if refFeature occurs more than once
                    // only its first index counts.
                    for (int ii = 0; ii < feats.Count && where == -1; ii++) {
                        if (feats[ii].Feature.Equals(refFeature)) {
                            // Found the feature in this compound hole
                            where = ii;
                        }
                    }
                }
            }

            // If refFeature was found but subFeature is not in compoundHole, feat_pos stays -1.
            // That differs from where, so the annotation is removed.
            if (where >= 0) {
                GdtCompoundHole ch = compoundHole;
                GdtAppliedFeatureCollection feats = ch.GetSubFeatures();
                int feat_pos = -1;
                for (int ii = 0; ii < feats.Count && feat_pos == -1; ii++) {
                    if (feats[ii].Feature.Equals(subFeature)) {
                        // Found the feature in this compound hole
                        feat_pos = ii;
                    }
                }
                if (where != feat_pos) {
                    // References the wrong feature.  Remove it
                    retval = true;
                }
            }
        }
        else {
            // Simple compound hole
            if (refFeature != null) {
                // Supress a tolerance applied by a dimension on a subfeature other than the correct one
                // like the depth of a indexed pad that is applied to the bottom of a compound hole
                if (refFeature.Equals(subFeature) == false) {
                    retval = true;
                }
            }
        }
        return retval;
    }

    /// <summary>
    /// Resets all three flags, then sets them according to the compound type of the verified
    /// feature. A feature of any other type returns false with every flag false. Each flag is true
    /// when tol appears among the annotations that the matching helper collects for that dimension.
    /// </summary>
    private bool ControlsSize(GdtVerifiedFeature vfeat, GdtAnalysis.GdtDistanceBetween tol, ref bool isDepth, ref bool isWidth, ref bool isLength) {
        bool retval = false;
        isDepth = false;
        isWidth = false;
        isLength = false;
        
        if (vfeat.Feature is GdtAnalysis.GdtCompoundWidth) {
            GdtAnalysis.GdtCompoundWidth cw = vfeat.Feature as GdtAnalysis.GdtCompoundWidth;
            // For compound widths, this tolerance controls the size if it is referenced to a plane and located on the outside of the width
            // i.e. is not referenced to an interior plane.
            GdtAnalysis.GdtFeature p1 = cw.GetPlaneFeature1();
            GdtAnalysis.GdtFeature p2 = cw.GetPlaneFeature2();
            GdtAnalysis.GdtObjectCollection applied = new GdtAnalysis.GdtObjectCollection();
            // For a compound width, only the width flag can be set, and the result mirrors it.
            FindAdditionalCompoundSize(p1, p2, applied);
            retval = applied.Contains(tol);
            isWidth = retval;
        } else if (vfeat.Feature is GdtAnalysis.GdtCompoundClosedSlot3D) {
            GdtAnalysis.GdtCompoundClosedSlot3D cs = vfeat.Feature as GdtAnalysis.GdtCompoundClosedSlot3D;
            // For compound slots, check planes, then depth, then end feature sides.
            GdtAnalysis.GdtPlane p1 = cs.GetPlaneFeature1();
            GdtAnalysis.GdtPlane p2 = cs.GetPlaneFeature2();
            IMeasurePoints end1 = cs.GetEndFeature1();
            IMeasurePoints end2 = cs.GetEndFeature2();
            GdtAnalysis.GdtObjectCollection appliedPS = new GdtAnalysis.GdtObjectCollection();
            FindAdditionalCompoundSize(p1, p2, appliedPS);
            GdtAnalysis.GdtObjectCollection appliedES = new GdtAnalysis.GdtObjectCollection();
            // The end features come back as IMeasurePoints and are cast with as. An end that is
            // not a GdtFeature is passed on as null.
            FindAdditionalCompoundSize(end1 as GdtAnalysis.GdtFeature, end2 as GdtAnalysis.GdtFeature, appliedES);
            GdtAnalysis.GdtObjectCollection appliedBD = new GdtAnalysis.GdtObjectCollection();
            FindAdditionalCompoundDepth(cs.GetBottomFeature(), appliedBD);
            isDepth = appliedBD.Contains(tol);
            isWidth = appliedPS.Contains(tol);
            isLength = appliedES.Contains(tol);
            // The flags are independent, so one tolerance can count as several at once. The result
            // is true if any of them is true.
            retval = isDepth | isWidth | isLength;
        } else if (vfeat.Feature is GdtAnalysis.GdtCompoundNotch) {
            GdtAnalysis.GdtCompoundNotch cn = vfeat.Feature as GdtAnalysis.GdtCompoundNotch;
            // For compound notches, check planes, then depth, then end features size.
            GdtAnalysis.GdtPlane p1 = cn.GetPlaneFeature1();
            GdtAnalysis.GdtPlane p2 = cn.GetPlaneFeature2();
            IMeasurePoints end1 = cn.GetClosedEndFeature();
            GdtAnalysis.GdtObjectCollection appliedPS = new GdtAnalysis.GdtObjectCollection();
            FindAdditionalCompoundSize(p1, p2, appliedPS);
            GdtAnalysis.GdtObjectCollection appliedED = new GdtAnalysis.GdtObjectCollection();
            // A notch has a single closed end, so its length comes from
            // FindAdditionalCompoundLength on that one feature rather than from a size between two
            // ends.
            FindAdditionalCompoundLength(end1 as GdtAnalysis.GdtFeature, appliedED);
            GdtAnalysis.GdtObjectCollection appliedBD = new GdtAnalysis.GdtObjectCollection();
            FindAdditionalCompoundDepth(cn.GetBottomFeature(), appliedBD);
            isDepth = appliedBD.Contains(tol);
            isWidth = appliedPS.Contains(tol);
            isLength = appliedED.Contains(tol);
            retval = isDepth | isWidth | isLength;
        } else if (vfeat.Feature is GdtAnalysis.GdtCompoundHole) {
            GdtAnalysis.GdtCompoundHole ch = vfeat.Feature as GdtAnalysis.GdtCompoundHole;
            // For Compound Holes, check the depth only.
            GdtAnalysis.GdtObjectCollection appliedBD = new GdtAnalysis.GdtObjectCollection();
            // For a compound hole, only the depth collected from its bottom feature is tested.
            FindAdditionalCompoundDepth(ch.GetBottomFeature(), appliedBD);
            retval = appliedBD.Contains(tol);
            isDepth = retval;
        }

        return retval;
    }

    /// <summary>
    /// True whenever IsOriginFeature says the verified feature is not the tolerance's origin
    /// feature.
    /// </summary>
    private bool ControlsSize(GdtVerifiedFeature vfeat, GdtAnalysis.GdtThickness tol) {
        // If verified feature is not the origin feature then the tolerance controls the size.
        return !IsOriginFeature(vfeat.Feature, tol.OriginFeature);
    }

    /// <summary>
    /// An Absolute zone returns true at once. For plane-like features, each rotational degree of
    /// freedom that NominalDOFs reports as not free gives an axis of the nominal datum frame. That
    /// axis is mapped out through feat_RF and into the verified feature's frame RF, and the method
    /// returns true if its dot product with vecR exceeds the threshold. A null feat_RF returns
    /// false.
    /// </summary>
    private bool ControlsR(GdtVerifiedFeature vfeat, GdtAnalysis.GdtOrientation tol, GeoUnitVector vecR) {
        // If feature RF is equal to absolute, then there is no locking.
        if (tol.ZoneType == GdtAnalysis.GdtOrientation.GdtOrientationZoneType.Absolute) {
            return true;
        }
        GeoTransform RF = vfeat.FeatureReferenceFrame;

        if (tol.Feature is GdtAnalysis.GdtSimplePlane ||
            tol.Feature is GdtAnalysis.GdtSimpleNotch ||
            tol.Feature is GdtAnalysis.GdtCompoundWidth ||
            tol.Feature is GdtAnalysis.GdtCompoundWedge) {
            // Tolerances like flatness or angularity perpendicularity that are
            // applied to planes, can have specification and verification FRFs
            // The best feature RF, the one that lowers controlling modes
            // in the tolerance callout, is a verification FRF except in cases
            // of surface warp and angularity/perpendicularity in the new standard.
            // Overall callout locking is the compliment (if it exists) of this
            // nominal locking.
            bool NDOF_TX = false, NDOF_TY = false, NDOF_TZ = false, NDOF_RX = false, NDOF_RY = false, NDOF_RZ = false;
            tol.NominalDOFs(ref NDOF_TX, ref NDOF_TY, ref NDOF_TZ, ref NDOF_RX, ref NDOF_RY, ref NDOF_RZ);
            GeoTransform feat_RF = tol.VerifyNominalDatums();
            // The X, Y and Z axes are tried in that order, and the first one that passes ends the
            // method.
            if (feat_RF != null) {
                if (NDOF_RX == false) {
                    GeoUnitVector n = new GeoUnitVector(1, 0, 0);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    // The absolute value makes an axis opposite to vecR count as well. Example: an
                    // axis mapped to (0,0,1) with vecR (0,0,-1) gives |−1| and returns true, while
                    // a perpendicular vecR gives 0 and does not.
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
                if (NDOF_RY == false) {
                    GeoUnitVector n = new GeoUnitVector(0, 1, 0);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
                if (NDOF_RZ == false) {
                    GeoUnitVector n = new GeoUnitVector(0, 0, 1);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
            }
            return false;
        } else {
            // Other features use the zone direction from GetPlanarZoneVector, brought into RF and
            // compared with vecR against the same threshold.
            GeoUnitVector v = GetPlanarZoneVector(vfeat.Feature, tol);
            GeoUnitVector w = v.InverseTransform(RF);
            if (Math.Abs(w.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Both branches test the same fixed X and Y unit vectors without any frame transform. The
    /// result therefore depends only on vecR: true if its X or Y component exceeds the threshold in
    /// magnitude. Example: vecR (0,0,1) gives false.
    /// </summary>
    private bool ControlsR(GdtVerifiedFeature vfeat, GdtAnalysis.GdtCircularRunout tol, GeoUnitVector vecR) {
        if (tol.Feature is GdtAnalysis.GdtSimplePlane) {
            GeoUnitVector n = new GeoUnitVector(1, 0, 0);
            GeoUnitVector o = new GeoUnitVector(0, 1, 0);
            if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            if (Math.Abs(o.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            return false;
        } else {
            GeoUnitVector nu = new GeoUnitVector(1, 0, 0);
            GeoUnitVector no = new GeoUnitVector(0, 1, 0);
            if (Math.Abs(nu.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            if (Math.Abs(no.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A plane under circular runout never controls translation. Any other feature uses the same X
    /// and Y component test on vecR.
    /// </summary>
    private bool ControlsT(GdtVerifiedFeature vfeat, GdtAnalysis.GdtCircularRunout tol, GeoUnitVector vecR) {
        if (tol.Feature is GdtAnalysis.GdtSimplePlane) {
            return false;
        }
        GeoUnitVector nu = new GeoUnitVector(1, 0, 0);
        GeoUnitVector no = new GeoUnitVector(0, 1, 0);
        if (Math.Abs(nu.Dot(vecR)) > 0.01519224698779198) {
            return true;
        }
        if (Math.Abs(no.Dot(vecR)) > 0.01519224698779198) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the same logic as the circular runout overload: both branches check the X and Y
    /// components of vecR against the threshold.
    /// </summary>
    private bool ControlsR(GdtVerifiedFeature vfeat, GdtAnalysis.GdtTotalRunout tol, GeoUnitVector vecR) {
        if (tol.Feature is GdtAnalysis.GdtSimplePlane) {
            GeoUnitVector n = new GeoUnitVector(1, 0, 0);
            GeoUnitVector o = new GeoUnitVector(0, 1, 0);
            if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            if (Math.Abs(o.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            return false;
        } else {
            GeoUnitVector nu = new GeoUnitVector(1, 0, 0);
            GeoUnitVector no = new GeoUnitVector(0, 1, 0);
            if (Math.Abs(nu.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            if (Math.Abs(no.Dot(vecR)) > 0.01519224698779198) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A plane returns false. Any other feature returns true when vecR has an X or Y component
    /// above the threshold in magnitude.
    /// </summary>
    private bool ControlsT(GdtVerifiedFeature vfeat, GdtAnalysis.GdtTotalRunout tol, GeoUnitVector vecR) {
        if (tol.Feature is GdtAnalysis.GdtSimplePlane) {
            return false;
        }
        GeoUnitVector nu = new GeoUnitVector(1, 0, 0);
        GeoUnitVector no = new GeoUnitVector(0, 1, 0);
        if (Math.Abs(nu.Dot(vecR)) > 0.01519224698779198) {
            return true;
        }
        if (Math.Abs(no.Dot(vecR)) > 0.01519224698779198) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null feat_RF returns false. For diameter-style zones, each rotational degree of freedom
    /// that is not free is tested as in the orientation overload, and the method falls through to
    /// false if none passes. An Absolute zone returns false, the opposite of the orientation
    /// overload.
    /// </summary>
    private bool ControlsR(GdtVerifiedFeature vfeat, GdtAnalysis.GdtPosition tol, GeoUnitVector vecR) {
        bool NDOF_TX = false, NDOF_TY = false, NDOF_TZ = false, NDOF_RX = false, NDOF_RY = false, NDOF_RZ = false;
        GeoTransform RF = vfeat.FeatureReferenceFrame;
        tol.NominalDOFs(ref NDOF_TX, ref NDOF_TY, ref NDOF_TZ, ref NDOF_RX, ref NDOF_RY, ref NDOF_RZ);
        GeoTransform feat_RF = tol.VerifyNominalDatums();
        if (feat_RF != null) {
            if (tol.ZoneType == GdtAnalysis.GdtPosition.GdtPositionZoneType.CylindricalDiameter 
                || tol.ZoneType == GdtAnalysis.GdtPosition.GdtPositionZoneType.SphericalDiameter
                || tol.ZoneType == GdtAnalysis.GdtPosition.GdtPositionZoneType.Diameter) {
                if (NDOF_RX == false) {
                    GeoUnitVector n = new GeoUnitVector(1, 0, 0);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
                if (NDOF_RY == false) {
                    GeoUnitVector n = new GeoUnitVector(0, 1, 0);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
                if (NDOF_RZ == false) {
                    GeoUnitVector n = new GeoUnitVector(0, 0, 1);
                    n = n.Transform(feat_RF);
                    n = n.InverseTransform(RF);
                    if (Math.Abs(n.Dot(vecR)) > 0.01519224698779198) {
                        return true;
                    }
                }
            } else if (tol.ZoneType == GdtAnalysis.GdtPosition.GdtPositionZoneType.Absolute) {
                return false;
            } else {
                GeoUnitVector v = GetPlanarZoneVector(vfeat.Feature, tol);
                GeoUnitVector w = v.InverseTransform(RF);
                // The comparison is reversed for planar zones: the method returns true when the
                // zone vector is nearly perpendicular to vecR. Example: w (0,0,1) with vecR
                // (1,0,0) gives 0, which is below the threshold, so the result is true.
                if (Math.Abs(w.Dot(vecR)) < 0.01519224698779198) {
                    return true;
                }
                return false;
            }
        }
        return false;
    }
}
}
