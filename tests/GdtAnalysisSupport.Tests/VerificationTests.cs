/*
 * Tests of single-part tolerance verification. Each test builds a small part through NewPart and
 * PartBuilder, adds tolerances, dimensions and datums to the part's collections, and only then
 * constructs GdtSinglePartToleranceVerification and calls Verify. Results are checked in two ways:
 * the reported messages are compared with the same resource strings the verifier formats, and the
 * per-feature control flags and control lists are read from SortedFeatures. One test calls
 * DetermineBetweenOrigins before Verify and changes AllowBetweenSwap between two Verify calls, to
 * show that a second run honours the new setting.
 */
using System.Collections.Generic;
using System.Resources;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GdtAnalysisSupport.Tests
{
	/// <summary>J7: single-part tolerance verification, one test per rule family</summary>
	public class VerificationTests : PartTestBase
	{
		/// <summary>
		/// Looked up in the verifier's own assembly, so the expected messages come from the same
		/// format strings the verifier uses; an expected text matches only if its arguments are
		/// given in the verifier's order.
		/// </summary>
		static readonly ResourceManager Resources = new ResourceManager("GdtAnalysisSupport.GdtAnalysisSupport", typeof(GdtSinglePartToleranceVerification).Assembly);

		/// <summary>the message of the resource file with its arguments filled in</summary>
		static string Text(string name, params object[] args)
		{
			// If the name is missing, GetString returns null and string.Format throws, so a
			// misspelt key fails the test instead of silently comparing against a wrong text.
			return string.Format(Resources.GetString(name), args);
		}

		/// <summary>
		/// The new() constraint lets one helper create any geometric tolerance type. The tolerance
		/// is returned after it is added, so callers can chain SetPrimaryDatums onto it; the part
		/// keeps the same object, so later changes are still seen.
		/// </summary>
		static T Tolerance<T>(GdtPart part, GdtFeature feature, string name, double tolerance) where T : GdtGeometricTolerance, new()
		{
			T tol = new T();
			tol.Feature = feature;
			tol.Name = name;
			tol.Tolerance = tolerance;
			// Only annotations in part.Annotations are seen by a verification built on the part.
			part.Annotations.Add(tol);
			return tol;
		}

		/// <summary>
		/// The first feature is the one measured and origin is the one it is measured from; the
		/// swap test depends on this order.
		/// </summary>
		static GdtDistanceBetween Distance(GdtPart part, GdtFeature feature, GdtFeature origin, string name)
		{
			// PartBuilder.Dimension adds the distance to the part, and the origin is set on it
			// afterwards.
			GdtDistanceBetween distance = PartBuilder.Dimension<GdtDistanceBetween>(part, feature, name, 10, 0.1, -0.1);
			distance.OriginFeature = origin;
			return distance;
		}

		/// <summary>the messages of a successful Verify of the part</summary>
		static List<string> Verified(GdtPart part)
		{
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			// Verify returns true even when it reports findings, so this asserts only that the run
			// completed; the findings come back as messages.
			Assert.True(verification.Verify());
			return Messages(verification);
		}

		static List<string> Messages(GdtSinglePartToleranceVerification verification)
		{
			List<string> messages = new List<string>();
			// Copied into a list so that Assert.Equal compares it in order against an array, which
			// also fixes the exact number of messages.
			foreach (string message in verification.Messages) messages.Add(message);
			return messages;
		}

		[Fact]
		public void J7_SimplyLocatedPart_VerifiesCleanWithTheDatumFirstAndTheHoleControlled()
		{
			// Three mutually perpendicular planes become datums A, B and C; the two
			// perpendicularities orient B and C to A.
			GdtPart part = NewPart();
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane front = PartBuilder.Plane(part, "Front", 0, 0, 0, 0, 1, 0);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			GdtDatum b = PartBuilder.Datum(part, side, "B");
			GdtDatum c = PartBuilder.Datum(part, front, "C");
			Tolerance<GdtPerpendicularity>(part, side, "Perpendicularity1", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			Tolerance<GdtPerpendicularity>(part, front, "Perpendicularity2", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);
			// Position to A|B|C is the control expected to fix all three translations and
			// rotations of the hole.
			GdtPosition position = PartBuilder.Position(part, hole, "Position1", 0.25, a, b, c);

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());

			Assert.Empty(verification.Messages);
			GdtVerifiedFeatureCollection sorted = verification.SortedFeatures;
			// Four features: the hole and the three planes; datums are not counted.
			Assert.Equal(4, sorted.Count);
			// The datum feature must be verified before the hole that is positioned from it.
			Assert.True(sorted.IndexOf(top) < sorted.IndexOf(hole));
			GdtVerifiedFeature verified = sorted[hole];
			Assert.True(verified.XControlled && verified.YControlled && verified.ZControlled);
			Assert.True(verified.RxControlled && verified.RyControlled && verified.RzControlled);
			Assert.True(verified.SizeControlled);
			Assert.False(verified.OverConstrained);
			// One position control appears both among the translation controls and among the
			// rotation controls.
			Assert.True(verified.XControls.Contains(position) && verified.RxControls.Contains(position));
		}

		[Fact]
		public void PositionToOnePlane_LeavesTheHoleFreeInXAndY()
		{
			GdtPart part = NewPart();
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);
			// With only datum A, whose normal is Z like the hole axis, the position can fix Z and
			// the tilts Rx and Ry, but not X or Y.
			GdtPosition position = PartBuilder.Position(part, hole, "Position1", 0.25, PartBuilder.Datum(part, top, "A"));
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());

			GdtVerifiedFeature verified = verification.SortedFeatures[hole];
			Assert.False(verified.XControlled || verified.YControlled);
			Assert.True(verified.ZControls.Contains(position) && verified.RxControls.Contains(position) && verified.RyControls.Contains(position));
		}

		[Fact]
		public void DuplicateForm_TwoFlatnessesOnOnePlane_NamesBoth()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			Tolerance<GdtFlatness>(part, top, "Flatness1", 0.05);
			Tolerance<GdtFlatness>(part, top, "Flatness2", 0.05);

			// The message names the later tolerance first and the earlier one second, and it is
			// the only message.
			Assert.Equal(new[] { Text("DUPLICATE_CONTROL_FORM", "Flatness2", "Flatness1") }, Verified(part));
		}

		[Fact]
		public void DuplicateDatumIdentifier_TwoDatumsA_AreReported()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			// A second datum labelled A on a different plane; the perpendicularity refers to the
			// first one, so the duplicate label is the only finding.
			PartBuilder.Datum(part, side, "A");
			Tolerance<GdtPerpendicularity>(part, side, "Perpendicularity1", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));

			Assert.Equal(new[] { Text("DUPLICATE_DATUM_IDENTIFIER", "A") }, Verified(part));
		}

		[Fact]
		public void MultipleDatums_FeatureWithTwoDatums_IsReported()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			// Two datums on the same plane give one MULTIPLE_DATUMS message naming the feature.
			PartBuilder.Datum(part, top, "A");
			PartBuilder.Datum(part, top, "B");

			Assert.Equal(new[] { Text("MULTIPLE_DATUMS", "Top") }, Verified(part));
		}

		[Fact]
		public void Refinement_FormToleranceNotSmallerThanTheOneItRefines_IsReported()
		{
			GdtPart part = NewPart();
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtCylinder hole2 = PartBuilder.Hole(part, "Hole2", 40, 15, 0, 0, 0, 1, 5);
			// On Hole, circularity 0.1 is not smaller than cylindricity 0.05, so it is reported.
			// On Hole2, 0.02 is smaller than 0.05, so nothing is reported.
			Tolerance<GdtCylindricity>(part, hole, "Cylindricity1", 0.05);
			Tolerance<GdtCircularity>(part, hole, "Circularity1", 0.1);
			Tolerance<GdtCylindricity>(part, hole2, "Cylindricity2", 0.05);
			Tolerance<GdtCircularity>(part, hole2, "Circularity2", 0.02);

			List<string> messages = Verified(part);
			Assert.Contains(Text("REFINEMENT_TOLERANCE", "Circularity1", "Cylindricity1"), messages);
			// Checks that Hole2's circularity produces no message of any kind.
			Assert.DoesNotContain(messages, message => message.Contains("Circularity2"));
		}

		[Fact]
		public void DuplicateLocation_TwoDistancesFromTheSameOrigin_AreReported()
		{
			GdtPart part = NewPart();
			GdtPlane bottom = PartBuilder.Plane(part, "Bottom", 0, 0, 0, 0, 0, 1);
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 10, 0, 0, 1);
			PartBuilder.Datum(part, bottom, "A");
			// Two identical distances from the same origin locate Top twice.
			Distance(part, top, bottom, "Distance1");
			Distance(part, top, bottom, "Distance2");

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());

			Assert.Equal(new[] { Text("DUPLICATE_CONTROL_LOCATION", "Distance2", "Distance1") }, Messages(verification));
			// The duplicate is also marked as over-constraint on the located feature.
			Assert.True(verification.SortedFeatures[top].OverConstrained);
		}

		[Fact]
		public void BetweenSwap_DistanceFromTheDatumSide_IsSwappedForTheChecksAndBack()
		{
			GdtPart part = NewPart();
			GdtPlane bottom = PartBuilder.Plane(part, "Bottom", 0, 0, 0, 0, 0, 1);
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 10, 0, 0, 1);
			PartBuilder.Datum(part, bottom, "A");
			// Here the measured feature is the datum plane and the origin is the non-datum Top,
			// with near-side usage on the feature side.
			GdtDistanceBetween distance = Distance(part, bottom, top, "Distance1");
			distance.FeatureFosUsage = GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.NearSide;
			// A clone taken before verification, so the part can be compared after the swap has
			// been undone.
			GdtPart before = Track(part.Clone() as GdtPart);

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			// Returns the distances whose feature and origin will be exchanged during
			// verification; here only this one.
			GdtAnnotationCollection swaps = verification.DetermineBetweenOrigins();
			Assert.True(swaps.Count == 1 && swaps.Contains(distance));
			Assert.True(verification.Verify());

			// checked as the datum plane locating the top plane
			Assert.Equal(new GdtFeature[] { bottom, top }, new[] { verification.SortedFeatures[0].Feature, verification.SortedFeatures[1].Feature });
			Assert.True(verification.SortedFeatures[top].ZControls.Contains(distance));
			// and the part is left as it was entered
			Assert.Same(bottom, distance.Feature);
			Assert.Same(top, distance.OriginFeature);
			Assert.Equal(GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.NearSide, distance.FeatureFosUsage);
			Assert.Equal(GdtDistanceBetween.GdtDistanceFeatureOfSizeUsage.Center, distance.OriginFeatureFosUsage);
			bool same = false;
			// CompareTo reports equality through the ref flag rather than a return value.
			part.CompareTo(before, ref same);
			Assert.True(same);

			// With swapping off, the distance is counted against Bottom as entered.
			verification.AllowBetweenSwap = false;
			Assert.True(verification.Verify());
			Assert.True(verification.SortedFeatures[bottom].ZControls.Contains(distance));
		}

		[Fact]
		public void FailedCheck_HandsItsMessagesOn()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			// A zero flatness tolerance makes the annotation's own Check fail.
			GdtFlatness flatness = Tolerance<GdtFlatness>(part, top, "Flatness1", 0);

			List<string> messages = Verified(part);
			// Verify still returns true. Its only message is the failing annotation's first error
			// string, passed on unchanged.
			Assert.False(flatness.Check());
			Assert.Equal(new[] { flatness.ErrorMessages[0].ErrorString }, messages);
		}

		[Fact]
		public void Verify_WithoutAPart_ReturnsFalse()
		{
			// With no part supplied, Verify has nothing to verify and returns false.
			Assert.False(new GdtSinglePartToleranceVerification().Verify());
		}

		[Fact]
		public void UpdateConstraintsWithImplieds_PatternTakesTheControlOfItsMembers()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtCylinder hole2 = PartBuilder.Hole(part, "Hole2", 40, 15, 0, 0, 0, 1, 5);
			GdtPattern pattern = new GdtPattern();
			pattern.Name = "Pattern";
			pattern.SetSubFeatures(new GdtFeature[] { hole, hole2 });
			part.Features.Add(pattern);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			// Diameter and position are attached to the pattern, not to its member holes.
			PartBuilder.Dimension<GdtDiameter>(part, pattern, "Diameter1", 10, 0.2, -0.1);
			PartBuilder.Position(part, pattern, "Position1", 0.25, a);
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());
			GdtVerifiedFeatureCollection sorted = verification.SortedFeatures;
			// Size is controlled through the diameter, but nothing controls form yet.
			Assert.False(sorted[pattern].FormControlled);
			Assert.True(sorted[pattern].SizeControlled);

			// form implied on both members, size lost on one
			sorted[hole].FormControlled = true;
			sorted[hole2].FormControlled = true;
			sorted[hole2].SizeControlled = false;
			// The pattern gains form because both members have it, and loses size because Hole2
			// lacks it. The controls from the position are kept.
			verification.UpdateConstraintsWithImplieds();

			Assert.True(sorted[pattern].FormControlled);
			Assert.False(sorted[pattern].SizeControlled);
			Assert.True(sorted[pattern].ZControlled && sorted[pattern].RxControlled);
		}

		[Fact]
		public void DistanceBetweenDirectionVector_TwoDimensionalWithoutOrigin_GivesTheExplicitDirection()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtDistanceBetween distance = PartBuilder.Dimension<GdtDistanceBetween>(part, top, "Distance1", 10, 0.1, -0.1);
			// A two-dimensional distance with no origin feature, so the direction can come only
			// from the explicit vector.
			distance.Dimension = GdtDistanceBetween.GdtDistanceDimension.k2dim;
			distance.SetDirectionVector(new GeoUnitVector(1, 0, 0));

			// Static, and the vector set above is returned unchanged as (1, 0, 0).
			GeoUnitVector direction = GdtSinglePartToleranceVerification.DistanceBetweenDirectionVector(distance);
			Assert.Equal(new[] { 1.0, 0, 0 }, new[] { direction.I, direction.J, direction.K });
		}

		[Fact]
		public void CompoundSlot_EndPlaneNormalAlongTheUnlocatedLength_StaysUnlocated()
		{
			GdtPart part = NewPart();
			GdtDatum a = PartBuilder.Datum(part, PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1), "A");
			PartBuilder.Datum(part, PartBuilder.Plane(part, "Left", -50, 0, 0, -1, 0, 0), "B");
			PartBuilder.Datum(part, PartBuilder.Plane(part, "Front", 0, -50, 0, 0, -1, 0), "C");
			GdtCompoundClosedSlot3D slot = new GdtCompoundClosedSlot3D();
			GeoClosedSlot geometry = new GeoClosedSlot();
			geometry.XYZIJK(0, 0, 0, 0, 0, 0, 1, 1, 0, 0, 40, 10);
			// No dimension locates the slot along its length.
			slot.SetNomClosedSlot(geometry);
			slot.Name = "Slot";
			slot.SetPlaneFeatures(PartBuilder.Plane(part, "Side1", 0, -5, 0, 0, -1, 0), PartBuilder.Plane(part, "Side2", 0, 5, 0, 0, 1, 0));
			GdtPlane end = PartBuilder.Plane(part, "End1", -20, 0, 0, -1, 0, 0);
			slot.SetEndFeatures(end, PartBuilder.Plane(part, "End2", 20, 0, 0, 1, 0, 0));
			part.Features.Add(slot);
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());

			Assert.False(verification.SortedFeatures[slot].XControlled);
			// The end plane's normal lies along that free length, so the end plane stays unlocated
			// rather than inheriting location from the slot.
			Assert.False(verification.SortedFeatures[end].ZControlled);
		}

		/// <summary>
		/// Like Tolerance but without a tolerance value. The tangency touches feature to origin and
		/// is added to the part.
		/// </summary>
		static GdtTangency Tangency(GdtPart part, GdtFeature feature, GdtFeature origin, string name)
		{
			GdtTangency tangency = new GdtTangency();
			tangency.Feature = feature;
			tangency.OriginFeature = origin;
			tangency.Name = name;
			part.Annotations.Add(tangency);
			return tangency;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Tangency_CylinderBetweenALocatedPlaneAndASuppressedOne_VerifiesWithoutFixingItsSize(bool locatedPlaneFirst)
		{
			GdtPart part = NewPart();
			GdtPlane bottom = PartBuilder.Plane(part, "Bottom", 0, 0, 0, 0, 0, 1);
			// Top is located by Distance1 from datum A. Cover is the plane that is suppressed
			// later.
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 10, 0, 0, 1);
			GdtPlane cover = PartBuilder.Plane(part, "Cover", 0, 0, 20, 0, 0, 1);
			GdtCylinder pin = PartBuilder.Hole(part, "Pin", 0, 15, 15, 1, 0, 0, 5);
			PartBuilder.Datum(part, bottom, "A");
			Distance(part, top, bottom, "Distance1");
			// Both orders of the two tangencies are run, so the result must not depend on which
			// one is met first.
			Tangency(part, pin, locatedPlaneFirst ? top : cover, "Tangency1");
			Tangency(part, pin, locatedPlaneFirst ? cover : top, "Tangency2");
			// Suppression is set after the tangencies already refer to Cover.
			cover.IsSuppressed = true;

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());
			// With one touching plane suppressed, the pin is held on one side only, so its size
			// stays uncontrolled.
			Assert.False(verification.SortedFeatures[pin].SizeControlled);
		}

		[Fact]
		public void Tangency_PlaneOnAHoleLocatedInXByTwoControls_FixesOneTiltOfThePlane()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtPlane flat = PartBuilder.Plane(part, "Flat", 25, 0, 0, 1, 0, 0);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			PartBuilder.Datum(part, side, "B");
			Tolerance<GdtPerpendicularity>(part, side, "Perpendicularity1", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);
			// The symmetry zone along X, together with Distance1 from Side, gives the hole two X
			// controls and no Y control.
			GdtSymmetry symmetry = Tolerance<GdtSymmetry>(part, hole, "Symmetry1", 0.1);
			symmetry.SetPrimaryDatums(PartBuilder.Datums(a));
			symmetry.SetZoneDirection(new GeoUnitVector(1, 0, 0));
			Distance(part, hole, side, "Distance1");
			GdtTangency tangency = Tangency(part, flat, hole, "Tangency1");
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());
			GdtVerifiedFeature verifiedHole = verification.SortedFeatures[hole];
			Assert.True(verifiedHole.XControls.Count == 2 && !verifiedHole.YControlled);

			GdtVerifiedFeature verified = verification.SortedFeatures[flat];
			// The tangency locates Flat along its normal, where the hole is located, and fixes its
			// Ry tilt. Rx stays free because the hole gives no location in Y.
			Assert.True(verified.ZControls.Contains(tangency) && verified.RyControls.Contains(tangency));
			Assert.False(verified.RxControlled);
		}

		[Theory]
		[InlineData("IntersectLine")]
		[InlineData("CompoundWidth")]
		[InlineData("CompoundWedge")]
		public void IntersectLine_PlaneWithASuppressedFeatureAppliedToIt_Verifies(string suppressed)
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtPlane other = PartBuilder.Plane(part, "Other", 0, 0, -10, 0, 1, 0);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			Tolerance<GdtPerpendicularity>(part, side, "Perpendicularity1", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			GdtIntersectLine edge = new GdtIntersectLine();
			edge.Name = "Edge";
			edge.SetIntersectFeatures(top, side);
			part.Features.Add(edge);
			GdtFeature feature;
			// Each branch builds a different suppressed feature that shares Top with Edge, the
			// plane the edge line also uses.
			if (suppressed == "IntersectLine")
			{
				GdtIntersectLine line = new GdtIntersectLine();
				line.SetIntersectFeatures(top, other);
				feature = line;
			}
			else if (suppressed == "CompoundWidth")
			{
				GdtCompoundWidth width = new GdtCompoundWidth();
				width.SetPlaneFeatures(top, other);
				feature = width;
			}
			else
			{
				GdtCompoundWedge wedge = new GdtCompoundWedge();
				wedge.SetPlaneFeatures(top, other);
				feature = wedge;
			}
			feature.Name = suppressed;
			feature.IsSuppressed = true;
			part.Features.Add(feature);

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());
			// Edge is still located in X and Y by Top and Side; the suppressed feature that also
			// uses Top does not stop the verification.
			Assert.True(verification.SortedFeatures[edge].XControlled && verification.SortedFeatures[edge].YControlled);
		}

		[Fact]
		public void IntersectPoint_LocatedPointOnAnUntiltedHole_DoesNotLocateTheHoleThroughItself()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtPlane front = PartBuilder.Plane(part, "Front", 0, 0, 0, 0, 1, 0);
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			PartBuilder.Datum(part, side, "B");
			PartBuilder.Datum(part, front, "C");
			Tolerance<GdtPerpendicularity>(part, side, "Perpendicularity1", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			Tolerance<GdtPerpendicularity>(part, front, "Perpendicularity2", 0.05).SetPrimaryDatums(PartBuilder.Datums(a));
			PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);
			GdtIntersectPoint point = new GdtIntersectPoint();
			point.Name = "Point";
			// The point lies where the hole meets Top; the two distances then locate it from Side
			// and Front.
			point.SetIntersectFeatures(top, hole);
			part.Features.Add(point);
			Distance(part, point, side, "Distance1");
			Distance(part, point, front, "Distance2");

			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			Assert.True(verification.Verify());
			GdtVerifiedFeature verifiedPoint = verification.SortedFeatures[point];
			// Top supplies Z and the two distances supply X and Y.
			Assert.True(verifiedPoint.XControlled && verifiedPoint.YControlled && verifiedPoint.ZControlled);
			// The hole itself gets no X location back through the point that is built on it.
			Assert.False(verification.SortedFeatures[hole].XControlled);
		}
	}
}
