using System;

using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysisSupport
{
	public partial class GdtSinglePartToleranceVerification
	{

		#region Tol R&T

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtPosition tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			// A simple cone is never controlled along its own local Z. Near-parallel means a dot
			// product above 0.99999999, so only a direction within rounding of the cone axis
			// returns false here.
			if (vfeat.Feature is GdtSimpleCone && Math.Abs(vecR.Dot(new GeoUnitVector(0.0, 0.0, 1.0))) > 0.99999999)
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// NominalDOFs fills the six flags through ref. All flags start false, so if it sets
			// none of them, all three axis tests run.
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);
			// A null datum frame means no nominal datum system, and every branch then falls
			// through to false.
			GeoTransform nominalRefFiDatum = tol.VerifyNominalDatums();
			if (nominalRefFiDatum != null)
			{
				// Round, rectangular and square zones are tested per datum axis. The spherical
				// zone applies in every direction. Any other zone is tested against its single
				// planar zone vector first.
				if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sPositiveTolerance || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sRectangular || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSquareTolerance)
				{
					GeoUnitVector vecRx;
					GeoUnitVector vecRy;
					GeoUnitVector vecRz;
					// If translation in X is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bXTransControlled)
					{
						// Datum X is mapped into world space by the nominal datum frame and then
						// into the feature frame, so it can be compared with vecR, which is in
						// feature coordinates. The absolute value makes opposite directions count
						// the same.
						vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						// The threshold is small, so any direction that is not almost
						// perpendicular to the free axis counts. For example, a dot product of 0.5
						// returns true, while 0.01 does not.
						if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If translation in Y is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bYTransControlled)
					{
						vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If translation in Z is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bZTransControlled)
					{
						vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					if (tol.Feature is GdtPattern)
					{
						// IndexOf returns -1 when the feature is not in _sortedFeatures. The bound
						// check below then skips every sub-feature, because none can have an index
						// of -1 or less.
						int thisFeatureIndex = _sortedFeatures.IndexOf(vfeat);
						GdtPattern pattern = tol.Feature as GdtPattern;
						GdtAppliedFeatureCollection col = pattern.GetSubFeatures();
						foreach (GdtAppliedFeature sub in col)
						{
							int subFeatureIndex = _sortedFeatures.IndexOf(sub.Feature);
							// Only sub-features sorted at or before this one are looked at. A
							// sibling that is fully fixed in X, Y and Z then makes the pattern
							// tolerance apply to this feature, whatever the direction.
							if (subFeatureIndex >= 0 && subFeatureIndex <= thisFeatureIndex)
							{
								GdtVerifiedFeature subVfeat = _sortedFeatures[subFeatureIndex];
								if (subVfeat.XControlled && subVfeat.YControlled && subVfeat.ZControlled)
								{
									return true;
								}
							}
						}
					}
					return false;
				}
				else if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSpherical)
				{
					// A spherical zone constrains translation in every direction, so no direction
					// test is made.
					return true;
				}
				else
				{
					// For planar zones, vecR must first line up with the zone vector. Only then
					// are the datum axes and the pattern siblings checked.
					GeoUnitVector lVectR = GetPlanarZoneVector(vfeat.Feature, tol);
					GeoUnitVector vpVecR = lVectR.InverseTransform(refFiFeature);
					if (Math.Abs(vpVecR.Dot(vecR)) > 0.01519224698779198)
					{
						GeoUnitVector vecRx;
						GeoUnitVector vecRy;
						GeoUnitVector vecRz;
						// If translation in X is controlled, and if this direction vector is parallel to that controlled translational axis
						if (!bXTransControlled)
						{
							vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
							if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
							{
								return true;
							}
						}
						// If translation in Y is controlled, and if this direction vector is parallel to that controlled translational axis
						if (!bYTransControlled)
						{
							vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
							if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
							{
								return true;
							}
						}
						// If translation in Z is controlled, and if this direction vector is parallel to that controlled translational axis
						if (!bZTransControlled)
						{
							vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
							if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
							{
								return true;
							}
						}
						if (tol.Feature is GdtPattern)
						{
							int thisFeatureIndex = _sortedFeatures.IndexOf(vfeat);
							GdtPattern pattern = tol.Feature as GdtPattern;
							GdtAppliedFeatureCollection col = pattern.GetSubFeatures();
							foreach (GdtAppliedFeature sub in col)
							{
								int subFeatureIndex = _sortedFeatures.IndexOf(sub.Feature);
								if (subFeatureIndex >= 0 && subFeatureIndex <= thisFeatureIndex)
								{
									GdtVerifiedFeature subVfeat = _sortedFeatures[subFeatureIndex];
									if (subVfeat.XControlled && subVfeat.YControlled && subVfeat.ZControlled)
									{
										return true;
									}
								}
							}
						}
					}
					return false;
				}
			}	// end if
			return false;
		}

		/// <summary>
		/// Is used to test composite positional tolerances
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtCompositePosition tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);
			GeoTransform nominalRefFiDatum = tol.VerifyNominalDatums();
			if (nominalRefFiDatum != null)
			{
				// The rotation test uses the same zone grouping as translation, but here it checks
				// the rotation flags.
				if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sPositiveTolerance || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sRectangular || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSquareTolerance)
				{
					// If rotation in X is controlled, and if this direction vector is parallel to that controlled rotational axis
					if (!bXRotControlled)
					{
						GeoUnitVector vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If rotation in Y is controlled, and if this direction vector is parallel to that controlled rotational axis
					if (!bYRotControlled)
					{
						GeoUnitVector vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If rotation in Z is controlled, and if this direction vector is parallel to that controlled rotational axis
					if (!bZRotControlled)
					{
						GeoUnitVector vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					return false;
				}
				else if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSpherical)
				{
					// A spherical composite zone never controls rotation, although the translation
					// overload returns true for the same zone.
					return false;
				}
				else
				{
					// For a planar composite zone, rotation applies whenever vecR is not nearly
					// perpendicular to the zone vector. The datum rotation flags are not
					// consulted.
					GeoUnitVector lVectR = GetPlanarZoneVector(vfeat.Feature, tol);
					GeoUnitVector vpVecR = lVectR.InverseTransform(refFiFeature);
					if (Math.Abs(vpVecR.Dot(vecR)) > 0.01519224698779198)
					{
						return true;
					}
					return false;
				}
			}	// end if
			return false;
		}

		/// <summary>
		/// Is used to test composite positional tolerances
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtCompositePosition tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);
			GeoTransform nominalRefFiDatum = tol.VerifyNominalDatums();
			if (nominalRefFiDatum != null)
			{
				if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sPositiveTolerance || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sRectangular || tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSquareTolerance)
				{
					// If translation in X is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bXTransControlled)
					{
						GeoUnitVector vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If translation in Y is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bYTransControlled)
					{
						GeoUnitVector vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					// If translation in Z is controlled, and if this direction vector is parallel to that controlled translational axis
					if (!bZTransControlled)
					{
						GeoUnitVector vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
						if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
						{
							return true;
						}
					}
					return false;
				}
				else if (tol.ZoneType == GdtPosition.GdtPositionZoneType.gdt_sSpherical)
				{
					// A spherical composite zone controls translation in every direction.
					return true;
				}
				else
				{
					// As with rotation, only the planar zone vector decides, with no
					// pattern-sibling check.
					GeoUnitVector lVectR = GetPlanarZoneVector(vfeat.Feature, tol);
					GeoUnitVector vpVecR = lVectR.InverseTransform(refFiFeature);
					if (Math.Abs(vpVecR.Dot(vecR)) > 0.01519224698779198)
					{
						return true;
					}
					return false;
				}
			}	// end if
			return false;
		}

		#endregion

		#region GdtConcentricity

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtConcentricity tol, GeoUnitVector vecR)
		{
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;

			// Concentricity works on the fixed feature-frame X and Y axes with no datum transform,
			// so a direction along feature Z alone is never controlled.
			GeoUnitVector vecRx = new GeoUnitVector(1.0, 0.0, 0.0);
			GeoUnitVector vecRy = new GeoUnitVector(0.0, 1.0, 0.0);

			// If rotation in X is controlled by this tolerance
			if ((Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}
			// If rotation in Y is controlled by this tolerance
			if ((Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtConcentricity tol, GeoUnitVector vecR)
		{
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;

			GeoUnitVector vecRx = new GeoUnitVector(1.0, 0.0, 0.0);
			GeoUnitVector vecRy = new GeoUnitVector(0.0, 1.0, 0.0);

			// If translation in X is controlled by this tolerance
			if ((Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}
			// If translation in Y is controlled by this tolerance
			if ((Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}

			return false;
		}

		#endregion

		#region GdtSymmetry

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtSymmetry tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);

			// Symmetry ignores the DOF flags and the datum frame. The result depends only on the
			// planar zone vector relative to the feature.
			GeoUnitVector lVectR = GetPlanarZoneVector(vfeat.Feature, tol);
			GeoUnitVector vpVecR = lVectR.InverseTransform(refFiFeature);
			// The zone vector is rebuilt from its components, so the comparison uses a fresh unit
			// vector.
			GeoUnitVector vpVecR2 = new GeoUnitVector(vpVecR.I, vpVecR.J, vpVecR.K);

			// If rotation in X is controlled by this tolerance
			if ((Math.Abs(vpVecR2.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtSymmetry tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);

			GeoUnitVector lVectR = GetPlanarZoneVector(vfeat.Feature, tol);
			GeoUnitVector vpVecR = lVectR.InverseTransform(refFiFeature);
			GeoUnitVector vpVecR2 = new GeoUnitVector(vpVecR.I, vpVecR.J, vpVecR.K);

			// If translation in X is controlled by this tolerance
			if ((Math.Abs(vpVecR2.Dot(vecR)) > 0.01519224698779198))
			{
				return true;
			}
			return false;
		}

		#endregion

		#region GdtProfile

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtProfile tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);
			GeoTransform nominalRefFiDatum = tol.VerifyNominalDatums();
			if (nominalRefFiDatum != null)
			{
				// Each datum axis whose rotation is free is compared with vecR. The first
				// non-perpendicular match returns true.
				if (!bXRotControlled)
				{
					GeoUnitVector vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
					{
						return true;
					}
				}
				// If rotation in Y is controlled, and if this direction vector is parallel to that controlled rotational axis
				if (!bYRotControlled)
				{
					GeoUnitVector vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
					{
						return true;
					}
				}
				// If rotation in Z is controlled, and if this direction vector is parallel to that controlled rotational axis
				if (!bZRotControlled)
				{
					GeoUnitVector vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtProfile tol, GeoUnitVector vecR)
		{
			bool bXTransControlled = false, bYTransControlled = false, bZTransControlled = false;
			bool bXRotControlled = false, bYRotControlled = false, bZRotControlled = false;
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			tol.NominalDOFs(ref bXTransControlled, ref bYTransControlled, ref bZTransControlled, ref bXRotControlled, ref bYRotControlled, ref bZRotControlled);
			GeoTransform nominalRefFiDatum = tol.VerifyNominalDatums();
			if (nominalRefFiDatum != null)
			{
				// is this a surface profile?
				double CosTolerance = 0.01519224698779198;
				// A plane whose X and Y translations are both fixed uses the looser cos10 bound
				// for its three axis tests instead of the default threshold, so fewer directions
				// count as aligned with an uncontrolled axis.
				if (bXTransControlled && bYTransControlled && vfeat.Feature is GdtPlane)
					CosTolerance = cos10; // then apply a looser tool orthogonal projection tolerance
				// If translation in X is controlled, and if this direction vector is parallel to that controlled translational axis
				if (!bXTransControlled)
				{

					GeoUnitVector vecRx = (new GeoUnitVector(1.0, 0.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRx.Dot(vecR)) > CosTolerance)
					{
						return true;
					}
				}
				// If translation in Y is controlled, and if this direction vector is parallel to that controlled translational axis
				if (!bYTransControlled)
				{
					GeoUnitVector vecRy = (new GeoUnitVector(0.0, 1.0, 0.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRy.Dot(vecR)) > CosTolerance)
					{
						return true;
					}
				}
				// If translation in Z is controlled, and if this direction vector is parallel to that controlled translational axis
				if (!bZTransControlled)
				{
					GeoUnitVector vecRz = (new GeoUnitVector(0.0, 0.0, 1.0)).Transform(nominalRefFiDatum).InverseTransform(refFiFeature);
					if (Math.Abs(vecRz.Dot(vecR)) > CosTolerance)
					{
						return true;
					}
				}
				// Profile tolerances on a pattern use the same sibling rule as position
				// tolerances. A fully fixed earlier sub-feature makes this one controlled.
				if (tol.Feature is GdtPattern)
				{
					int thisFeatureIndex = _sortedFeatures.IndexOf(vfeat);
					GdtPattern pattern = tol.Feature as GdtPattern;
					GdtAppliedFeatureCollection col = pattern.GetSubFeatures();
					foreach (GdtAppliedFeature sub in col)
					{
						int subFeatureIndex = _sortedFeatures.IndexOf(sub.Feature);
						if (subFeatureIndex >= 0 && subFeatureIndex <= thisFeatureIndex)
						{
							GdtVerifiedFeature subVfeat = _sortedFeatures[subFeatureIndex];
							if (subVfeat.XControlled && subVfeat.YControlled && subVfeat.ZControlled)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
			return false;
		}

		#endregion

		#region GdtDistanceBetween

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtDistanceBetween tol, GeoUnitVector vecR)
		{
			// The origin feature of a distance tolerance is never controlled by that tolerance, in
			// either rotation or translation.
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			bool isDepth = false, isWidth = false, isLength = false;
			// When the tolerance controls this feature's size, it is not treated as a rotational
			// constraint. The size flags are filled but not used here.
			if (ControlsSize(vfeat, tol, ref isDepth, ref isWidth, ref isLength))
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// Both-axes and X-only dimensions never control rotation. This is checked before
			// OriginFeature is used, so those dimensions need no origin.
			if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolContolsBothAxes)
			{
				// It should control translation in both X and Y and is not a normal.
				return false;
			}
			else if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolControlsX)
			{
				// If it controls only x translation, it only affects normals. Normals must be perpendicular to the primary
				// axis that it controls. 
				return false;
			}
			// The origin data below is read from OriginFeature, so a null origin must return
			// before that call.
			if (tol.OriginFeature == null)
			{
				// It should have a linear dimension and an origin
				return false;
			}


			GeoPoint fiGeoPoint = new GeoPoint();
			GeoUnitVector fiGeoUnitVector = new GeoUnitVector();
			// Point and vector are filled with the nominal origin data. Only the returned origin
			// type is used afterward.
			GdtFeature.GdtDistanceBetweenOriginType distOriginType = tol.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.gdt_sNominal, fiGeoPoint, fiGeoUnitVector);
			if (distOriginType == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_V)
			{
				// Two normal feature
				GeoUnitVector vecR2 = DistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
				// It should be perpendicular to that normal direction, so only include the feature if the dot product is near zero.
				if (Math.Abs(vecR2.Dot(vecR)) < 0.01519224698779198)
				{
					return true;
				}
			}
			else if (distOriginType == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_P)
			{
				GeoPoint geoCentroid = new GeoPoint();
				GeoUnitVector geoNormal = new GeoUnitVector();
				GdtFeature.GdtDistanceBetweenOriginType thisFeatureOrigin = vfeat.Feature.DistanceBetweenOriginData(GdtActualNominal.gdt_sNominal, geoCentroid, geoNormal);
				// A point, so there is distance control
				if (thisFeatureOrigin == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_P)
				{
					// A point to point distance tolerance controls only Z translation, so the direction vector should
					// be pointing near the Z axis.
					GeoUnitVector vectMyDirection = DistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
					// For point-to-point, directions more than 45 degrees off the distance
					// direction count as rotation-controlled. For example, a dot product of 0.3 is
					// under cos45 and returns true.
					if (Math.Abs(vectMyDirection.Dot(vecR)) < cos45)
					{
						return true;
					}
				}
				// Not a point, so there is no associated linear size. It is therefore possible to spin the features.
				else if (thisFeatureOrigin == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_V && 
					Math.Abs(vecR.Dot(new GeoUnitVector(0.0, 0.0, 1.0))) < cos10)
				{
					// The part can only rotate in rotations that are not about the Z axis
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtDistanceBetween tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			bool isDepth = false, isWidth = false, isLength = false;
			if (ControlsSize(vfeat, tol, ref isDepth, ref isWidth, ref isLength))
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// A both-axes dimension controls translation in every direction once the origin and
			// size checks pass.
			if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolContolsBothAxes)
			{
				// It should control translation in both X and Y.
				return true;
			}
			else if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolControlsX)
			{
				// The X-only and the remaining dimensions use the same test, a non-perpendicular
				// match with the distance direction.
				GeoUnitVector vecRx = DistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
				if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			else
			{
				GeoUnitVector vecRx = DistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
				if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtThickness tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			GeoPoint fiGeoPoint = new GeoPoint();
			GeoUnitVector fiGeoUnitVector = new GeoUnitVector();
			// OriginFeature is dereferenced with no null check, so a thickness tolerance must have
			// an origin feature.
			GdtFeature.GdtDistanceBetweenOriginType distOriginType = tol.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.gdt_sNominal, fiGeoPoint, fiGeoUnitVector);
			if (distOriginType == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_P)
			{
				// It should be perpendicular only to Z, so only include the feature if the dot product is near zero.
				if (Math.Abs(vecR.Dot(new GeoUnitVector(0.0, 0.0, 1.0))) > cos45)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtThickness tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			GeoPoint fiGeoPoint = new GeoPoint();
			GeoUnitVector fiGeoUnitVector = new GeoUnitVector();
			GdtFeature.GdtDistanceBetweenOriginType distOriginType = tol.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.gdt_sNominal, fiGeoPoint, fiGeoUnitVector);
			if (distOriginType == GdtFeature.GdtDistanceBetweenOriginType.gdt_sdOrigin_P)
			{
				// It should be perpendicular only to Z, so only include the feature if the dot product is near zero.
				if (Math.Abs(vecR.Dot(new GeoUnitVector(0.0, 0.0, 1.0))) > cos45)
				{
					return false;
				}
				return true;
			}
			return false;
		}


		#endregion

		#region GdtCompositeDistanceBetween

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtCompositeDistanceBetween tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// Unlike the plain distance overload, there is no size check here. Both-axes and
			// X-only dimensions still never control rotation.
			if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolContolsBothAxes)
			{
				// It should control translation in both X and Y
				return false;
			}
			else if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolControlsX)
			{
				return false;
			}
			// A composite distance controls rotation only for directions nearly perpendicular to
			// its direction vector.
			GeoUnitVector vecRx = CompositeDistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
			// It should be perpendicular to that normal direction, so only include the feature if the dot product is near zero.
			if (Math.Abs(vecRx.Dot(vecR)) < 0.01519224698779198)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtCompositeDistanceBetween tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// As with the plain distance case, both-axes controls translation in every direction.
			if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolContolsBothAxes)
			{
				// It should control translation in both X and Y
				return true;
			}
			else if (tol.Dimension == GdtDistanceBetween.GdtDistanceDimension.gdt_sdTolControlsX)
			{
				GeoUnitVector vecRx = CompositeDistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
				// It only controls X translation, but we don't have an actual X feature. As a result, it should control
				// overall translations.
				if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			else
			{
				GeoUnitVector vecRx = CompositeDistanceBetweenDirectionVector(tol).InverseTransform(refFiFeature);
				if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region GdtAngleBetween

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtAngleBetween tol, GeoUnitVector vecR)
		{
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				return false;
			}
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// Rotation directly out of a 2d angle tolerance's plane is not controlled for 2D angle tolerance
			if (tol.Dimension == GdtAngleBetween.GdtAngleDimension.gda_sAngle2dNormal)
			{
				return true;
			}
			// Rotation along its about the direction vector isn't controlled.
			GeoUnitVector vecRx = tol.GetDirectionVector().InverseTransform(refFiFeature);
			if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsR(GdtVerifiedFeature vfeat, GdtAngleBetweenCircular tol, GeoUnitVector vecR)
		{
			// The circular angle tolerance controls rotation for neither the origin feature nor
			// any other feature, so both paths return false.
			if (IsOriginFeature(vfeat.Feature, tol.OriginFeature))
			{
				// no secondary features that are normal to it
				return false;
			}
			return false;
		}

		#endregion

		#region GdtCorTol

		/// <summary>
		/// Using a direction vector, determines if this tolerance applies to this feature.
		/// </summary>
		private bool ControlsT(GdtVerifiedFeature vfeat, GdtCorTol tol, GeoUnitVector vecR)
		{
			GeoTransform refFiFeature = vfeat.FeatureReferenceFrame;
			// Only one branch can match, because Direction has a single value. Each axis is taken
			// in the feature frame without a datum transform.
			if (tol.Direction == GdtCorTol.GdtCorTolDirection.gdt_sX)
			{
				GeoUnitVector vecRx = new GeoUnitVector(1.0, 0.0, 0.0);
				vecRx = vecRx.InverseTransform(refFiFeature);
				if (Math.Abs(vecRx.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			if (tol.Direction == GdtCorTol.GdtCorTolDirection.gdt_sY)
			{
				GeoUnitVector vecRy = new GeoUnitVector(0.0, 1.0, 0.0);
				vecRy = vecRy.InverseTransform(refFiFeature);
				if (Math.Abs(vecRy.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			if (tol.Direction == GdtCorTol.GdtCorTolDirection.gdt_sZ)
			{
				GeoUnitVector vecRz = new GeoUnitVector(0.0, 0.0, 1.0);
				vecRz = vecRz.InverseTransform(refFiFeature);
				if (Math.Abs(vecRz.Dot(vecR)) > 0.01519224698779198)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

	}
}
