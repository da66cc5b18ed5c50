/*
 * Sorts one tolerance callout into the control lists of a verified feature and flags
 * over-constraint. The runtime type of the tolerance is tested in a fixed else-if order, so only
 * the first matching branch runs, and a type that is not listed changes nothing. Each branch picks
 * the lists its callout type affects: form, size, rotation about x, y, z (through ControlsR),
 * translation along x, y, z (through ControlsT), or Z for depth on a plane. A callout is stored
 * only if DuplicateCompare, and in most branches RefinementCompare, return true against every
 * entry already listed. Translation steps first run an origin test; when it fires, a localized
 * message is written through rm and _messages and OverConstrained is set instead of storing the
 * callout.
 */
namespace MidaVex.GdtAnalysisSupport
{
    using MidaVex.GdtAnalysis;
    using MidaVex.Geometry;
    using System;
    using System.Resources;
    using System.Globalization;

    /// <summary>
    /// The single-part GD&amp;T tolerance verification.
    /// </summary>
    public partial class GdtSinglePartToleranceVerification
    {
        /// <summary>
        /// Checks whether applying the tolerance to the given feature over-constrains it.
        /// </summary>
        /// <param name="vfeat">the verified feature checked for over-constraint</param>
        /// <param name="tol">the tolerance being applied</param>
        public void OverControlCompare(GdtVerifiedFeature vfeat, GdtAnnotation tol)
        {
            // A null tol fails every is test below, so the method returns without touching vfeat.
            // A null vfeat throws a NullReferenceException at its first member read inside
            // whichever branch matches. Because the chain stops at the first match, a tolerance
            // class derived from one tested earlier is handled by that earlier branch, so a branch
            // for such a subtype has to be placed before its base type to be reached.
            if (tol is GdtStraightness)
            {
                // FormControlled, not the list count, decides whether comparisons run. The else
                // path sets the flag and stores the first form callout in the same step, so
                // afterwards the flag is true and FormControls holds one entry, and the next
                // form-type callout meets the loop.
                if (vfeat.FormControlled)
                {
                    // accepted starts true and can only be turned false. There is no break, so
                    // every stored form callout is compared even after one has failed. Example:
                    // FormControls holds A and B, A passes both checks and B fails
                    // RefinementCompare, so accepted ends false and tol is not stored.
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        // The as cast cannot yield null here because the is test has just passed.
                        // It gives the argument the static type GdtStraightness, and that static
                        // type is what picks the DuplicateCompare and RefinementCompare overloads
                        // at compile time.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtStraightness, vfeat.FormControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol as GdtStraightness, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    // A rejected callout is dropped: FormControls and FormControlled stay as they
                    // were, and this method adds no message and does not set OverConstrained for
                    // it.
                    if (accepted)
                    {
                        // Appended at the end, so FormControls keeps callouts in the order they
                        // were accepted, and later form-type callouts are compared against this
                        // one as well.
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    // First form callout on this feature: it is stored without comparison, since
                    // there is nothing yet to compare it with.
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }
            }
            else if (tol is GdtFlatness)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    // Example: FormControls holds one straightness. The flatness is compared with
                    // it, and if both checks return true the flatness is appended, leaving two
                    // form entries on the feature.
                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        // No resource key is passed to DuplicateCompare here, unlike the runout,
                        // profile and orientation branches, so the three-argument form of the call
                        // is used.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtFlatness, vfeat.FormControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol as GdtFlatness, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }
            }
            else if (tol is GdtCircularity)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularity, vfeat.FormControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCircularity, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }
            }
            else if (tol is GdtCylindricity)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCylindricity, vfeat.FormControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCylindricity, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }
            }
            else if (tol is GdtOrientation)
            {
                // as gives null for any other feature type, and a null here skips only the form
                // step; the three axis steps below run whatever the feature type.
                var flat = vfeat.Feature as GdtSimplePlane;

                if (flat != null)
                {
                    if (vfeat.FormControlled)
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.FormControls.Count; i++)
                        {
                            // The fourth argument is a resource key. It is the form key here
                            // because the entries come from FormControls, while the axis loops
                            // below pass the orientation key instead.
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtOrientation, vfeat.FormControls[i], "DUPLICATE_CONTROL_FORM");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtOrientation, vfeat.FormControls[i]);

                            if (!compare1)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.FormControls.Add(tol);
                        }
                    }
                    else
                    {
                        // First form entry for a plane: stored unchecked with the flag raised, so
                        // later form-type callouts on this plane are compared with this
                        // orientation.
                        vfeat.FormControlled = true;
                        vfeat.FormControls.Add(tol);
                    }
                }

                // ControlsR is asked once per world axis with a fixed unit vector, x here and y
                // and z in the next two steps. The vector is the only thing that differs between
                // the three steps, and each step reads and writes only its own list and flag.
                if (this.ControlsR(vfeat, tol as GdtOrientation, new GeoUnitVector(1, 0, 0)))
                {
                    // There is no RxControlled test before the loop. An empty RxControls list
                    // leaves accepted true, so the first callout that controls this axis is
                    // always stored.
                    bool accepted = true;

                    // Each stored rotation callout about x is compared in turn with no early exit,
                    // so one failing duplicate check anywhere in the list keeps tol out of
                    // RxControls.
                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtOrientation, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtOrientation, vfeat.RxControls[i]);

                        if (!compare1)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        // List and flag are written together, so as far as this method goes,
                        // RxControlled becomes true with the first accepted callout and nothing
                        // here sets it back to false.
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                // Rotation about y runs whatever the x result was, so one orientation callout may
                // end up stored in several axis lists at once.
                if (this.ControlsR(vfeat, tol as GdtOrientation, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtOrientation, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtOrientation, vfeat.RyControls[i]);

                        if (!compare1)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                // Rotation about z is the last step of the orientation branch; orientation
                // callouts never reach the translation lists or the origin test in this method.
                if (this.ControlsR(vfeat, tol as GdtOrientation, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtOrientation, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtOrientation, vfeat.RzControls[i]);

                        if (!compare1)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }
            }
            else if (tol is GdtDiameter)
            {
                // SizeControlled gates the loop; the else path stores the first size callout and
                // raises the flag in one step, so the two stay in step here.
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtDiameter, vfeat.SizeControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        // Accepted diameters are appended after earlier size entries and become
                        // part of the comparison set for every later size callout on the feature.
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtRadius)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        var compare1 = DuplicateCompare(vfeat, tol as GdtRadius, vfeat.SizeControls[i]);
                        var compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtCounterBore)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCounterBore, vfeat.SizeControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtCounterSinkDiameter)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCounterSinkDiameter, vfeat.SizeControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtDepth)
            {
                // The is test matches GdtPlane and any type derived from it; every other feature
                // type falls to the size path below.
                if (vfeat.Feature is GdtPlane)
                {
                    // ZControlled decides whether to compare; the else path stores the first Z
                    // entry unchecked. ZControls is shared with translation callouts such as
                    // position and runout, so a depth on a plane is compared with those, and they
                    // later with it.
                    if (vfeat.ZControlled)
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(
                                vfeat, tol as GdtDepth, vfeat.ZControls[i]);
                            // tol is passed uncast, so the GdtAnnotation overload of
                            // RefinementCompare is used for the Z comparison, as in the size
                            // branches.
                            bool compare2 = RefinementCompare(
                                vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            // Appended to ZControls without touching ZControlled, since the flag
                            // is already true on this path.
                            vfeat.ZControls.Add(tol);
                        }
                    }
                    else
                    {
                        vfeat.ZControlled = true;
                        vfeat.ZControls.Add(tol);
                    }
                }
                else
                {
                    // For non-plane features depth joins SizeControls and is compared with every
                    // stored size entry, exactly as a diameter would be.
                    if (vfeat.SizeControlled)
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.SizeControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtDepth, vfeat.SizeControls[i]);
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.SizeControls.Add(tol);
                        }
                    }
                    else
                    {
                        vfeat.SizeControlled = true;
                        vfeat.SizeControls.Add(tol);
                    }
                }
            }
            else if (tol is GdtChamferDimension)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtChamferDimension, vfeat.SizeControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtLength)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtLength, vfeat.SizeControls[i]);
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtWidth)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        var compare1 = DuplicateCompare(vfeat, tol as GdtWidth, vfeat.SizeControls[i]);
                        var compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtConeAngle)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        var compare1 = DuplicateCompare(vfeat, tol as GdtConeAngle, vfeat.SizeControls[i]);
                        var compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtAngleSize)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        var compare1 = DuplicateCompare(vfeat, tol as GdtAngleSize, vfeat.SizeControls[i]);
                        var compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtCounterSinkAngle)
            {
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        var compare1 = DuplicateCompare(vfeat, tol as GdtCounterSinkAngle, vfeat.SizeControls[i]);
                        var compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }
            }
            else if (tol is GdtCircularRunout)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        // Form key, because the stored entries come from FormControls; later steps
                        // switch to the orientation and location keys that match their lists.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.FormControls[i], "DUPLICATE_CONTROL_FORM");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }

                // The rotation steps repeat the per-axis pattern of the orientation branch, and
                // here both compare results must be true against every stored entry for tol to be
                // stored.
                if (this.ControlsR(vfeat, tol as GdtCircularRunout, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        // Orientation key, since the entries being compared come from a rotation
                        // list.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCircularRunout, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCircularRunout, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // Translation along x. The origin test runs before the duplicate loop; when it
                // fires, the callout is reported and not stored, and the loop is skipped entirely.
                if (this.ControlsT(vfeat, tol as GdtCircularRunout, new GeoUnitVector(1, 0, 0)))
                {
                    // if XOriginConstraint is true,
                    // and this tolerance's feature is the given feature
                    // and the tolerance is not controlled from its own feature, then
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        // The culture is rebuilt from the current UI culture name on each report,
                        // so the message language follows the UI culture the thread has at that
                        // moment.
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        // If the key has no entry for this culture or its fallbacks,
                        // ResourceManager.GetString returns null, and string.Format then throws
                        // ArgumentNullException.
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        // Placeholder 0 receives the callout name and placeholder 1 the literal
                        // Origin, so the text depends only on tol.Name and not on the axis.
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        // _messages is held by this instance across all features it checks, and
                        // this test stops the same text being added twice. Example: a runout trips
                        // the origin test on x and on z; the text is identical, so the x step adds
                        // it to both lists and the z step adds nothing, yet both steps set
                        // OverConstrained.
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        // OverConstrained is set even when the message was already present, so the
                        // flag does not depend on message deduplication; nothing in this method
                        // sets it back to false.
                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        // No origin conflict: the ordinary duplicate loop over XControls, with
                        // XControlled raised only on acceptance. An empty XControls leaves
                        // accepted true, so the first x translation is stored.
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            // Location key, since the entries being compared come from a
                            // translation list.
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // The y origin test carries extra terms: when _datumCase is 28, 29, 210, 211 or
                // 311 the whole condition is false, so even a callout that would otherwise
                // conflict skips the report and goes through the duplicate loop into YControls.
                if (this.ControlsT(vfeat, tol as GdtCircularRunout, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // Translation along z uses the same origin test as x, with no _datumCase
                // exemption.
                if (this.ControlsT(vfeat, tol as GdtCircularRunout, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCircularRunout, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtCircularRunout, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;
                        }
                    }
                }
            }
            else if (tol is GdtTotalRunout)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.FormControls[i], "DUPLICATE_CONTROL_FORM");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }

                // Rotation about x for total runout; as with circular runout, both checks must
                // pass against each stored RxControls entry.
                if (this.ControlsR(vfeat, tol as GdtTotalRunout, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtTotalRunout, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtTotalRunout, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // Translation along x for total runout, with the same three-part origin test as
                // circular runout.
                if (this.ControlsT(vfeat, tol as GdtTotalRunout, new GeoUnitVector(1, 0, 0)))
                {
                    // if XOriginConstraint is true,
                    // and this tolerance's feature is the given feature
                    // and the tolerance is not controlled from its own feature, then
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // y translation with the same _datumCase exemptions as circular runout: with 28,
                // 29, 210, 211 or 311 the report is skipped and the duplicate loop runs.
                if (this.ControlsT(vfeat, tol as GdtTotalRunout, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // accepted is declared before the origin test here, but it is only read in the
                // else path.
                if (this.ControlsT(vfeat, tol as GdtTotalRunout, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    // When this test fires, accepted is never read and ZControls and ZControlled
                    // stay as they were.
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtTotalRunout, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtTotalRunout, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;
                        }
                    }
                }
            }
            else if (tol is GdtPosition)
            {
                // Rotation about x for a position callout; stored in RxControls only when no
                // stored entry fails either check.
                if (this.ControlsR(vfeat, tol as GdtPosition, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtPosition, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtPosition, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtPosition, new GeoUnitVector(1, 0, 0)))
                {
                    // isOriginDuplicate takes the place of the if-else used elsewhere because the
                    // report sits under two nested exemption tests; when either exemption applies
                    // the flag stays false and control reaches the loop below.
                    bool isOriginDuplicate = false;

                    // if XOriginConstraint is true,
                    // and this tolerance's feature is the given feature
                    // and the tolerance is not controlled from its own feature, then
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        // Point exemption: only a GdtSimplePoint feature whose _datumCase is one
                        // of the listed values escapes the report. Example: a GdtSimplePoint with
                        // _datumCase 23 makes both operands false, so the report is skipped; with
                        // _datumCase 27 the second operand is true and the pattern test follows.
                        // Any non-point feature passes straight on.
                        if (!(vfeat.Feature is GdtSimplePoint) ||
                            (this._datumCase != 22 && this._datumCase != 23 && this._datumCase != 24 && this._datumCase != 25 &&
                            this._datumCase != 26 && this._datumCase != 29 && this._datumCase != 215 && this._datumCase != 32
                            && this._datumCase != 33 && this._datumCase != 34 && this._datumCase != 35 && this._datumCase != 310
                            && this._datumCase != 316))
                        {
                            // && binds tighter than ||, so this reads as not a pattern, or
                            // _datumCase outside -1, 214, 220, 312 and 317. Example: a GdtPattern
                            // feature with _datumCase 214 makes both sides false, so there is no
                            // report and isOriginDuplicate stays false; a GdtPattern with any
                            // value outside that set is reported.
                            if (!(vfeat.Feature is GdtPattern) ||
                                this._datumCase != -1 && this._datumCase != 214 && this._datumCase != 220
                                && this._datumCase != 312 && this._datumCase != 317)
                            {
                                var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                                string strmessage = string.Format(str, tol.Name, "Origin");
                                if (!this._messages.Contains(strmessage))
                                {
                                    this._messages.Add(strmessage);
                                    vfeat.Messages.Add(strmessage);
                                }

                                vfeat.OverConstrained = true;
                                // Recorded so the duplicate loop below is skipped; the message and
                                // OverConstrained have already been handled.
                                isOriginDuplicate = true;
                            }
                        }
                    }

                    // Reached with no origin conflict or with an exemption; either way the callout
                    // is compared with each stored x translation.
                    if (!isOriginDuplicate)
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            // XControls may hold runout, profile, concentricity, symmetry and
                            // other location callouts, so a position is compared against all of
                            // them, not only against other positions.
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // For y both exemption layers apply: the _datumCase values 28, 29, 210, 211 and
                // 311 already make this outer test false, and the point and pattern tests below
                // can still cancel the report.
                if (this.ControlsT(vfeat, tol as GdtPosition, new GeoUnitVector(0, 1, 0)))
                {
                    bool isOriginDuplicate = false;

                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        if (!(vfeat.Feature is GdtSimplePoint) ||
                            (this._datumCase != 22 && this._datumCase != 23 && this._datumCase != 24 && this._datumCase != 25 &&
                            this._datumCase != 26 && this._datumCase != 29 && this._datumCase != 215 && this._datumCase != 32
                            && this._datumCase != 33 && this._datumCase != 34 && this._datumCase != 35 && this._datumCase != 310
                            && this._datumCase != 316))
                        {
                            // Same precedence reading as for x. Example: a GdtPattern feature with
                            // _datumCase 220 makes both sides false, so the report is skipped and
                            // the y duplicate loop runs.
                            if (!(vfeat.Feature is GdtPattern) ||
                                this._datumCase != -1 && this._datumCase != 214 && this._datumCase != 220
                                && this._datumCase != 317)
                            {
                                var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                                string strmessage = string.Format(str, tol.Name, "Origin");
                                if (!this._messages.Contains(strmessage))
                                {
                                    this._messages.Add(strmessage);
                                    vfeat.Messages.Add(strmessage);
                                }

                                vfeat.OverConstrained = true;
                                isOriginDuplicate = true;
                            }
                        }
                    }

                    if (!isOriginDuplicate)
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // The z step leaves the method with return when the report fires, rather than
                // setting a flag, because nothing follows it in this branch; the ZControls loop is
                // therefore skipped in that case.
                if (this.ControlsT(vfeat, tol as GdtPosition, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        if (!(vfeat.Feature is GdtSimplePoint) ||
                            (this._datumCase != 22 && this._datumCase != 23 && this._datumCase != 24 && this._datumCase != 25 &&
                            this._datumCase != 26 && this._datumCase != 29 && this._datumCase != 215 && this._datumCase != 32
                            && this._datumCase != 33 && this._datumCase != 34 && this._datumCase != 35 && this._datumCase != 310
                            && this._datumCase != 316))
                        {
                            // Pattern exemption for z with the same precedence reading: a
                            // GdtPattern feature whose _datumCase is -1, 214, 220 or 317 skips the
                            // report and continues to the loop.
                            if (!(vfeat.Feature is GdtPattern) ||
                                this._datumCase != -1 && this._datumCase != 214 && this._datumCase != 220
                                && this._datumCase != 317)
                            {
                                var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                                string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                                string strmessage = string.Format(str, tol.Name, "Origin");
                                if (!this._messages.Contains(strmessage))
                                {
                                    this._messages.Add(strmessage);
                                    vfeat.Messages.Add(strmessage);
                                }

                                vfeat.OverConstrained = true;

                                return;
                            }
                        }
                    }

                    // Reached when the origin test did not fire or an exemption applied; ZControls
                    // is searched in the same way as the x and y lists.
                    bool accepted = true;

                    for (int i = 0; i < vfeat.ZControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtPosition, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                        bool compare2 = RefinementCompare(vfeat, tol as GdtPosition, vfeat.ZControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.ZControls.Add(tol);
                        vfeat.ZControlled = true;

                        return;
                    }
                }
            }
            else if (tol is GdtCompositePosition)
            {
                if (this.ControlsR(vfeat, tol as GdtCompositePosition, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCompositePosition, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCompositePosition, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // With XOriginConstraint set on the feature, a composite position on that same
                // feature that SelfControlled does not accept is reported and kept out of
                // XControls.
                if (this.ControlsT(vfeat, tol as GdtCompositePosition, new GeoUnitVector(1, 0, 0)))
                {
                    // if XOriginConstraint is true,
                    // and this tolerance's feature is the given feature
                    // and the tolerance is not controlled from its own feature, then
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            // Both checks must pass against every stored x translation, including
                            // any plain position stored earlier on this feature.
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // y translation for composite position, with the same _datumCase exemptions 28,
                // 29, 210, 211 and 311 as the other location branches.
                if (this.ControlsT(vfeat, tol as GdtCompositePosition, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // z translation; the origin test has no _datumCase exemption here.
                if (this.ControlsT(vfeat, tol as GdtCompositePosition, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositePosition, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtConcentricity)
            {
                if (this.ControlsR(vfeat, tol as GdtConcentricity, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtConcentricity, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtConcentricity, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // Same three-part origin condition as the runout and position branches: origin
                // constraint on the feature, same feature, and not self-controlled, with no
                // feature-type exemption.
                if (this.ControlsT(vfeat, tol as GdtConcentricity, new GeoUnitVector(1, 0, 0)))
                {
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // For y the listed _datumCase values switch the report off and send the
                // concentricity to the YControls loop instead.
                if (this.ControlsT(vfeat, tol as GdtConcentricity, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // z translation for concentricity; the report and the store are mutually
                // exclusive, as on the other axes.
                if (this.ControlsT(vfeat, tol as GdtConcentricity, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtConcentricity, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtSymmetry)
            {
                if (this.ControlsR(vfeat, tol as GdtSymmetry, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtSymmetry, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtSymmetry, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // Translation along x for symmetry; a reported origin conflict sets
                // OverConstrained and leaves XControls and XControlled unchanged.
                if (this.ControlsT(vfeat, tol as GdtSymmetry, new GeoUnitVector(1, 0, 0)))
                {
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // y translation with the usual _datumCase exemptions 28, 29, 210, 211 and 311.
                if (this.ControlsT(vfeat, tol as GdtSymmetry, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // z translation, the last step of the symmetry branch.
                if (this.ControlsT(vfeat, tol as GdtSymmetry, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtSymmetry, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtProfile)
            {
                if (vfeat.FormControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.FormControls.Count; i++)
                    {
                        // Form key, because these entries come from FormControls.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.FormControls[i], "DUPLICATE_CONTROL_FORM");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.FormControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.FormControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.FormControlled = true;
                    vfeat.FormControls.Add(tol);
                }

                // The size step runs after the form step whatever its outcome. If SizeControlled
                // is false the profile becomes the first size entry unchecked, so later diameters
                // and other sizes are compared with it.
                if (vfeat.SizeControlled)
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        // Size key, matching the SizeControls list being searched.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.SizeControls[i], "DUPLICATE_CONTROL_SIZE");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                    }
                }
                else
                {
                    vfeat.SizeControlled = true;
                    vfeat.SizeControls.Add(tol);
                }

                // Rotation steps for profile follow the orientation pattern, each requiring both
                // checks to pass against its own list.
                if (this.ControlsR(vfeat, tol as GdtProfile, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtProfile, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtProfile, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                // Translation along x for profile, with the three-part origin test used by runout
                // and position.
                if (this.ControlsT(vfeat, tol as GdtProfile, new GeoUnitVector(1, 0, 0)))
                {
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtProfile, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && !this.SelfControlled(tol) && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtProfile, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature) && !this.SelfControlled(tol))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtProfile, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtDistanceBetween)
            {
                // The three flags start false and are passed by ref, so ControlsSize can write to
                // them during its call.
                bool isDepth = false;
                bool isWidth = false;
                bool isLength = false;

                if (this.ControlsSize(vfeat, tol as GdtDistanceBetween, ref isDepth,
                    ref isWidth, ref isLength))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        // Size key, since the list searched is SizeControls.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.SizeControls[i], "DUPLICATE_CONTROL_SIZE");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        // SizeControlled is set only on acceptance; a rejected distance-between
                        // leaves the flag as it was.
                        vfeat.SizeControls.Add(tol);
                        vfeat.SizeControlled = true;
                    }
                }

                // Rotation about x for distance-between, with both checks required against every
                // stored RxControls entry.
                if (this.ControlsR(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(1, 0, 0)))
                {
                    // The x origin test here has no SelfControlled term: XOriginConstraint on the
                    // feature plus the same feature is enough to report and skip XControls.
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(0, 1, 0)))
                {
                    // Same _datumCase exemptions for y as in the other branches, again without the
                    // SelfControlled term.
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtDistanceBetween, new GeoUnitVector(0, 0, 1)))
                {
                    // z origin test without the SelfControlled term; when it does not fire, the
                    // callout is compared against every stored Z entry.
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtDistanceBetween, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtCompositeDistanceBetween)
            {
                if (this.ControlsR(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(1, 0, 0)))
                {
                    // Origin constraint on the feature plus the same feature is enough to report
                    // here.
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(0, 1, 0)))
                {
                    // y translation with the _datumCase exemptions 28, 29, 210, 211 and 311.
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtCompositeDistanceBetween, new GeoUnitVector(0, 0, 1)))
                {
                    // z translation, the last step for composite distance-between.
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCompositeDistanceBetween, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtAngleBetween)
            {
                if (this.ControlsR(vfeat, tol as GdtAngleBetween, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetween, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtAngleBetween, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetween, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtAngleBetween, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetween, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }
            }
            else if (tol is GdtAngleBetweenCircular)
            {
                if (this.ControlsR(vfeat, tol as GdtAngleBetweenCircular, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetweenCircular, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtAngleBetweenCircular, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetweenCircular, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtAngleBetweenCircular, new GeoUnitVector(0, 0, 1)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RzControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtAngleBetweenCircular, vfeat.RzControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RzControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RzControls.Add(tol);
                        vfeat.RzControlled = true;
                    }
                }
            }
            else if (tol is GdtCorTol)
            {
                if (this.ControlsT(vfeat, tol as GdtCorTol, new GeoUnitVector(1, 0, 0)))
                {
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCorTol, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtCorTol, new GeoUnitVector(0, 1, 0)))
                {
                    // For y the listed _datumCase values again switch the report off and send the
                    // callout into the YControls loop.
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCorTol, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                if (this.ControlsT(vfeat, tol as GdtCorTol, new GeoUnitVector(0, 0, 1)))
                {
                    // z translation, the last step of this branch.
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtCorTol, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
            else if (tol is GdtSizeConstraint)
            {
                bool accepted = true;

                for (int i = 0; i < vfeat.SizeControls.Count; i++)
                {
                    // No resource key is passed, so DuplicateCompare is called through its
                    // three-argument form, as in the plain size branches.
                    bool compare1 = DuplicateCompare(vfeat, tol as GdtSizeConstraint, vfeat.SizeControls[i]);

                    if (!compare1)
                    {
                        accepted = false;
                    }
                }

                if (accepted)
                {
                    vfeat.SizeControls.Add(tol);

                    return;
                }
            }
            else if (tol is GdtThickness)
            {
                if (this.ControlsSize(vfeat, tol as GdtThickness))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.SizeControls.Count; i++)
                    {
                        // Size key, with both checks required against every stored size entry
                        // before the thickness is appended.
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.SizeControls[i], "DUPLICATE_CONTROL_SIZE");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.SizeControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.SizeControls.Add(tol);
                        // The flag is raised only together with a successful store, as in the
                        // distance-between size step.
                        vfeat.SizeControlled = true;
                    }
                }

                // Rotation about x; together with the y step below, these are the only rotation
                // lists a thickness can enter.
                if (this.ControlsR(vfeat, tol as GdtThickness, new GeoUnitVector(1, 0, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RxControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.RxControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RxControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RxControls.Add(tol);
                        vfeat.RxControlled = true;
                    }
                }

                if (this.ControlsR(vfeat, tol as GdtThickness, new GeoUnitVector(0, 1, 0)))
                {
                    bool accepted = true;

                    for (int i = 0; i < vfeat.RyControls.Count; i++)
                    {
                        bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.RyControls[i], "DUPLICATE_CONTROL_ORIENTATION");
                        bool compare2 = RefinementCompare(vfeat, tol, vfeat.RyControls[i]);

                        if (!compare1 || !compare2)
                        {
                            accepted = false;
                        }
                    }

                    if (accepted)
                    {
                        vfeat.RyControls.Add(tol);
                        vfeat.RyControlled = true;
                    }
                }

                // Same feature with XOriginConstraint set is enough to report; there is no
                // SelfControlled test in this branch.
                if (this.ControlsT(vfeat, tol as GdtThickness, new GeoUnitVector(1, 0, 0)))
                {
                    if (vfeat.XOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.XControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.XControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.XControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.XControls.Add(tol);
                            vfeat.XControlled = true;
                        }
                    }
                }

                // y translation with the _datumCase exemptions 28, 29, 210, 211 and 311.
                if (this.ControlsT(vfeat, tol as GdtThickness, new GeoUnitVector(0, 1, 0)))
                {
                    if (vfeat.YOriginConstraint && vfeat.Feature.Equals(tol.Feature)
                        && this._datumCase != 28 && this._datumCase != 29
                        && this._datumCase != 210 && this._datumCase != 211 && this._datumCase != 311)
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.YControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.YControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.YControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.YControls.Add(tol);
                            vfeat.YControlled = true;
                        }
                    }
                }

                // z translation, the final step of the method for a thickness callout.
                if (this.ControlsT(vfeat, tol as GdtThickness, new GeoUnitVector(0, 0, 1)))
                {
                    if (vfeat.ZOriginConstraint && vfeat.Feature.Equals(tol.Feature))
                    {
                        var culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
                        string str = rm.GetString("DUPLICATE_CONTROL_LOCATION", culture);
                        string strmessage = string.Format(str, tol.Name, "Origin");
                        if (!this._messages.Contains(strmessage))
                        {
                            this._messages.Add(strmessage);
                            vfeat.Messages.Add(strmessage);
                        }

                        vfeat.OverConstrained = true;
                    }
                    else
                    {
                        bool accepted = true;

                        for (int i = 0; i < vfeat.ZControls.Count; i++)
                        {
                            bool compare1 = DuplicateCompare(vfeat, tol as GdtThickness, vfeat.ZControls[i], "DUPLICATE_CONTROL_LOCATION");
                            bool compare2 = RefinementCompare(vfeat, tol, vfeat.ZControls[i]);

                            if (!compare1 || !compare2)
                            {
                                accepted = false;
                            }
                        }

                        if (accepted)
                        {
                            vfeat.ZControls.Add(tol);
                            vfeat.ZControlled = true;

                            return;
                        }
                    }
                }
            }
        }
    }
}
