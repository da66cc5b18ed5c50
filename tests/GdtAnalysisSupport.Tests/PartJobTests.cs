/*
 * exercises a GdtPart through its whole life: building it in memory with change events and
 * generated names, inserting one collection into another with CopyTo, writing and reading XML and
 * binary forms, cloning and comparing, and rolling changes back. SmallPart builds the shared
 * fixture and AssertSameAsSmallPart checks any copy of it, so the XML, binary, COM stream, clone
 * and rollback tests all compare against the same figures. Every part is created or tracked
 * through the base class, so it is closed after its test. The helper types below the test class
 * give the persistence code a caller-defined feature, a hand-filled pair list and a COM stream to
 * work with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MidaVex.GdtAnalysis;
using MidaVex.Geometry;
using Xunit;

namespace MidaVex.GdtAnalysisSupport.Tests
{
	/// <summary>J1-J5: a part in memory, XML and binary persistence, clone and compare, rollback</summary>
	public class PartJobTests : PartTestBase
	{
		/// <summary>a datum plane A, a hole with a diameter and a position to A, a flatness on the plane</summary>
		GdtPart SmallPart(out GdtPlane top, out GdtCylinder hole)
		{
			GdtPart part = NewPart();
			part.Name = "Bracket";
			part.Comment = "two features";
			top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			hole = PartBuilder.Hole(part, "Hole", 20, 15, 0, 0, 0, 1, 5);
			GdtDatum a = PartBuilder.Datum(part, top, "A");
			PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter1", 10, 0.2, -0.1);
			// the hole gets two annotations, Diameter1 and Position1, which AssertSameAsSmallPart
			// counts
			PartBuilder.Position(part, hole, "Position1", 0.25, a);
			GdtFlatness flatness = new GdtFlatness();
			flatness.Feature = top;
			flatness.Name = "Flatness1";
			flatness.Tolerance = 0.05;
			// Top ends with two applied annotations: DatumA and Flatness1
			part.Annotations.Add(flatness);
			return part;
		}

		static void AssertSameAsSmallPart(GdtPart read)
		{
			Assert.Equal("Bracket", read.Name);
			Assert.Equal("two features", read.Comment);
			// indexes 0 and 1 check that features come back in the order they were added
			Assert.Equal(new[] { "Top", "Hole" }, new[] { read.Features[0].Name, read.Features[1].Name });
			GdtCylinder hole = Assert.IsType<GdtCylinder>(read.Features["Hole"]);
			GeoCylinder cylinder = hole.GetNomCylinder();
			Assert.Equal(new[] { 20.0, 15, 0, 0, 0, 1, 5 }, new[] { cylinder.X, cylinder.Y, cylinder.Z, cylinder.I, cylinder.J, cylinder.K, cylinder.R });
			Assert.Equal(1, Assert.IsType<GdtPlane>(read.Features["Top"]).GetNomPlane().K);

			GdtDiameter diameter = Assert.IsType<GdtDiameter>(read.Annotations["Diameter1"]);
			// Same, not Equal: the dimension has to point at the read hole object, so references
			// are rebuilt rather than copied
			Assert.Same(hole, diameter.Feature);
			// 10 +0.2 -0.1 gives limits 10.2 and 9.9
			Assert.Equal(10.2, diameter.GetUpperLimit(), 9);
			Assert.Equal(9.9, diameter.GetLowerLimit(), 9);
			// the dimension shares the reading part's block tolerances object
			Assert.Same(read.BlockTolerances, diameter.BlockTolerances);

			GdtPosition position = Assert.IsType<GdtPosition>(read.Annotations["Position1"]);
			Assert.Equal(0.25, position.Tolerance);
			// the datum reference resolves to the read DatumA annotation, and that datum resolves
			// in turn to the read Top feature
			Assert.Same(read.Annotations["DatumA"], position.GetPrimaryDatums()[0].Datum);
			Assert.Equal("A", position.GetPrimaryDatums()[0].Datum.DatumIdentifier);
			Assert.Same(read.Features["Top"], position.GetPrimaryDatums()[0].Datum.Feature);
			Assert.Equal(0.05, ((GdtFlatness)read.Annotations["Flatness1"]).Tolerance);
			Assert.Equal(2, hole.GetAppliedAnnotations().Count);
		}

		[Fact]
		public void J1_PartInMemory_EventsNamesLookupsAndRemoval()
		{
			GdtPart part = NewPart();
			List<string> events = new List<string>();
			// records Action:Name, with an empty name when the event carries no object, as for
			// CommentChange
			part.OnPartChanged += (sender, e) => events.Add(e.Action + ":" + (e.ChangedObject == null ? "" : e.ChangedObject.Name));
			List<string> featureEvents = new List<string>();
			part.Features.OnFeatureCollectionChanged += (sender, e) => featureEvents.Add(e.Action + ":" + (e.ChangedFeature == null ? "" : e.ChangedFeature.Name));

			GdtPlane top = PartBuilder.Plane(part, "Top", 0, 0, 0, 0, 0, 1);
			top.UserAttribute = 7;
			GdtFlatness first = new GdtFlatness();
			// NameGenerator gives the type name plus the next number; second is named only after
			// first is in Annotations, which yields Flatness1 then Flatness2
			part.NameGenerator(first);
			first.Feature = top;
			part.Annotations.Add(first);
			GdtFlatness second = new GdtFlatness();
			part.NameGenerator(second);
			second.Feature = top;
			part.Annotations.Add(second);
			GdtLength length = PartBuilder.Dimension<GdtLength>(part, top, "Length1", 30, 0.1, -0.1);
			part.Comment = "note";

			Assert.Equal(new[] { "Flatness1", "Flatness2" }, new[] { first.Name, second.Name });
			Assert.Equal(new[] { "FeatureAdded:Top", "AnnotationAdded:Flatness1", "AnnotationAdded:Flatness2", "AnnotationAdded:Length1", "CommentChange:" }, events.ToArray());
			// the feature collection's own event sees only feature changes, while annotation
			// additions and the comment reach the part-level event alone
			Assert.Equal(new[] { "FeatureAdded:Top" }, featureEvents.ToArray());
			Assert.Same(second, part.Annotations["Flatness2"]);
			// finds Top by the UserAttribute 7 set above
			Assert.Same(top, part.Features.UserAttributeItem(7));
			Assert.Same(part.BlockTolerances, length.BlockTolerances);

			// first is also listed in SolveSimultaneously, and the removal still succeeds
			part.SolveSimultaneously.Add(first);
			Assert.True(part.RemoveAnnotation(first));
			Assert.False(part.Annotations.Contains(first));
			// removal detaches the annotation from its feature on both sides
			Assert.Null(first.Feature);
			Assert.False(top.GetAppliedAnnotations().Contains(first));
			Assert.Equal("AnnotationRemoved:Flatness1", events[events.Count - 1]);

			part.ClearAnnotations();
			Assert.Empty(part.Annotations);
			Assert.Empty(top.GetAppliedAnnotations());
			// Close empties Features and raises FeaturesCleared; the base class's Dispose closes
			// this part again afterwards
			part.Close();
			Assert.Empty(part.Features);
			Assert.Equal("FeaturesCleared:", featureEvents[featureEvents.Count - 1]);
		}

		[Fact]
		public void J1_CopyTo_InsertsTheListIntoTheTargetAtTheIndex()
		{
			GdtMessageCollection messages = new GdtMessageCollection();
			messages.Add("x");
			GdtMessageCollection targetMessages = new GdtMessageCollection();
			foreach (string message in new[] { "a", "b", "c", "d" }) targetMessages.Add(message);
			messages.CopyTo(targetMessages, 1);
			// CopyTo inserts the source items at the index and shifts the rest rather than
			// overwriting, so x lands at 1 in a b c d
			Assert.Equal(new[] { "a", "x", "b", "c", "d" }, ToArray(targetMessages));

			GdtPlane x = new GdtPlane(), a = new GdtPlane(), b = new GdtPlane();
			GdtFeatureCollection features = new GdtFeatureCollection();
			features.Add(x);
			GdtFeatureCollection targetFeatures = new GdtFeatureCollection();
			targetFeatures.Add(a);
			targetFeatures.Add(b);
			features.CopyTo(targetFeatures, 0);
			Assert.Equal(new object[] { x, a, b }, ToList(targetFeatures));
			// 4 is past the target's 3 items, so the call throws and the target is left unchanged,
			// as the next assert checks
			Assert.ThrowsAny<ArgumentException>(() => features.CopyTo(targetFeatures, 4));
			Assert.Equal(new object[] { x, a, b }, ToList(targetFeatures));

			GdtFeatureCollectionCollection lists = new GdtFeatureCollectionCollection();
			lists.Add(features);
			GdtFeatureCollectionCollection targetLists = new GdtFeatureCollectionCollection();
			targetLists.Add(targetFeatures);
			targetLists.Add(targetFeatures);
			lists.CopyTo(targetLists, 1);
			// the same list may appear twice in the target, and features goes in between the two
			Assert.Equal(new object[] { targetFeatures, features, targetFeatures }, ToList(targetLists));

			GdtFlatness flatness = new GdtFlatness(), first = new GdtFlatness(), second = new GdtFlatness();
			GdtAnnotationCollection annotations = new GdtAnnotationCollection();
			annotations.Add(flatness);
			GdtAnnotationCollection targetAnnotations = new GdtAnnotationCollection();
			targetAnnotations.Add(first);
			targetAnnotations.Add(second);
			annotations.CopyTo(targetAnnotations, 1);
			Assert.Equal(new object[] { first, flatness, second }, ToList(targetAnnotations));

			GdtVerifiedFeature verified = new GdtVerifiedFeature(), one = new GdtVerifiedFeature(), two = new GdtVerifiedFeature();
			GdtVerifiedFeatureCollection verifiedFeatures = new GdtVerifiedFeatureCollection();
			verifiedFeatures.Add(verified);
			GdtVerifiedFeatureCollection targetVerified = new GdtVerifiedFeatureCollection();
			targetVerified.Add(one);
			targetVerified.Add(two);
			verifiedFeatures.CopyTo(targetVerified, 1);
			Assert.Equal(new object[] { one, verified, two }, ToList(targetVerified));
		}

		[Fact]
		public void J2_XmlFile_ReadsBackTheSamePart()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			string file = Path.GetTempFileName();
			try
			{
				Assert.True(part.WriteXml(file));
				GdtPart read = NewPart();
				Assert.True(read.ReadXml(file));

				AssertSameAsSmallPart(read);
				bool same = false;
				// CompareTo sets same through the ref argument and returns the differences, which
				// become the failure message
				GdtMessageCollection messages = part.CompareTo(read, ref same);
				Assert.True(same, string.Join("; ", ToArray(messages)));
			}
			finally
			{
				// the temp file is removed even when an assert throws
				File.Delete(file);
			}
		}

		[Fact]
		public void J2_FileThatIsNotAPart_IsReportedAndLeavesThePartEmpty()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "<notes><note>not a part</note></notes>");
				// ReadXml fails on XML of another shape and leaves the part empty, even though
				// SmallPart had filled it
				Assert.False(part.ReadXml(file));
				Assert.Empty(part.Features);
				Assert.Empty(part.Annotations);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void J2_WriteIntoAMissingFolder_IsReported()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			// a fresh GUID-named folder under the temp path does not exist yet, so the write has
			// to fail
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "part.xml");
			// WriteXml reports the failure by returning false rather than throwing, and leaves no
			// file behind
			Assert.False(part.WriteXml(file));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void J2_XmlFile_WrittenUnderACommaCulture_ReadsTheSameNumbersUnderADotCulture()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			string file = Path.GetTempFileName();
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// de-DE writes 0.25 as 0,25, so a writer bound to the current culture would
				// produce numbers the invariant reader misparses
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.True(part.WriteXml(file));
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				GdtPart read = NewPart();
				Assert.True(read.ReadXml(file));
				AssertSameAsSmallPart(read);
			}
			finally
			{
				// CurrentCulture belongs to the thread, so it is restored for later tests run on
				// it
				CultureInfo.CurrentCulture = culture;
				File.Delete(file);
			}
		}

		[Fact]
		public void J2_J3_FeatureThatRefersToAnAnnotation_ReadsBackWithTheReadAnnotation()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			PlaneWithDatum side = new PlaneWithDatum();
			side.Name = "Side";
			// the caller's feature holds a reference to an annotation, which persistence has to
			// reconnect after reading
			side.Datum = (GdtDatum)part.Annotations["DatumA"];
			part.Features.Add(side);
			string file = Path.GetTempFileName();
			try
			{
				Assert.True(part.WriteXml(file));
				GdtPart read = NewPart();
				Assert.True(read.ReadXml(file));
				// the reference points at the read datum, not at the original part's
				Assert.Same(read.Annotations["DatumA"], ((PlaneWithDatum)read.Features["Side"]).Datum);
			}
			finally
			{
				File.Delete(file);
			}

			MemoryStream stream = new MemoryStream();
			GdtBinaryPersistance persistance = new GdtBinaryPersistance();
			Assert.True(persistance.GdtBinarySerialize(new BinaryWriter(stream), part));
			// the writer left the stream at its end; rewinding lets the reader start from the
			// first byte
			stream.Position = 0;
			// Track has the base class close the deserialized part with the others
			GdtPart binary = Track(Assert.IsType<GdtPart>(persistance.GdtBinaryDeSerialize(new BinaryReader(stream))));
			Assert.Same(binary.Annotations["DatumA"], ((PlaneWithDatum)binary.Features["Side"]).Datum);
		}

		[Fact]
		public void DimensionLimits_FollowTheTypeAndThePartsBlockTolerances()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			// OnePlace 0.3 is the block tolerance picked by BlockToleranceDecimalPlaces = 1 below,
			// and Angular 1 is the block tolerance for angles
			part.BlockTolerances.OnePlace = 0.3;
			part.BlockTolerances.Angular = 1;
			GdtDiameter inBlock = PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter2", 10, 0, 0);
			inBlock.Type = GdtDimensionTolerance.GdtDimensionType.InBlock;
			inBlock.BlockToleranceDecimalPlaces = 1;
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtAngleBetween angle = PartBuilder.Dimension<GdtAngleBetween>(part, side, "Angle1", 90, 0, 0);
			angle.OriginFeature = top;
			angle.Type = GdtDimensionTolerance.GdtDimensionType.OutBlock;
			GdtDiameter limits = PartBuilder.Dimension<GdtDiameter>(part, hole, "Diameter3", 10, 0, 0);
			limits.Type = GdtDimensionTolerance.GdtDimensionType.Limits;
			limits.UpperLimit = 10.4;
			limits.LowerLimit = 10.1;

			// InBlock takes ±0.3 from the part's block tolerances: 10.3 and 9.7
			Assert.Equal(new[] { 10.3, 9.7 }, new[] { inBlock.GetUpperLimit(), inBlock.GetLowerLimit() });
			// OutBlock on an angle uses the Angular block value 1: 91 and 89
			Assert.Equal(new[] { 91.0, 89.0 }, new[] { angle.GetUpperLimit(), angle.GetLowerLimit() });
			// Limits returns the stored UpperLimit and LowerLimit as they are
			Assert.Equal(new[] { 10.4, 10.1 }, new[] { limits.GetUpperLimit(), limits.GetLowerLimit() });

			string file = Path.GetTempFileName();
			try
			{
				part.WriteXml(file);
				GdtPart read = NewPart();
				read.ReadXml(file);
				GdtDiameter readInBlock = (GdtDiameter)read.Annotations["Diameter2"];
				Assert.Same(read.BlockTolerances, readInBlock.BlockTolerances);
				// 10.3 shows OnePlace 0.3 was saved and the read dimension uses the read part's
				// block tolerances
				Assert.Equal(10.3, readInBlock.GetUpperLimit(), 9);
				Assert.Equal(10.1, ((GdtDiameter)read.Annotations["Diameter3"]).GetLowerLimit(), 9);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void J3_BinaryFormat_KeepsFeatureKindsGeometryAndReferences()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			GdtPlane side = PartBuilder.Plane(part, "Side", 0, 0, 0, 1, 0, 0);
			GdtCylinder hole2 = PartBuilder.Hole(part, "Hole2", 40, 15, 0, 0, 0, 1, 5);
			GdtPattern pattern = new GdtPattern();
			pattern.Name = "Pattern";
			// the pattern groups both holes in this order, which the read members are checked
			// against
			pattern.SetSubFeatures(new GdtFeature[] { hole, hole2 });
			part.Features.Add(pattern);
			GdtIntersectLine edge = new GdtIntersectLine();
			edge.Name = "Edge";
			// the line is where Top, with normal +Z, meets Side, with normal +X
			edge.SetIntersectFeatures(top, side);
			part.Features.Add(edge);

			MemoryStream stream = new MemoryStream();
			GdtBinaryPersistance persistance = new GdtBinaryPersistance();
			Assert.True(persistance.GdtBinarySerialize(new BinaryWriter(stream), part));
			stream.Position = 0;
			GdtPart read = Track(Assert.IsType<GdtPart>(persistance.GdtBinaryDeSerialize(new BinaryReader(stream))));

			AssertSameAsSmallPart(read);
			GdtPattern readPattern = Assert.IsType<GdtPattern>(read.Features["Pattern"]);
			GdtAppliedFeatureCollection members = readPattern.GetSubFeatures();
			Assert.Equal(2, members.Count);
			Assert.Same(read.Features["Hole"], members[0].Feature);
			Assert.Same(read.Features["Hole2"], members[1].Feature);
			// reading also rebuilds the back reference from Hole2 to the pattern
			Assert.Contains(readPattern, ToList(read.Features["Hole2"].GetAppliedFeatures()));
			GdtIntersectLine readEdge = Assert.IsType<GdtIntersectLine>(read.Features["Edge"]);
			Assert.Same(read.Features["Top"], readEdge.GetPlaneFeature1().Feature);
			Assert.Same(read.Features["Side"], readEdge.GetPlaneFeature2().Feature);
			// the cross product of the Z and X normals points along Y, so |J| is 1; the sign is
			// not checked
			Assert.Equal(1, Math.Abs(readEdge.GetNomLine().J), 9);
		}

		[Fact]
		public void J3_ComStream_WritesAndReadsThePart()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			MemoryStreamIStream stream = new MemoryStreamIStream();
			GdtBinaryPersistance persistance = new GdtBinaryPersistance();
			Assert.True(persistance.GdtBinarySerialize(stream, part));
			// Read below takes bytes from Data's current position, which the write left at the end
			stream.Data.Position = 0;
			GdtPart read = Track(Assert.IsType<GdtPart>(persistance.GdtBinaryDeSerialize(stream)));
			AssertSameAsSmallPart(read);
		}

		[Fact]
		public void J3_BinaryFormat_SkipsNullPairsAndObjectsThatCannotBeWritten()
		{
			PairsWithGaps.PairList strings = new PairsWithGaps.PairList();
			strings.Add(new GdtPersistancePair("A", "x"));
			// a null entry between A and B that serialization has to skip
			strings.AddGap();
			strings.Add(new GdtPersistancePair("B", "y"));
			PairsWithGaps.PairList related = new PairsWithGaps.PairList();
			related.AddGap();
			// a plain string among related objects, which is dropped on writing
			related.Add(new GdtPersistancePair("Note", "not persistable"));
			related.Add(new GdtPersistancePair("Block", new GdtBlockTolerances()));
			PairsWithGaps gaps = new PairsWithGaps { Strings = strings, Related = related };

			MemoryStream stream = new MemoryStream();
			GdtBinaryPersistance persistance = new GdtBinaryPersistance();
			Assert.True(persistance.GdtBinarySerialize(new BinaryWriter(stream), gaps));
			stream.Position = 0;
			PairsWithGaps read = Assert.IsType<PairsWithGaps>(persistance.GdtBinaryDeSerialize(new BinaryReader(stream)));

			// the reader consumed exactly the bytes the writer produced
			Assert.Equal(stream.Length, stream.Position);
			// of A, null and B only A and B come back, so B now sits at index 1
			Assert.Equal(2, read.Strings.Count);
			Assert.Equal(new object[] { "B", "y" }, new[] { read.Strings[1].Name, read.Strings[1].NamedObject });
			// of null, Note and Block only the GdtBlockTolerances pair survives
			Assert.Equal("Block", Assert.IsType<GdtPersistancePair>(Assert.Single(ToList(read.Related))).Name);
			Assert.IsType<GdtBlockTolerances>(read.Related[0].NamedObject);
		}

		[Fact]
		public void J4_Clone_IsTheSameAndChangesAreReported()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			GdtPart copy = Track(part.Clone() as GdtPart);

			AssertSameAsSmallPart(copy);
			// the clone holds new feature objects, and the original still has Top first
			Assert.NotSame(part.Features[0], copy.Features[0]);
			Assert.Same(top, part.Features[0]);
			// cloning added nothing to the original's features: Top still has just DatumA and
			// Flatness1
			Assert.Equal(2, top.GetAppliedAnnotations().Count);
			bool same = false;
			part.CompareTo(copy, ref same);
			Assert.True(same);

			((GdtPosition)copy.Annotations["Position1"]).Tolerance = 0.3;
			GdtMessageCollection messages = part.CompareTo(copy, ref same);
			Assert.False(same);
			// exactly one difference is reported, naming the annotation and its property
			string message = Assert.Single(ToArray(messages));
			Assert.Contains("Position1.Tolerance", message);
			// the new value appears formatted to four decimals
			Assert.Contains("0.3000", message);
			Assert.Equal(0.25, ((GdtPosition)part.Annotations["Position1"]).Tolerance);
		}

		[Fact]
		public void J5_Rollback_RestoresTheSavedState()
		{
			GdtPlane top;
			GdtCylinder hole;
			GdtPart part = SmallPart(out top, out hole);
			Assert.True(part.StartRollback());
			// a second start while one is open is refused
			Assert.False(part.StartRollback());
			Assert.True(part.IsInRollbackState);

			((GdtPosition)part.Annotations["Position1"]).Tolerance = 0.5;
			part.RemoveFeature(part.Features["Hole"]);
			// rollback restores the tolerance and the removed Hole together with its annotations,
			// which AssertSameAsSmallPart checks
			Assert.True(part.Rollback());

			Assert.False(part.IsInRollbackState);
			AssertSameAsSmallPart(part);
			Assert.Equal(0.25, ((GdtPosition)part.Annotations["Position1"]).Tolerance);

			Assert.True(part.StartRollback());
			part.Name = "Changed";
			// Commit ends the rollback state and keeps the change
			Assert.True(part.Commit());
			Assert.False(part.IsInRollbackState);
			// with nothing saved, Rollback returns false and the name stays changed
			Assert.False(part.Rollback());
			Assert.Equal("Changed", part.Name);
		}

		static string[] ToArray(GdtMessageCollection messages)
		{
			List<string> list = new List<string>();
			// the messages are enumerated as strings into an array so Assert.Equal and string.Join
			// can use them
			foreach (string message in messages) list.Add(message);
			return list.ToArray();
		}

		static List<object> ToList(System.Collections.IEnumerable items)
		{
			List<object> list = new List<object>();
			// copies any collection into a list so Assert.Equal and Assert.Contains can compare
			// items
			foreach (object item in items) list.Add(item);
			return list;
		}
	}

	/// <summary>a plane that refers to a datum, as a caller's own kind of feature may</summary>
	public class PlaneWithDatum : GdtPlane
	{
		/// <summary>
		/// read-back parts are cast to this type, so persistence has to recreate the derived class
		/// and refill this field
		/// </summary>
		GdtDatum _datum;

		public GdtDatum Datum
		{
			get { return _datum; }
			set { _datum = value; }
		}
	}

	/// <summary>a persistable object whose pair lists a caller fills, null pairs included</summary>
	public class PairsWithGaps : IGdtPersistance
	{
		public class PairList : GdtPersistancePairCollection
		{
			/// <summary>
			/// goes straight to the inner list so that a null entry can be stored
			/// </summary>
			public void AddGap() { InnerList.Add(null); }
		}

		public GdtPersistancePairCollection Strings;
		public GdtPersistancePairCollection Related;

		public int GetVersion() { return 1; }
		public GdtPersistancePairCollection GetStrings() { return Strings; }
		/// <summary>
		/// the kinds of pairs this object does not use return null, and serialization still
		/// succeeds with them
		/// </summary>
		public GdtPersistancePairCollection GetIntegers() { return null; }
		public GdtPersistancePairCollection GetDoubles() { return null; }
		public GdtPersistancePairCollection GetFeatures() { return null; }
		public GdtPersistancePairCollection GetAnnotations() { return null; }
		public GdtPersistancePairCollection GetRelatedObjects() { return Related; }
		/// <summary>
		/// references are passed back unchanged, since this object holds no features or annotations
		/// </summary>
		public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current) { return current; }
		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current) { return current; }

		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			// keeps the lists as read, so the test sees which pairs survived
			Strings = strings;
			Related = relatedobjects;
			return true;
		}
	}

	/// <summary>a COM IStream over a MemoryStream, as a caller hands one in</summary>
	internal class MemoryStreamIStream : System.Runtime.InteropServices.ComTypes.IStream
	{
		public readonly MemoryStream Data = new MemoryStream();

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			// reads from Data's current position and reports the count through pcbRead when the
			// caller passes a pointer
			int read = Data.Read(pv, 0, cb);
			if (pcbRead != IntPtr.Zero) System.Runtime.InteropServices.Marshal.WriteInt32(pcbRead, read);
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			Data.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero) System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, cb);
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			// the COM seek origins set, current and end have the values 0, 1 and 2 of
			// SeekOrigin.Begin, Current and End, so a cast maps them
			long position = Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero) System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, position);
		}

		public void SetSize(long libNewSize)
		{
			Data.SetLength(libNewSize);
		}

		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			// only the size is filled in
			pstatstg.cbSize = Data.Length;
		}

		/// <summary>
		/// a memory stream has nothing to flush, so committing does nothing
		/// </summary>
		public void Commit(int grfCommitFlags)
		{
		}

		public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new NotSupportedException();
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		public void Revert()
		{
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
		}
	}
}
