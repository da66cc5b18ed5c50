using System;
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// Critically determines the that tolerances for a specific part have appropriate datum reference frame and geometric controls.
	/// </summary>
	public partial class GdtSinglePartToleranceVerification
	{
		/// <summary>
		/// Critically solves for the over- and under-constrained conditions created by the applied tolerances.
		/// </summary>
		private void OverConstrained()
		{
			// Counting and initialization happen in one pass before any datum is chosen, so
			// datumCapableCount is final when the selection loop reads it. Every entry gets
			// InitializeFeature with a null direction here. Only the secondary and tertiary stages
			// call it again with a direction, for datum classes 28 and 311.
			int datumCapableCount = 0;
			for (int i = 0; i < _sortedFeatures.Count; i++)
			{
				InitializeFeature(
					_sortedFeatures[i], 
					null
				);
				if (IsDatumOrOrigin(
					_sortedFeatures[i].Feature
				))
				{
					datumCapableCount++;		// The number of features that are datum capable
				}
			}

			// Datum slots are filled strictly in order: a secondary is tried only once a primary
			// is set, and a tertiary only once a secondary is set. primaryOrigin starts as a
			// freshly constructed transform. It is replaced by the primary's reference frame and
			// then by each accepted trial origin, and it keeps its constructed value if no primary
			// is ever chosen.
			GdtFeature primaryDatum = null;
			GdtFeature secondaryDatum = null;
			GdtFeature tertiaryDatum = null;
			GeoTransform primaryOrigin = new GeoTransform();
			bool completeSet = false;
			// The loop stops early once all three slots are filled. The index can also be moved
			// backward inside the body, to an earlier feature y. The increment then resumes at y +
			// 1, so features after y are visited again.
			for (int i = 0; (!completeSet) && (i < _sortedFeatures.Count); i++)
			{
				bool isDatumOrOrigin = IsDatumOrOrigin(
					_sortedFeatures[i].Feature);
				// Non-datum features take part only when _requireDatumsAsOrigin is false; datum or
				// origin features pass this gate in either case.
				if (
					isDatumOrOrigin
					|| (
						(!_requireDatumsAsOrigin)
					))
				{
					// By operator precedence this reads as (not a compound sub-feature and not a
					// construct sub-feature) or datum/origin. Sub-features are therefore skipped
					// unless they are themselves datum or origin features.
					if (
						(IsCompoundSubFeature(
							_sortedFeatures[i].Feature
						) == null)
						&& (!IsConstructSubFeature(
							_sortedFeatures[i].Feature
						))
						|| isDatumOrOrigin
					   )
					{
						// A non-datum feature starts as eligible only when the part has at most
						// two datum-capable features. With three or more, a non-datum feature is
						// never picked for any slot, because every stage below requires this flag
						// to already be true.
						bool goodToEvaluate = isDatumOrOrigin || (
							datumCapableCount <= 2);
						// Picking a primary needs a datum or origin feature whenever any
						// datum-capable feature exists; once a primary is set, non-datum features
						// may follow. Example: with datumCapableCount 3 and a non-datum feature
						// first in the list, that feature is passed over while primaryDatum is
						// still null. When the count is zero, any feature that reaches here can
						// become primary.
						if (
							((primaryDatum != null)
							|| isDatumOrOrigin)
							|| (datumCapableCount <= 0)
							)
						{
							// Skip a feature when it's related by angularity to the primary datum and is related by position to features with ordinal number less than i and it is not a datum
							if (primaryDatum != null
								&& goodToEvaluate)
							{
								// The angle and position screening applies unless both the primary
								// and this feature carry a datum letter. Two lettered datums skip
								// straight to the slot assignment below.
								if (
									!IsDatum(
										primaryDatum, 
										out string letter
									)
									|| !IsDatum(
										_sortedFeatures[i].Feature, 
										out letter
									)
									)
								{
									// From here the feature is ineligible unless one of the
									// annotations below, or the normal comparison after the
									// annotation loop, turns it back on.
									goodToEvaluate = false;
									GdtObjectCollection tols = _sortedFeatures[i].Feature.GetAppliedAnnotations();
									foreach (GdtObject x in tols)
									{
										// An angle annotation whose origin is the primary and
										// whose feature is this one makes the feature eligible,
										// unless this feature is also the subject of a
										// distance-between annotation. The scan of annotations
										// stops at the first such angle annotation either way.
										if (x is GdtAngleBetween)
										{
											GdtAngleBetween ga = x as GdtAngleBetween;
											if (primaryDatum.Equals(ga.OriginFeature) && _sortedFeatures[i].Feature.Equals(ga.Feature))
											{
												goodToEvaluate = true;
												foreach (GdtObject y in tols)
												{
													if ((y is GdtDistanceBetween) && _sortedFeatures[i].Feature.Equals((y as GdtDistanceBetween).Feature))
													{
														goodToEvaluate = false;		//	The primary datum is at angle to this feature, which is a position feature
														break;
													}
												}
												break;			//	The primary datum is at angle to this feature
											}
										}
										else
										{
											// The circular angle annotation follows the same rule,
											// including the distance-annotation veto.
											if (x is GdtAngleBetweenCircular)
											{
												GdtAngleBetweenCircular ga = x as GdtAngleBetweenCircular;
												if (primaryDatum.Equals(ga.OriginFeature) && _sortedFeatures[i].Feature.Equals(ga.Feature))
												{
													goodToEvaluate = true;
													foreach (GdtObject y in tols)
													{
														if ((y is GdtDistanceBetween) && _sortedFeatures[i].Feature.Equals((y as GdtDistanceBetween).Feature))
														{
															goodToEvaluate = false;		//	The primary datum is at angle to this feature, which is a position feature
															break;
														}
													}
													break;			//	The primary datum is at angle to this feature
												}
											}
											else 
											{
												// A distance annotation is examined only while no
												// secondary is set, and only when it is dimensioned
												// from some feature other than the primary.
												if (x is GdtDistanceBetween && secondaryDatum == null)
												{//	If this is a case where there are three (3) planar features, check for datum precedence
													GdtDistanceBetween gd = x as GdtDistanceBetween;
													if (_sortedFeatures[i].Feature.Equals(gd.Feature) && !primaryDatum.Equals(gd.OriginFeature))
													{
														// See if gd.OriginFeature exists but is numbered before this feature
														int y = _sortedFeatures.IndexOf(gd.OriginFeature);
														if (y >= 0 && y < i)
														{
															// A throwaway position tolerance, with the primary
															// as primary datum and feature y as secondary, tests
															// whether that pair forms a valid frame.
															// VerifyNominalDatums returns null when it does not.
															GdtPosition gp = new GdtPosition();
															GdtAppliedDatumCollection primaryDatums = new GdtAppliedDatumCollection();
															GdtAppliedDatumCollection secondaryDatums = new GdtAppliedDatumCollection();
															// Is some combination of primaryDatum, _sortedFeatures[y] and _sortedFeatures[i] a valid case?
															GdtDatum prmDatum = new GdtDatum() { Feature = primaryDatum };
															GdtDatum secDatum = new GdtDatum() { Feature = _sortedFeatures[y].Feature };
															primaryDatums.Add(
																new GdtAppliedDatum(prmDatum)
															);
															gp.SetPrimaryDatums(
																primaryDatums
															);
															secondaryDatums.Add(
																new GdtAppliedDatum(
																	secDatum)
															);
															gp.SetSecondaryDatums(
																secondaryDatums
															);
															GeoTransform trialOrigin = gp.VerifyNominalDatums();
															// The three trial annotations are removed before the
															// result is checked, so they come off the part on
															// both the accepted and the rejected path.
															_part.RemoveAnnotation(gp);
															_part.RemoveAnnotation(prmDatum);
															_part.RemoveAnnotation(secDatum);
															if (trialOrigin != null)
															{
																// On success the index moves back to y, so the slot
																// assignment below tests feature y as secondary
																// instead of the current feature, and the break
																// leaves the annotation scan. Example: at i = 5 with
																// a distance annotation from feature 2, an accepted
																// trial makes feature 2 the secondary candidate, and
																// the outer loop then resumes at 3.
																i = y;
																goodToEvaluate = true;
																break;
															}
														}
													}
												}
											}
										}
									}
									// When no annotation decided the case, eligibility falls back
									// to comparing the nominal normals of the primary and this
									// feature. For unit vectors, an absolute dot product above
									// 0.9999999999 means parallel and one below 1.0E-10 means
									// perpendicular.
									if (!goodToEvaluate)
									{// Verify that three planar features do not have all the same normal
										GeoPoint primaryPoint = new GeoPoint();
										GeoUnitVector primaryNormal = new GeoUnitVector();
										GdtFeature.GdtDistanceBetweenOriginType d1 = primaryDatum.DistanceBetweenOriginData(GdtActualNominal.Nominal, primaryPoint, primaryNormal);
										GeoPoint featurePoint = new GeoPoint();
										GeoUnitVector featureNormal = new GeoUnitVector();
										GdtFeature.GdtDistanceBetweenOriginType d2 = _sortedFeatures[i].Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, featurePoint, featureNormal);
										// Closed slots are treated as having no distance origin
										// type. When a nominal slot exists, its centre becomes the
										// feature point and featureNormal is replaced by its cross
										// product with the slot's longitude direction.
										if (_sortedFeatures[i].Feature is GdtCompoundClosedSlot3D || _sortedFeatures[i].Feature is GdtClosedSlot3D)
										{
											d2 = GdtFeature.GdtDistanceBetweenOriginType.none;
											GdtSimpleClosedSlot fe = _sortedFeatures[i].Feature as GdtSimpleClosedSlot;
											GeoClosedSlot csn = fe.GetNomClosedSlot();
											if (csn != null)
											{
												featurePoint.XYZ(csn.X, csn.Y, csn.Z);
												featureNormal = featureNormal.Cross(
													new GeoUnitVector(csn.LongitudeI, csn.LongitudeJ, csn.LongitudeK)
												);
											}
										}
										// If both origin types are normal, parallel or
										// perpendicular is accepted. If both are none, only
										// perpendicular is accepted. If there is one of each,
										// parallel or perpendicular is accepted. Any other pairing
										// leaves the feature ineligible. Example: a primary normal
										// (0,0,1) and a feature normal (0,0.5,0.866) give a dot
										// product of 0.866, which is neither, so the feature is
										// skipped.
										if (d1 == GdtFeature.GdtDistanceBetweenOriginType.normal
											&& d2 == GdtFeature.GdtDistanceBetweenOriginType.normal)
										{
											goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) > 0.9999999999);
											if (!goodToEvaluate)
											{
												goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
											}
										}
										else
										{
											if (d1 == GdtFeature.GdtDistanceBetweenOriginType.none
												&& d2 == GdtFeature.GdtDistanceBetweenOriginType.none)
											{
												goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
											}
											else
											{
												if (d1 == GdtFeature.GdtDistanceBetweenOriginType.none
													&& d2 == GdtFeature.GdtDistanceBetweenOriginType.normal
													|| d1 == GdtFeature.GdtDistanceBetweenOriginType.normal
													&& d2 == GdtFeature.GdtDistanceBetweenOriginType.none)
												{
													goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) > 0.9999999999);
													if (!goodToEvaluate)
													{
														goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
													}
												}
											}
										}
									}			//	Verify that three planar features do not have all the same normal
								}
							}			//	Skip a feature when it's related by angularity to the primary datum and is related by position to features with ordinal number less than i and it is not a datum


							// Skip a feature when it's related by angularity to the secondary datum and is related by position to features with ordinal number less than i and it is not a datum
							if (secondaryDatum != null
								&& goodToEvaluate)
							{
								// The secondary-stage screen mirrors the primary one and runs when
								// the secondary or this feature lacks a datum letter. Angle
								// annotations from either the primary or the secondary make the
								// feature eligible, with no distance-annotation veto.
								if (!IsDatum(
									secondaryDatum, 
									out string letter
									)
									|| !IsDatum(
										_sortedFeatures[i].Feature,
										out letter
									)
									)
								{
									goodToEvaluate = false;
									GdtObjectCollection tols = _sortedFeatures[i].Feature.GetAppliedAnnotations();
									foreach (GdtObject x in tols)
									{
										if (x is GdtAngleBetween)
										{
											GdtAngleBetween ga = x as GdtAngleBetween;
											if ((primaryDatum.Equals(ga.OriginFeature) || secondaryDatum.Equals(ga.OriginFeature))
												&& _sortedFeatures[i].Feature.Equals(ga.Feature))
											{
												goodToEvaluate = true;
												break;			//	The primary or secondary datum is at angle to this feature
											}
										}
										else
										{
											if (x is GdtAngleBetweenCircular)
											{
												GdtAngleBetweenCircular ga = x as GdtAngleBetweenCircular;
												if ((primaryDatum.Equals(ga.OriginFeature) || secondaryDatum.Equals(ga.OriginFeature))
												 && _sortedFeatures[i].Feature.Equals(ga.Feature))
												{
													goodToEvaluate = true;
													break;			//	The primary or secondary datum is at angle to this feature
												}
											}
											else
											{
												// Distance annotations are considered only while no
												// tertiary is set, and only when measured from a
												// feature that is neither the primary nor the
												// secondary.
												if (x is GdtDistanceBetween && tertiaryDatum == null)
												{//	If this is a case where there are three (3) planar features, check for datum precedence
													GdtDistanceBetween gd = x as GdtDistanceBetween;
													if (_sortedFeatures[i].Feature.Equals(gd.Feature) 
														&& ((!primaryDatum.Equals(gd.OriginFeature))
														&& (!secondaryDatum.Equals(gd.OriginFeature)))
														)
													{
														// See if gd.OriginFeature exists but is numbered before this feature
														int y = _sortedFeatures.IndexOf(gd.OriginFeature);
														if (y >= 0 && y < i)
														{
															// The trial frame uses the primary, the secondary
															// and the earlier feature y as tertiary. Acceptance
															// rewinds the index to y, so the tertiary assignment
															// below tests feature y.
															GdtPosition gp = new GdtPosition();
															GdtAppliedDatumCollection primaryDatums = new GdtAppliedDatumCollection();
															GdtAppliedDatumCollection secondaryDatums = new GdtAppliedDatumCollection();
															GdtAppliedDatumCollection tertiaryDatums = new GdtAppliedDatumCollection();
															// Is some combination of primaryDatum, secondaryDatum and _sortedFeatures[y] a valid case?
															GdtDatum prmDatum = new GdtDatum() { Feature = primaryDatum };
															GdtDatum sndDatum = new GdtDatum() { Feature = secondaryDatum };
															GdtDatum terDatum = new GdtDatum() { Feature = _sortedFeatures[y].Feature };
															primaryDatums.Add(
																new GdtAppliedDatum(
																	prmDatum)
															);
															gp.SetPrimaryDatums(
																primaryDatums
															);
															secondaryDatums.Add(
																new GdtAppliedDatum(
																	sndDatum
																)
															);
															gp.SetSecondaryDatums(
																secondaryDatums
															);
															tertiaryDatums.Add(
																new GdtAppliedDatum(
																	terDatum
																)
															);
															gp.SetTertiaryDatums(
																tertiaryDatums
															);
															GeoTransform trialOrigin = gp.VerifyNominalDatums();
															_part.RemoveAnnotation(gp);
															_part.RemoveAnnotation(prmDatum);
															_part.RemoveAnnotation(sndDatum);
															_part.RemoveAnnotation(terDatum);
															if (trialOrigin != null)
															{
																i = y;
																goodToEvaluate = true;
																break;
															}
														}
													}
												}
											}
										}
									}
									// This fallback compares the feature's normal against the
									// primary datum's normal, not the secondary's. Both none, or
									// primary normal with feature none, accepts only
									// perpendicular. Normal/normal or none/normal accepts
									// perpendicular or parallel.
									if (!goodToEvaluate)
									{// Verify that three planar features do not have all the same normal
										GeoPoint primaryPoint = new GeoPoint();
										GeoUnitVector primaryNormal = new GeoUnitVector();
										GdtFeature.GdtDistanceBetweenOriginType d1 = primaryDatum.DistanceBetweenOriginData(GdtActualNominal.Nominal, primaryPoint, primaryNormal);
										GeoPoint featurePoint = new GeoPoint();
										GeoUnitVector featureNormal = new GeoUnitVector();
										GdtFeature.GdtDistanceBetweenOriginType d2 = _sortedFeatures[i].Feature.DistanceBetweenOriginData(GdtActualNominal.Nominal, featurePoint, featureNormal);
										if (_sortedFeatures[i].Feature is GdtCompoundClosedSlot3D || _sortedFeatures[i].Feature is GdtClosedSlot3D)
										{
											d2 = GdtFeature.GdtDistanceBetweenOriginType.none;
											GdtSimpleClosedSlot fe = _sortedFeatures[i].Feature as GdtSimpleClosedSlot;
											GeoClosedSlot csn = fe.GetNomClosedSlot();
											if (csn != null)
											{
												featurePoint.XYZ(csn.X, csn.Y, csn.Z);
												featureNormal = featureNormal.Cross(
													new GeoUnitVector(csn.LongitudeI, csn.LongitudeJ, csn.LongitudeK)
												);
											}
										}
										if (d1 == GdtFeature.GdtDistanceBetweenOriginType.none
											&& d2 == GdtFeature.GdtDistanceBetweenOriginType.none)
										{
											goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
										}
										else
										{
											if (d1 == GdtFeature.GdtDistanceBetweenOriginType.normal
												&& d2 == GdtFeature.GdtDistanceBetweenOriginType.none)
											{
												goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
											}
											else
											{
												if (d1 == GdtFeature.GdtDistanceBetweenOriginType.normal
													&& d2 == GdtFeature.GdtDistanceBetweenOriginType.normal
													|| d1 == GdtFeature.GdtDistanceBetweenOriginType.none
													&& d2 == GdtFeature.GdtDistanceBetweenOriginType.normal)
												{
													goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) < 1.0E-10);
													if (!goodToEvaluate)
													{
														goodToEvaluate = (Math.Abs(primaryNormal.Dot(featureNormal)) > 0.9999999999);
													}
												}
											}
										}
									}			//	Verify that three planar features do not have all the same normal
								}
							}		// Skip a feature when it's related by angularity to the secondary datum and is related by position to features with ordinal number less than i and it is not a datum


							// The first eligible feature becomes primary. It is marked as
							// controlling all six translations and rotations, both as controlled
							// and as an origin constraint, without any trial frame.
							if (
								primaryDatum == null 
								&& goodToEvaluate
								)
							{
								primaryDatum = _sortedFeatures[i].Feature;		// The primary datum in the set
								// The primary's own reference frame serves as the origin until a
								// secondary trial supplies a combined frame.
								primaryOrigin = _sortedFeatures[i].FeatureReferenceFrame;
								_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
								_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
								_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
								_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
								_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
								_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
								
								// Fire off the grouped position, form and angle parameters
								if (_sortedFeatures[i].Feature is GdtCompoundHole || _sortedFeatures[i].Feature is GdtPattern)
								{
									GdtFeatureCollection subFeatures = new GdtFeatureCollection();
									IGdtSubFeatures x = (_sortedFeatures[i].Feature as IGdtSubFeatures);
									GdtAppliedFeatureCollection subs = x.GetSubFeatures();
									for (int k = 0; k < subs.Count; k++)
									{
										subFeatures.Add(
											subs[k].Feature
										);
										if (subs[k].Feature is GdtCompoundHole)
										{
											GdtCompoundHole h = (subs[k].Feature as GdtCompoundHole);
											GdtAppliedFeatureCollection sb2 = h.GetSubFeatures();
											for (int m = 0; m < sb2.Count; m++)
											{
												subFeatures.Add(
													sb2[m].Feature
												);
											}
										}
									}
									// Each gathered sub-feature copies the group's control and
									// over-constraint flags onto its first matching entry before
									// index i. Matches at or after i are not updated here.
									for (int k = 0; k < subFeatures.Count; k++)
									{
										bool copy = false;
										for (int z = 0; !copy && z < i; z++)
										{
											if (_sortedFeatures[z].Feature.Equals(subFeatures[k]))
											{
												copy = true;
												_sortedFeatures[z].FormControlled = _sortedFeatures[i].FormControlled;
												_sortedFeatures[z].RxControlled = _sortedFeatures[i].RxControlled;
												_sortedFeatures[z].RyControlled = _sortedFeatures[i].RyControlled;
												_sortedFeatures[z].RzControlled = _sortedFeatures[i].RzControlled;
												_sortedFeatures[z].SizeControlled = _sortedFeatures[i].SizeControlled;
												_sortedFeatures[z].XControlled = _sortedFeatures[i].XControlled;
												_sortedFeatures[z].YControlled = _sortedFeatures[i].YControlled;
												_sortedFeatures[z].ZControlled = _sortedFeatures[i].ZControlled;
												_sortedFeatures[z].OverConstrained = _sortedFeatures[i].OverConstrained;
											}
										}
									}
								}
							}
							else
							{
								if (secondaryDatum == null 
									&& goodToEvaluate
									)
								{
									// The candidate secondary is tested with a throwaway position
									// tolerance. The primary is applied regardless of material
									// condition: as a sliced dimension when it is a closed slot,
									// and as a sliced surface otherwise.
									GdtPosition gp = new GdtPosition();
									GdtAppliedDatumCollection primaryDatums = new GdtAppliedDatumCollection();
									GdtAppliedDatumCollection secondaryDatums = new GdtAppliedDatumCollection();
									GdtDatum prmDatum = new GdtDatum() { Feature = primaryDatum };
									GdtDatum secDatum = new GdtDatum() {
										Feature = _sortedFeatures[i].Feature,
									};
									primaryDatums.Add(
										new GdtAppliedDatum(
											prmDatum,
											GdtMCM.Regardless,
											(
												(primaryDatum is GdtCompoundClosedSlot3D) || (primaryDatum is GdtClosedSlot3D)
											)
											? GdtAppliedDatum.GdtDatumUsage.slicedDimension
											: GdtAppliedDatum.GdtDatumUsage.slicedSurface
										)
									);
									gp.SetPrimaryDatums(
										primaryDatums
									);
									// All six flags start true. NominalDOFs is called after the
									// primary is set but before the secondary is added, and the
									// values it leaves decide which axis groups the secondary is
									// checked against below.
									bool trans1st = true, trans2nd = true, trans3rd = true;
									bool rot1st = true, rot2nd = true, rot3rd = true;
									gp.NominalDOFs(
										ref trans1st, 
										ref trans2nd, 
										ref trans3rd, 
										ref rot1st, 
										ref rot2nd, 
										ref rot3rd
									);
									secondaryDatums.Add(
										new GdtAppliedDatum(
											secDatum
										)
									);
									gp.SetSecondaryDatums(
										secondaryDatums
									);
									GeoTransform trialOrigin = gp.VerifyNominalDatums();
									// datumClass and fullyConstrained are read from the trial
									// tolerance after verification. The class is stored in
									// _datumCase only when the trial succeeds.
									int datumClass = 0;
									bool fullyConstrained = false;
									gp.GetDatumClassInfo(
										ref datumClass, 
										ref fullyConstrained
									);
									_part.RemoveAnnotation(gp);
									_part.RemoveAnnotation(prmDatum);
									_part.RemoveAnnotation(secDatum);
									// A null trial origin rejects this candidate; nothing is
									// changed and the loop moves on to the next feature.
									if (trialOrigin != null)
									{
										_datumCase = datumClass;

										// The accepted trial frame replaces primaryOrigin, so the
										// tertiary stage and the constraint passes after the loop
										// use the primary-plus-secondary frame.
										primaryOrigin = trialOrigin;
										secondaryDatum = _sortedFeatures[i].Feature;		// The secondary datum in the set
										GeoUnitVector p1 = new GeoUnitVector(1, 0, 0);
										GeoUnitVector p2 = new GeoUnitVector(0, 1, 0);
										GeoUnitVector p3 = new GeoUnitVector(0, 0, 1);
										// For datum class 28 the feature is re-initialized with
										// the frame's X direction before its reference frame is
										// read below.
										if (datumClass == 28)
										{
											InitializeFeature(
												_sortedFeatures[i],
												new GeoVector(1, 0, 0).Transform(primaryOrigin)
											);
										}
										// Each datum-frame axis is mapped into part coordinates
										// and then into the feature's own frame. p1, p2 and p3
										// therefore give the datum X, Y and Z axes as the feature
										// sees them. Example: if the feature frame is the datum
										// frame turned 90 degrees about Z, p1 lies along the
										// feature's Y axis and only its Y component is nonzero.
										p1 = p1.Transform(primaryOrigin);
										p2 = p2.Transform(primaryOrigin);
										p3 = p3.Transform(primaryOrigin);
										p1 = p1.InverseTransform(
											_sortedFeatures[i].FeatureReferenceFrame
										);
										p2 = p2.InverseTransform(
											_sortedFeatures[i].FeatureReferenceFrame
										);
										p3 = p3.InverseTransform(
											_sortedFeatures[i].FeatureReferenceFrame
										);
										// Within each allowed group, every feature axis whose
										// component of the datum axis exceeds 0.01519224698779198
										// in magnitude is marked controlled and as an origin
										// constraint. These flags are only set here, never
										// cleared. Example: p1 = (0.6, 0.8, 0) with trans1st true
										// marks X and Y translation but not Z.
										if (trans1st)
										{
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
											}
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(0, 1, 0)
											))  > 0.01519224698779198)
											{
												_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
											}
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(0, 0, 1)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
											}
										}
										// With datum class 28, the Y and Z checks for p2 run even
										// when trans2nd is false; the X check still needs
										// trans2nd.
										if (trans2nd
											|| (datumClass == 28))			//  Plane feature
										{
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198 && trans2nd)
											{
												_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
											}
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(0, 1, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
											}
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(0, 0, 1)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
											}
										}
										if (trans3rd)
										{
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
											}
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(0, 1, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
											}
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(0, 0, 1))
											) > 0.01519224698779198)
											{
												_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
											}
										}
										// Rotation flags follow the same axis test, gated by the
										// rotation flags from NominalDOFs instead of the
										// translation ones.
										if (rot1st)
										{
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
											}
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(0, 1, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
											}
											if (Math.Abs(p1.Dot(
												new GeoUnitVector(0, 0, 1))
											) > 0.01519224698779198)
											{
												_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
											}
										}
										if (rot2nd)
										{
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
											}
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(0, 1, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
											}
											if (Math.Abs(p2.Dot(
												new GeoUnitVector(0, 0, 1)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
											}
										}
										if (rot3rd)
										{
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(1, 0, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
											}
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(0, 1, 0)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
											}
											if (Math.Abs(p3.Dot(
												new GeoUnitVector(0, 0, 1)
											)) > 0.01519224698779198)
											{
												_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
											}
										}

										// Propagate the grouped position, form and angle parameters
										if (_sortedFeatures[i].Feature is GdtCompoundHole || _sortedFeatures[i].Feature is GdtPattern)
										{
											// The group's flags, now including those set by the
											// secondary stage, are copied to earlier sub-feature
											// entries in the same way as for the primary.
											GdtFeatureCollection subFeatures = new GdtFeatureCollection();
											IGdtSubFeatures x = (_sortedFeatures[i].Feature as IGdtSubFeatures);
											GdtAppliedFeatureCollection subs = x.GetSubFeatures();
											for (int k = 0; k < subs.Count; k++)
											{
												subFeatures.Add(
													subs[k].Feature
												);
												if (subs[k].Feature is GdtCompoundHole)
												{
													GdtCompoundHole h = (subs[k].Feature as GdtCompoundHole);
													GdtAppliedFeatureCollection sb2 = h.GetSubFeatures();
													for (int m = 0; m < sb2.Count; m++)
													{
														subFeatures.Add(
															sb2[m].Feature
														);
													}
												}
											}
											for (int k = 0; k < subFeatures.Count; k++)
											{
												bool copy = false;
												for (int z = 0; !copy && z < i; z++)
												{
													if (_sortedFeatures[z].Feature.Equals(subFeatures[k]))
													{
														copy = true;
														_sortedFeatures[z].FormControlled = _sortedFeatures[i].FormControlled;
														_sortedFeatures[z].RxControlled = _sortedFeatures[i].RxControlled;
														_sortedFeatures[z].RyControlled = _sortedFeatures[i].RyControlled;
														_sortedFeatures[z].RzControlled = _sortedFeatures[i].RzControlled;
														_sortedFeatures[z].SizeControlled = _sortedFeatures[i].SizeControlled;
														_sortedFeatures[z].XControlled = _sortedFeatures[i].XControlled;
														_sortedFeatures[z].YControlled = _sortedFeatures[i].YControlled;
														_sortedFeatures[z].ZControlled = _sortedFeatures[i].ZControlled;
														_sortedFeatures[z].OverConstrained = _sortedFeatures[i].OverConstrained;
													}
												}
											}
										}
									}
								}
								else
								{
									if (tertiaryDatum == null
										&& goodToEvaluate
										)
									{
										// The tertiary trial applies the primary and secondary
										// with default settings. It queries NominalDOFs before
										// adding the candidate tertiary, then verifies all three
										// together.
										GdtPosition gp = new GdtPosition();
										GdtAppliedDatumCollection primaryDatums = new GdtAppliedDatumCollection();
										GdtAppliedDatumCollection secondaryDatums = new GdtAppliedDatumCollection();
										GdtDatum prmDatum = new GdtDatum() { Feature = primaryDatum };
										GdtDatum sndDatum = new GdtDatum() { Feature = secondaryDatum };
										primaryDatums.Add(
											new GdtAppliedDatum(
												prmDatum
											)
										);
										secondaryDatums.Add(
											new GdtAppliedDatum(
												sndDatum
											)
										);
										gp.SetPrimaryDatums(
											primaryDatums
										);
										gp.SetSecondaryDatums(
											secondaryDatums
										);
										bool trans1st = true, trans2nd = true, trans3rd = true;
										bool rot1st = true, rot2nd = true, rot3rd = true;
										gp.NominalDOFs(
											ref trans1st, 
											ref trans2nd, 
											ref trans3rd, 
											ref rot1st, 
											ref rot2nd, 
											ref rot3rd
										);
										GdtDatum terDatum = new GdtDatum() { Feature = _sortedFeatures[i].Feature };
										GdtAppliedDatumCollection tertiaryDatums = new GdtAppliedDatumCollection();
										tertiaryDatums.Add(
											new GdtAppliedDatum(
												terDatum
											)
										);
										gp.SetTertiaryDatums(
											tertiaryDatums
										);
										GeoTransform trialOrigin = gp.VerifyNominalDatums();
										int datumClass = 0;
										bool fullyConstrained = false;
										gp.GetDatumClassInfo(
											ref datumClass, 
											ref fullyConstrained
										);
										_part.RemoveAnnotation(gp);
										_part.RemoveAnnotation(prmDatum);
										_part.RemoveAnnotation(sndDatum);
										_part.RemoveAnnotation(terDatum);
										if (trialOrigin != null)
										{
											_datumCase = datumClass;

											primaryOrigin = trialOrigin;
											tertiaryDatum = _sortedFeatures[i].Feature;		// The tertiary datum in the set
											GeoUnitVector p1 = new GeoUnitVector(1, 0, 0);
											GeoUnitVector p2 = new GeoUnitVector(0, 1, 0);
											GeoUnitVector p3 = new GeoUnitVector(0, 0, 1);
											// For datum class 311 the feature is re-initialized
											// with the frame's X direction before the axes are
											// mapped into its frame.
											if (datumClass == 311)
											{
												InitializeFeature(
													_sortedFeatures[i],
													new GeoVector(1, 0, 0).Transform(primaryOrigin)
												);
											}
											p1 = p1.Transform(primaryOrigin);
											p2 = p2.Transform(primaryOrigin);
											p3 = p3.Transform(primaryOrigin);
											p1 = p1.InverseTransform(
												_sortedFeatures[i].FeatureReferenceFrame
											);
											p2 = p2.InverseTransform(
												_sortedFeatures[i].FeatureReferenceFrame
											);
											p3 = p3.InverseTransform(
												_sortedFeatures[i].FeatureReferenceFrame
											);
											if (trans1st)
											{
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
												}
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
												}
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													// Simple cones never gain Z translation control at
													// the tertiary stage, in any of the three
													// translation groups.
													if (!(_sortedFeatures[i].Feature is GdtSimpleCone))
													{
														_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
													}
												}
											}
											// With datumClass 311 and fullyConstrained set, the Y and Z checks
											// run even when trans2nd is false. The X check still
											// needs trans2nd.
											if (trans2nd
												|| (datumClass == 311 && fullyConstrained)
												)			//  Line feature
											{
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198 && trans2nd)
												{
													_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
												}
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
												}
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													if (!(_sortedFeatures[i].Feature is GdtSimpleCone))
													{
														_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
													}
												}
											}
											if (trans3rd)
											{
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].XControlled = _sortedFeatures[i].XOriginConstraint = true;
												}
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].YControlled = _sortedFeatures[i].YOriginConstraint = true;
												}
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													if (!(_sortedFeatures[i].Feature is GdtSimpleCone))
													{
														_sortedFeatures[i].ZControlled = _sortedFeatures[i].ZOriginConstraint = true;
													}
												}
											}
											if (rot1st)
											{
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
												}
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
												}
												if (Math.Abs(p1.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
												}
											}
											if (rot2nd)
											{
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
												}
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
												}
												if (Math.Abs(p2.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
												}
											}
											if (rot3rd
												)
											{
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(1, 0, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RxControlled = _sortedFeatures[i].RxOriginConstraint = true;
												}
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(0, 1, 0)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RyControlled = _sortedFeatures[i].RyOriginConstraint = true;
												}
												if (Math.Abs(p3.Dot(
													new GeoUnitVector(0, 0, 1)
												)) > 0.01519224698779198)
												{
													_sortedFeatures[i].RzControlled = _sortedFeatures[i].RzOriginConstraint = true;
												}
											}

											// Propagate the grouped position, form and angle parameters
											if (_sortedFeatures[i].Feature is GdtCompoundHole || _sortedFeatures[i].Feature is GdtPattern)
											{
												GdtFeatureCollection subFeatures = new GdtFeatureCollection();
												IGdtSubFeatures x = (_sortedFeatures[i].Feature as IGdtSubFeatures);
												GdtAppliedFeatureCollection subs = x.GetSubFeatures();
												for (int k = 0; k < subs.Count; k++)
												{
													subFeatures.Add(
														subs[k].Feature
													);
													if (subs[k].Feature is GdtCompoundHole)
													{
														GdtCompoundHole h = (subs[k].Feature as GdtCompoundHole);
														GdtAppliedFeatureCollection sb2 = h.GetSubFeatures();
														for (int m = 0; m < sb2.Count; m++)
														{
															subFeatures.Add(
																sb2[m].Feature
															);
														}
													}
												}
												for (int k = 0; k < subFeatures.Count; k++)
												{
													bool copy = false;
													for (int z = 0; !copy && z < i; z++)
													{
														if (_sortedFeatures[z].Feature.Equals(subFeatures[k]))
														{
															copy = true;
															_sortedFeatures[z].FormControlled = _sortedFeatures[i].FormControlled;
															_sortedFeatures[z].RxControlled = _sortedFeatures[i].RxControlled;
															_sortedFeatures[z].RyControlled = _sortedFeatures[i].RyControlled;
															_sortedFeatures[z].RzControlled = _sortedFeatures[i].RzControlled;
															_sortedFeatures[z].SizeControlled = _sortedFeatures[i].SizeControlled;
															_sortedFeatures[z].XControlled = _sortedFeatures[i].XControlled;
															_sortedFeatures[z].YControlled = _sortedFeatures[i].YControlled;
															_sortedFeatures[z].ZControlled = _sortedFeatures[i].ZControlled;
															_sortedFeatures[z].OverConstrained = _sortedFeatures[i].OverConstrained;
														}
													}
												}
											}
										}
									}
								}
							}
							// Filling all three slots ends the selection loop through completeSet.
							// Otherwise the loop keeps scanning to the end and may finish with
							// some slots still null.
							if (primaryDatum != null
								&& secondaryDatum != null
								&& tertiaryDatum != null)
							{
								completeSet = true;
							}
						}	// We've already done the primary or if we have no datums, we need no primary datum
					}		// These are not compound sub features
				}
			}
			// Constraint evaluation starts only after selection and uses the final primaryOrigin
			// for every feature. For each feature, its applied tolerances are gathered and passed
			// to CompoundSupport, each one is compared for over-control, and then size status and
			// feature constraints are worked out, in that order.
			for (int i = 0; i < _sortedFeatures.Count; i++)
			{
				// A fresh collection for each feature keeps one feature's tolerances out of the
				// next feature's comparisons.
				GdtObjectCollection tols = new GdtObjectCollection();
				AppliedTolerances(
					_sortedFeatures[i].Feature,
					tols
				);
				CompoundSupport(
					_sortedFeatures[i],
					tols
				);
				for (int m = 0; m < tols.Count; m++)
				{
					OverControlCompare(
						_sortedFeatures[i],
						tols[m] as GdtAnnotation
					);
				}
				SizeConstraintStatus(
					_sortedFeatures[i]
				);
				FeatureConstraints(
					i,
					primaryOrigin
				);
			}
			// These calls run for the primary, then the secondary, then the tertiary. Any of them
			// can still be null here when selection ended before filling that slot.
			DatumFeatureIntraFeatureConstraint(
				primaryDatum
			);			// Propagate Primary Datum Compound Feature Constraints
			DatumFeatureIntraFeatureConstraint(
				secondaryDatum
			);		// Propagate Secondary Datum Compound Feature Constraints
			DatumFeatureIntraFeatureConstraint(
				tertiaryDatum
			);		// Propagate Tertiary Datum Compound Feature Constraints
			int unconstrainedCount = UnconstrainedNumber();
			// Setting previousCount one above unconstrainedCount forces the first pass to run even when the count is
			// already zero.
			int previousCount = unconstrainedCount + 1;	// Repeat while the number of unconstrained features keeps dropping.
			// Each pass must lower the count for the loop to run again. Example: starting at 5,
			// the first pass leaves 3 and the second leaves 3, so the loop ends after two passes.
			while (unconstrainedCount < previousCount)
			{	
				previousCount = unconstrainedCount;
				// Within a pass, features are handled in sorted order, with FeatureConstraints
				// before CompoundPropagation for each one. Updates made while handling earlier
				// entries are therefore already in place when later entries are handled in the
				// same pass.
				for (int i = 0; i < _sortedFeatures.Count; i++)
				{
					FeatureConstraints(
						i,
						primaryOrigin
					);
					CompoundPropagation(
						_sortedFeatures[i]
					);
				}
				unconstrainedCount = UnconstrainedNumber();
			}
		}
	}
}
