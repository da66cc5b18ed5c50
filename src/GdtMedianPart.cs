/*
 * Builds a median model of a part. This is a clone whose nominal geometry sits at the middle of
 * each tolerance band, with every tolerance rewritten around that middle. CreateMedianModel clones
 * Part and copies each dimension tolerance's resolved limits into its UpperLimit and LowerLimit.
 * It then runs single-part verification on the clone and hands every sorted feature to
 * MedianFeature. MedianFeature applies size, then orientation, then location controls. Each Fix
 * method dispatches on concrete types, edits nominal geometry through a Get/Set pair, and ends
 * with FixDimensionValues on the tolerance it used.
 */
using MidaVex.Geometry;
using MidaVex.GdtAnalysis;
using System;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// ComVisible(false) hides the class from COM clients even though it carries a Guid.
	/// </summary>
	[Guid("D29B30D8-EA90-4F25-B926-7DC687EB1B48")]
	[ComVisible(false)]
	public class GdtMedianPart
	{
		/// <summary>
		/// Source part for CreateMedianModel; while it is null, CreateMedianModel returns null and
		/// does nothing else.
		/// </summary>
		private GdtPart _part;

		public GdtPart Part
		{
			get
			{
				return _part;
			}
			set
			{
				_part = value;
			}
		}

		/// <summary>
		/// Works on a clone of Part and returns it, or returns null when Part is null. Every later
		/// step reads UpperLimit and LowerLimit, so the limit-copying loop must run before
		/// verification and before any Fix method.
		/// </summary>
		public GdtPart CreateMedianModel()
		{
			GdtPart medianPart = null;
			if (_part != null)
			{
				medianPart = (_part.Clone() as GdtPart);
				// Only annotations that are GdtDimensionTolerance are touched. Their limits are
				// written back from GetUpperLimit and GetLowerLimit so the means computed later
				// use the resolved limits rather than whatever the properties held.
				for (int i = 0; i < medianPart.Annotations.Count; i++)
				{
					if (medianPart.Annotations[i] is GdtDimensionTolerance)
					{
						GdtDimensionTolerance gdtDimensionTolerance = medianPart.Annotations[i] as GdtDimensionTolerance;
						gdtDimensionTolerance.UpperLimit = gdtDimensionTolerance.GetUpperLimit();
						gdtDimensionTolerance.LowerLimit = gdtDimensionTolerance.GetLowerLimit();
					}
				}
				// Verification is built on the clone, not on _part, so the features it sorts are
				// the ones whose geometry the Fix methods edit.
				GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(medianPart);
				// If Verify returns false or yields no sorted features, the clone is returned with
				// only its tolerance limits resolved and no geometry moved.
				if (verification.Verify() && verification.SortedFeatures != null)
				{
					GdtVerifiedFeatureCollection sortedFeatures = verification.SortedFeatures;
					// Features are handled one at a time in SortedFeatures order, each fully
					// (size, orientation, location) before the next.
					for (int j = 0; j < sortedFeatures.Count; j++)
					{
						MedianFeature(sortedFeatures[j]);
					}
				}
			}
			return medianPart;
		}

		/// <summary>
		/// Each stage runs only if the verified feature reports that kind of control. Size comes
		/// first, then rotation, then translation, and each stage re-reads the nominal geometry
		/// left by the one before.
		/// </summary>
		private void MedianFeature(GdtVerifiedFeature vf)
		{
			if (vf.SizeControlled)
			{
				FixSize(vf);
			}
			if (vf.RxControlled || vf.RyControlled || vf.RzControlled)
			{
				FixOrientation(vf);
			}
			if (vf.XControlled || vf.YControlled || vf.ZControlled)
			{
				FixLocation(vf);
			}
		}

		/// <summary>
		/// The is-chain stops at the first matching type, so a control that is an instance of more
		/// than one listed type takes the earliest branch. Controls of any other type are skipped
		/// without error.
		/// </summary>
		private void FixSize(GdtVerifiedFeature vf)
		{
			for (int i = 0; i < vf.SizeControls.Count; i++)
			{
				if (vf.SizeControls[i] is GdtDiameter)
				{
					FixSizeDiameter(vf, vf.SizeControls[i] as GdtDiameter);
				}
				else if (vf.SizeControls[i] is GdtRadius)
				{
					FixSizeRadius(vf, vf.SizeControls[i] as GdtRadius);
				}
				else if (vf.SizeControls[i] is GdtChamferDimension)
				{
					FixSizeChamferDimension(vf, vf.SizeControls[i] as GdtChamferDimension);
				}
				else if (vf.SizeControls[i] is GdtLength)
				{
					FixSizeLength(vf, vf.SizeControls[i] as GdtLength);
				}
				else if (vf.SizeControls[i] is GdtWidth)
				{
					FixSizeWidth(vf, vf.SizeControls[i] as GdtWidth);
				}
				else if (vf.SizeControls[i] is GdtConeAngle)
				{
					FixSizeConeAngle(vf, vf.SizeControls[i] as GdtConeAngle);
				}
				else if (vf.SizeControls[i] is GdtAngleSize)
				{
					FixSizeAngleSize(vf, vf.SizeControls[i] as GdtAngleSize);
				}
				else if (vf.SizeControls[i] is GdtCounterSinkAngle)
				{
					FixSizeCounterSinkAngle(vf, vf.SizeControls[i] as GdtCounterSinkAngle);
				}
				else if (vf.SizeControls[i] is GdtCounterBore)
				{
					FixSizeCounterBore(vf, vf.SizeControls[i] as GdtCounterBore);
				}
				else if (vf.SizeControls[i] is GdtDepth)
				{
					FixSizeDepth(vf, vf.SizeControls[i] as GdtDepth);
				}
				else if (vf.SizeControls[i] is GdtCounterSinkDiameter)
				{
					FixSizeCounterSinkDiameter(vf, vf.SizeControls[i] as GdtCounterSinkDiameter);
				}
			}
		}

		/// <summary>
		/// The mean diameter is the plain average of the limits: 10.2 and 9.8 give 10.0. Each shape
		/// helper halves it to a radius of 5.0. A feature type with no branch keeps its geometry,
		/// but the tolerance is still rewritten around the mean.
		/// </summary>
		private void FixSizeDiameter(GdtVerifiedFeature vf, GdtDiameter tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtCircle)
			{
				FixSizeCircle(vf.Feature as GdtCircle, mean);
			}
			else if (vf.Feature is GdtCylinder)
			{
				FixSizeCylinder(vf.Feature as GdtCylinder, mean);
			}
			else if (vf.Feature is GdtArc)
			{
				FixSizeArc(vf.Feature as GdtArc, mean);
			}
			else if (vf.Feature is GdtSphere)
			{
				FixSizeSphere(vf.Feature as GdtSphere, mean);
			}
			else if (vf.Feature is GdtCompoundHole)
			{
				FixSizeCompoundHoleDia(vf.Feature as GdtCompoundHole, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Adding the two radius limits without halving gives the mean diameter, the unit the shape
		/// helpers expect. For example 5.2 and 4.8 give 10.0, which FixSizeCircle and the others
		/// halve back to a radius. Fillets are handled only here, through FixSizeFillet.
		/// </summary>
		private void FixSizeRadius(GdtVerifiedFeature vf, GdtRadius tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double meanDiameter = upperLimit + lowerLimit;
			if (vf.Feature is GdtCircle)
			{
				FixSizeCircle(vf.Feature as GdtCircle, meanDiameter);
			}
			else if (vf.Feature is GdtCylinder)
			{
				FixSizeCylinder(vf.Feature as GdtCylinder, meanDiameter);
			}
			else if (vf.Feature is GdtArc)
			{
				FixSizeArc(vf.Feature as GdtArc, meanDiameter);
			}
			else if (vf.Feature is GdtSphere)
			{
				FixSizeSphere(vf.Feature as GdtSphere, meanDiameter);
			}
			else if (vf.Feature is GdtCompoundHole)
			{
				FixSizeCompoundHoleDia(vf.Feature as GdtCompoundHole, meanDiameter);
			}
			else if (vf.Feature is GdtFillet)
			{
				FixSizeFillet(vf.Feature as GdtFillet, meanDiameter);
			}
			// The annotation is a radius, so it gets the mean radius back: meanDiameter / 2.0,
			// for example 5.0.
			FixDimensionValues(tol, meanDiameter / 2.0, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Only a GdtChamfer feature is changed. The chamfer dimension's own ChamferType decides
		/// which chamfer value receives the mean.
		/// </summary>
		private void FixSizeChamferDimension(GdtVerifiedFeature vf, GdtChamferDimension tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtChamfer)
			{
				FixSizeChamfer(vf.Feature as GdtChamfer, tol.ChamferType, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// length: true makes the helpers replace the feature's length and keep its width. Open
		/// slots have no length branch, so a length control on one only rewrites the tolerance.
		/// </summary>
		private void FixSizeLength(GdtVerifiedFeature vf, GdtLength tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtEllipse)
			{
				FixSizeEllipse(vf.Feature as GdtEllipse, mean, length: true);
			}
			else if (vf.Feature is GdtClosedSlot)
			{
				FixSizeClosedSlot(vf.Feature as GdtClosedSlot, mean, length: true);
			}
			else if (vf.Feature is GdtClosedSlot3D)
			{
				FixSizeClosedSlot3D(vf.Feature as GdtClosedSlot3D, mean, length: true);
			}
			else if (vf.Feature is GdtNotch)
			{
				FixSizeNotch(vf.Feature as GdtNotch, mean, length: true);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// length: false makes the helpers replace the width and keep the length. For an open slot
		/// the mean becomes its single width value.
		/// </summary>
		private void FixSizeWidth(GdtVerifiedFeature vf, GdtWidth tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtEllipse)
			{
				FixSizeEllipse(vf.Feature as GdtEllipse, mean, length: false);
			}
			else if (vf.Feature is GdtOpenSlot)
			{
				FixSizeOpenSlot(vf.Feature as GdtOpenSlot, mean);
			}
			else if (vf.Feature is GdtClosedSlot)
			{
				FixSizeClosedSlot(vf.Feature as GdtClosedSlot, mean, length: false);
			}
			else if (vf.Feature is GdtClosedSlot3D)
			{
				FixSizeClosedSlot3D(vf.Feature as GdtClosedSlot3D, mean, length: false);
			}
			else if (vf.Feature is GdtNotch)
			{
				FixSizeNotch(vf.Feature as GdtNotch, mean, length: false);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// The mean angle (degrees, like every angle annotation) becomes the cone's full angle,
		/// which is held in radians.
		/// </summary>
		private void FixSizeConeAngle(GdtVerifiedFeature vf, GdtConeAngle tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtCone)
			{
				FixSizeCone(vf.Feature as GdtCone, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// A cone takes the mean through FixSizeCone, which multiplies by π/180. The compound wedge
		/// branch passes the mean unchanged as the wedge's last argument.
		/// </summary>
		private void FixSizeAngleSize(GdtVerifiedFeature vf, GdtAngleSize tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtCone)
			{
				FixSizeCone(vf.Feature as GdtCone, mean);
			}
			else if (vf.Feature is GdtCompoundWedge)
			{
				FixAngleCompoundWedge(vf.Feature as GdtCompoundWedge, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Only cones are resized; the mean goes through the same π/180 conversion as the
		/// cone-angle control.
		/// </summary>
		private void FixSizeCounterSinkAngle(GdtVerifiedFeature vf, GdtCounterSinkAngle tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtCone)
			{
				FixSizeCone(vf.Feature as GdtCone, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Only a cylinder is resized. The mean is treated as a diameter and halved to a radius by
		/// FixSizeCylinder.
		/// </summary>
		private void FixSizeCounterBore(GdtVerifiedFeature vf, GdtCounterBore tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			if (vf.Feature is GdtCylinder)
			{
				FixSizeCylinder(vf.Feature as GdtCylinder, mean);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// The depth plane is moved along its own normal by nominal minus mean, keeping the normal.
		/// Example: nominal 10.0 with limits 10.4 and 10.0 gives mean 10.2 and shift -0.2, so the
		/// plane origin moves 0.2 against its normal. Features other than planes only get their
		/// tolerance rewritten.
		/// </summary>
		private void FixSizeDepth(GdtVerifiedFeature vf, GdtDepth tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			double nominal = tol.ComputeNominal();
			double shift = nominal - mean;
			if (vf.Feature is GdtPlane)
			{
				GdtPlane gdtPlane = vf.Feature as GdtPlane;
				GeoPlane nomPlane = gdtPlane.GetNomPlane();
				// Only X, Y and Z change; I, J and K are passed back unchanged, so the plane keeps
				// its orientation.
				nomPlane.XYZIJK(nomPlane.X + nomPlane.I * shift, nomPlane.Y + nomPlane.J * shift, nomPlane.Z + nomPlane.K * shift, nomPlane.I, nomPlane.J, nomPlane.K);
				gdtPlane.SetNomPlane(nomPlane);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Dividing the sum of the diameter limits by 4 gives the mean radius. Example: 20.4 and
		/// 19.6 give 10.0. The annotation is a diameter, so it is rewritten around twice that
		/// radius, the mean diameter.
		/// </summary>
		private void FixSizeCounterSinkDiameter(GdtVerifiedFeature vf, GdtCounterSinkDiameter tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double meanRadius = (upperLimit + lowerLimit) / 4.0;
			double nomRadius = tol.ComputeNominal() / 2.0;
			if (vf.Feature is GdtCone)
			{
				GdtCone gdtCone = vf.Feature as GdtCone;
				GeoCone nomCone = gdtCone.GetNomCone();
				// A full angle of 0 makes tan(0) zero and a full angle of π makes tan(π/2)
				// unbounded, so both are excluded from the shift. In those cases the cone stays
				// put and only the tolerance is rewritten.
				if (nomCone.FullAngle != Math.PI && nomCone.FullAngle != 0.0)
				{
					// Dividing by tan of the half angle turns the radius difference into a
					// distance along the axis. Example: full angle 90° (tan 45° = 1), nominal
					// diameter 20 so nomRadius 10, limits 20.4 and 20.0 so meanRadius 10.1. That
					// gives a shift of -0.1 along I, J, K.
					double shift = nomRadius / Math.Tan(nomCone.FullAngle / 2.0) - meanRadius / Math.Tan(nomCone.FullAngle / 2.0);
					nomCone.XYZIJKA(nomCone.X + nomCone.I * shift, nomCone.Y + nomCone.J * shift, nomCone.Z + nomCone.K * shift, nomCone.I, nomCone.J, nomCone.K, nomCone.FullAngle);
					gdtCone.SetNomCone(nomCone);
				}
			}
			FixDimensionValues(tol, meanRadius * 2.0, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Rewrites the tolerance so the limits stay where they were while the reference value
		/// becomes nom. Example: ul 10.2, ll 9.8, nom 10.0 give PlusTolerance 0.2 and
		/// MinusTolerance -0.2, and MinusTolerance is signed (ll - nom). Only the PlusMinus branch
		/// also stores Nominal. Unilateral and the three Stack types are converted to Plus. Any
		/// other type is left unchanged.
		/// </summary>
		private void FixDimensionValues(GdtDimensionTolerance tol, double nom, double ul, double ll)
		{
			switch (tol.Type)
			{
			case GdtDimensionTolerance.GdtDimensionType.Plus:
				tol.PlusTolerance = ul - nom;
				tol.MinusTolerance = ll - nom;
				break;
			case GdtDimensionTolerance.GdtDimensionType.PlusMinus:
				tol.PlusTolerance = ul - nom;
				tol.MinusTolerance = ll - nom;
				tol.Nominal = nom;
				break;
			case GdtDimensionTolerance.GdtDimensionType.Unilateral:
			case GdtDimensionTolerance.GdtDimensionType.StackMin:
			case GdtDimensionTolerance.GdtDimensionType.StackMax:
			case GdtDimensionTolerance.GdtDimensionType.StackMean:
				tol.Type = GdtDimensionTolerance.GdtDimensionType.Plus;
				tol.PlusTolerance = ul - nom;
				tol.MinusTolerance = ll - nom;
				break;
			}
		}

		/// <summary>
		/// Receives a diameter and stores half of it as the radius. Center and normal are passed
		/// back untouched. FixSizeCylinder and FixSizeArc follow the same pattern.
		/// </summary>
		private void FixSizeCircle(GdtCircle feat, double nom)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			nomCircle.XYZIJKR(nomCircle.X, nomCircle.Y, nomCircle.Z, nomCircle.I, nomCircle.J, nomCircle.K, nom / 2.0);
			feat.SetNomCircle(nomCircle);
		}

		private void FixSizeCylinder(GdtCylinder feat, double nom)
		{
			GeoCylinder nomCylinder = feat.GetNomCylinder();
			nomCylinder.XYZIJKR(nomCylinder.X, nomCylinder.Y, nomCylinder.Z, nomCylinder.I, nomCylinder.J, nomCylinder.K, nom / 2.0);
			feat.SetNomCylinder(nomCylinder);
		}

		private void FixSizeArc(GdtArc feat, double nom)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			nomCircle.XYZIJKR(nomCircle.X, nomCircle.Y, nomCircle.Z, nomCircle.I, nomCircle.J, nomCircle.K, nom / 2.0);
			feat.SetNomCircle(nomCircle);
		}

		/// <summary>
		/// A sphere has no axis, so only its radius changes: half the diameter passed in.
		/// </summary>
		private void FixSizeSphere(GdtSphere feat, double nom)
		{
			GeoSphere nomSphere = feat.GetNomSphere();
			nomSphere.XYZR(nomSphere.X, nomSphere.Y, nomSphere.Z, nom / 2.0);
			feat.SetNomSphere(nomSphere);
		}

		/// <summary>
		/// Only one cylinder of the compound hole is resized: the GdtSimpleCylinder sub-feature
		/// with the smallest nominal radius. 9.99999E+100 starts the search above any realistic
		/// radius. Because the test is strict, the first of several equal smallest radii wins. With
		/// no simple-cylinder sub-features, or a null collection, nothing changes.
		/// </summary>
		private void FixSizeCompoundHoleDia(GdtCompoundHole feat, double nom)
		{
			GdtAppliedFeatureCollection subFeatures = feat.GetSubFeatures();
			if (subFeatures != null)
			{
				GdtSimpleCylinder smallestCylinder = null;
				double minRadius = 9.99999E+100;
				for (int i = 0; i < subFeatures.Count; i++)
				{
					if (subFeatures[i].Feature is GdtSimpleCylinder)
					{
						GdtSimpleCylinder cylinder = subFeatures[i].Feature as GdtSimpleCylinder;
						GeoCylinder nomCylinder = cylinder.GetNomCylinder();
						if (nomCylinder.R < minRadius)
						{
							minRadius = nomCylinder.R;
							smallestCylinder = cylinder;
						}
					}
				}
				if (smallestCylinder != null)
				{
					GeoCylinder nomCylinder = smallestCylinder.GetNomCylinder();
					nomCylinder.XYZIJKR(nomCylinder.X, nomCylinder.Y, nomCylinder.Z, nomCylinder.I, nomCylinder.J, nomCylinder.K, nom / 2.0);
					smallestCylinder.SetNomCylinder(nomCylinder);
				}
			}
		}

		/// <summary>
		/// The value is multiplied by π/180 before being stored as FullAngle. For example 90
		/// becomes about 1.5708. Apex position and axis are kept.
		/// </summary>
		private void FixSizeCone(GdtCone feat, double nom)
		{
			GeoCone nomCone = feat.GetNomCone();
			nomCone.XYZIJKA(nomCone.X, nomCone.Y, nomCone.Z, nomCone.I, nomCone.J, nomCone.K, nom * Math.PI / 180.0);
			feat.SetNomCone(nomCone);
		}

		/// <summary>
		/// The length flag picks which of the two sizes is replaced: true sets Length to nom and
		/// keeps Width, false does the opposite. Slot type, origin and both direction vectors are
		/// passed back as read.
		/// </summary>
		private void FixSizeClosedSlot3D(GdtClosedSlot3D feat, double nom, bool length)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X, nomClosedSlot.Y, nomClosedSlot.Z, nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K, nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK, length ? nom : nomClosedSlot.Length, length ? nomClosedSlot.Width : nom);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		/// <summary>
		/// Same length/width selection as the closed-slot helpers, applied to a notch.
		/// </summary>
		private void FixSizeNotch(GdtNotch feat, double nom, bool length)
		{
			GeoNotch nomNotch = feat.GetNomNotch();
			nomNotch.XYZIJK(nomNotch.Type, nomNotch.X, nomNotch.Y, nomNotch.Z, nomNotch.I, nomNotch.J, nomNotch.K, nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK, length ? nom : nomNotch.Length, length ? nomNotch.Width : nom);
			feat.SetNomNotch(nomNotch);
		}

		private void FixSizeClosedSlot(GdtClosedSlot feat, double nom, bool length)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X, nomClosedSlot.Y, nomClosedSlot.Z, nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K, nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK, length ? nom : nomClosedSlot.Length, length ? nomClosedSlot.Width : nom);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		/// <summary>
		/// An open slot has a single size value, its width, which is replaced outright.
		/// </summary>
		private void FixSizeOpenSlot(GdtOpenSlot feat, double nom)
		{
			GeoOpenSlot nomOpenSlot = feat.GetNomOpenSlot();
			nomOpenSlot.XYZIJK(nomOpenSlot.X, nomOpenSlot.Y, nomOpenSlot.Z, nomOpenSlot.I, nomOpenSlot.J, nomOpenSlot.K, nom);
			feat.SetNomOpenSlot(nomOpenSlot);
		}

		/// <summary>
		/// Only the wedge's final argument is replaced by nom; position and both direction vectors
		/// are passed back as read.
		/// </summary>
		private void FixAngleCompoundWedge(GdtCompoundWedge feat, double nom)
		{
			GeoWedge nomCompoundWedge = feat.GetNomCompoundWedge();
			nomCompoundWedge.XYZIJK(nomCompoundWedge.X, nomCompoundWedge.Y, nomCompoundWedge.Z, nomCompoundWedge.I, nomCompoundWedge.J, nomCompoundWedge.K, nomCompoundWedge.DirectionI, nomCompoundWedge.DirectionJ, nomCompoundWedge.DirectionK, nom);
			feat.SetNomCompoundWedge(nomCompoundWedge);
		}

		/// <summary>
		/// Same length/width selection as the slot helpers; the ellipse's normal and longitude
		/// direction are kept.
		/// </summary>
		private void FixSizeEllipse(GdtEllipse feat, double nom, bool length)
		{
			GeoEllipse nomEllipse = feat.GetNomEllipse();
			nomEllipse.XYZIJK(nomEllipse.X, nomEllipse.Y, nomEllipse.Z, nomEllipse.I, nomEllipse.J, nomEllipse.K, nomEllipse.LongitudeI, nomEllipse.LongitudeJ, nomEllipse.LongitudeK, length ? nom : nomEllipse.Length, length ? nomEllipse.Width : nom);
			feat.SetNomEllipse(nomEllipse);
		}

		/// <summary>
		/// Receives the mean diameter built by FixSizeRadius and stores half of it, the mean
		/// radius, directly on the fillet.
		/// </summary>
		private void FixSizeFillet(GdtFillet feat, double nom)
		{
			feat.Radius = nom / 2.0;
		}

		/// <summary>
		/// The dimension type picks the single value that takes the mean; any other chamfer type
		/// leaves the feature unchanged. The angle branch stores nom without unit conversion.
		/// </summary>
		private void FixSizeChamfer(GdtChamfer feat, GdtChamferDimension.GdtChamferDimensionType type, double nom)
		{
			switch (type)
			{
			case GdtChamferDimension.GdtChamferDimensionType.OneByOne:
				feat.NomDistance1 = nom;
				break;
			case GdtChamferDimension.GdtChamferDimensionType.TwoByTwo:
				feat.NomDistance2 = nom;
				break;
			case GdtChamferDimension.GdtChamferDimensionType.OneByAngle:
				feat.NomAngle = nom;
				break;
			}
		}

		/// <summary>
		/// X, then Y, then Z controls are applied in turn. Each translation starts from the
		/// position the previous one left, so their offsets add up. Only distance-between and
		/// cortol controls move the feature; other control types in these lists are ignored.
		/// </summary>
		private void FixLocation(GdtVerifiedFeature vf)
		{
			for (int i = 0; i < vf.XControls.Count; i++)
			{
				if (vf.XControls[i] is GdtDistanceBetween)
				{
					FixLocationDistanceBetween(vf, vf.XControls[i] as GdtDistanceBetween);
				}
				else if (vf.XControls[i] is GdtCorTol)
				{
					FixLocationCorTol(vf, vf.XControls[i] as GdtCorTol);
				}
			}
			for (int j = 0; j < vf.YControls.Count; j++)
			{
				if (vf.YControls[j] is GdtDistanceBetween)
				{
					FixLocationDistanceBetween(vf, vf.YControls[j] as GdtDistanceBetween);
				}
				else if (vf.YControls[j] is GdtCorTol)
				{
					FixLocationCorTol(vf, vf.YControls[j] as GdtCorTol);
				}
			}
			for (int k = 0; k < vf.ZControls.Count; k++)
			{
				if (vf.ZControls[k] is GdtDistanceBetween)
				{
					FixLocationDistanceBetween(vf, vf.ZControls[k] as GdtDistanceBetween);
				}
				else if (vf.ZControls[k] is GdtCorTol)
				{
					FixLocationCorTol(vf, vf.ZControls[k] as GdtCorTol);
				}
			}
		}

		/// <summary>
		/// Finds the unit direction along which a distance-between tolerance moves its feature,
		/// using Actual rather than nominal origin data. For the three-dimensional case it points
		/// from the origin feature's point to the feature's point. uv is filled by both calls and
		/// then discarded.
		/// </summary>
		private GeoUnitVector DistanceBetweenDirectionVector(GdtDistanceBetween distb)
		{
			GeoUnitVector dir = new GeoUnitVector();
			if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.ThreeDim)
			{
				GeoPoint featPoint = new GeoPoint();
				GeoUnitVector uv = new GeoUnitVector();
				distb.Feature.DistanceBetweenOriginData(GdtActualNominal.Actual, featPoint, uv);
				GeoPoint originPoint = new GeoPoint();
				distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.Actual, originPoint, uv);
				dir = new GeoUnitVector(originPoint, featPoint);
			}
			else if (distb.Dimension == GdtDistanceBetween.GdtDistanceDimension.TwoDim)
			{
				// For the two-dimensional case the tolerance's own direction comes first. If it is
				// not valid, the feature's direction is used when the origin feature's origin type
				// is non-zero, otherwise the origin feature's direction.
				dir = distb.GetDirectionVector();
				GeoPoint featPoint = new GeoPoint();
				GeoPoint originPoint = new GeoPoint();
				GeoUnitVector featDir = new GeoUnitVector();
				GeoUnitVector originDir = new GeoUnitVector();
				GdtFeature.GdtDistanceBetweenOriginType featOriginType = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.Actual, featPoint, featDir);
				GdtFeature.GdtDistanceBetweenOriginType originOriginType = distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.Actual, originPoint, originDir);
				if (!dir.IsValid)
				{
					dir = ((originOriginType != 0) ? featDir : originDir);
				}
				// The direction is flipped if needed so it points from the origin toward the
				// feature. Example: dir (1,0,0) with the feature at x = -5 and the origin at 0
				// gives a negative dot product, so dir becomes (-1,0,0).
				if (dir.Dot(new GeoUnitVector(originPoint, featPoint)) < 0.0)
				{
					dir.IJK(0.0 - dir.I, 0.0 - dir.J, 0.0 - dir.K);
				}
			}
			else
			{
				// Every remaining dimension type uses the same fallback and flip as the
				// two-dimensional case.
				dir = distb.GetDirectionVector();
				GeoPoint featPoint = new GeoPoint();
				GeoPoint originPoint = new GeoPoint();
				GeoUnitVector featDir = new GeoUnitVector();
				GeoUnitVector originDir = new GeoUnitVector();
				GdtFeature.GdtDistanceBetweenOriginType featOriginType = distb.Feature.DistanceBetweenOriginData(GdtActualNominal.Actual, featPoint, featDir);
				GdtFeature.GdtDistanceBetweenOriginType originOriginType = distb.OriginFeature.DistanceBetweenOriginData(GdtActualNominal.Actual, originPoint, originDir);
				if (!dir.IsValid)
				{
					dir = ((originOriginType != 0) ? featDir : originDir);
				}
				if (dir.Dot(new GeoUnitVector(originPoint, featPoint)) < 0.0)
				{
					dir.IJK(0.0 - dir.I, 0.0 - dir.J, 0.0 - dir.K);
				}
			}
			return dir;
		}

		/// <summary>
		/// The feature moves along dir by mean minus nominal, and the tolerance is then rewritten
		/// around the mean. Example: nominal 50.0 with limits 50.3 and 49.9 gives mean 50.1 and
		/// diff 0.1, so the feature moves 0.1 along dir. The tolerance becomes +0.2/-0.2 about
		/// 50.1. Unlisted feature types keep their position but still get the tolerance rewritten.
		/// </summary>
		private void FixLocationDistanceBetween(GdtVerifiedFeature vf, GdtDistanceBetween tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			double nominal = tol.ComputeNominal();
			double diff = mean - nominal;
			GeoUnitVector dir = DistanceBetweenDirectionVector(tol);
			if (vf.Feature is GdtCylinder)
			{
				FixTranslateLocationCylinder(vf.Feature as GdtCylinder, dir, diff);
			}
			else if (vf.Feature is GdtPoint)
			{
				FixTranslateLocationPoint(vf.Feature as GdtPoint, dir, diff);
			}
			else if (vf.Feature is GdtEdgePoint)
			{
				FixTranslateLocationEdgePoint(vf.Feature as GdtEdgePoint, dir, diff);
			}
			else if (vf.Feature is GdtLine)
			{
				FixTranslateLocationLine(vf.Feature as GdtLine, dir, diff);
			}
			else if (vf.Feature is GdtPlane)
			{
				FixTranslateLocationPlane(vf.Feature as GdtPlane, dir, diff);
			}
			else if (vf.Feature is GdtCircle)
			{
				FixTranslateLocationCircle(vf.Feature as GdtCircle, dir, diff);
			}
			else if (vf.Feature is GdtArc)
			{
				FixTranslateLocationArc(vf.Feature as GdtArc, dir, diff);
			}
			else if (vf.Feature is GdtSphere)
			{
				FixTranslateLocationSphere(vf.Feature as GdtSphere, dir, diff);
			}
			else if (vf.Feature is GdtCone)
			{
				FixTranslateLocationCone(vf.Feature as GdtCone, dir, diff);
			}
			else if (vf.Feature is GdtEllipse)
			{
				FixTranslateLocationEllipse(vf.Feature as GdtEllipse, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot)
			{
				FixTranslateLocationClosedSlot(vf.Feature as GdtClosedSlot, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot3D)
			{
				FixTranslateLocationClosedSlot3D(vf.Feature as GdtClosedSlot3D, dir, diff);
			}
			else if (vf.Feature is GdtNotch)
			{
				FixTranslateLocationNotch(vf.Feature as GdtNotch, dir, diff);
			}
			else if (vf.Feature is GdtOpenSlot)
			{
				FixTranslateLocationOpenSlot(vf.Feature as GdtOpenSlot, dir, diff);
			}
			else if (vf.Feature is GdtCompoundHole)
			{
				FixTranslateLocationCompoundHole(vf.Feature as GdtCompoundHole, dir, diff);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Same translation by mean minus nominal as the distance-between case. Here the direction
		/// comes from the tolerance's ComputeDirectionVector, whose I, J and K are wrapped in a
		/// GeoUnitVector.
		/// </summary>
		private void FixLocationCorTol(GdtVerifiedFeature vf, GdtCorTol tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			double nominal = tol.ComputeNominal();
			double diff = mean - nominal;
			GeoVector geoVector = tol.ComputeDirectionVector();
			GeoUnitVector dir = new GeoUnitVector(geoVector.I, geoVector.J, geoVector.K);
			if (vf.Feature is GdtCylinder)
			{
				FixTranslateLocationCylinder(vf.Feature as GdtCylinder, dir, diff);
			}
			else if (vf.Feature is GdtPoint)
			{
				FixTranslateLocationPoint(vf.Feature as GdtPoint, dir, diff);
			}
			else if (vf.Feature is GdtEdgePoint)
			{
				FixTranslateLocationEdgePoint(vf.Feature as GdtEdgePoint, dir, diff);
			}
			else if (vf.Feature is GdtLine)
			{
				FixTranslateLocationLine(vf.Feature as GdtLine, dir, diff);
			}
			else if (vf.Feature is GdtPlane)
			{
				FixTranslateLocationPlane(vf.Feature as GdtPlane, dir, diff);
			}
			else if (vf.Feature is GdtCircle)
			{
				FixTranslateLocationCircle(vf.Feature as GdtCircle, dir, diff);
			}
			else if (vf.Feature is GdtArc)
			{
				FixTranslateLocationArc(vf.Feature as GdtArc, dir, diff);
			}
			else if (vf.Feature is GdtSphere)
			{
				FixTranslateLocationSphere(vf.Feature as GdtSphere, dir, diff);
			}
			else if (vf.Feature is GdtCone)
			{
				FixTranslateLocationCone(vf.Feature as GdtCone, dir, diff);
			}
			else if (vf.Feature is GdtEllipse)
			{
				FixTranslateLocationEllipse(vf.Feature as GdtEllipse, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot)
			{
				FixTranslateLocationClosedSlot(vf.Feature as GdtClosedSlot, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot3D)
			{
				FixTranslateLocationClosedSlot3D(vf.Feature as GdtClosedSlot3D, dir, diff);
			}
			else if (vf.Feature is GdtNotch)
			{
				FixTranslateLocationNotch(vf.Feature as GdtNotch, dir, diff);
			}
			else if (vf.Feature is GdtOpenSlot)
			{
				FixTranslateLocationOpenSlot(vf.Feature as GdtOpenSlot, dir, diff);
			}
			else if (vf.Feature is GdtCompoundHole)
			{
				FixTranslateLocationCompoundHole(vf.Feature as GdtCompoundHole, dir, diff);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Each translate helper adds dir times diff to the origin only. Direction, radius, angle
		/// and slot sizes are passed back as read, so the shape keeps its size and orientation. The
		/// following point, line, plane, circle and other helpers do the same for their own
		/// geometry.
		/// </summary>
		private void FixTranslateLocationCylinder(GdtCylinder feat, GeoUnitVector dir, double diff)
		{
			GeoCylinder nomCylinder = feat.GetNomCylinder();
			nomCylinder.XYZIJKR(nomCylinder.X + dir.I * diff, nomCylinder.Y + dir.J * diff, nomCylinder.Z + dir.K * diff, nomCylinder.I, nomCylinder.J, nomCylinder.K, nomCylinder.R);
			feat.SetNomCylinder(nomCylinder);
		}

		/// <summary>
		/// A point has no direction, so only X, Y and Z move; FixTranslateLocationEdgePoint does
		/// the same.
		/// </summary>
		private void FixTranslateLocationPoint(GdtPoint feat, GeoUnitVector dir, double diff)
		{
			GeoPoint nomPoint = feat.GetNomPoint();
			nomPoint.XYZ(nomPoint.X + dir.I * diff, nomPoint.Y + dir.J * diff, nomPoint.Z + dir.K * diff);
			feat.SetNomPoint(nomPoint);
		}

		private void FixTranslateLocationEdgePoint(GdtEdgePoint feat, GeoUnitVector dir, double diff)
		{
			GeoPoint nomPoint = feat.GetNomPoint();
			nomPoint.XYZ(nomPoint.X + dir.I * diff, nomPoint.Y + dir.J * diff, nomPoint.Z + dir.K * diff);
			feat.SetNomPoint(nomPoint);
		}

		private void FixTranslateLocationLine(GdtLine feat, GeoUnitVector dir, double diff)
		{
			GeoLine nomLine = feat.GetNomLine();
			nomLine.XYZIJK(nomLine.X + dir.I * diff, nomLine.Y + dir.J * diff, nomLine.Z + dir.K * diff, nomLine.I, nomLine.J, nomLine.K);
			feat.SetNomLine(nomLine);
		}

		private void FixTranslateLocationPlane(GdtPlane feat, GeoUnitVector dir, double diff)
		{
			GeoPlane nomPlane = feat.GetNomPlane();
			nomPlane.XYZIJK(nomPlane.X + dir.I * diff, nomPlane.Y + dir.J * diff, nomPlane.Z + dir.K * diff, nomPlane.I, nomPlane.J, nomPlane.K);
			feat.SetNomPlane(nomPlane);
		}

		private void FixTranslateLocationCircle(GdtCircle feat, GeoUnitVector dir, double diff)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			nomCircle.XYZIJKR(nomCircle.X + dir.I * diff, nomCircle.Y + dir.J * diff, nomCircle.Z + dir.K * diff, nomCircle.I, nomCircle.J, nomCircle.K, nomCircle.R);
			feat.SetNomCircle(nomCircle);
		}

		private void FixTranslateLocationArc(GdtArc feat, GeoUnitVector dir, double diff)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			nomCircle.XYZIJKR(nomCircle.X + dir.I * diff, nomCircle.Y + dir.J * diff, nomCircle.Z + dir.K * diff, nomCircle.I, nomCircle.J, nomCircle.K, nomCircle.R);
			feat.SetNomCircle(nomCircle);
		}

		private void FixTranslateLocationSphere(GdtSphere feat, GeoUnitVector dir, double diff)
		{
			GeoSphere nomSphere = feat.GetNomSphere();
			nomSphere.XYZR(nomSphere.X + dir.I * diff, nomSphere.Y + dir.J * diff, nomSphere.Z + dir.K * diff, nomSphere.R);
			feat.SetNomSphere(nomSphere);
		}

		private void FixTranslateLocationCone(GdtCone feat, GeoUnitVector dir, double diff)
		{
			GeoCone nomCone = feat.GetNomCone();
			nomCone.XYZIJKA(nomCone.X + dir.I * diff, nomCone.Y + dir.J * diff, nomCone.Z + dir.K * diff, nomCone.I, nomCone.J, nomCone.K, nomCone.FullAngle);
			feat.SetNomCone(nomCone);
		}

		private void FixTranslateLocationEllipse(GdtEllipse feat, GeoUnitVector dir, double diff)
		{
			GeoEllipse nomEllipse = feat.GetNomEllipse();
			nomEllipse.XYZIJK(nomEllipse.X + dir.I * diff, nomEllipse.Y + dir.J * diff, nomEllipse.Z + dir.K * diff, nomEllipse.I, nomEllipse.J, nomEllipse.K, nomEllipse.LongitudeI, nomEllipse.LongitudeJ, nomEllipse.LongitudeK, nomEllipse.Length, nomEllipse.Width);
			feat.SetNomEllipse(nomEllipse);
		}

		private void FixTranslateLocationClosedSlot(GdtClosedSlot feat, GeoUnitVector dir, double diff)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X + dir.I * diff, nomClosedSlot.Y + dir.J * diff, nomClosedSlot.Z + dir.K * diff, nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K, nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK, nomClosedSlot.Length, nomClosedSlot.Width);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		private void FixTranslateLocationClosedSlot3D(GdtClosedSlot3D feat, GeoUnitVector dir, double diff)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X + dir.I * diff, nomClosedSlot.Y + dir.J * diff, nomClosedSlot.Z + dir.K * diff, nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K, nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK, nomClosedSlot.Length, nomClosedSlot.Width);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		private void FixTranslateLocationNotch(GdtNotch feat, GeoUnitVector dir, double diff)
		{
			GeoNotch nomNotch = feat.GetNomNotch();
			nomNotch.XYZIJK(nomNotch.Type, nomNotch.X + dir.I * diff, nomNotch.Y + dir.J * diff, nomNotch.Z + dir.K * diff, nomNotch.I, nomNotch.J, nomNotch.K, nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK, nomNotch.Length, nomNotch.Width);
			feat.SetNomNotch(nomNotch);
		}

		private void FixTranslateLocationOpenSlot(GdtOpenSlot feat, GeoUnitVector dir, double diff)
		{
			GeoOpenSlot nomOpenSlot = feat.GetNomOpenSlot();
			nomOpenSlot.XYZIJK(nomOpenSlot.X + dir.I * diff, nomOpenSlot.Y + dir.J * diff, nomOpenSlot.Z + dir.K * diff, nomOpenSlot.I, nomOpenSlot.J, nomOpenSlot.K, nomOpenSlot.Width);
			feat.SetNomOpenSlot(nomOpenSlot);
		}

		/// <summary>
		/// Every cylinder and cone sub-feature is shifted by the same offset so the compound hole
		/// moves as one piece. Sub-features of other types stay in place.
		/// </summary>
		private void FixTranslateLocationCompoundHole(GdtCompoundHole feat, GeoUnitVector dir, double diff)
		{
			GdtAppliedFeatureCollection subFeatures = feat.GetSubFeatures();
			for (int i = 0; i < subFeatures.Count; i++)
			{
				if (subFeatures[i].Feature is GdtCylinder)
				{
					FixTranslateLocationCylinder(subFeatures[i].Feature as GdtCylinder, dir, diff);
				}
				else if (subFeatures[i].Feature is GdtCone)
				{
					FixTranslateLocationCone(subFeatures[i].Feature as GdtCone, dir, diff);
				}
			}
		}

		/// <summary>
		/// Rx, then Ry, then Rz controls are applied. Each rotation starts from the direction left
		/// by the previous one, so rotations compose. Only angle-between controls are acted on.
		/// </summary>
		private void FixOrientation(GdtVerifiedFeature vf)
		{
			for (int i = 0; i < vf.RxControls.Count; i++)
			{
				if (vf.RxControls[i] is GdtAngleBetween)
				{
					FixRotationAngleBetween(vf, vf.RxControls[i] as GdtAngleBetween);
				}
			}
			for (int j = 0; j < vf.RyControls.Count; j++)
			{
				if (vf.RyControls[j] is GdtAngleBetween)
				{
					FixRotationAngleBetween(vf, vf.RyControls[j] as GdtAngleBetween);
				}
			}
			for (int k = 0; k < vf.RzControls.Count; k++)
			{
				if (vf.RzControls[k] is GdtAngleBetween)
				{
					FixRotationAngleBetween(vf, vf.RzControls[k] as GdtAngleBetween);
				}
			}
		}

		/// <summary>
		/// Finds the rotation axis. For a two-dimensional angle it is the cross product of the
		/// origin feature's Actual direction with the feature's Actual direction, perpendicular to
		/// both. Rotating about it turns the feature within the plane the two span. Parallel
		/// directions give a zero cross product. Other dimensions use the tolerance's own
		/// direction.
		/// </summary>
		private GeoUnitVector AngleBetweenDirectionVector(GdtAngleBetween angb)
		{
			if (angb.Dimension == GdtAngleBetween.GdtAngleDimension.TwoDim)
			{
				GeoUnitVector featDir = new GeoUnitVector();
				angb.Feature.AngleBetweenOriginData(GdtActualNominal.Actual, featDir);
				GeoUnitVector originDir = new GeoUnitVector();
				angb.OriginFeature.AngleBetweenOriginData(GdtActualNominal.Actual, originDir);
				return originDir.Cross(featDir);
			}
			return angb.GetDirectionVector();
		}

		/// <summary>
		/// The feature's direction is turned about dir by mean minus nominal, passed to RotateAbout
		/// as is. Example: nominal 90.0 with limits 90.5 and 89.9 gives mean 90.2 and diff 0.2.
		/// Points, edge points and spheres have no branch here, so only their tolerance is
		/// rewritten.
		/// </summary>
		private void FixRotationAngleBetween(GdtVerifiedFeature vf, GdtAngleBetween tol)
		{
			double upperLimit = tol.UpperLimit;
			double lowerLimit = tol.LowerLimit;
			double mean = (upperLimit + lowerLimit) / 2.0;
			double nominal = tol.ComputeNominal();
			double diff = mean - nominal;
			GeoUnitVector dir = AngleBetweenDirectionVector(tol);
			if (vf.Feature is GdtCylinder)
			{
				FixRotationCylinder(vf.Feature as GdtCylinder, dir, diff);
			}
			else if (vf.Feature is GdtLine)
			{
				FixRotationLine(vf.Feature as GdtLine, dir, diff);
			}
			else if (vf.Feature is GdtPlane)
			{
				FixRotationPlane(vf.Feature as GdtPlane, dir, diff);
			}
			else if (vf.Feature is GdtCircle)
			{
				FixRotationCircle(vf.Feature as GdtCircle, dir, diff);
			}
			else if (vf.Feature is GdtArc)
			{
				FixRotationArc(vf.Feature as GdtArc, dir, diff);
			}
			else if (vf.Feature is GdtCone)
			{
				FixRotationCone(vf.Feature as GdtCone, dir, diff);
			}
			else if (vf.Feature is GdtEllipse)
			{
				FixRotationEllipse(vf.Feature as GdtEllipse, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot)
			{
				FixRotationClosedSlot(vf.Feature as GdtClosedSlot, dir, diff);
			}
			else if (vf.Feature is GdtClosedSlot3D)
			{
				FixRotationClosedSlot3D(vf.Feature as GdtClosedSlot3D, dir, diff);
			}
			else if (vf.Feature is GdtNotch)
			{
				FixRotationNotch(vf.Feature as GdtNotch, dir, diff);
			}
			else if (vf.Feature is GdtOpenSlot)
			{
				FixRotationOpenSlot(vf.Feature as GdtOpenSlot, dir, diff);
			}
			else if (vf.Feature is GdtCompoundHole)
			{
				FixRotationCompoundHole(vf.Feature as GdtCompoundHole, dir, diff);
			}
			FixDimensionValues(tol, mean, upperLimit, lowerLimit);
		}

		/// <summary>
		/// Only the axis direction is rotated; the origin X, Y, Z and the radius are passed back as
		/// read, so the cylinder turns in place about its own origin. The line, plane, circle, arc
		/// and cone helpers follow the same pattern.
		/// </summary>
		private void FixRotationCylinder(GdtCylinder feat, GeoUnitVector dir, double diff)
		{
			GeoCylinder nomCylinder = feat.GetNomCylinder();
			GeoUnitVector rotated = new GeoUnitVector(nomCylinder.I, nomCylinder.J, nomCylinder.K).RotateAbout(dir, diff);
			nomCylinder.XYZIJKR(nomCylinder.X, nomCylinder.Y, nomCylinder.Z, rotated.I, rotated.J, rotated.K, nomCylinder.R);
			feat.SetNomCylinder(nomCylinder);
		}

		private void FixRotationLine(GdtLine feat, GeoUnitVector dir, double diff)
		{
			GeoLine nomLine = feat.GetNomLine();
			GeoUnitVector rotated = new GeoUnitVector(nomLine.I, nomLine.J, nomLine.K).RotateAbout(dir, diff);
			nomLine.XYZIJK(nomLine.X, nomLine.Y, nomLine.Z, rotated.I, rotated.J, rotated.K);
			feat.SetNomLine(nomLine);
		}

		private void FixRotationPlane(GdtPlane feat, GeoUnitVector dir, double diff)
		{
			GeoPlane nomPlane = feat.GetNomPlane();
			GeoUnitVector rotated = new GeoUnitVector(nomPlane.I, nomPlane.J, nomPlane.K).RotateAbout(dir, diff);
			nomPlane.XYZIJK(nomPlane.X, nomPlane.Y, nomPlane.Z, rotated.I, rotated.J, rotated.K);
			feat.SetNomPlane(nomPlane);
		}

		private void FixRotationCircle(GdtCircle feat, GeoUnitVector dir, double diff)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			GeoUnitVector rotated = new GeoUnitVector(nomCircle.I, nomCircle.J, nomCircle.K).RotateAbout(dir, diff);
			nomCircle.XYZIJKR(nomCircle.X, nomCircle.Y, nomCircle.Z, rotated.I, rotated.J, rotated.K, nomCircle.R);
			feat.SetNomCircle(nomCircle);
		}

		private void FixRotationArc(GdtArc feat, GeoUnitVector dir, double diff)
		{
			GeoCircle nomCircle = feat.GetNomCircle();
			GeoUnitVector rotated = new GeoUnitVector(nomCircle.I, nomCircle.J, nomCircle.K).RotateAbout(dir, diff);
			nomCircle.XYZIJKR(nomCircle.X, nomCircle.Y, nomCircle.Z, rotated.I, rotated.J, rotated.K, nomCircle.R);
			feat.SetNomCircle(nomCircle);
		}

		private void FixRotationCone(GdtCone feat, GeoUnitVector dir, double diff)
		{
			GeoCone nomCone = feat.GetNomCone();
			GeoUnitVector rotated = new GeoUnitVector(nomCone.I, nomCone.J, nomCone.K).RotateAbout(dir, diff);
			nomCone.XYZIJKA(nomCone.X, nomCone.Y, nomCone.Z, rotated.I, rotated.J, rotated.K, nomCone.FullAngle);
			feat.SetNomCone(nomCone);
		}

		/// <summary>
		/// After the normal is rotated, the old longitude may no longer be perpendicular to it. (n
		/// × u) × n removes the part of u along n. Example: a longitude along (1,0,1) with new
		/// normal (0,0,1) comes out along (1,0,0). A longitude parallel to the new normal would
		/// give a zero vector.
		/// </summary>
		private void FixRotationEllipse(GdtEllipse feat, GeoUnitVector dir, double diff)
		{
			GeoEllipse nomEllipse = feat.GetNomEllipse();
			GeoUnitVector rotated = new GeoUnitVector(nomEllipse.I, nomEllipse.J, nomEllipse.K).RotateAbout(dir, diff);
			GeoUnitVector uv = new GeoUnitVector(nomEllipse.LongitudeI, nomEllipse.LongitudeJ, nomEllipse.LongitudeK);
			GeoUnitVector longitude = rotated.Cross(uv).Cross(rotated);
			nomEllipse.XYZIJK(nomEllipse.X, nomEllipse.Y, nomEllipse.Z, rotated.I, rotated.J, rotated.K, longitude.I, longitude.J, longitude.K, nomEllipse.Length, nomEllipse.Width);
			feat.SetNomEllipse(nomEllipse);
		}

		/// <summary>
		/// Same re-projection of the longitude onto the plane of the rotated normal as for the
		/// ellipse; slot type, position and sizes are kept. The 3D slot and notch helpers below
		/// repeat it.
		/// </summary>
		private void FixRotationClosedSlot(GdtClosedSlot feat, GeoUnitVector dir, double diff)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			GeoUnitVector rotated = new GeoUnitVector(nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K).RotateAbout(dir, diff);
			GeoUnitVector uv = new GeoUnitVector(nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK);
			GeoUnitVector longitude = rotated.Cross(uv).Cross(rotated);
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X, nomClosedSlot.Y, nomClosedSlot.Z, rotated.I, rotated.J, rotated.K, longitude.I, longitude.J, longitude.K, nomClosedSlot.Length, nomClosedSlot.Width);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		private void FixRotationClosedSlot3D(GdtClosedSlot3D feat, GeoUnitVector dir, double diff)
		{
			GeoClosedSlot nomClosedSlot = feat.GetNomClosedSlot();
			GeoUnitVector rotated = new GeoUnitVector(nomClosedSlot.I, nomClosedSlot.J, nomClosedSlot.K).RotateAbout(dir, diff);
			GeoUnitVector uv = new GeoUnitVector(nomClosedSlot.LongitudeI, nomClosedSlot.LongitudeJ, nomClosedSlot.LongitudeK);
			GeoUnitVector longitude = rotated.Cross(uv).Cross(rotated);
			nomClosedSlot.XYZIJK(nomClosedSlot.Type, nomClosedSlot.X, nomClosedSlot.Y, nomClosedSlot.Z, rotated.I, rotated.J, rotated.K, longitude.I, longitude.J, longitude.K, nomClosedSlot.Length, nomClosedSlot.Width);
			feat.SetNomClosedSlot(nomClosedSlot);
		}

		private void FixRotationNotch(GdtNotch feat, GeoUnitVector dir, double diff)
		{
			GeoNotch nomNotch = feat.GetNomNotch();
			GeoUnitVector rotated = new GeoUnitVector(nomNotch.I, nomNotch.J, nomNotch.K).RotateAbout(dir, diff);
			GeoUnitVector uv = new GeoUnitVector(nomNotch.LongitudeI, nomNotch.LongitudeJ, nomNotch.LongitudeK);
			GeoUnitVector longitude = rotated.Cross(uv).Cross(rotated);
			nomNotch.XYZIJK(nomNotch.Type, nomNotch.X, nomNotch.Y, nomNotch.Z, rotated.I, rotated.J, rotated.K, longitude.I, longitude.J, longitude.K, nomNotch.Length, nomNotch.Width);
			feat.SetNomNotch(nomNotch);
		}

		/// <summary>
		/// An open slot carries no longitude vector, so only its normal is rotated; position and
		/// width are kept.
		/// </summary>
		private void FixRotationOpenSlot(GdtOpenSlot feat, GeoUnitVector dir, double diff)
		{
			GeoOpenSlot nomOpenSlot = feat.GetNomOpenSlot();
			GeoUnitVector rotated = new GeoUnitVector(nomOpenSlot.I, nomOpenSlot.J, nomOpenSlot.K).RotateAbout(dir, diff);
			nomOpenSlot.XYZIJK(nomOpenSlot.X, nomOpenSlot.Y, nomOpenSlot.Z, rotated.I, rotated.J, rotated.K, nomOpenSlot.Width);
			feat.SetNomOpenSlot(nomOpenSlot);
		}

		/// <summary>
		/// Each cylinder and cone sub-feature is turned by the same angle about the same axis. Each
		/// keeps its own origin, so sub-features are not swung around a shared center.
		/// </summary>
		private void FixRotationCompoundHole(GdtCompoundHole feat, GeoUnitVector dir, double diff)
		{
			GdtAppliedFeatureCollection subFeatures = feat.GetSubFeatures();
			for (int i = 0; i < subFeatures.Count; i++)
			{
				if (subFeatures[i].Feature is GdtCylinder)
				{
					FixRotationCylinder(subFeatures[i].Feature as GdtCylinder, dir, diff);
				}
				else if (subFeatures[i].Feature is GdtCone)
				{
					FixRotationCone(subFeatures[i].Feature as GdtCone, dir, diff);
				}
			}
		}
	}
}
