/*
 * builds matching bracket parts and checks two comparers against them: GdtAnnotationComparer for
 * positions, distances and angles, and GdtDatumTargetComparer for datum targets. Each test changes
 * one part, runs Compare, and checks both the bool result and the ordered list of differences,
 * which Entries flattens into tuples. The CompareNames and CompareUserAttributeIDs switches add
 * name and user attribute checks, which are off on a new comparer. OverrideRotationZ changes a
 * datum tier by feeding its own stored values back through LoadObject.
 */
using System.Linq;
using MidaVex.GdtAnalysis;
using Xunit;

namespace MidaVex.GdtAnalysisSupport.Tests
{
	/// <summary>J8, J9: the annotation and datum target comparers</summary>
	public class ComparerTests : PartTestBase
	{
		/// <summary>
		/// datum planes A (top) and B (side), a hole located holeX from B with a position 0.25 to A, the 90 degree angle of
		/// the side to the top, and a datum target A1 of diameter 5 on the top; built once per part, so that two parts hold
		/// equal annotations on equal features
		/// </summary>
		GdtPart Bracket(double holeX = 20)
		{
			GdtPart part = NewPart();
			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			// holeX is the only input that varies between parts; Bracket(21) builds a part whose
			// Distance1 the comparer reports with a nominal of 21, even though 20 is passed to
			// Dimension below.
			GdtCylinder hole = PartBuilder.Hole(part, "Hole", holeX, 15, 0, 0, 0, 1, 5);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			PartBuilder.Datum(part, side, "B");
			// the distance runs from the side as origin to the hole;
			// J8_MovedFeatureAndReversedDistance builds the reverse of this pair to get a swap.
			PartBuilder.Dimension<GdtDistanceBetween>(part, hole, "Distance1", 20, 0.1, -0.1).OriginFeature = side;
			// the angle's origin feature is the top, which is why a user attribute on Top shows up
			// as DimensionsOriginFeatureUserAttribute in J8_NamesAndUserAttributes.
			PartBuilder.Dimension<GdtAngleBetween>(part, side, "Angle1", 90, 0.5, -0.5).OriginFeature = top;
			PartBuilder.Position(part, hole, "Position1", 0.25, a);
			// the target is built here and added to Annotations so that the tests can look it up
			// by the name "TargetA1".
			GdtDatumTarget target = new GdtDatumTarget();
			target.Feature = top;
			target.Name = "TargetA1";
			target.TargetIdentifier = "A1";
			target.AreaType = GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeCircular;
			target.CircularAreaDiameter = 5;
			part.Annotations.Add(target);
			return part;
		}

		/// <summary>
		/// flattening each difference into (type, value1, value2) lets a single Assert.Equal check
		/// both the order and the content of the entries; several attributes carry empty value
		/// strings, as the tests expect.
		/// </summary>
		static (GdtAnnotationAttributes, string, string)[] Entries(GdtAnnotationAttributesCollection differences)
		{
			return differences.Cast<GdtAnnotationAttribute>().Select(d => (d.DifferenceType, d.Annotation1Value, d.Annotation2Value)).ToArray();
		}

		/// <summary>gives the tier a rotation override about Z (and no unit override), loaded the way a stored model loads it</summary>
		static void OverrideRotationZ(GdtAppliedDatumCollection tier)
		{
			// only the two named integer pairs are set to 1, so the unit override stays as it was;
			// LoadObject is then given the tier's own version and remaining lists, so nothing else
			// is meant to change.
			GdtPersistancePairCollection integers = tier.GetIntegers();
			foreach (GdtPersistancePair pair in integers)
			{
				if (pair.Name == "hasRotOverride" || pair.Name == "rotZ") pair.NamedObject = 1;
			}
			tier.LoadObject(tier.GetVersion(), integers, tier.GetDoubles(), tier.GetStrings(), tier.GetFeatures(), tier.GetAnnotations(), tier.GetRelatedObjects());
		}

		[Fact]
		public void J8_EqualAnnotationsOfTwoParts_CompareEqual()
		{
			GdtPart first = Bracket(), second = Bracket();
			foreach (string name in new[] { "Position1", "Distance1", "Angle1" })
			{
				// a new comparer for each name means each Compare starts from a new Differences
				// list.
				GdtAnnotationComparer comparer = new GdtAnnotationComparer();
				comparer.CompareNames = true;
				comparer.CompareUserAttributeIDs = true;
				// name is passed as the assertion message so that a failure shows which annotation
				// differed.
				Assert.True(comparer.Compare(first.Annotations[name], second.Annotations[name]), name);
				Assert.Empty(comparer.Differences);
			}
		}

		[Fact]
		public void J8_NamesAndUserAttributes_ComparedOnlyWhenSwitchedOn()
		{
			GdtPart firstPart = Bracket(), secondPart = Bracket();
			// the second part gets a renamed position and user attributes on Hole and Top, while
			// Side stays unchanged.
			secondPart.Annotations["Position1"].Name = "Position2";
			secondPart.Features["Hole"].UserAttribute = 7;
			secondPart.Features["Top"].UserAttribute = 8;
			GdtAnnotation[] first = { firstPart.Annotations["Position1"], firstPart.Annotations["Angle1"] };
			GdtAnnotation[] second = { secondPart.Annotations["Position2"], secondPart.Annotations["Angle1"] };

			// with both switches off by default, the renamed position and the user attributes are
			// ignored, so both pairs compare equal.
			for (int ii = 0; ii < 2; ii++)
			{
				GdtAnnotationComparer comparer = new GdtAnnotationComparer();
				Assert.True(comparer.Compare(first[ii], second[ii]));
				Assert.Empty(comparer.Differences);
			}

			GdtAnnotationComparer position = new GdtAnnotationComparer();
			position.CompareNames = true;
			position.CompareUserAttributeIDs = true;
			Assert.False(position.Compare(first[0], second[0]));
			// the name entry comes before the user attribute entry, and the user attribute entry
			// holds the feature names, not the attribute values 0 and 7.
			Assert.Equal(new[] { (GdtAnnotationAttributes.Name, "Position1", "Position2"), (GdtAnnotationAttributes.ToleranceFeatureUserAttribute, "Hole", "Hole") }, Entries(position.Differences));
			// an angle's origin feature (the top) has another user attribute; its feature (the side) has not
			GdtAnnotationComparer angle = new GdtAnnotationComparer();
			angle.CompareUserAttributeIDs = true;
			Assert.False(angle.Compare(first[1], second[1]));
			Assert.Equal(new[] { (GdtAnnotationAttributes.DimensionsOriginFeatureUserAttribute, "", "") }, Entries(angle.Differences));
			// IsAngle marks this entry as coming from the angle dimension.
			Assert.True(angle.Differences[0].IsAngle);
		}

		[Fact]
		public void J8_PositionToleranceAndModifier_GiveTheirAttributes()
		{
			GdtPosition first = (GdtPosition)Bracket().Annotations["Position1"], second = (GdtPosition)Bracket().Annotations["Position1"];
			// the three changes give three entries in a fixed order; the expected tolerance
			// strings use ToString so they follow the current culture, as the comparer's values
			// do.
			second.Tolerance = 0.3;
			second.Modifier = GdtMCM.Maximum;
			second.ZoneType = GdtPosition.GdtPositionZoneType.Planar;
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[]
			{
				(GdtAnnotationAttributes.Tolerance, 0.25.ToString(), 0.3.ToString()),
				(GdtAnnotationAttributes.ToleranceZoneType, "", ""),
				(GdtAnnotationAttributes.MaterialConditionModifier, "", ""),
			}, Entries(comparer.Differences));

			// within the comparer's 0.001 a tolerance counts as the same
			second.Tolerance = 0.2508;
			// restoring the modifier and zone type leaves only the tolerance, and 0.2508 - 0.25 =
			// 0.0008 is under the 0.001 limit, so the comparison passes.
			second.Modifier = GdtMCM.Regardless;
			second.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
			comparer = new GdtAnnotationComparer();
			Assert.True(comparer.Compare(first, second));
		}

		[Fact]
		public void J8_DatumReferences_GiveTheTiersThatDiffer()
		{
			GdtPart firstPart = Bracket(), secondPart = Bracket();
			GdtPosition first = (GdtPosition)firstPart.Annotations["Position1"], second = (GdtPosition)secondPart.Annotations["Position1"];
			// the new tiers are built from the second part's own datums, looked up by the names
			// PartBuilder.Datum gives them.
			GdtDatum a = (GdtDatum)secondPart.Annotations["DatumA"], b = (GdtDatum)secondPart.Annotations["DatumB"];
			GdtAppliedDatumCollection primary = new GdtAppliedDatumCollection();
			// the primary tier now holds A with a Maximum modifier and the secondary tier holds B,
			// so each tier yields one entry with empty value strings.
			primary.Add(new GdtAppliedDatum(a, GdtMCM.Maximum, GdtAppliedDatum.GdtDatumUsage.Standard));
			second.SetPrimaryDatums(primary);
			second.SetSecondaryDatums(PartBuilder.Datums(b));
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.PrimaryDatums, "", ""), (GdtAnnotationAttributes.SecondaryDatums, "", "") }, Entries(comparer.Differences));
		}

		[Fact]
		public void J8_DatumTierRotationOverride_DiffersWithoutUnitOverrides()
		{
			GdtPosition first = (GdtPosition)Bracket().Annotations["Position1"], second = (GdtPosition)Bracket().Annotations["Position1"];
			// only the rotation override is set, and this alone is enough for the primary tier to
			// differ.
			OverrideRotationZ(second.GetPrimaryDatums());
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.PrimaryDatums, "", "") }, Entries(comparer.Differences));
		}

		[Fact]
		public void J8_DimensionTypeAndLimits_GiveTheirAttributes()
		{
			GdtDistanceBetween first = (GdtDistanceBetween)Bracket().Annotations["Distance1"], second = (GdtDistanceBetween)Bracket().Annotations["Distance1"];
			// changing only the type gives one DimensionType entry; the first value is whatever
			// type Bracket left on the dimension.
			second.Type = GdtDimensionTolerance.GdtDimensionType.Limits;
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.DimensionType, first.Type.ToString(), "Limits") }, Entries(comparer.Differences));

			// once both dimensions use Limits, the limits are reported under PlusTolerance and
			// MinusTolerance: 20.1 against 20.2 and 19.9 against 19.8.
			first.Type = GdtDimensionTolerance.GdtDimensionType.Limits;
			first.UpperLimit = 20.1;
			first.LowerLimit = 19.9;
			second.UpperLimit = 20.2;
			second.LowerLimit = 19.8;
			comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[]
			{
				(GdtAnnotationAttributes.PlusTolerance, 20.1.ToString(), 20.2.ToString()),
				(GdtAnnotationAttributes.MinusTolerance, 19.9.ToString(), 19.8.ToString()),
			}, Entries(comparer.Differences));
		}

		[Fact]
		public void J8_MovedFeatureAndReversedDistance_GiveNominalAndSwap()
		{
			// the only difference between the two parts is the hole moved to 21, so just the
			// nominal differs, at 20 against 21.
			GdtPart firstPart = Bracket(), secondPart = Bracket(21);
			GdtDistanceBetween first = (GdtDistanceBetween)firstPart.Annotations["Distance1"], second = (GdtDistanceBetween)secondPart.Annotations["Distance1"];
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.NominalDimension, 20.0.ToString(), 21.0.ToString()) }, Entries(comparer.Differences));

			// the same distance drawn from the hole to the side
			GdtDistanceBetween reversed = PartBuilder.Dimension<GdtDistanceBetween>(firstPart, firstPart.Features["Side"], "Distance2", 20, 0.1, -0.1);
			reversed.OriginFeature = firstPart.Features["Hole"];
			comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(first, reversed));
			Assert.Equal(new[] { (GdtAnnotationAttributes.ToleranceOriginFeatureSwap, "", "") }, Entries(comparer.Differences));
		}

		[Fact]
		public void J8_AngleToAnotherFeature_GivesASwap_WithUserAttributesOff()
		{
			GdtPart firstPart = Bracket(), secondPart = Bracket();
			// renaming Side in the second part is expected to give a swap entry for the angle,
			// even with the user attribute check off.
			secondPart.Features["Side"].Name = "Wall";
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			Assert.False(comparer.Compare(firstPart.Annotations["Angle1"], secondPart.Annotations["Angle1"]));
			Assert.Equal(new[] { (GdtAnnotationAttributes.ToleranceOriginFeatureSwap, "", "") }, Entries(comparer.Differences));
		}

		[Fact]
		public void J8_J9_AComparerUsedAgain_HoldsOnlyTheLastComparison()
		{
			GdtPart firstPart = Bracket(), secondPart = Bracket(21);
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			// the comparer is reused: a failing distance comparison followed by a passing position
			// comparison must leave Differences empty.
			Assert.False(comparer.Compare(firstPart.Annotations["Distance1"], secondPart.Annotations["Distance1"]));
			Assert.True(comparer.Compare(firstPart.Annotations["Position1"], secondPart.Annotations["Position1"]));
			Assert.Empty(comparer.Differences);

			GdtDatumTarget first = (GdtDatumTarget)firstPart.Annotations["TargetA1"], second = (GdtDatumTarget)secondPart.Annotations["TargetA1"];
			// IsMovable alone makes the targets differ; after it is reset, the same comparer
			// compares equal and holds no entries.
			second.IsMovable = true;
			GdtDatumTargetComparer targets = new GdtDatumTargetComparer();
			Assert.False(targets.Compare(first, second));
			second.IsMovable = false;
			Assert.True(targets.Compare(first, second));
			Assert.Empty(targets.Differences);
		}

		[Fact]
		public void J9_DatumTargets_GiveIdentifierAreaTypeAndAreaSize()
		{
			GdtDatumTarget first = (GdtDatumTarget)Bracket().Annotations["TargetA1"], second = (GdtDatumTarget)Bracket().Annotations["TargetA1"];
			// unchanged targets from two brackets compare equal.
			Assert.True(new GdtDatumTargetComparer().Compare(first, second));

			second.TargetIdentifier = "A2";
			// when the area types differ, the rectangular size gives no entry of its own; only the
			// identifier and the area style are listed.
			second.AreaType = GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeRectangular;
			second.RectangularAreaLength = 5;
			second.RectangularAreaWidth = 5;
			GdtDatumTargetComparer comparer = new GdtDatumTargetComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.DatumTargetIdentifier, "A1", "A2"), (GdtAnnotationAttributes.DatumTargetAreaStyle, "", "") }, Entries(comparer.Differences));

			// with the same area type the size of that type is compared
			second.TargetIdentifier = "A1";
			second.AreaType = GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeCircular;
			// the same circular type with diameters 5 and 6 gives a single DatumTargetAreaSize
			// entry.
			second.CircularAreaDiameter = 6;
			comparer = new GdtDatumTargetComparer();
			Assert.False(comparer.Compare(first, second));
			Assert.Equal(new[] { (GdtAnnotationAttributes.DatumTargetAreaSize, "", "") }, Entries(comparer.Differences));
		}
	}
}
