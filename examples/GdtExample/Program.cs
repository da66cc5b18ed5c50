/*
 * Builds a bracket in memory with a datum plane A and a hole, then adds the hole's plus/minus
 * diameter and its position tolerance to datum A. It writes the part to an XML file in the temp
 * folder and reads that file into a second part. It prints what was read back and compares the two
 * parts. It then verifies the first part, compares its position with an edited copy from the read
 * part, and builds a median model. The three parts are closed at the end.
 */
using System;
using System.IO;
using MidaVex.GdtAnalysis;
using MidaVex.GdtAnalysisSupport;
using MidaVex.Geometry;

namespace GdtExample
{
	/// <summary>builds a small part, saves it to XML, reads it back and shows what it holds</summary>
	class Program
	{
		static void Main(string[] args)
		{
			GdtPart part = new GdtPart();
			part.Name = "Bracket";

			// datum plane A: the top face
			GdtPlane top = new GdtPlane();
			GeoPlane plane = new GeoPlane();
			plane.XYZIJK(0, 0, 0, 0, 0, 1);
			top.SetNomPlane(plane);
			// Each feature and annotation is named before it is added; the lookups by Name further
			// down depend on these names.
			part.NameGenerator(top);
			part.Features.Add(top);

			GdtDatum datumA = new GdtDatum();
			datumA.DatumIdentifier = "A";
			datumA.Feature = top;
			part.NameGenerator(datumA);
			part.Annotations.Add(datumA);

			// a hole of diameter 10 +0.2/-0.1 through the face
			GdtCylinder hole = new GdtCylinder();
			GeoCylinder cylinder = new GeoCylinder();
			cylinder.XYZIJKR(20, 15, 0, 0, 0, 1, 5);
			hole.SetNomCylinder(cylinder);
			part.NameGenerator(hole);
			part.Features.Add(hole);

			GdtDiameter diameter = new GdtDiameter();
			diameter.Feature = hole;
			diameter.Type = GdtDimensionTolerance.GdtDimensionType.PlusMinus;
			diameter.Nominal = 10;
			diameter.PlusTolerance = 0.2;
			// The minus tolerance is a signed offset from the nominal, not a magnitude. Here the
			// limits are 10 - 0.1 = 9.9 and 10 + 0.2 = 10.2, which is what the read-back loop
			// prints.
			diameter.MinusTolerance = -0.1;
			part.NameGenerator(diameter);
			part.Annotations.Add(diameter);

			// its position to datum A
			GdtPosition position = new GdtPosition();
			position.Feature = hole;
			position.Tolerance = 0.25;
			position.ZoneType = GdtPosition.GdtPositionZoneType.Cylindrical;
			GdtAppliedDatumCollection primary = new GdtAppliedDatumCollection();
			primary.Add(new GdtAppliedDatum(datumA));
			position.SetPrimaryDatums(primary);
			part.NameGenerator(position);
			part.Annotations.Add(position);

			string file = Path.Combine(Path.GetTempPath(), "GdtExample.xml");
			// The part is saved to a fixed temp path, so each run overwrites the file. The reading
			// below builds a separate part from that file rather than sharing objects with this
			// one.
			part.WriteXml(file);
			Console.WriteLine("Saved part {0} to {1}", part.Name, file);

			GdtPart read = new GdtPart();
			read.ReadXml(file);
			Console.WriteLine("Read back part {0}:", read.Name);
			for (int ii = 0; ii < read.Features.Count; ii++)
				Console.WriteLine("  feature {0} ({1})", read.Features[ii].Name, read.Features[ii].GetType().Name);
			for (int ii = 0; ii < read.Annotations.Count; ii++)
			{
				GdtAnnotation anno = read.Annotations[ii];
				// An annotation with no feature prints "-" in place of a feature name.
				string feature = anno.Feature == null ? "-" : anno.Feature.Name;
				// The order of these tests decides which line an annotation prints. An annotation
				// that matches none of the three types prints nothing.
				if (anno is GdtDimensionTolerance)
				{
					GdtDimensionTolerance dim = anno as GdtDimensionTolerance;
					Console.WriteLine("  {0} on {1}: {2} (limits {3} .. {4})", anno.Name, feature, dim.Nominal, dim.GetLowerLimit(), dim.GetUpperLimit());
				}
				else if (anno is GdtWithDatums)
				{
					GdtWithDatums tol = anno as GdtWithDatums;
					GdtAppliedDatumCollection datums = tol.GetPrimaryDatums();
					// Only the first primary datum is shown, and "-" is shown when the collection
					// is empty.
					Console.WriteLine("  {0} on {1}: {2} to datum {3}", anno.Name, feature, tol.Tolerance, datums.Count > 0 ? datums[0].Datum.DatumIdentifier : "-");
				}
				else if (anno is GdtDatum)
					Console.WriteLine("  {0} on {1}: datum {2}", anno.Name, feature, (anno as GdtDatum).DatumIdentifier);
			}

			bool same = false;
			// CompareTo returns its messages and reports through `same` whether the two parts
			// match. It runs before the read part is edited below, so it compares the saved part
			// with its unchanged copy.
			GdtMessageCollection messages = part.CompareTo(read, ref same);
			Console.WriteLine("CompareTo: {0}", same ? "the same part" : "different");
			foreach (string message in messages) Console.WriteLine("  " + message);

			// verify the part: its messages and what each feature has controlled, in the order it is solved
			GdtSinglePartToleranceVerification verification = new GdtSinglePartToleranceVerification(part);
			verification.Verify();
			Console.WriteLine("Verification: {0} message(s)", verification.Messages.Count);
			foreach (string message in verification.Messages) Console.WriteLine("  " + message);
			foreach (GdtVerifiedFeature verified in verification.SortedFeatures)
				Console.WriteLine("  {0}: x {1}, y {2}, z {3}, rx {4}, ry {5}, rz {6}, size {7}, form {8}", verified.Feature.Name,
					verified.XControlled, verified.YControlled, verified.ZControlled, verified.RxControlled, verified.RyControlled, verified.RzControlled,
					verified.SizeControlled, verified.FormControlled);

			// compare the position with a changed copy of it (the one read back) and print the differences
			GdtPosition changed = read.Annotations[position.Name] as GdtPosition;
			changed.Tolerance = 0.3;
			changed.Modifier = GdtMCM.Maximum;
			GdtAnnotationComparer comparer = new GdtAnnotationComparer();
			// Compare gives the overall result, and Differences then lists each differing
			// attribute with its value in both annotations.
			bool equal = comparer.Compare(position, changed);
			Console.WriteLine("Compare {0} with a changed copy: {1}", position.Name, equal ? "equal" : "different");
			foreach (GdtAnnotationAttribute difference in comparer.Differences)
				Console.WriteLine("  {0}: {1} / {2}", difference.DifferenceType, difference.Annotation1Value, difference.Annotation2Value);

			// the median (mean-condition) model: each size moved to the middle of its band
			GdtPart median = part.CreateMedianModel();
			Console.WriteLine("Median model: {0} radius {1:0.###}", hole.Name, ((GdtCylinder)median.Features[hole.Name]).GetNomCylinder().R);
			GdtDiameter medianDiameter = (GdtDiameter)median.Annotations[diameter.Name];
			Console.WriteLine("  {0}: {1:0.###} +{2:0.###}/{3:0.###}", medianDiameter.Name, medianDiameter.Nominal, medianDiameter.PlusTolerance, medianDiameter.MinusTolerance);
			// Each of the three parts built or read here is closed before the program ends.
			median.Close();

			read.Close();
			part.Close();
		}
	}
}
