/*
 * Decides whether a second annotation duplicates a size control already placed on a verified
 * feature, with one DuplicateCompare overload for each kind of first annotation. Each overload
 * returns true when the pair can coexist and false when it finds a duplicate. On false it has
 * already set the feature's OverConstrained flag, and if that exact text is new it has added a
 * localized message to both the shared _messages list and the feature's own Messages. Every
 * overload first tests for an exact runtime type match, so a subclass is not treated as its base
 * type there. For holes, a pattern stands in as its first sub-feature, and a compound hole stands
 * in as its smallest-radius cylinder; that cylinder decides whether a counterbore and a radius or
 * diameter size the same surface.
 */
using System;
using System.Globalization;
using System.Resources;
using MidaVex;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Checks a radius against another annotation on vfeat. Another radius, a diameter, a
        /// counterbore or a thickness can be reported as a duplicate; any other type falls through
        /// to true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtRadius rad1, GdtAnnotation tol2)
        {
            // This is an exact type match, so a GdtRadius subclass in tol2 goes to the later
            // branches instead, and rad2 below is never null.
            if(rad1.GetType() == tol2.GetType()) {
		        GdtRadius rad2 = tol2 as GdtRadius;

                bool same = true;
                // On a torus, two radii clash only when they size the same TorusDimensionType; on
                // any other feature kind, any two radii clash.
                if(vfeat.Feature is GdtTorus && rad1.TorusDimensionType != rad2.TorusDimensionType)
                    same = false;

                if(same) {
                    // Every branch builds its message the same way: it fetches the resource text
                    // for the current UI culture and formats it with the two annotation names as
                    // arguments 0 and 1.
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, rad1.Name, tol2.Name);
                    // _messages is shared across calls, so identical text is stored once, and the
                    // feature's Messages receives it only on that first add.
                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    // OverConstrained is set on every hit, even when the message text was already
                    // recorded by an earlier call.
                    vfeat.OverConstrained = true;
                    // false tells the caller that a duplicate was found.
                    return false;
                }
            } else if(tol2 is GdtDiameter) {
                GdtDiameter dia = tol2 as GdtDiameter;

                // A diameter restricted to a portion of the feature does not duplicate the radius;
                // after that, the torus rule applies just as it does for two radii.
                bool same = !HasRestrictedPortion(dia);

                if(vfeat.Feature is GdtTorus && rad1.TorusDimensionType != dia.TorusDimensionType)
                    same = false;

                if(same) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, rad1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtCounterBore) {
                GdtCounterBore cb = tol2 as GdtCounterBore;
                // This branch works from the counterbore's own feature rather than from
                // vfeat.Feature.
                GdtFeature cbFea = cb.Feature;

                // A pattern is judged by its first sub-feature; an empty pattern stays as the
                // pattern and so takes the non-compound else branch further down.
                if(cbFea is GdtPattern) {
                    GdtPattern pat = cbFea as GdtPattern;
                    GdtAppliedFeatureCollection features = pat.GetSubFeatures();
                    if(features.Count > 0)
                        cbFea = features[0].Feature;
                }
                if(cbFea is GdtCompoundHole) {
                    GdtCompoundHole comp = cbFea as GdtCompoundHole;
                    GdtAppliedFeatureCollection features = comp.GetSubFeatures();

                    // The start value 1e100 is larger than any real radius, so the first cylinder
                    // always replaces it. The strict < keeps the first cylinder on a tie.
                    double rmin = 1e100;
                    GdtSimpleCylinder cylMin = null;

                    // Example: sub-features with nominal radii 5 and 3 end with rmin 3 and cylMin
                    // set to the radius-3 cylinder. Sub-features that are not cylinders are
                    // skipped.
                    for(int i = 0; i < features.Count; i++) {
                        if(features[i].Feature is GdtCylinder) {
                            GdtCylinder cyl = features[i].Feature as GdtCylinder;
                            GeoCylinder nomCyl = cyl.GetNomCylinder();
                            if(nomCyl.R < rmin) {
                                rmin = nomCyl.R;
                                // The as-cast yields null when the smallest cylinder is not a
                                // GdtSimpleCylinder. rmin is still lowered, so a larger cylinder
                                // found later does not replace it, and the test below then fails.
                                cylMin = features[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }

                    // The counterbore duplicates the radius only when it references the compound
                    // hole's smallest cylinder and is not restricted to a portion.
                    if(cylMin != null && cylMin.Equals(cb.ReferenceFeature) &&  !HasRestrictedPortion(cb)) {
                        CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                    string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                        string err = string.Format(msg, rad1.Name, tol2.Name);

                        if(!_messages.Contains(err)) {
                            _messages.Add(err);
                            vfeat.Messages.Add(err);
                        }
                        vfeat.OverConstrained = true;
                        return false;
                    }
                } else if(!HasRestrictedPortion(cb)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, rad1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtThickness) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, rad1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            // Reached when no branch matched, or when a matched branch found the pair distinct.
            return true;
        }

        /// <summary>
        /// Checks a counterbore against another counterbore, a diameter or a radius; every other
        /// annotation type returns true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCounterBore cb1, GdtAnnotation tol2)
        {
            if(cb1.GetType() == tol2.GetType()) {
                GdtCounterBore cb2 = tol2 as GdtCounterBore;

                // Two counterbores clash when they reference the same feature and neither is
                // restricted. A null reference on cb1 never clashes, and testing it first keeps
                // Equals from being called on null.
                if(cb1.ReferenceFeature != null && cb1.ReferenceFeature.Equals(cb2.ReferenceFeature) &&
                   !HasRestrictedPortion(cb1) && !HasRestrictedPortion(cb2)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, cb1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtDiameter || tol2 is GdtRadius) {
                // Unlike the radius overload, this one takes the hole structure from the verified
                // feature itself.
                GdtFeature cbFea = vfeat.Feature;

                if(cbFea is GdtPattern) {
                    GdtPattern pat = cbFea as GdtPattern;
                    GdtAppliedFeatureCollection features = pat.GetSubFeatures();
                    if(features.Count > 0)
                        cbFea = features[0].Feature;
                }

                // Only a diameter's restriction is checked; a radius counts as unrestricted here.
                bool restricted = false;
                if(tol2 is GdtDiameter) {
                    restricted = HasRestrictedPortion(tol2 as GdtDiameter);
                }

                if(cbFea is GdtCompoundHole) {
                    GdtCompoundHole comp = cbFea as GdtCompoundHole;
                    GdtAppliedFeatureCollection features = comp.GetSubFeatures();

                    // This is the same smallest-radius search as in the radius overload, with the
                    // same rules for ties and for a null cylMin.
                    double rmin = 1e100;
                    GdtSimpleCylinder cylMin = null;

                    for(int i = 0; i < features.Count; i++) {
                        if(features[i].Feature is GdtCylinder) {
                            GdtCylinder cyl = features[i].Feature as GdtCylinder;
                            GeoCylinder nomCyl = cyl.GetNomCylinder();
                            if(nomCyl.R < rmin) {
                                rmin = nomCyl.R;
                                cylMin = features[i].Feature as GdtSimpleCylinder;
                            }
                        }
                    }

                    // A clash requires cb1 to reference the smallest cylinder and requires that
                    // neither annotation is restricted.
                    if(cylMin != null && cylMin.Equals(cb1.ReferenceFeature) && !HasRestrictedPortion(cb1) && !restricted) {
                        CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                    string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                        string err = string.Format(msg, cb1.Name, tol2.Name);

                        if(!_messages.Contains(err)) {
                            _messages.Add(err);
                            vfeat.Messages.Add(err);
                        }
                        vfeat.OverConstrained = true;
                        return false;
                    }
                } else if(tol2.Feature.Equals(vfeat.Feature) && cb1.ReferenceFeature != null && 
                    cb1.ReferenceFeature.Equals(vfeat.Feature) && !HasRestrictedPortion(cb1) && !restricted) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, cb1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a countersink diameter against another annotation; only another countersink
        /// diameter can clash with it.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCounterSinkDiameter dia1, GdtAnnotation tol2)
        {
            if(dia1.GetType() == tol2.GetType()) {
                GdtCounterSinkDiameter dia2 = tol2 as GdtCounterSinkDiameter;

                // A clash requires both diameters to reference the same feature, and a null
                // reference on dia1 never clashes.
                if(dia1.ReferenceFeature != null && dia1.ReferenceFeature.Equals(dia2.ReferenceFeature)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, dia1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a depth against another depth, or against a distance-between or composite
        /// distance-between annotation.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtDepth dep1, GdtAnnotation tol2)
        {
            if(dep1.GetType() == tol2.GetType()) {
                GdtDepth dep2 = tol2 as GdtDepth;
                // The second depth's own feature is examined, with a pattern replaced by its first
                // sub-feature when it has any.
                GdtFeature dep2Fea = dep2.Feature;

                if(dep2Fea is GdtPattern) {
                    GdtPattern pat = dep2Fea as GdtPattern;
                    GdtAppliedFeatureCollection features = pat.GetSubFeatures();
                    if(features.Count > 0)
                        dep2Fea = features[0].Feature;
                }

                // Outside a compound hole, any two depths clash. Inside one, they clash only when
                // they share a non-null reference feature; for example, two depths referencing
                // different cylinders of the hole return true.
                if(!(dep2Fea is GdtCompoundHole) ||
                   ((dep1.ReferenceFeature != null && dep1.ReferenceFeature.Equals(dep2.ReferenceFeature)))) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, dep1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtDistanceBetween || tol2 is GdtCompositeDistanceBetween) {
                // On a plane, a depth and a distance-between clash, reported with the
                // DUPLICATE_CONTROL_LOCATION text instead of the size text; on other feature kinds
                // they coexist.
                if(vfeat.Feature is GdtPlane) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_LOCATION", uiCultureInfo);
                    string err = string.Format(msg, dep1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a chamfer against another chamfer or a profile; every other annotation type
        /// returns true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtChamferDimension chm1, GdtAnnotation tol2)
        {
            if(chm1.GetType() == tol2.GetType()) {
                GdtChamferDimension chm2 = tol2 as GdtChamferDimension;

                // Equal chamfer types clash, and XC and CX also count as equal in either order.
                // For example, XC against CX returns false, while two chamfers of any other
                // differing types return true.
                if(chm1.ChamferType == chm2.ChamferType ||
                  (chm1.ChamferType == GdtChamferDimension.GdtChamferDimensionType.XC && chm2.ChamferType == GdtChamferDimension.GdtChamferDimensionType.CX) ||
                  (chm1.ChamferType == GdtChamferDimension.GdtChamferDimensionType.CX && chm2.ChamferType == GdtChamferDimension.GdtChamferDimensionType.XC) ) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, chm1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtProfile) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, chm1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a length against another length or a distance-between annotation; every other
        /// type returns true.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtLength len1, GdtAnnotation tol2)
        {
            // Two lengths always clash, with no test on their feature or restriction.
            if(len1.GetType() == tol2.GetType()) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, len1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            
            if(tol2 is GdtDistanceBetween) {
                // The size flags are only outputs of ControlsSize and are not used here. Only the
                // yes/no result matters.
                bool isDepth = false, isWidth = false, isLength = false;
                // ControlsSize decides whether the distance-between sizes this feature; a true
                // result is reported as a clash.
                if(ControlsSize(vfeat, tol2 as GdtDistanceBetween, ref isDepth, ref isWidth, ref isLength)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, len1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }
     
        /// <summary>
        /// Checks a width against another width or a distance-between annotation.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtWidth wid1, GdtAnnotation tol2)
        {
            if(wid1.GetType() == tol2.GetType()) {
                // Two widths clash only when neither is restricted to a portion. The cast cannot
                // yield null because the exact type already matched.
                if(!HasRestrictedPortion(wid1) && !HasRestrictedPortion(tol2 as GdtWidth)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, wid1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtDistanceBetween) {
                bool isDepth = false, isWidth = false, isLength = false;
                // Only the width's restriction is tested here. Because ControlsSize sits first in
                // the &&, it runs even when the width turns out to be restricted.
                if(ControlsSize(vfeat, tol2 as GdtDistanceBetween, ref isDepth, ref isWidth, ref isLength) && !HasRestrictedPortion(wid1)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, wid1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            }
            return true;
        }
     
        /// <summary>
        /// Cone angle, countersink angle and angle size form one group. This overload and the next
        /// two report a clash for any pairing within the group, except two countersink angles,
        /// which also need a shared reference feature.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtConeAngle con1, GdtAnnotation tol2)
        {
            // Two cone angles always clash.
            if(con1.GetType() == tol2.GetType()) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            } else if(tol2 is GdtCounterSinkAngle) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            } else if(tol2 is GdtAngleSize) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two countersink angles clash only when they share a non-null reference feature; against
        /// a cone angle or an angle size, the clash is unconditional.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtCounterSinkAngle con1, GdtAnnotation tol2)
        {
            if(con1.GetType() == tol2.GetType()) {
                GdtCounterSinkAngle con2 = tol2 as GdtCounterSinkAngle;

                if(con1.ReferenceFeature != null && con1.ReferenceFeature.Equals(con2.ReferenceFeature)) {
                    CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	                string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                    string err = string.Format(msg, con1.Name, tol2.Name);

                    if(!_messages.Contains(err)) {
                        _messages.Add(err);
                        vfeat.Messages.Add(err);
                    }
                    vfeat.OverConstrained = true;
                    return false;
                }
            } else if(tol2 is GdtConeAngle) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            } else if(tol2 is GdtAngleSize) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors the cone-angle overload with the roles of cone angle and angle size swapped, so
        /// two angle sizes always clash.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtAngleSize con1, GdtAnnotation tol2)
        {
            if(con1.GetType() == tol2.GetType()) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            } else if(tol2 is GdtCounterSinkAngle) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            } else if(tol2 is GdtConeAngle) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, con1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Size constraints clash only when both are the same exact type and share a
        /// ConstraintType.
        /// </summary>
        private bool DuplicateCompare(GdtVerifiedFeature vfeat, GdtSizeConstraint sc1, GdtAnnotation tol2)
        {
            // The short-circuit && runs the cast only after the type test passes, so the cast
            // never yields null here.
            if(sc1.GetType() == tol2.GetType() && (tol2 as GdtSizeConstraint).ConstraintType == sc1.ConstraintType) {
                CultureInfo uiCultureInfo = new CultureInfo( CultureInfo.CurrentUICulture.Name );
	            string msg = rm.GetString("DUPLICATE_CONTROL_SIZE", uiCultureInfo);
                string err = string.Format(msg, sc1.Name, tol2.Name);

                if(!_messages.Contains(err)) {
                    _messages.Add(err);
                    vfeat.Messages.Add(err);
                }
                vfeat.OverConstrained = true;
                return false;
            }
            return true;
        }
    }
}
