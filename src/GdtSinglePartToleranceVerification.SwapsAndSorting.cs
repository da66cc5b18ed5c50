using System;
using System.Resources;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System.Collections;
using System.Globalization;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// Verification of a complete gdt part checking for various errors.
	/// Use like this:
	///    GdtSinglePartToleranceVerification verifyPart = new GdtSinglePartToleranceVerification(part);
    ///    verifyPart.Verify();
    ///    for (int i = 0; i < verifyPart.Messages.Count; i++)
    ///      Console.WriteLine(verifyPart.Messages[i]);
    /// </summary>
	public partial class GdtSinglePartToleranceVerification
	{
        /// <summary>
        /// Decides whether distb's feature and origin should be swapped and, if so, appends distb
        /// to swaps. Both exit paths end by adding distb to dones, so later calls see it as
        /// processed. The tests run in order: the extrude-sub or reverse-twin cases first, then a
        /// comparison of how many nearly parallel distances touch each side, and finally, on a tie,
        /// tie-breaks by datum, other location control and feature type.
        /// </summary>
        private void DetermineSwap(GdtDistanceBetween distb, GdtAnnotationCollection todos, GdtAnnotationCollection swaps, GdtAnnotationCollection dones)
        {
            if (distb.Feature == null || distb.OriginFeature == null)
            {
                // Without both ends there is no direction to compare, so the distance is only
                // marked as processed and is never swapped.
                dones.Add(distb);
                return;
            }
            GeoUnitVector distbDirectionVector = DistanceBetweenDirectionVector(distb);
            // These count the nearly parallel neighbouring distances that touch distb's feature
            // side and origin side; the side with more neighbours counts as the top of the chain.
            int featureSideCount = 0;
            int originSideCount = 0;
            bool isTopDist = false;

            // Becomes true when an already processed, nearly parallel distance (taking its own
            // scheduled swap into account) measures to distb.Feature from a different origin.
            bool hasDone = false;

            // Exception here for Patterns
            if (!(distb.Feature is GdtPattern))
            {
                bool isFeatureExtrudeSub = IsExtrudeSub(distb.Feature);
                bool isOriginExtrudeSub = IsExtrudeSub(distb.OriginFeature);
                
                // Things get more confusing when one side is an ExtrudeSub and the other is not
                //  in this case use either the extrud feature as the OriginFeat or the sketch feature as the OriginFeat
                bool oneSideExtrudeSub = false;
                // Feature is an extrude sub but origin is not: the neighbour scan is skipped and
                // both counts stay 0, so the decision falls to the equal-count branch. Patterns
                // reach that same branch the same way.
                if (isFeatureExtrudeSub && !isOriginExtrudeSub)
                {
                    oneSideExtrudeSub = true;
                }
                else if (!isFeatureExtrudeSub && isOriginExtrudeSub)
                {
                    // Origin is an extrude sub but feature is not, so distb is treated as a top
                    // distance and goes straight to the swap-list check.
                    oneSideExtrudeSub = true;
                    isTopDist = true;
                }

                // This loop runs only when the extrude-sub test above left oneSideExtrudeSub false.
                for (int todoSwapIdx = 0; !oneSideExtrudeSub && todoSwapIdx < todos.Count; ++todoSwapIdx)
                {
                    GdtDistanceBetween otherDist = todos[todoSwapIdx] as GdtDistanceBetween;
                    if (otherDist.Feature == null || otherDist.OriginFeature == null)
                        continue;

                    // dist.Feature == otherDist.OriginFeature && dist.OriginFeature == otherDist.Feature
                    if (isFeatureExtrudeSub && isOriginExtrudeSub && distb.Feature is GdtIntersectLine && distb.OriginFeature is GdtIntersectLine) { } //The default is ok
                    else if (otherDist.Feature.Equals(distb.OriginFeature) && otherDist.OriginFeature.Equals(distb.Feature))
                    {
                        // Another pending distance runs the same two features in the opposite
                        // direction, so these two form a mutual pair and one of them has to be
                        // swapped.
                        isTopDist = true;
                        break;
                    }

                    // Constructed distance and distance between sketch share at least 1 feature
                    if (otherDist.Feature.Equals(distb.Feature) || otherDist.Feature.Equals(distb.OriginFeature) ||
                        otherDist.OriginFeature.Equals(otherDist.Feature) || otherDist.OriginFeature.Equals(otherDist.OriginFeature))
                    {
                        GeoUnitVector otherDistDirectionVector = DistanceBetweenDirectionVector(otherDist);
                        double otherDot = System.Math.Abs(otherDistDirectionVector.Dot(distbDirectionVector));
                        // For unit vectors, the absolute dot product is the cosine of the angle
                        // between the lines. Directions within 45 degrees of parallel or
                        // antiparallel pass, while a perpendicular pair (dot 0) is ignored.
                        if (otherDot >= 0.7071067811855476)
                        {
                            //try to find the top sketch
                            if (otherDist.Feature.Equals(distb.Feature) || otherDist.OriginFeature.Equals(distb.Feature))
                                featureSideCount++;
                            if (otherDist.Feature.Equals(distb.OriginFeature) || otherDist.OriginFeature.Equals(distb.OriginFeature))
                                originSideCount++;

                            //count the number of done 
                            if (dones.Contains(otherDist))
                            {
                                // A distance in swaps will be reversed, so its OriginFeature acts
                                // as its feature; the two tests below compare the effective
                                // feature against distb.Feature.
                                if (swaps.Contains(otherDist))
                                {
                                    if (otherDist.OriginFeature.Equals(distb.Feature) && !otherDist.Feature.Equals(distb.OriginFeature))
                                        hasDone = true;
                                }
                                else
                                {
                                    if (otherDist.Feature.Equals(distb.Feature) && !otherDist.OriginFeature.Equals(distb.OriginFeature))
                                        hasDone = true;
                                }
                            }
                        }
                    }
                }
            }

            if (isTopDist == true)
            {
                // Swap if this distance between is already scheduled for a swap
                bool hasSwap = false;
                for (int swapIdx = 0; !hasSwap && swapIdx < swaps.Count; ++swapIdx)
                {
                    GdtDistanceBetween otherDist = swaps[swapIdx] as GdtDistanceBetween;
                    if (otherDist.OriginFeature != null && otherDist.OriginFeature.Equals(distb.Feature) &&
                        otherDist.Feature != null && otherDist.Feature.Equals(distb.OriginFeature))
                        hasSwap = true;
                }
                // This keeps only one distance of a mutual pair in swaps, so the pair does not end
                // up reversed twice.
                if (!hasSwap)
                    swaps.Add(distb);
            }
            else if (featureSideCount > originSideCount)
            {
                string datumLetter;
                // The feature side has more neighbours, so distb should be reversed, unless its
                // origin is already a datum.
                if (distb.OriginFeature != null && !IsDatum(distb.OriginFeature, out datumLetter))
                {
                    // if top dist is a plane while the bottom is a datum - it should be swaped
                    bool swapIt = true;
                    if (!(distb.Feature is GdtSimplePlane) && distb.OriginFeature is GdtSimplePlane)
                        swapIt = false;

                    if (swapIt)
                        swaps.Add(distb);
                }
            }
            else if (featureSideCount == originSideCount) // if booth origin and feature are equally top dimesions - e.a. center plane dist.
            {
                // Tie, including the 0-to-0 case left by patterns and by a one-sided extrude sub:
                // fall back to datum status, then other location controls, then feature types.
                string datumLetter_org;
                string datumLetter_feature;
                
                // Datum identifier for "distb.OriginFeature"
                bool isOriginADatum = IsDatum(distb.OriginFeature, out datumLetter_org);
                // The same for "distb.Feature"
                bool isFeatureDatum = IsDatum(distb.Feature, out datumLetter_feature);

                // Swap when only the feature is a datum, so the datum becomes the origin. Also
                // swap when neither end is a datum and hasDone shows a processed distance already
                // measures to this feature.
                if((isFeatureDatum && !isOriginADatum) || (hasDone && !isOriginADatum && !isFeatureDatum ))
                    swaps.Add(distb);
                else if(isFeatureDatum == isOriginADatum)
                {
                    // Each check ignores distb itself, so only other position, profile, runout,
                    // symmetry or concentricity controls count.
                    bool hasOriginOtherLoc = HasOtherLocationControl(distb, distb.OriginFeature);
                    bool hasFeatOtherLoc = HasOtherLocationControl(distb, distb.Feature);
                    if (hasFeatOtherLoc && !hasOriginOtherLoc)
                        swaps.Add(distb);
                    else if (isOriginADatum & isFeatureDatum) // if both have datums try compare the letters - so A is ref by B 
                    {
                        // The datum letters are not always one char, so compare their length first.
                        if (datumLetter_feature.Length < datumLetter_org.Length || (datumLetter_feature.Length == datumLetter_org.Length && string.Compare(datumLetter_feature, datumLetter_org) < 0))
                        {
                            // Example: feature "A" against origin "B" gives equal lengths and
                            // Compare < 0, so it swaps. Feature "AA" against origin "B" is longer,
                            // so it does not swap.
                            swaps.Add(distb);
                        }
                    }
                    else if (distb.OriginFeature is GdtIntersectLine && !(distb.Feature is GdtIntersectLine))
                    {
                        // Origin is an intersect line and feature is not: swap only if one of the
                        // line's two planes, through its angle dimension, leads to a plane triple
                        // whose normals are not all pairwise positive.
                        GdtIntersectLine intersectLine = distb.OriginFeature as GdtIntersectLine;
                        GdtAppliedFeature plane1 = intersectLine.GetPlaneFeature1();
                        GdtAppliedFeature plane2 = intersectLine.GetPlaneFeature2();

                        bool isEQ90deg = false;
                        if (plane1.Feature != null)
                        {
                            GdtObjectCollection planeAnnos = plane1.Feature.GetAppliedAnnotations();
                            for (int ff=0; ff < planeAnnos.Count; ff++)
                            {
                                if (planeAnnos[ff] is GdtAngleBetween || planeAnnos[ff] is GdtAngleBetweenCircular)
                                {
                                    // Any angle annotation sets the flag. It is cleared again only
                                    // if exactly three planes are found and their normals all
                                    // point into a common half-space.
                                    isEQ90deg = true;
                                    GdtObjectCollection planeApplied = plane1.Feature.GetAppliedFeatures();
                                    // Collects this plane plus both planes of every intersect line
                                    // applied to it, skipping duplicates, to find the planes that
                                    // meet at this plane's lines.
                                    GdtFeatureCollection plns = new GdtFeatureCollection();
                                    plns.Add(plane1.Feature);
                                    foreach (GdtObject applied in planeApplied)
                                    {
                                        if (applied is GdtIntersectLine)
                                        {
                                            GdtIntersectLine line = applied as GdtIntersectLine;
                                            GdtAppliedFeature linePlane1 = line.GetPlaneFeature1();
                                            GdtAppliedFeature linePlane2 = line.GetPlaneFeature2();
                                            if (linePlane1 != null && linePlane1.Feature != null)
                                            {
                                                if (!plns.Contains(linePlane1.Feature))
                                                    plns.Add(linePlane1.Feature);
                                            }
                                            if (linePlane2 != null && linePlane2.Feature != null)
                                            {
                                                if (!plns.Contains(linePlane2.Feature))
                                                    plns.Add(linePlane2.Feature);
                                            }
                                        }
                                    }
                                    // With any other count, the flag stays true and the scan moves
                                    // on to the next annotation.
                                    if (plns.Count == 3)
                                    {
                                        GdtSimplePlane gs1 = plns[0] as GdtSimplePlane;
                                        GeoPlane gp = gs1.GetNomPlane();
                                        GeoUnitVector t = new GeoUnitVector(gp.I,gp.J,gp.K);
                                        gs1 = plns[1] as GdtSimplePlane;
                                        gp = gs1.GetNomPlane();
                                        GeoUnitVector t2 = new GeoUnitVector(gp.I, gp.J, gp.K);
                                        gs1 = plns[2] as GdtSimplePlane;
                                        gp = gs1.GetNomPlane();
                                        GeoUnitVector t3 = new GeoUnitVector(gp.I, gp.J, gp.K);
                                        // Example: three mutually perpendicular normals give dot
                                        // products of 0, which are not > 0, so the flag stays
                                        // true. Normals whose pairwise dot products are all
                                        // positive clear it.
                                        isEQ90deg = !(t.Dot(t2) > 0.0 && t.Dot(t3) > 0.0 && t2.Dot(t3) > 0.0);
                                        break;
                                    }
                                    
                                }
                            }
                        }
                        // The second plane is examined only when the first did not already set the
                        // flag.
                        if (!isEQ90deg && plane2.Feature != null)
                        {
                            GdtObjectCollection planeAnnos = plane2.Feature.GetAppliedAnnotations();
                            for (int ff = 0; ff < planeAnnos.Count; ff++)
                            {
                                if (planeAnnos[ff] is GdtAngleBetween || planeAnnos[ff] is GdtAngleBetweenCircular)
                                {
                                    isEQ90deg = true;
                                    GdtObjectCollection planeApplied = plane2.Feature.GetAppliedFeatures();
                                    GdtFeatureCollection plns = new GdtFeatureCollection();
                                    plns.Add(plane2.Feature);
                                    foreach (GdtObject applied in planeApplied)
                                    {
                                        if (applied is GdtIntersectLine)
                                        {
                                            GdtIntersectLine line = applied as GdtIntersectLine;
                                            GdtAppliedFeature linePlane1 = line.GetPlaneFeature1();
                                            GdtAppliedFeature linePlane2 = line.GetPlaneFeature2();
                                            if (linePlane1 != null && linePlane1.Feature != null)
                                            {
                                                if (!plns.Contains(linePlane1.Feature))
                                                    plns.Add(linePlane1.Feature);
                                            }
                                            if (linePlane2 != null && linePlane2.Feature != null)
                                            {
                                                if (!plns.Contains(linePlane2.Feature))
                                                    plns.Add(linePlane2.Feature);
                                            }
                                        }
                                    }
                                    if (plns.Count == 3)
                                    {
                                        GdtSimplePlane gs1 = plns[0] as GdtSimplePlane;
                                        GeoPlane gp = gs1.GetNomPlane();
                                        GeoUnitVector t = new GeoUnitVector(gp.I, gp.J, gp.K);
                                        gs1 = plns[1] as GdtSimplePlane;
                                        gp = gs1.GetNomPlane();
                                        GeoUnitVector t2 = new GeoUnitVector(gp.I, gp.J, gp.K);
                                        gs1 = plns[2] as GdtSimplePlane;
                                        gp = gs1.GetNomPlane();
                                        GeoUnitVector t3 = new GeoUnitVector(gp.I, gp.J, gp.K);
                                        isEQ90deg = !(t.Dot(t2) > 0.0 && t.Dot(t3) > 0.0 && t2.Dot(t3) > 0.0);
                                        break;
                                    }
                                }
                            }
                        }
                        if(isEQ90deg)
                            swaps.Add(distb); // a plane is involved - and the line is not on the datum
                    }
                    // if the dist OriginFeature is a Plane and the Feature is Coincidents=>implications...
                    // choose the intersect line as the base
                    else if (!(distb.OriginFeature is GdtIntersectLine) && distb.Feature is GdtIntersectLine)
                    {
                        // Feature is an intersect line and origin is not: swap only when both
                        // planes that define the line are datums, so the line becomes the base.
                        GdtIntersectLine intersectLine = distb.Feature as GdtIntersectLine;
                        GdtAppliedFeature plane1 = intersectLine.GetPlaneFeature1();
                        GdtAppliedFeature plane2 = intersectLine.GetPlaneFeature2();

                        string letter;
                        if (plane1.Feature != null && plane2.Feature != null && IsDatum(plane1.Feature, out letter) && IsDatum(plane2.Feature, out letter))
                        {
                            swaps.Add(distb);
                        }
                    }
                    else if (distb.OriginFeature is GdtIntersectCircle && !(distb.Feature is GdtIntersectCircle))
                    {
                        // An intersect circle used as the origin against some other feature type
                        // is always swapped.
                        swaps.Add(distb);
                    }
                }
            }
            // Every path that gets this far, whether swapped or not, marks distb as processed for
            // the hasDone checks of later calls.
            dones.Add(distb);
            return;
        }

        /// <summary>
        /// Returns the first compound width applied to the feature that uses it as one of its two
        /// planes, or null if there is none.
        /// </summary>
        private GdtCompoundWidth IsCompoundWidthSub(GdtFeature feature)
        {
            GdtObjectCollection appliedFeats = feature.GetAppliedFeatures();
            foreach (GdtObject oo in appliedFeats)
            {
                if (oo is GdtCompoundWidth)
                {
                    GdtCompoundWidth cw = oo as GdtCompoundWidth;
                    if (feature.Equals(cw.GetPlaneFeature1()) || feature.Equals(cw.GetPlaneFeature2()))
                    {
                        return cw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as IsCompoundWidthSub, but for compound wedges.
        /// </summary>
        private GdtCompoundWedge IsCompoundWedgeSub(GdtFeature feature)
        {
            GdtObjectCollection appliedFeats = feature.GetAppliedFeatures();
            foreach (GdtObject oo in appliedFeats)
            {
                if (oo is GdtCompoundWedge)
                {
                    GdtCompoundWedge cw = oo as GdtCompoundWedge;
                    if (feature.Equals(cw.GetPlaneFeature1()) || feature.Equals(cw.GetPlaneFeature2()))
                    {
                        return cw;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// True when some extrude applied to the feature uses it as something other than its bottom
        /// or reference feature. An intersect line also qualifies when both of its planes qualify,
        /// which is checked recursively.
        /// </summary>
        private bool IsExtrudeSub(GdtFeature gdtFeature)
        {
            bool is_extrude_sub = false;
            GdtObjectCollection appliedFeats = gdtFeature.GetAppliedFeatures();
            foreach (GdtObject ff in appliedFeats)
            {
                if (ff is GdtExtrude)
                {
                    GdtExtrude extr = ff as GdtExtrude;
                    if (!gdtFeature.Equals(extr.GetBottomFeature()) && !gdtFeature.Equals(extr.GetReferenceFeature()))
                    {
                        is_extrude_sub = true;
                        break;
                    }
                }

            }
            // the coincidents timing
            if (!is_extrude_sub && gdtFeature is GdtIntersectLine)
            {
                GdtIntersectLine intersectLine = gdtFeature as GdtIntersectLine;
                GdtAppliedFeature plane1 = intersectLine.GetPlaneFeature1();
                GdtAppliedFeature plane2 = intersectLine.GetPlaneFeature2();
                // Both planes must be present and must both be extrude subs; a line with one
                // extrude-sub plane does not count.
                is_extrude_sub = plane1.Feature != null &&
                    plane2.Feature != null && IsExtrudeSub(plane1.Feature) && IsExtrudeSub(plane2.Feature);
            }
            return is_extrude_sub;
        }

        /// <summary>
        /// Reports whether the feature carries a location-type tolerance other than distb itself;
        /// the scan stops at the first match.
        /// </summary>
        private bool HasOtherLocationControl(GdtDistanceBetween distb, GdtFeature gdtFeature) 
        {
            bool has_loc_tol = false;
            GdtObjectCollection annos = gdtFeature.GetAppliedAnnotations();
            for (int i = 0; !has_loc_tol && i < annos.Count; i++)
            {
                if (!annos[i].Equals(distb))
                {
                    has_loc_tol = annos[i] is GdtPosition || 
                        annos[i] is GdtProfile ||
                        annos[i] is GdtTotalRunout ||
                        annos[i] is GdtCircularRunout|| 
                        annos[i] is GdtSymmetry||
                        annos[i] is GdtConcentricity|| 
                        annos[i] is GdtCompositePosition;
                }
            }
            return has_loc_tol;
        }

        /// <summary>
        /// Rebuilds _sortedFeatures from the part's non-suppressed features in the order given by
        /// GdtFeatureSort. Clearing first means repeated calls do not pile up entries, and a part
        /// with no features leaves the list empty.
        /// </summary>
        private void SortFeatures()
        {
            _sortedFeatures.Clear();
            if (_part != null && _part.Features != null && _part.Features.Count > 0)
            {
                System.Collections.IComparer gdtFeatureComparer = new GdtFeatureSort(_part);
                int featureCount = 0;
                // The first pass counts the unsuppressed features so the array has exactly the
                // right size; the second pass fills it in.
                for (int i = 0; i < _part.Features.Count; i++)
                    if (!_part.Features[i].IsSuppressed)
                        featureCount++;
                GdtFeatureSortWrapper[] featureArray = new GdtFeatureSortWrapper[featureCount];
                int j = 0;
                for (int i = 0; i < _part.Features.Count; i++)
                {
                    if (!_part.Features[i].IsSuppressed)
                    {
                        featureArray[j] = new GdtFeatureSortWrapper(_part.Features[i]);
                        j++;
                    }
                }
                // Sorting runs on wrapper objects, with the comparer given the part as context,
                // before each feature is re-wrapped for verification.
                Array.Sort(featureArray, gdtFeatureComparer);

                for (int i = 0; i < featureArray.Length; i++)
                {
                    GdtVerifiedFeature nf = new GdtVerifiedFeature();
                    nf.Feature = featureArray[i].Feature;
                    _sortedFeatures.Add(nf);
                }
            }
        }

        /// <summary>
        /// Checks reference order in _sortedFeatures, so SortFeatures must run first. Example: with
        /// the order [A, B, C], if B references C then B gets a loop message, and if C references
        /// neither A nor B it gets a multiple-masters message.
        /// </summary>
        private void LoopFeatures() 
        {
            for (int curFeat = 0; curFeat < _sortedFeatures.Count; curFeat++)
            {
                // Built fresh for each feature. It gathers the controlling features of every
                // tolerance applied to the feature, plus its persisted references minus the
                // not-required ones, with no duplicates.
                GdtObjectCollection featuresReferenced = new GdtObjectCollection();
                GdtObjectCollection allApplied = new GdtObjectCollection();
                AppliedTolerances(_sortedFeatures[curFeat].Feature, allApplied);
                for (int ap = 0; ap < allApplied.Count; ap++)
                {
                    if (allApplied[ap] is GdtAnnotation)
                    {
                        GdtAnnotation appliedAnn = allApplied[ap] as GdtAnnotation;
                        GdtObjectCollection controlling = appliedAnn.GetControllingFeatures();
                        for (int fc = 0; fc < controlling.Count; fc++)
                        {
                            // A countersink-counterdrill compound hole is skipped as a reference,
                            // so it cannot cause a loop or count as a master link.
                            if (controlling[fc] is GdtCompoundHole) //the the Simplitfication of Counterbore - Counterdrill is allowed
                            {
                                GdtCompoundHole ch = controlling[fc] as GdtCompoundHole;
                                if (ch.CompoundType() == GdtCompoundHole.GdtCompoundHoleType.CountersinkCounterdrill)
                                    continue;
                            }

                            if (!featuresReferenced.Contains(controlling[fc]))
                                featuresReferenced.Add(controlling[fc]);
                        }
                    }
                }

                GdtPersistancePairCollection persists = new GdtPersistancePairCollection();
                persists = _sortedFeatures[curFeat].Feature.ReferencedFeatures(persists);
                // References that the feature marks as not required are dropped, so they neither
                // create loops nor satisfy the master check.
                GdtObjectCollection not_required = _sortedFeatures[curFeat].Feature.GetNotRequiredReferenceFeatures();
                for (int fc = 0; fc < persists.Count; fc++)
                {
                    GdtPersistancePair pp = persists[fc];
                    if (!not_required.Contains(pp.NamedObject as GdtObject))
                    {
                        if (!featuresReferenced.Contains(pp.NamedObject as GdtObject))
                            featuresReferenced.Add(pp.NamedObject as GdtObject);
                    }
                }
                // A reference to any feature sorted after the current one breaks the order and is
                // reported as a tolerance loop.
                for (int fc = 0; fc < featuresReferenced.Count; fc++)
                {
                    for (int sf = curFeat + 1; sf < _sortedFeatures.Count; sf++)
                    {
                        if (_sortedFeatures[sf].Feature.Equals(featuresReferenced[fc]))
                        {
                            _loopedFeatures.Add(_sortedFeatures[curFeat].Feature);
                            CultureInfo cultInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            string msg = rm.GetString("TOLERANCE_LOOP", cultInfo);
                            string errorMessage =
                                string.Format(msg, _sortedFeatures[curFeat].Feature.Name,
                                _sortedFeatures[sf].Feature.Name);
                            // Identical text is added only once, so the same pair found through
                            // several references reports a single message.
                            if (!_messages.Contains(errorMessage))
                            {
                                _messages.Add(errorMessage);
                                _sortedFeatures[curFeat].Messages.Add(errorMessage);
                            }
                        }
                    }
                }

                // The first sorted feature is exempt. Every later feature must reference at least
                // one earlier feature; otherwise it is a second, unconnected master.
                if (curFeat > 0)
                {
                    bool found = false;
                    for (int pf = 0; !found && pf < curFeat; pf++)
                    {
                        for (int fc = 0; !found && fc < featuresReferenced.Count; fc++)
                        {
                            if (_sortedFeatures[pf].Feature.Equals(featuresReferenced[fc]))
                                found = true;
                        }
                    }
                    if (!found)
                    {
                        CultureInfo cultInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string msg = rm.GetString("MULTIPLE_MASTER_FEATURES", cultInfo);
                        string errorMessage =
                            string.Format(msg, _sortedFeatures[curFeat].Feature.Name);
                        if (!_messages.Contains(errorMessage))
                        {
                            _messages.Add(errorMessage);
                            _sortedFeatures[curFeat].Messages.Add(errorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports each sorted feature that carries two or more datum annotations. The loop stops
        /// at the second one, so a feature gets at most one message no matter how many datums it
        /// has.
        /// </summary>
        private void MultipleDatums()
        {
            for (int i = 0; i < _sortedFeatures.Count; i++)
            {
                GdtObjectCollection annotations = _sortedFeatures[i].Feature.GetAppliedAnnotations();
                bool foundDatum = false;
                bool foundMultipleDatum = false;
                for (int j = 0; !foundMultipleDatum && j < annotations.Count; j++)
                {
                    GdtDatum datum = annotations[j] as GdtDatum;
                    if (datum != null)
                    {
                        if (!foundDatum)
                            foundDatum = true;
                        else
                        {
                            foundMultipleDatum = true;
                            CultureInfo cultInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                            string msg = rm.GetString("MULTIPLE_DATUMS", cultInfo);
                            string errorMessage = string.Format(msg, _sortedFeatures[i].Feature.Name);
                            _messages.Add(errorMessage);
                            _sortedFeatures[i].Messages.Add(errorMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares every pair of datum annotations on the part. Messages are not de-duplicated, so
        /// three datums sharing one identifier produce three messages (pairs 0-1, 0-2 and 1-2).
        /// </summary>
        private void SameDatumIdentifier()
        {
            for (int i = 0; i < _part.Annotations.Count; i++)
            {
                GdtDatum datuma1 = _part.Annotations[i] as GdtDatum;

                for (int j = i + 1; j < _part.Annotations.Count; j++)
                {
                    GdtDatum datuma2 = _part.Annotations[j] as GdtDatum;
                    // The non-datum checks sit inside the inner loop, so pairs that include a
                    // non-datum annotation are simply passed over.
                    if (datuma1 != null && datuma2 != null && datuma1.DatumIdentifier.Equals(datuma2.DatumIdentifier))
                    {
                        CultureInfo cultInfo = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string msg = rm.GetString("DUPLICATE_DATUM_IDENTIFIER", cultInfo);
                        string errorMessage = string.Format(msg, datuma1.DatumIdentifier);
                        _messages.Add(errorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true, with the identifier of the feature's first datum annotation, when the
        /// feature has a datum. Otherwise it returns false and leaves letter empty.
        /// </summary>
        private bool IsDatum(GdtFeature feature, out string letter)
        {
            bool isDatum = false;
            letter = "";
            GdtObjectCollection annos = feature.GetAppliedAnnotations();
            for (int j = 0; !isDatum && j < annos.Count; j++)
            {
                isDatum = annos[j] is GdtDatum;
                if (isDatum)
                {
                    GdtDatum dat = annos[j] as GdtDatum;
                    letter = dat.DatumIdentifier;
                }
            }
            return isDatum;
        }

        /// <summary>
        /// True if the features is a datum on it-self or a origin of dimension is. (A datum feature has always an Origin)
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        private bool IsDatumOrOrigin(GdtFeature feature)
        {
            bool isDatum = false;
            GdtObjectCollection annos = feature.GetAppliedAnnotations();
            // The flag is reassigned on each annotation until it becomes true, so one matching
            // annotation anywhere is enough. That match is either a datum or a dimension that uses
            // this feature as its origin.
            for (int j = 0; !isDatum && j < annos.Count; j++)
            {
                isDatum = annos[j] is GdtDatum;
                if (!isDatum)
                {
                    // also consider the point's and distances as datums if the feature is an origin of the Distance - sort
                    if (annos[j] is GdtDistanceBetween)
                    {
                        GdtDistanceBetween distb = annos[j] as GdtDistanceBetween;
                        isDatum = feature.Equals(distb.OriginFeature);
                    }
                    else if (annos[j] is GdtAngleBetween)
                    {
                        GdtAngleBetween angb = annos[j] as GdtAngleBetween;
                        isDatum = feature.Equals(angb.OriginFeature);
                    }
                    else if (annos[j] is GdtAngleBetweenCircular)
                    {
                        GdtAngleBetweenCircular angb = annos[j] as GdtAngleBetweenCircular;
                        isDatum = feature.Equals(angb.OriginFeature);
                    }
                    else if (annos[j] is GdtCompositeDistanceBetween)
                    {
                        GdtCompositeDistanceBetween cdistb = annos[j] as GdtCompositeDistanceBetween;
                        isDatum = feature.Equals(cdistb.OriginFeature);
                    }
                    else if (annos[j] is GdtTangency)
                    {
                        GdtTangency tangency = annos[j] as GdtTangency;
                        isDatum = feature.Equals(tangency.OriginFeature);
                    }
                }
            }
            return isDatum;
        }

        /// <summary>
        /// The feature is always the base in this dimension sector - no matter.
        ///  (if the distance is used by a feature that is then as compound - it returns the compound feature)
        /// </summary>
        /// <param name="feat"></param>
        /// <returns></returns>
        private static GdtFeature IsCompoundSubFeature(GdtFeature feat)
        {
            GdtFeature compound = null;
            GdtObjectCollection appliedFeats = feat.GetAppliedFeatures();
            foreach (GdtObject oo in appliedFeats)
            {
                // Only these four compound kinds are considered, and one that lists feat as a
                // not-required reference is passed over.
                if (oo is GdtCompoundClosedSlot3D || oo is GdtCompoundNotch || oo is GdtCompoundWidth || oo is GdtCompoundWedge)
                {
                    GdtObjectCollection notRequired = ((GdtFeature)oo).GetNotRequiredReferenceFeatures();
                    if (!notRequired.Contains(feat))
                    {
                        compound = oo as GdtFeature;
                        break;
                    }
                }
            }
            return compound;
        }

        /// <summary>
        /// True when the feature is used by at least one applied feature that is not a
        /// measure-point, pattern, extrude or intersect plane, line or point kind. A feature with
        /// no applied features gives false.
        /// </summary>
        private bool IsConstructSubFeature(GdtFeature feat)
        {
            bool isConstructSub = false;
            GdtObjectCollection appliedFeats = feat.GetAppliedFeatures();
            foreach (GdtObject oo in appliedFeats)
            {
                if (!(oo is IMeasurePoints) && !(oo is GdtPattern) && !(oo is GdtExtrude) && !(oo is GdtIntersectPlane) && !(oo is GdtIntersectLine) && !(oo is GdtIntersectPoint))
                {
                    isConstructSub = true;
                    break;
                }
            }
            return isConstructSub;
        }

    } // end class
} // end namespace
