/// <summary>
/// Interop identifiers as fixed strings. Some of them match GuidAttribute values on this library's classes,
/// so a COM client that registered against one keeps finding it only while the string stays
/// unchanged.
/// </summary>
internal class Guids
{
    /// <summary>
    /// Each value uses the registry format without braces that GuidAttribute takes. guid03, guid05,
    /// guid06 and guid08 equal the GuidAttribute literals on AnnotationCollectionChangedEventArgs,
    /// GdtAnnotationCollection, GdtBinaryPersistance and FeatureCollectionChangedEventArgs. Those
    /// attributes repeat the text instead of naming the constant, so any edit must be made in both
    /// places.
    /// </summary>
    internal const string guid00 = "EF051CF7-DEF7-4B67-BC8C-DDE613065393";
    internal const string guid01 = "639678C2-9B53-47FD-8906-6A68CC82DB27";
    internal const string guid02 = "654D36E9-4EFC-44F9-AC24-447CFA0A327A";
    /// <summary>
    /// Same text as the GuidAttribute on AnnotationCollectionChangedEventArgs.
    /// </summary>
    internal const string guid03 = "A3731668-348F-4F3B-8807-0A8128124AD5";
    internal const string guid04 = "786A7637-EBD4-4DF0-BC88-6BC9BA28F3B8";
    internal const string guid05 = "3DD1AE27-5C75-413E-A60B-E396E3F78B7D"; // GdtAnalysisSupport.gdtannotationcollection
    internal const string guid06 = "5C6FB3B5-AAFD-4BD6-A846-CCEB8FFFCBE9"; // GdtAnalysisSupport.gdtbinarypersistance
    internal const string guid07 = "717B0B31-DEF2-4DBC-AC3F-02C05A5233E9";
    internal const string guid08 = "E507B6FD-D632-4F36-92D3-F5186FDF5270"; // GdtAnalysisSupport.FeatureCollectionChangedEventArgs
    internal const string guid09 = "368ABA53-D800-43B1-B8DC-72E3A385A2CE";
    internal const string guid10 = "765E7422-16CD-4396-888F-042309C8C12D";
    internal const string guid11 = "18F54D0D-2043-4D5A-94F1-B3F7A2F30C3C";
    internal const string guid12 = "4AF1E2C0-32FB-41A3-BA5A-ABC7E9999596";
    internal const string guid13 = "D29B30D8-EA90-4F25-B926-7DC687EB1B48";
    internal const string guid14 = "BF2BCDB4-7C23-4EF8-BCD4-426DCD47E35B";
    internal const string guid15 = "05D95715-C72C-421C-B399-7234DE4F428E";
    internal const string guid16 = "6B57260B-B7E8-41C5-AB76-5E942853BD4A";
    internal const string guid17 = "BA9878B4-E40F-4397-9421-C32BBE504BE4";
    internal const string guid18 = "09B5ADC5-4DC6-4165-94C4-7C72BF760B0E";
    internal const string guid19 = "DD689E21-D62B-4D4F-8132-708869AA59AB";
    internal const string guid20 = "66E5969C-1A5E-45F2-A5DD-D145A2C69B4F";
    internal const string guid21 = "714A87A1-B606-4687-9B30-3876D6ECD737";
    internal const string guid22 = "7CBCDD80-98F9-4921-8014-02AA44F8AB6C";
    internal const string guid23 = "D702B96A-AEA0-46BA-AF0F-F8B1519E12B5";
    internal const string guid24 = "7396451A-A41B-4BE8-B11B-FBB373CFD4B3";
    internal const string guid25 = "54E4FDA1-D674-4DC0-B493-4B5C99E1D258";
    internal const string guid26 = "1B12624B-FD83-4E47-9DA5-178C057DCF3E";
    internal const string guid27 = "DA086E2A-3A5D-4DC1-8099-404F70FC6623";
    internal const string guid28 = "36CF8269-8D29-4410-B360-322236596D16";
    internal const string guid29 = "248C6C02-0BFC-4997-8555-EA90D5AF9D96";
    internal const string guid30 = "AC1C863A-084C-4676-816F-50453187FDE7";
    internal const string guid31 = "397558D6-99F1-48E3-A0F3-6285947AF3B3";
    internal const string guid32 = "DA4C2C25-78C7-4372-A0D6-FB278E708B13";
    /// <summary>
    /// Entries must stay distinct: two COM-visible types given the same value would share one
    /// identity when registered.
    /// </summary>
    internal const string guid33 = "3110776F-22D4-43A8-BA90-0BCAB55D5363";
}
