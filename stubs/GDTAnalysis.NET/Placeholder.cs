// Replacement of the core assembly GDTAnalysis.NET, written from this library's callers; temporary until the annotations file holds GdtDatum.
namespace MidaVex.GdtAnalysis
{
	public class GdtDatum : GdtAnnotation
	{
		public string DatumIdentifier { get; set; } = "";
	}
}
