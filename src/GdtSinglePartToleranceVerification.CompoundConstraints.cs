using System;
using System.Collections.Generic;
using System.Text;
using MidaVex.GdtAnalysis;
using System.Resources;
using System.Globalization;
using System.Collections;

namespace MidaVex.GdtAnalysisSupport
{
	public partial class GdtSinglePartToleranceVerification
	{
		/// <summary>
		/// Resets the translation state of a feature pattern that has no profile or position
		/// tolerance of its own, and hands that reset state to its sub-features. Null input and
		/// non-pattern features are ignored.
		/// </summary>
		private void DatumFeatureIntraFeatureConstraint(GdtFeature feat)
		{
			if (null != feat)
			{
				// if feat is a pattern of features without a profile or position tolerance, then
				// its translation controls are reset and handed on to its sub features

				if (feat is GdtPattern)
				{
					// Gathers every tolerance applied to or received by the pattern. Any one of
					// the four profile or position kinds below is enough to leave the pattern
					// unchanged.
					GdtObjectCollection appliedTols = new GdtObjectCollection();
					AppliedTolerances(feat, appliedTols);
					// Check the applied tolerances for a profile or position control
					bool profileFound = false;
					foreach (GdtObject obj in appliedTols)
					{
						if (obj is GdtSurfaceProfile ||
							obj is GdtPosition ||
							obj is GdtCompositePosition ||
							obj is GdtCompositeSurfaceProfile)
						{
							profileFound = true;
							break;
						}
					}
					// if no profile found then feature acts as a fixed datum pattern
					if (false == profileFound)
					{
						foreach (GdtVerifiedFeature vfeat in _sortedFeatures)
						{
							if (feat.Equals(vfeat.Feature))
							{
								// The Controlled flag and the matching OriginConstraint flag are
								// both cleared for each axis. Rotation, form and size state are
								// left as they are.
								vfeat.XControlled = vfeat.XOriginConstraint = false;
								vfeat.YControlled = vfeat.YOriginConstraint = false;
								vfeat.ZControlled = vfeat.ZOriginConstraint = false;
								
								// Assumes every GdtPattern also implements IGdtSubFeatures. If it
								// does not, this cast gives null and the next call throws.
								IGdtSubFeatures feature = vfeat.Feature as IGdtSubFeatures;
								GdtFeatureCollection subfeatures = new GdtFeatureCollection();
								GdtAppliedFeatureCollection appfeats = feature.GetSubFeatures();
								int index;
								for (int j = 0; j < appfeats.Count; j++)
								{
									subfeatures.Add(appfeats[j].Feature);
									// Holes inside a compound hole are flattened one level only. A
									// compound hole nested inside another compound hole adds just
									// its own direct sub-features.
									if (appfeats[j].Feature is GdtCompoundHole)
									{
										GdtCompoundHole hole = (appfeats[j].Feature as GdtCompoundHole);
										GdtAppliedFeatureCollection holeFeats = hole.GetSubFeatures();
										for (int k = 0; k < holeFeats.Count; k++)
										{
											subfeatures.Add(holeFeats[k].Feature);
										}
									}
								}
								// adjust controlled status of sub features appearing earlier in
								// the sorted feature list
								index = _sortedFeatures.IndexOf(vfeat);
								// Only sub-features sorted before the pattern are adjusted, and
								// only the first match of each. Sub-features sorted later keep
								// whatever state they reach on their own.
								for (int j = 0; j < subfeatures.Count; j++)
								{
									bool found = false;
									for (int k = 0; false == found && k < index; k++)
									{
										if (_sortedFeatures[k].Feature.Equals(subfeatures[j]))
										{
											found = true;
											// These assignments always copy false, because all
											// three flags were cleared above.
											_sortedFeatures[k].XControlled = vfeat.XControlled;
											_sortedFeatures[k].YControlled = vfeat.YControlled;
											_sortedFeatures[k].ZControlled = vfeat.ZControlled;
										}
									}
								}
								// A feature appears once in the sorted list, so the search stops
								// at the first match.
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts unsatisfied controls over every sorted feature. Each feature adds 0 to 8: form,
		/// size, three translations and three rotations. For example, 3 features with only size and
		/// Z missing on each give 6.
		/// </summary>
		private int UnconstrainedNumber()
		{
			int unconstrainedCount = 0;

			for (int i = 0; i < _sortedFeatures.Count; i++)
			{
				unconstrainedCount += (false == _sortedFeatures[i].FormControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].SizeControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].XControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].YControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].ZControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].RxControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].RyControlled) ? 1 : 0;
				unconstrainedCount += (false == _sortedFeatures[i].RzControlled) ? 1 : 0;
			}
			return (unconstrainedCount);
		}

		/// <summary>
		/// Decides whether a size-controlled feature meets all of its required size constraints,
		/// then handles the simple-cone case. SizeControlled can only be cleared by the first part,
		/// never set. The cone part can set it.
		/// </summary>
		private void SizeConstraintStatus(GdtVerifiedFeature vfeat)
		{
			if (vfeat.SizeControlled)
			{
				// if a form controlling tolerance is also specified, then we need to
				// check the sizing tolerances for form control such as, thickness,
				// linear dimension, and other measures like length, width, radius, etc.
				ArrayList requiredSizeControl = new ArrayList();
				// Works on a copy, so the feature's own RequiredSizeConstraint list is never
				// changed.
				foreach (Type t in vfeat.RequiredSizeConstraint)
				{
					requiredSizeControl.Add(t);
				}
				// Check through all sizes to show that all required size constraints are met
				foreach (GdtAnnotation anno in vfeat.SizeControls)
				{
					Type annoType = anno.GetType();
					// because the controlling feature for depth evaluation is the seat
					// if the control is a spot face depth, then we can remove the 
					// depth constraint from the required constraint list
					if (spfType == annoType)
					{
						// Each removal loop walks backwards, so RemoveAt does not shift the
						// entries still to be checked. It also removes every duplicate of the
						// type, not just the first.
						for (int i = requiredSizeControl.Count; i > 0; i--)
						{
							Type requiredConstraint = requiredSizeControl[i - 1] as Type;
							if (requiredConstraint == depthType)
							{
								requiredSizeControl.RemoveAt(i - 1);
							}
						}
					}
					// A radius annotation satisfies a required diameter.
					if (radType == annoType)
					{
						// can remove diameter constraint, but not other constraints
						for (int i = requiredSizeControl.Count; i > 0; i--)
						{
							Type requiredConstraint = requiredSizeControl[i - 1] as Type;
							if (requiredConstraint == diaType)
							{
								requiredSizeControl.RemoveAt(i - 1);
							}
						}
					}
					// A thickness annotation also satisfies a required diameter.
					if (thkType == annoType)
					{
						// can remove diameter constraint, but not other constraints
						for (int i = requiredSizeControl.Count; i > 0; i--)
						{
							Type requiredConstraint = requiredSizeControl[i - 1] as Type;
							if (requiredConstraint == diaType)
							{
								requiredSizeControl.RemoveAt(i - 1);
							}
						}
					}
					// An annotation of the csa type satisfies a required constraint of the ca
					// type.
					if (csaType == annoType)
					{
						// can remove the corresponding constraint, but not other constraints
						for (int i = requiredSizeControl.Count; i > 0; i--)
						{
							Type requiredConstraint = requiredSizeControl[i - 1] as Type;
							if (requiredConstraint == caType)
							{
								requiredSizeControl.RemoveAt(i - 1);
							}
						}
					}
					// distance between controls both length, width, and depth
					if (anno is GdtDistanceBetween)
					{
						// only when there are controls assigned to the stop features
						bool depthValid = false;
						// ControlsSize reports through these flags which of depth, width and
						// length the distance-between control covers. They are read only when it
						// returns true.
						bool widthValid = false;
						bool lengthValid = false;

						if (ControlsSize(vfeat, anno as GdtDistanceBetween, ref depthValid, ref widthValid, ref lengthValid))
						{
							if (depthValid)
							{
								// can remove depth.z constraint
								for (int i = requiredSizeControl.Count; i > 0; i--)
								{
									Type requiredConstraint = requiredSizeControl[i - 1] as Type;
									if (requiredConstraint == depthType)
									{
										requiredSizeControl.RemoveAt(i - 1);
									}
								}
							}
							if (widthValid)
							{
								// can remove width constraint
								for (int i = requiredSizeControl.Count; i > 0; i--)
								{
									Type requiredConstraint = requiredSizeControl[i - 1] as Type;
									if (requiredConstraint == widType)
									{
										requiredSizeControl.RemoveAt(i - 1);
									}
								}
							}
							if (lengthValid)
							{
								// can remove length constraint
								for (int i = requiredSizeControl.Count; i > 0; i--)
								{
									Type requiredConstraint = requiredSizeControl[i - 1] as Type;
									if (requiredConstraint == lenType)
									{
										requiredSizeControl.RemoveAt(i - 1);
									}
								}
							}
						}
					}
					// An exact type match removes a single matching entry. The substitutions above
					// remove all matches.
					if (requiredSizeControl.Contains(annoType))
					{
						requiredSizeControl.Remove(annoType);
					}
				}
				// if no annotations remain, then we have a controlled feature through 
				// all size constraints or no constraint was required, and we are done
				vfeat.SizeControlled = (0 == requiredSizeControl.Count);
			}
			// a simple cone sized through more than one intersecting circle or plane
			if (vfeat.Feature is GdtSimpleCone)
			{
				// Intersect circles and intersect planes both count toward sizing the cone. intersectName
				// keeps the name of the last one found, and that name is used in the message.
				GdtObjectCollection appliedFeatures = vfeat.Feature.GetAppliedFeatures();
				string intersectName = "";
				int intersectCount = 0;
				foreach (GdtObject obj in appliedFeatures)
				{
					if (obj is GdtIntersectCircle)
					{
						intersectCount++;
						intersectName = obj.Name;
					}
					if (obj is GdtIntersectPlane)
					{
						intersectCount++;
						intersectName = obj.Name;
					}
				}
				// With two or more intersections, the cone is already sized. With no size
				// annotation, it is marked controlled and the method returns. A size annotation
				// added on top of that is reported as a duplicate.
				if (intersectCount > 1)
				{
					// Always true inside this block, since intersectCount is greater than 1 here.
					if (2 <= intersectCount)
					{
						if (0 == vfeat.SizeControls.Count)
						{
							vfeat.SizeControlled = true;
							return;
						}
					}
					// a size control together with more than one circle in the applied features list
					// is an over constrained condition, which we display as an analyzer message
					CultureInfo culture = new CultureInfo(CultureInfo.CurrentUICulture.Name);
					// A new message is added only once to the shared list and to this feature. The
					// feature is still flagged over-constrained every time.
					string formatSpecifier = rm.GetString("DUPLICATE_CONTROL_SIZE", culture);
					string overconstrained = String.Format(formatSpecifier,
						vfeat.SizeControls[0].Name, intersectName);
					if (_messages.Contains(overconstrained) == false)
					{
						_messages.Add(overconstrained);
						vfeat.Messages.Add(overconstrained);
					}
					vfeat.OverConstrained = true;
				}
			}
		}

		/// <summary>
		/// Due to compound features, some applied features are not bound at design time
		/// to the constraint of the feature.  Therefore, we need to also propagate the
		/// control status detected on a compound feature to the features in which they 
		/// reference at a basic feature level.
		/// </summary>
		private void CompoundPropagation(GdtVerifiedFeature vfeat)
		{
			// Each compound kind maps its sub-features onto its own axes. A slot or notch's side
			// planes go through the ZY swap. End planes go through the ZX swap. Non-plane ends and
			// width or wedge planes use the axes unchanged.
			if (vfeat.Feature is GdtCompoundWidth)
			{
				GdtCompoundWidth cw = vfeat.Feature as GdtCompoundWidth;
				GdtFeature f1 = cw.GetPlaneFeature1();
				GdtFeature f2 = cw.GetPlaneFeature2();
				// Sub-features that are not in the sorted list are skipped.
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundConstraint(vfeat, _sortedFeatures[indx]);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundConstraint(vfeat, _sortedFeatures[indx]);
				}
			}
			else if (vfeat.Feature is GdtCompoundClosedSlot3D)
			{
				GdtCompoundClosedSlot3D slot = vfeat.Feature as GdtCompoundClosedSlot3D;
				GdtPlane f1 = slot.GetPlaneFeature1();
				GdtPlane f2 = slot.GetPlaneFeature2();
				GdtFeature bottom = slot.GetBottomFeature();
				IMeasurePoints e1 = slot.GetEndFeature1();
				IMeasurePoints e2 = slot.GetEndFeature2();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundConstraintZY(vfeat, _sortedFeatures[indx]);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundConstraintZY(vfeat, _sortedFeatures[indx]);
				}
				// The ends are reached through IMeasurePoints. An end that is not a GdtFeature
				// becomes null here and is skipped.
				indx = _sortedFeatures.IndexOf(e1 as GdtFeature);
				if (indx >= 0)
				{
					if (e1 is GdtPlane)
					{
						CompoundConstraintZX(vfeat, _sortedFeatures[indx]);
					}
					else
					{
						CompoundConstraint(vfeat, _sortedFeatures[indx]);
					}
				}
				indx = _sortedFeatures.IndexOf(e2 as GdtFeature);
				if (indx >= 0)
				{
					if (e2 is GdtPlane)
					{
						CompoundConstraintZX(vfeat, _sortedFeatures[indx]);
					}
					else
					{
						CompoundConstraint(vfeat, _sortedFeatures[indx]);
					}
				}
				// If it is a blind feature, then the depth is constrained by the bottom feature
				if (null != bottom && slot.IsBlind)
				{
					indx = _sortedFeatures.IndexOf(bottom);
					if (indx >= 0)
					{
						CompoundConstraintDepth(vfeat, _sortedFeatures[indx]);
					}
				}
			}
			else if (vfeat.Feature is GdtCompoundNotch)
			{
				GdtCompoundNotch notch = vfeat.Feature as GdtCompoundNotch;
				GdtPlane f1 = notch.GetPlaneFeature1();
				GdtPlane f2 = notch.GetPlaneFeature2();
				GdtFeature bottom = notch.GetBottomFeature();
				IMeasurePoints e1 = notch.GetClosedEndFeature();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundConstraintZY(vfeat, _sortedFeatures[indx]);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundConstraintZY(vfeat, _sortedFeatures[indx]);
				}
				indx = _sortedFeatures.IndexOf(e1 as GdtFeature);
				if (indx >= 0)
				{
					if (e1 is GdtPlane)
					{
						CompoundConstraintZX(vfeat, _sortedFeatures[indx]);
					}
					else
					{
						CompoundConstraint(vfeat, _sortedFeatures[indx]);
					}
				}
				// If it is a blind feature, then the depth is constrained by the bottom feature
				if (null != bottom && notch.IsBlind)
				{
					indx = _sortedFeatures.IndexOf(bottom);
					if (indx >= 0)
					{
						CompoundConstraintDepth(vfeat, _sortedFeatures[indx]);
					}
				}
			}
			else if (vfeat.Feature is GdtCompoundWedge)
			{
				GdtCompoundWedge wedge = vfeat.Feature as GdtCompoundWedge;
				GdtFeature f1 = wedge.GetPlaneFeature1();
				GdtFeature f2 = wedge.GetPlaneFeature2();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundConstraint(vfeat, _sortedFeatures[indx]);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundConstraint(vfeat, _sortedFeatures[indx]);
				}
			}
		}

		/// <summary>
		/// Two-way merge. Translation control flows up from sub to compound, only ever turning it
		/// on. The compound's full state is then written back down to the sub, and the sub's own
		/// controls are cleared. The order matters: merging first lets the sub receive the merged
		/// result.
		/// </summary>
		private void CompoundConstraint(GdtVerifiedFeature compound, GdtVerifiedFeature sub)
		{
			if (sub.XControlled)
			{
				compound.XControlled = sub.XControlled;
			}
			if (sub.YControlled)
			{
				compound.YControlled = sub.YControlled;
			}
			if (sub.ZControlled)
			{
				compound.ZControlled = sub.ZControlled;
			}
			sub.FormControlled = compound.FormControlled;
			sub.RxControlled = compound.RxControlled;
			sub.RyControlled = compound.RyControlled;
			sub.RzControlled = compound.RzControlled;
			// fixup for plane control status
			if (false == sub.Feature is GdtPlane)
			{
				sub.SizeControlled = compound.SizeControlled;
				sub.SizeControls.Clear();
			}
			sub.XControlled = compound.XControlled;
			sub.XControls.Clear();
			sub.YControlled = compound.YControlled;
			sub.YControls.Clear();
			sub.ZControlled = compound.ZControlled;
			sub.ZControls.Clear();
			sub.OverConstrained = compound.OverConstrained;
		}

		/// <summary>
		/// Same as CompoundConstraint, but only the sub's Z (depth) can raise the compound's
		/// control.
		/// </summary>
		private void CompoundConstraintDepth(GdtVerifiedFeature compound, GdtVerifiedFeature sub)
		{
			if (sub.ZControlled)
			{
				compound.ZControlled = sub.ZControlled;
			}
			sub.FormControlled = compound.FormControlled;
			sub.RxControlled = compound.RxControlled;
			sub.RyControlled = compound.RyControlled;
			sub.RzControlled = compound.RzControlled;
			// fixup for plane control status
			if (false == sub.Feature is GdtPlane)
			{
				sub.SizeControlled = compound.SizeControlled;
				sub.SizeControls.Clear();
			}
			sub.XControlled = compound.XControlled;
			sub.XControls.Clear();
			sub.YControlled = compound.YControlled;
			sub.YControls.Clear();
			sub.ZControlled = compound.ZControlled;
			sub.ZControls.Clear();
			sub.OverConstrained = compound.OverConstrained;
		}

		/// <summary>
		/// For a side plane, the plane's Z (its normal) corresponds to the compound's Y. Its Z
		/// feeds the compound's Y, and the compound's Y and Z are swapped going back down.
		/// </summary>
		private void CompoundConstraintZY(GdtVerifiedFeature compound, GdtVerifiedFeature sub)
		{
			if (sub.ZControlled)
			{
				compound.YControlled = sub.ZControlled;
			}
			sub.FormControlled = compound.FormControlled;
			sub.RxControlled = compound.RxControlled;
			sub.RyControlled = compound.RyControlled;
			sub.RzControlled = compound.RzControlled;
			// fixup for plane control status
			if (false == sub.Feature is GdtPlane)
			{
				sub.SizeControlled = compound.SizeControlled;
				sub.SizeControls.Clear();
			}
			sub.XControlled = compound.XControlled;
			sub.XControls.Clear();
			sub.YControlled = compound.ZControlled;
			sub.YControls.Clear();
			sub.ZControlled = compound.YControlled;
			sub.ZControls.Clear();
			sub.OverConstrained = compound.OverConstrained;
		}

		/// <summary>
		/// For an end plane, the plane's Z corresponds to the compound's X. Its Z feeds the
		/// compound's X, and the compound's X and Z are swapped going back down.
		/// </summary>
		private void CompoundConstraintZX(GdtVerifiedFeature compound, GdtVerifiedFeature sub)
		{
			if (sub.ZControlled)
			{
				compound.XControlled = sub.ZControlled;
			}
			sub.FormControlled = compound.FormControlled;
			sub.RxControlled = compound.RxControlled;
			sub.RyControlled = compound.RyControlled;
			sub.RzControlled = compound.RzControlled;
			// fixup for plane control status
			if (false == sub.Feature is GdtPlane)
			{
				sub.SizeControlled = compound.SizeControlled;
				sub.SizeControls.Clear();
			}
			sub.XControlled = compound.ZControlled;
			sub.XControls.Clear();
			sub.YControlled = compound.YControlled;
			sub.YControls.Clear();
			sub.ZControlled = compound.XControlled;
			sub.ZControls.Clear();
			sub.OverConstrained = compound.OverConstrained;
		}

		/// <summary>
		/// Appends to annos the sub-features' annotations plus size, location and depth tolerances
		/// that reference the compound's sub-features indirectly. Every helper skips annotations
		/// that are already in annos.
		/// </summary>
		private void CompoundSupport(GdtVerifiedFeature vfeat, GdtObjectCollection annos)
		{
			if (vfeat.Feature is GdtCompoundWidth)
			{
				GdtCompoundWidth cw = vfeat.Feature as GdtCompoundWidth;
				GdtFeature f1 = cw.GetPlaneFeature1();
				GdtFeature f2 = cw.GetPlaneFeature2();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				// we need to gain access to all location tolerances that reference the sub-features that are
				// not necessarily measured -- gap controls are an example.
				FindAdditionalCompoundSize(f1, f2, annos);
				FindAdditionalCompoundLocation(f1, f2, annos);
			}
			else if (vfeat.Feature is GdtCompoundClosedSlot3D)
			{
				GdtCompoundClosedSlot3D slot = vfeat.Feature as GdtCompoundClosedSlot3D;
				GdtPlane f1 = slot.GetPlaneFeature1();
				GdtPlane f2 = slot.GetPlaneFeature2();
				IMeasurePoints e1 = slot.GetEndFeature1();
				IMeasurePoints e2 = slot.GetEndFeature2();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(e1 as GdtFeature);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(e2 as GdtFeature);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				// we need to gain access to all location tolerances that reference the sub-features that are
				// not necessarily measured -- gap controls are an example.
				FindAdditionalCompoundSize(f1, f2, annos);
				// Slot ends that are not GdtFeature become null, and the helper returns without
				// adding anything.
				FindAdditionalCompoundSize(e1 as GdtFeature, e2 as GdtFeature, annos);
				FindAdditionalCompoundLocation(f1, f2, annos);
				if (slot.IsBlind)
				{
					FindAdditionalCompoundDepth(slot.GetBottomFeature(), annos);
				}
			}
			else if (vfeat.Feature is GdtCompoundNotch)
			{
				GdtCompoundNotch notch = vfeat.Feature as GdtCompoundNotch;
				GdtPlane f1 = notch.GetPlaneFeature1();
				GdtPlane f2 = notch.GetPlaneFeature2();
				IMeasurePoints e1 = notch.GetClosedEndFeature();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(e1 as GdtFeature);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				// we need to gain access to all location tolerances that reference the sub-features that are
				// not necessarily measured -- gap controls are an example.
				FindAdditionalCompoundSize(f1, f2, annos);
				FindAdditionalCompoundLength(e1 as GdtFeature, annos);
				FindAdditionalCompoundLocation(f1, f2, annos);
				if (notch.IsBlind)
				{
					FindAdditionalCompoundDepth(notch.GetBottomFeature(), annos);
				}
			}
			else if (vfeat.Feature is GdtCompoundHole)
			{
				GdtCompoundHole hole = vfeat.Feature as GdtCompoundHole;
				// a blind hole is also controlled through its bottom feature
				if (hole.IsBlind)
				{
					FindAdditionalCompoundDepth(hole.GetBottomFeature(), annos);
				}
			}
			// This is a separate if rather than an else-if. A wedge is assumed not to match any of
			// the earlier kinds.
			if (vfeat.Feature is GdtCompoundWedge)
			{
				GdtCompoundWedge wedge = vfeat.Feature as GdtCompoundWedge;
				GdtFeature f1 = wedge.GetPlaneFeature1();
				GdtFeature f2 = wedge.GetPlaneFeature2();
				int indx = _sortedFeatures.IndexOf(f1);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				indx = _sortedFeatures.IndexOf(f2);
				if (indx >= 0)
				{
					CompoundSubFeatAnnos(_sortedFeatures[indx], annos);
				}
				// we need to gain access to all location tolerances that reference the sub-features that are
				// not necessarily measured -- gap controls are an example.
				FindAdditionalCompoundSize(f1, f2, annos);
				FindAdditionalCompoundLocation(f1, f2, annos);
			}
		}

		/// <summary>
		/// Collects distance-between tolerances whose measured or origin feature is f1 itself. Null
		/// f1 adds nothing.
		/// </summary>
		private void FindAdditionalCompoundDepth(GdtFeature f1, GdtObjectCollection annos)
		{
			if (null != f1)
			{
				GdtObjectCollection appliedFeatureGTols = new GdtObjectCollection();
				// get all features that are using this feature as a measure channel, whether as a sending
				// or receiving feature
				AppliedTolerances(f1, appliedFeatureGTols);
				foreach (GdtObject obj in appliedFeatureGTols)
				{
					if (obj is GdtDistanceBetween)
					{
						GdtDistanceBetween db = obj as GdtDistanceBetween;

						if (f1.Equals(db.Feature) || f1.Equals(db.OriginFeature))
						{
							if (false == annos.Contains(obj))
							{
								annos.Add(obj);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the depth case, this adds every distance-between applied to f1, whichever end f1
		/// is on.
		/// </summary>
		private void FindAdditionalCompoundLength(GdtFeature f1, GdtObjectCollection annos)
		{
			if (null != f1)
			{
				GdtObjectCollection appliedFeatureGTols = new GdtObjectCollection();
				// get all features that are using this feature as a measure channel, whether as a sending
				// or receiving feature
				AppliedTolerances(f1, appliedFeatureGTols);
				foreach (GdtObject obj in appliedFeatureGTols)
				{
					if (obj is GdtDistanceBetween && false == annos.Contains(obj))
					{
						annos.Add(obj);
					}
				}
			}
		}

		/// <summary>
		/// Gathers width tolerances from compounds that both planes share, and distance-between
		/// tolerances running from f1's side to f2's side. Each side means the plane plus its
		/// intersect lines. Either plane being null adds nothing.
		/// </summary>
		private void FindAdditionalCompoundSize(GdtFeature f1, GdtFeature f2, GdtObjectCollection annos)
		{
			if (null == f1 || null == f2)
				return;

			GdtObjectCollection appliedFeat1 = f1.GetAppliedFeatures();
			GdtObjectCollection appliedFeat2 = f2.GetAppliedFeatures();
			GdtObjectCollection applied1 = new GdtObjectCollection();
			applied1.Add(f1);
			for (int i = 0; i < appliedFeat1.Count; i++)
			{
				if (appliedFeat1[i] is GdtIntersectLine)
				{
					applied1.Add(appliedFeat1[i]);
				}
				if (appliedFeat2.Contains(appliedFeat1[i]))
				{
					if (appliedFeat1[i] is GdtCompoundClosedSlot3D ||
						 appliedFeat1[i] is GdtCompoundNotch ||
						 appliedFeat1[i] is GdtCompoundWidth)
					{
						GdtFeature loc1 = appliedFeat1[i] as GdtFeature;
						GdtObjectCollection compoundTols = new GdtObjectCollection();
						AppliedTolerances(loc1, compoundTols);
						// The shared compound is looked up again in f2's list, so both copies'
						// tolerances are gathered in compoundTols.
						loc1 = appliedFeat2[appliedFeat2.IndexOf(appliedFeat1[i])] as GdtFeature;
						AppliedTolerances(loc1, compoundTols);
						foreach (GdtObject tol in compoundTols)
						{
							if (tol is GdtWidth)
							{
								if (false == annos.Contains(tol))
								{
									annos.Add(tol);
								}
							}
						}
					}
				}
			}
			GdtObjectCollection applied2 = new GdtObjectCollection();
			applied2.Add(f2);
			for (int i = 0; i < appliedFeat2.Count; i++)
			{
				if (appliedFeat2[i] is GdtIntersectLine)
				{
					applied2.Add(appliedFeat2[i]);
				}
			}
			foreach (GdtObject obj in applied2)
			{
				GdtObjectCollection appliedFeatureGTols = new GdtObjectCollection();
				// collect all applied or received tolerances on or to the features being refered
				// by the compound slot construction
				GdtFeature loc1 = obj as GdtFeature;
				AppliedTolerances(loc1, appliedFeatureGTols);
				foreach (GdtObject tol in appliedFeatureGTols)
				{
					if (tol is GdtDistanceBetween)
					{
						GdtDistanceBetween db = tol as GdtDistanceBetween;
						// Matches either direction, so a distance measured from f2 to f1 counts
						// the same as one from f1 to f2.
						if (true == applied2.Contains(db.OriginFeature) && true == applied1.Contains(db.Feature) ||
							 true == applied1.Contains(db.OriginFeature) && true == applied2.Contains(db.Feature))
						{
							if (false == annos.Contains(db))
							{
								annos.Add(db);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Like FindAdditionalCompoundSize, but it takes distance-between tolerances only from
		/// compounds shared by both planes. applied1 is built but not read here.
		/// </summary>
		private void FindAdditionalCompoundLocation(GdtFeature f1, GdtFeature f2, GdtObjectCollection annos)
		{
			if (null == f1 || null == f2)
				return;

			GdtObjectCollection appliedFeat1 = f1.GetAppliedFeatures();
			GdtObjectCollection appliedFeat2 = f2.GetAppliedFeatures();
			GdtObjectCollection applied1 = new GdtObjectCollection();
			applied1.Add(f1);
			for (int i = 0; i < appliedFeat1.Count; i++)
			{
				if (appliedFeat1[i] is GdtIntersectLine)
				{
					applied1.Add(appliedFeat1[i]);
				}
				if (appliedFeat2.Contains(appliedFeat1[i]))
				{
					if (appliedFeat1[i] is GdtCompoundClosedSlot3D ||
						 appliedFeat1[i] is GdtCompoundNotch ||
						 appliedFeat1[i] is GdtCompoundWidth)
					{
						GdtFeature loc1 = appliedFeat1[i] as GdtFeature;
						GdtObjectCollection compoundTols = new GdtObjectCollection();
						AppliedTolerances(loc1, compoundTols);
						loc1 = appliedFeat2[appliedFeat2.IndexOf(appliedFeat1[i])] as GdtFeature;
						AppliedTolerances(loc1, compoundTols);
						foreach (GdtObject tol in compoundTols)
						{
							if (tol is GdtDistanceBetween)
							{
								if (false == annos.Contains(tol))
								{
									annos.Add(tol);
								}
							}
						}
					}
				}
			}
		}
	}

}
