/*
 * checks that GdtPart.CreateMedianModel returns a new part whose toleranced features sit at the
 * middle of each tolerance band, with each dimension rewritten as an equal plus/minus band about
 * that middle, while the source part keeps its values. Each test builds a part with PartBuilder or
 * the local Cone helper, takes the median model through Median so the base class closes it, and
 * reads the moved geometry and annotations back by name. Expected figures are band midpoints: 10
 * +0.2 -0.1 spans 9.9 to 10.2, so its middle is 10.05 with ±0.15 either side.
 */
using System;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GdtAnalysisSupport.Tests
{
	/// <summary>J6: the median (mean-condition) model through GdtPart.CreateMedianModel</summary>
	public class MedianTests : PartTestBase
	{
		/// <summary>
		/// the model is tracked so Dispose closes it along with the source part; a null model
		/// passes through untracked
		/// </summary>
		GdtPart Median(GdtPart part)
		{
			return Track(part.CreateMedianModel());
		}

		/// <summary>the values rounded to 9 places, to compare computed sums with exact figures</summary>
		static double[] Rounded(params double[] values)
		{
			// midpoints such as (9.9 + 10.2) / 2 carry floating-point error in the last bits, so
			// rounding lets Assert.Equal compare them with exact literals like 10.05
			return Array.ConvertAll(values, value => Math.Round(value, 9));
		}

		/// <summary>a cone named Cone with its apex at (0, y, 0), opening along Z</summary>
		static GdtCone Cone(GdtPart part, double y, double fullAngle)
		{
			GdtCone cone = new GdtCone();
			GeoCone geometry = new GeoCone();
			// the axis is fixed to +Z and fullAngle is in radians, so callers pass Math.PI / 3 for
			// a 60 degree cone
			geometry.XYZIJKA(0, y, 0, 0, 0, 1, fullAngle);
			cone.SetNomCone(geometry);
			cone.Name = "Cone";
			part.Features.Add(cone);
			return cone;
		}

		[Fact]
		public void J6_HoleDiameter_MovesToMiddleOfBand_AndLeavesTheOriginalAlone()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			PartBuilder.Position(part, hole, "Position1", 0.25, PartBuilder.Datum(part, top, "A"));
			GdtDiameter diameter = PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);

			GdtPart median = Median(part);

			GeoCylinder cylinder = ((GdtCylinder)median.Features["Hole"]).GetNomCylinder();
			// the radius 5.025 is half the mean diameter 10.05, while the location and axis are
			// unchanged
			Assert.Equal(new[] { 20.0, 15, 0, 0, 0, 1, 5.025 }, Rounded(cylinder.X, cylinder.Y, cylinder.Z, cylinder.I, cylinder.J, cylinder.K, cylinder.R));
			GdtDiameter moved = (GdtDiameter)median.Annotations["Diameter1"];
			// the limits stay 10.2 and 9.9 because 10.05 + 0.15 = 10.2 and 10.05 - 0.15 = 9.9, so
			// the band is the same, only written about its middle
			Assert.Equal(new[] { 10.05, 0.15, -0.15, 10.2, 9.9 }, Rounded(moved.Nominal, moved.PlusTolerance, moved.MinusTolerance, moved.GetUpperLimit(), moved.GetLowerLimit()));

			// the original keeps its geometry, its annotation and its unpinned limits
			Assert.Equal(5, hole.GetNomCylinder().R);
			Assert.Equal(new[] { 10.0, 0.2, -0.1 }, new[] { diameter.Nominal, diameter.PlusTolerance, diameter.MinusTolerance });
			// this is the raw field, not GetUpperLimit, and it stays 0 because the median pass
			// wrote nothing into the source dimension
			Assert.Equal(0, diameter.UpperLimit);
		}

		[Fact]
		public void J6_DistanceAndAngleBetween_MoveAndTurnTheFeatureToTheMiddle()
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			PartBuilder.Datum(part, top, "A");
			GdtPlane bottom = PartBuilder.Plane(part, "Bottom", 0, 0, -20, 0, 0, 1);
			// 20 +0.3 -0.1 spans 19.9 to 20.3, middle 20.1, so the bottom plane has to move 0.1
			// further from Top, its origin feature
			PartBuilder.Dimension<GdtDistanceBetween>(part, bottom, "Distance1", 20, 0.3, -0.1).OriginFeature = top;
			GdtPlane side = PartBuilder.Plane(part, "Side", 10, 0, -5, 1, 0, 0);
			// 90 +0.5 -0.1 spans 89.9 to 90.5, middle 90.2, ±0.3
			PartBuilder.Dimension<GdtAngleBetween>(part, side, "Angle1", 90, 0.5, -0.1).OriginFeature = top;

			GdtPart median = Median(part);

			// the origin feature stays where it was; only the dimensioned feature moves
			Assert.Equal(0, ((GdtPlane)median.Features["Top"]).GetNomPlane().Z);
			GeoPlane moved = ((GdtPlane)median.Features["Bottom"]).GetNomPlane();
			Assert.Equal(new[] { 0.0, 0, -20.1, 0, 0, 1 }, Rounded(moved.X, moved.Y, moved.Z, moved.I, moved.J, moved.K));
			GdtDistanceBetween distance = (GdtDistanceBetween)median.Annotations["Distance1"];
			// ComputeNominal measures the moved geometry, so 20.1 shows the plane and the
			// annotation agree
			Assert.Equal(new[] { 20.1, 0.2, -0.2, 20.1 }, Rounded(distance.Nominal, distance.PlusTolerance, distance.MinusTolerance, distance.ComputeNominal()));

			// turned by 0.2 degrees about its own point, away from the top's normal
			GeoPlane turned = ((GdtPlane)median.Features["Side"]).GetNomPlane();
			double radians = 0.2 * Math.PI / 180.0;
			// the normal (1, 0, 0) rotated 0.2 degrees toward -Z becomes (cos 0.2°, 0, -sin 0.2°),
			// and the point (10, 0, -5) is kept
			Assert.Equal(Rounded(10, 0, -5, Math.Cos(radians), 0, -Math.Sin(radians)), Rounded(turned.X, turned.Y, turned.Z, turned.I, turned.J, turned.K));
			GdtAngleBetween angle = (GdtAngleBetween)median.Annotations["Angle1"];
			Assert.Equal(new[] { 90.2, 0.3, -0.3, 90.2 }, Rounded(angle.Nominal, angle.PlusTolerance, angle.MinusTolerance, angle.ComputeNominal()));
		}

		[Fact]
		public void J6_SizeBranches_FilletRadius_SlotLengthAndWidth_ConeAngle()
		{
			GdtPart part = NewPart();
			GdtFillet fillet = new GdtFillet();
			fillet.Name = "Fillet";
			fillet.Radius = 3;
			part.Features.Add(fillet);
			// 3 +0.2 -0.1 spans 2.9 to 3.2, middle 3.05, ±0.15
			PartBuilder.Dimension<GdtRadius>(part, fillet, "Radius1", 3, 0.2, -0.1);

			GdtClosedSlot slot = new GdtClosedSlot();
			GeoClosedSlot slotGeometry = new GeoClosedSlot();
			slotGeometry.XYZIJK(0, 0, 40, 0, 0, 0, 1, 1, 0, 0, 30, 10);
			slot.SetNomClosedSlot(slotGeometry);
			slot.Name = "Slot";
			part.Features.Add(slot);
			// 30 +0.4 -0.2 spans 29.8 to 30.4, middle 30.1
			PartBuilder.Dimension<GdtLength>(part, slot, "Length1", 30, 0.4, -0.2);
			// a one-sided width is rewritten as a plus/minus band about the moved width
			GdtWidth width = PartBuilder.Dimension<GdtWidth>(part, slot, "Width1", 10, 0, -0.4);
			// 0 and -0.4 about 10 span 9.6 to 10, so the median width is 9.8 with ±0.2
			width.Type = GdtDimensionTolerance.GdtDimensionType.Unilateral;

			GdtCone cone = Cone(part, -40, Math.PI / 3);
			// 60 +1 -0.5 spans 59.5 to 61, middle 60.25, ±0.75
			PartBuilder.Dimension<GdtConeAngle>(part, cone, "ConeAngle1", 60, 1, -0.5);

			GdtPart median = Median(part);

			Assert.Equal(3.05, ((GdtFillet)median.Features["Fillet"]).Radius, 9);
			GdtRadius radius = (GdtRadius)median.Annotations["Radius1"];
			Assert.Equal(new[] { 3.05, 0.15, -0.15 }, Rounded(radius.Nominal, radius.PlusTolerance, radius.MinusTolerance));

			GeoClosedSlot sized = ((GdtClosedSlot)median.Features["Slot"]).GetNomClosedSlot();
			// length and width take their midpoints, while Y and LongitudeI keep their built
			// values, so only the size changes
			Assert.Equal(new[] { 30.1, 9.8, 40, 1 }, Rounded(sized.Length, sized.Width, sized.Y, sized.LongitudeI));
			GdtWidth movedWidth = (GdtWidth)median.Annotations["Width1"];
			// though the type is now Plus, the limits 10 and 9.6 below still match the original
			// one-sided band
			Assert.Equal(GdtDimensionTolerance.GdtDimensionType.Plus, movedWidth.Type);
			Assert.Equal(new[] { 0.2, -0.2, 10, 9.6 }, Rounded(movedWidth.PlusTolerance, movedWidth.MinusTolerance, movedWidth.GetUpperLimit(), movedWidth.GetLowerLimit()));

			// the angle annotation is in degrees, the cone's full angle in radians
			Assert.Equal(60.25 * Math.PI / 180.0, ((GdtCone)median.Features["Cone"]).GetNomCone().FullAngle, 9);
			GdtConeAngle angle = (GdtConeAngle)median.Annotations["ConeAngle1"];
			Assert.Equal(new[] { 60.25, 0.75, -0.75, 60.25 }, Rounded(angle.Nominal, angle.PlusTolerance, angle.MinusTolerance, angle.ComputeNominal()));
		}

		[Fact]
		public void J6_CounterSinkDiameter_MovesTheConeApex_AndKeepsTheAnnotationADiameter()
		{
			GdtPart part = NewPart();
			GdtCone cone = Cone(part, 0, Math.PI / 2);
			// 90 +1 -1 is already centred, so the full angle stays Math.PI / 2
			PartBuilder.Dimension<GdtConeAngle>(part, cone, "ConeAngle1", 90, 1, -1);
			PartBuilder.Dimension<GdtCounterSinkDiameter>(part, cone, "Sink1", 20, 0.3, -0.1);

			GdtPart median = Median(part);

			// a 90 degree cone: the mean radius 10.05 is reached 0.05 further from the apex
			GeoCone moved = ((GdtCone)median.Features["Cone"]).GetNomCone();
			// with a 45 degree half angle the radius in a fixed plane grows by as much as the apex
			// drops, so lowering the apex by 0.05 gives the extra 0.05 of radius
			Assert.Equal(Rounded(0, 0, -0.05, Math.PI / 2), Rounded(moved.X, moved.Y, moved.Z, moved.FullAngle));
			GdtCounterSinkDiameter sink = (GdtCounterSinkDiameter)median.Annotations["Sink1"];
			// 20 +0.3 -0.1 spans 19.9 to 20.3, middle 20.1, ±0.2
			Assert.Equal(new[] { 20.1, 0.2, -0.2 }, Rounded(sink.Nominal, sink.PlusTolerance, sink.MinusTolerance));
		}

		[Fact]
		public void J6_CoordinateTolerance_MovesANotchWithItsAnnotation()
		{
			GdtPart part = NewPart();
			PartBuilder.Datum(part, PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1), "A");
			PartBuilder.Datum(part, PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0), "B");
			PartBuilder.Datum(part, PartBuilder.Plane(part, "Front", 0, 0, 0, 0, 1, 0), "C");
			GdtNotch notch = new GdtNotch();
			GeoNotch notchGeometry = new GeoNotch();
			notchGeometry.XYZIJK(0, 0, 40, 0, 0, 0, 1, 1, 0, 0, 30, 10);
			notch.SetNomNotch(notchGeometry);
			notch.Name = "Notch";
			part.Features.Add(notch);
			// 40 +0.3 -0.1 spans 39.9 to 40.3, middle 40.1; gdt_sY is the axis the notch is moved
			// along, as the assert on Y checks
			PartBuilder.Dimension<GdtCorTol>(part, notch, "Coordinate1", 40, 0.3, -0.1).Direction = GdtCorTol.GdtCorTolDirection.gdt_sY;

			GdtPart median = Median(part);

			GeoNotch moved = ((GdtNotch)median.Features["Notch"]).GetNomNotch();
			// only Y moves, by 0.1 to the middle of the band
			Assert.Equal(new[] { 0.0, 40.1, 0 }, Rounded(moved.X, moved.Y, moved.Z));
			GdtCorTol coordinate = (GdtCorTol)median.Annotations["Coordinate1"];
			Assert.Equal(new[] { 40.1, 0.2, -0.2, 40.1 }, Rounded(coordinate.Nominal, coordinate.PlusTolerance, coordinate.MinusTolerance, coordinate.ComputeNominal()));
		}

		[Fact]
		public void J6_EmptyPartGivesAnEmptyModel_NoPartGivesNull()
		{
			GdtPart median = Median(NewPart());

			Assert.NotNull(median);
			Assert.Empty(median.Features);
			Assert.Empty(median.Annotations);
			// a GdtMedianPart made with no source part returns null, which Median would pass
			// through without tracking
			Assert.Null(new GdtMedianPart().CreateMedianModel());
		}
	}
}
