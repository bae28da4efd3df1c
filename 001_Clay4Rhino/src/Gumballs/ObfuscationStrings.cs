/*
 * Holds nothing but fixed data: six runs of integer index constants, two runs of code constants
 * and a bound, a four-value enum, a three-flag struct, 87 GUID strings, and a set of string keys
 * and version labels. No type here has a method, constructor or shared mutable state, so there is
 * no call order to keep, and callers simply read the members. Every member is internal, so other
 * assemblies cannot see them by default. The const members are copied into the using code when it
 * compiles, so a changed value takes effect only after that code is rebuilt.
 */
namespace Gumballs
{
    using System;
    
    /// <summary>
    /// Each group's constants restart at zero and rise by one, so a constant's value equals the
    /// number in its name: GroupFour19 is 19. Because values repeat across groups, GroupOne3 and
    /// GroupTwo3 are both 3, and the compiler rejects both as case labels of one switch. Once a
    /// constant is read as a plain int, nothing ties it to its group.
    /// </summary>
    internal static class IndexTable
    {
        /// <summary>
        /// GroupOne runs 0 to 14, fifteen values, so its count is GroupOne14 + 1.
        /// </summary>
        internal const int GroupOne0 = 0;
        internal const int GroupOne1 = 1;
        internal const int GroupOne2 = 2;
        internal const int GroupOne3 = 3;
        internal const int GroupOne4 = 4;
        internal const int GroupOne5 = 5;
        internal const int GroupOne6 = 6;
        internal const int GroupOne7 = 7;
        internal const int GroupOne8 = 8;
        internal const int GroupOne9 = 9;
        internal const int GroupOne10 = 10;
        internal const int GroupOne11 = 11;
        internal const int GroupOne12 = 12;
        internal const int GroupOne13 = 13;
        internal const int GroupOne14 = 14;
        /// <summary>
        /// GroupTwo is shorter, 0 to 7: eight values, count GroupTwo7 + 1 = 8.
        /// </summary>
        internal const int GroupTwo0 = 0;
        internal const int GroupTwo1 = 1;
        internal const int GroupTwo2 = 2;
        internal const int GroupTwo3 = 3;
        internal const int GroupTwo4 = 4;
        internal const int GroupTwo5 = 5;
        internal const int GroupTwo6 = 6;
        internal const int GroupTwo7 = 7;
        /// <summary>
        /// GroupThree runs 0 to 16, seventeen values.
        /// </summary>
        internal const int GroupThree0 = 0;
        internal const int GroupThree1 = 1;
        internal const int GroupThree2 = 2;
        internal const int GroupThree3 = 3;
        internal const int GroupThree4 = 4;
        internal const int GroupThree5 = 5;
        internal const int GroupThree6 = 6;
        internal const int GroupThree7 = 7;
        internal const int GroupThree8 = 8;
        internal const int GroupThree9 = 9;
        internal const int GroupThree10 = 10;
        internal const int GroupThree11 = 11;
        internal const int GroupThree12 = 12;
        internal const int GroupThree13 = 13;
        internal const int GroupThree14 = 14;
        internal const int GroupThree15 = 15;
        internal const int GroupThree16 = 16;
        /// <summary>
        /// GroupFour, the longest group, runs 0 to 19, twenty values.
        /// </summary>
        internal const int GroupFour0 = 0;
        internal const int GroupFour1 = 1;
        internal const int GroupFour2 = 2;
        internal const int GroupFour3 = 3;
        internal const int GroupFour4 = 4;
        internal const int GroupFour5 = 5;
        internal const int GroupFour6 = 6;
        internal const int GroupFour7 = 7;
        internal const int GroupFour8 = 8;
        internal const int GroupFour9 = 9;
        internal const int GroupFour10 = 10;
        internal const int GroupFour11 = 11;
        internal const int GroupFour12 = 12;
        internal const int GroupFour13 = 13;
        internal const int GroupFour14 = 14;
        internal const int GroupFour15 = 15;
        internal const int GroupFour16 = 16;
        internal const int GroupFour17 = 17;
        internal const int GroupFour18 = 18;
        internal const int GroupFour19 = 19;
        /// <summary>
        /// GroupFive runs 0 to 16, seventeen values, the same span as GroupThree, so GroupThree16
        /// == GroupFive16 holds.
        /// </summary>
        internal const int GroupFive0 = 0;
        internal const int GroupFive1 = 1;
        internal const int GroupFive2 = 2;
        internal const int GroupFive3 = 3;
        internal const int GroupFive4 = 4;
        internal const int GroupFive5 = 5;
        internal const int GroupFive6 = 6;
        internal const int GroupFive7 = 7;
        internal const int GroupFive8 = 8;
        internal const int GroupFive9 = 9;
        internal const int GroupFive10 = 10;
        internal const int GroupFive11 = 11;
        internal const int GroupFive12 = 12;
        internal const int GroupFive13 = 13;
        internal const int GroupFive14 = 14;
        internal const int GroupFive15 = 15;
        internal const int GroupFive16 = 16;
        /// <summary>
        /// GroupSix runs 0 to 8, nine values, and GroupSix8 is the last member of IndexTable.
        /// </summary>
        internal const int GroupSix0 = 0;
        internal const int GroupSix1 = 1;
        internal const int GroupSix2 = 2;
        internal const int GroupSix3 = 3;
        internal const int GroupSix4 = 4;
        internal const int GroupSix5 = 5;
        internal const int GroupSix6 = 6;
        internal const int GroupSix7 = 7;
        internal const int GroupSix8 = 8;
    }
    
    /// <summary>
    /// Explicit values 0 to 3 fix each member's number whatever the declaration order, so
    /// reordering the lines does not change stored or compared values. An uninitialised OptionKind
    /// field, or default(OptionKind), is OptionA because that member is 0. A cast such as
    /// (OptionKind)7 still compiles and yields a value that no member names.
    /// </summary>
    internal enum OptionKind
    {
        OptionA = 0,
        OptionB = 1,
        OptionC = 2,
        OptionD = 3,
    }
    
    /// <summary>
    /// A value type with three bool fields: new FlagSet() or default leaves all three false.
    /// Assigning one FlagSet to another copies the fields, so setting FlagOne on the copy leaves
    /// the source unchanged. The fields are plain internal fields with no checks, so any mix of the
    /// three values can be set.
    /// </summary>
    internal struct FlagSet
    {
        /// <summary>
        /// Each flag is independent; setting one does not change the other two.
        /// </summary>
        internal bool FlagOne;
        internal bool FlagTwo;
        internal bool FlagThree;
    }
    
    /// <summary>
    /// Each entry is a GUID in the 36-character hyphenated form, kept as a const string rather than
    /// a System.Guid, because a Guid cannot be a const. Code that needs a Guid has to convert the
    /// string, for example with new Guid(IdentifierGuid01), which accepts this upper-case hex
    /// layout.
    /// </summary>
    internal static class ComponentGuids
    {
        /// <summary>
        /// Suffixes are zero-padded to two digits, so 01 through 09 sort before 10 in a listing by
        /// name.
        /// </summary>
        internal const string IdentifierGuid01 = "5F9C1EF6-1785-4A97-AA2E-0B6CA3277C79";
        internal const string IdentifierGuid02 = "8FBD1CE6-E9E3-41AC-A604-6E527AD95CED";
        internal const string IdentifierGuid03 = "F73530D8-858C-447F-A976-E3EB0D889793";
        internal const string IdentifierGuid04 = "86F2B54E-7605-4352-8ADE-9B4D085A4311";
        internal const string IdentifierGuid05 = "E94E0081-2EC6-4B41-9B14-C0431FBD8F95";
        internal const string IdentifierGuid06 = "CA0F03DE-7C3C-4402-95A1-9647A3FCDF3E";
        internal const string IdentifierGuid07 = "1DB3BA0E-7981-4129-B4A9-1F78D0DC827D";
        internal const string IdentifierGuid08 = "6D6D40B5-2035-47B4-8F39-9FE352C0E7C9";
        internal const string IdentifierGuid09 = "31E06FB0-A0AE-45B3-BB4A-9E167EC00EA4";
        internal const string IdentifierGuid10 = "88A1EA94-D038-4D64-9EE5-51BAFB76ABDD";
        internal const string IdentifierGuid11 = "6F3D0EE0-D42B-4193-B167-143694387254";
        internal const string IdentifierGuid12 = "6E4A3D8A-4FB3-4288-A252-9554DA6DB0B6";
        internal const string IdentifierGuid13 = "F9DC763A-09B0-4472-8FD0-37D9B1D71045";
        internal const string IdentifierGuid14 = "5278CF31-EB8D-4D56-854A-2357B1B2F879";
        internal const string IdentifierGuid15 = "119DEB12-91F4-41D3-9228-2D1CF6BE7FDF";
        internal const string IdentifierGuid16 = "ED764B00-BCD2-4046-8682-B270BB3CCD3D";
        internal const string IdentifierGuid17 = "01DE1BB2-99B7-4783-90A0-82972226B74F";
        internal const string IdentifierGuid18 = "05BBAACE-7F36-49E7-B437-6978ADCC845B";
        internal const string IdentifierGuid19 = "27218E03-A2D0-416A-86C9-3EA369963664";
        internal const string IdentifierGuid20 = "7E482D06-6713-4BA2-A1DF-EAD7C38930F0";
        internal const string IdentifierGuid21 = "0BC719D0-6B23-4A3E-BB2C-7B9570834FA2";
        internal const string IdentifierGuid22 = "19A0542E-9D2E-455A-B118-731DD1356F3B";
        internal const string IdentifierGuid23 = "5D9944D4-1CE1-493D-9C23-8565EBDB61D8";
        internal const string IdentifierGuid24 = "AA6090A3-B798-4C26-81F5-B2ACDBD8A23B";
        internal const string IdentifierGuid25 = "FE5CD37A-3199-4522-B156-6F790576B5BE";
        internal const string IdentifierGuid26 = "612A7477-C0A0-4814-9BAE-8C9AE8AF9ADB";
        internal const string IdentifierGuid27 = "EEDF787D-266D-4FFF-9880-263785BD9FDF";
        internal const string IdentifierGuid28 = "B6BFC63A-C149-4894-99F9-18E206A2FDD2";
        internal const string IdentifierGuid29 = "E89E0BCC-3FCE-4511-AF70-4D6D3B90EDE0";
        internal const string IdentifierGuid30 = "A33ACD33-CABB-46BF-AA90-96924A597C99";
        internal const string IdentifierGuid31 = "01EF9A37-3D87-4CBF-B3B8-CBF0343680E3";
        internal const string IdentifierGuid32 = "658940D4-8463-4F21-876D-946124E3153F";
        internal const string IdentifierGuid33 = "0A86E088-1724-4627-B835-477F6BCA1384";
        internal const string IdentifierGuid34 = "2688DAEF-1690-425B-A2DF-16C135FD0614";
        internal const string IdentifierGuid35 = "BFF6CA1D-1F89-4DF9-B2C9-0DAC04F33476";
        internal const string IdentifierGuid36 = "2FEB76D4-E858-45F6-90D1-EEB3B072E076";
        internal const string IdentifierGuid37 = "B3865D52-23DC-4ED2-9265-196207772440";
        internal const string IdentifierGuid38 = "8FE0570F-AEB1-4C92-8BB0-C7A5BE995AF1";
        internal const string IdentifierGuid39 = "095D1E0C-DB59-43EB-B186-7C92BE120E71";
        internal const string IdentifierGuid40 = "B4B70CCF-AC7B-44C3-ACBD-3D12C8F8A17E";
        internal const string IdentifierGuid41 = "C007A4D7-F64F-4490-8D33-B85270E9E5D1";
        internal const string IdentifierGuid42 = "FB2B6BBD-2F1C-44D5-B1CC-CD995F8E5D4F";
        internal const string IdentifierGuid43 = "E154F601-73A6-4AC8-BD03-E664FEAC47BD";
        internal const string IdentifierGuid44 = "F34FEB3F-07F0-4438-82F2-C60F639C1AD5";
        internal const string IdentifierGuid45 = "5A2E1C7F-D875-4CC3-9004-CA9878AD9E1C";
        internal const string IdentifierGuid46 = "714DFF95-C3E7-4C22-B007-E283316CE664";
        internal const string IdentifierGuid47 = "D916D911-8338-4888-BB6A-24A5B1BDCECA";
        internal const string IdentifierGuid48 = "C7DCFDC7-146F-450E-AA14-4231498FE055";
        internal const string IdentifierGuid49 = "0E827540-332A-452C-88AC-2DAA2B3D5D8E";
        internal const string IdentifierGuid50 = "BB5443F1-92B8-420C-8F20-3FD84FDE8E1E";
        internal const string IdentifierGuid51 = "302FF980-4F7B-47C6-95F4-966F448618D2";
        internal const string IdentifierGuid52 = "7A27FED1-16B3-4B88-9800-10C9B295E7D1";
        internal const string IdentifierGuid53 = "3BCBE8D1-0C75-4993-AF7F-B34F629C68BE";
        internal const string IdentifierGuid54 = "F99D7531-0718-456D-A8DF-DFA1F67ED9D0";
        internal const string IdentifierGuid55 = "A2058D46-2B77-47B5-A279-E4B4CE67F36A";
        internal const string IdentifierGuid56 = "449F629C-0FFB-4A2A-8081-4BE3DB7FD6B3";
        internal const string IdentifierGuid57 = "5E1BE97C-6FE0-43A9-80E3-9C768DEA3A8F";
        internal const string IdentifierGuid58 = "58D3F859-1931-4CF3-98A4-B1C3E3D77FF0";
        internal const string IdentifierGuid59 = "EE35555D-6C9D-4599-A05A-DF8EADEEF257";
        internal const string IdentifierGuid60 = "C7BC5243-E6CD-4163-BF66-253841CAB91E";
        internal const string IdentifierGuid61 = "17B9A70A-4E00-4D31-AA00-0CA3F2B707AB";
        internal const string IdentifierGuid62 = "CD3A49BD-9739-43A1-A45D-87B05C85338D";
        internal const string IdentifierGuid63 = "F95A6630-085A-476C-A425-6BB01969F5DE";
        internal const string IdentifierGuid64 = "884512A6-AE92-4184-91E1-D7AB7F14CAD2";
        internal const string IdentifierGuid65 = "161A85D3-9A44-4133-92FB-272438B6A245";
        internal const string IdentifierGuid66 = "E0AF04D3-DB0A-4BCF-AEEB-A9FAC7D76C3F";
        internal const string IdentifierGuid67 = "A5ACFC21-CD89-4F54-9E63-251378E0CAB5";
        internal const string IdentifierGuid68 = "DDB7AF7D-54B6-438E-9417-4BB0493208BC";
        internal const string IdentifierGuid69 = "6BC462A7-1C8A-47DC-AD7E-DEC3453A0AAB";
        internal const string IdentifierGuid70 = "BB3EF65B-B91F-4E25-BC0B-D85927313E80";
        internal const string IdentifierGuid71 = "865BDBDD-000C-44F2-BBDD-0EE0B987EEE9";
        internal const string IdentifierGuid72 = "E069D09C-5766-4D5A-AC23-D2B59D618CA6";
        internal const string IdentifierGuid73 = "82CDFB13-8FCA-4BEF-9DFB-B820D5E91342";
        internal const string IdentifierGuid74 = "E53A397B-CF76-4C90-931A-5CF41DF7266A";
        internal const string IdentifierGuid75 = "A7DC42DA-F5B4-4C86-8B36-9F535DEA49EA";
        internal const string IdentifierGuid76 = "A1D9F37C-44B2-46F2-8C81-76EF52461DB8";
        internal const string IdentifierGuid77 = "1B1DDCA0-BBE6-4FA3-8807-003273800616";
        internal const string IdentifierGuid78 = "26E39150-83B0-4E91-929E-9929443C6631";
        internal const string IdentifierGuid79 = "2A26CCBB-1CD7-4542-BDFE-B98EDCDCAAB2";
        internal const string IdentifierGuid80 = "D6EAE647-2ACE-4E4E-8895-8B19612FFB3E";
        internal const string IdentifierGuid81 = "1D263E5F-0D18-4DEF-BCE4-0F09E743FA63";
        internal const string IdentifierGuid82 = "903A0507-2925-497B-A3B0-AA38A026C332";
        internal const string IdentifierGuid83 = "D1736484-8709-4B6C-97B7-451E045EC625";
        internal const string IdentifierGuid84 = "03F87AE7-9053-4172-AD59-A01A100A4414";
        internal const string IdentifierGuid85 = "19F24024-2726-40AE-8620-D287D3E1F222";
        internal const string IdentifierGuid86 = "A52051CC-5DC4-4026-8871-7E995DA403E5";
        /// <summary>
        /// IdentifierGuid87 is the last entry, and the class holds 87 identifiers with no gaps in
        /// the numbering.
        /// </summary>
        internal const string IdentifierGuid87 = "F5B57FD1-4AEA-4D6F-A50C-24F765938B0C";
    }
    
    /// <summary>
    /// Two runs of integer codes and one bound. FirstCode starts at 1 and SecondCode at 0, so the
    /// same number can come from both runs: FirstCode3 and SecondCode3 are both 3.
    /// </summary>
    internal static class CodeValues
    {
        /// <summary>
        /// FirstCode has no zero member; its seven values run 1 to 7, leaving 0 outside this run.
        /// </summary>
        internal const int FirstCode1 = 1;
        internal const int FirstCode2 = 2;
        internal const int FirstCode3 = 3;
        internal const int FirstCode4 = 4;
        internal const int FirstCode5 = 5;
        internal const int FirstCode6 = 6;
        internal const int FirstCode7 = 7;
        /// <summary>
        /// SecondCode runs 0 to 14, fifteen values, the same span as GroupOne in IndexTable.
        /// </summary>
        internal const int SecondCode0 = 0;
        internal const int SecondCode1 = 1;
        internal const int SecondCode2 = 2;
        internal const int SecondCode3 = 3;
        internal const int SecondCode4 = 4;
        internal const int SecondCode5 = 5;
        internal const int SecondCode6 = 6;
        internal const int SecondCode7 = 7;
        internal const int SecondCode8 = 8;
        internal const int SecondCode9 = 9;
        internal const int SecondCode10 = 10;
        internal const int SecondCode11 = 11;
        internal const int SecondCode12 = 12;
        internal const int SecondCode13 = 13;
        internal const int SecondCode14 = 14;
        /// <summary>
        /// MaxCode is 100, far above the largest code here (SecondCode14, which is 14), and it
        /// belongs to neither run.
        /// </summary>
        internal const int MaxCode = 100;
    }
    
    /// <summary>
    /// String keys and version labels, all const text. A lookup by one of these keys matches only
    /// when the text is identical under the comparison the reader uses, so renaming a value such as
    /// "SmoothingLevel" stops matching entries written under the old text.
    /// </summary>
    internal static class ArchiveKeys
    {
        /// <summary>
        /// Each key equals its member name without the Key suffix: SmoothingLevelKey is
        /// "SmoothingLevel".
        /// </summary>
        internal const string VersionKey = "Version";
        internal const string SmoothingLevelKey = "SmoothingLevel";
        internal const string VisualizationModeKey = "VisualizationMode";
        internal const string OriginalPrimitiveKey = "OriginalPrimitive";
        internal const string PrimitiveVerticesKey = "PrimitiveVertices";
        internal const string SymmetryInfoKey = "SymmetryInfo";
        /// <summary>
        /// Version labels are text, not numbers, so an equality check needs the exact form: "2.0"
        /// does not equal "2" or "2.00". Their listed order, 1.0, 1.1, 2.0, 2.5, matches both
        /// numeric order and ordinal string order.
        /// </summary>
        internal const string FormatVersion10 = "1.0";
        internal const string FormatVersion11 = "1.1";
        internal const string FormatVersion20 = "2.0";
        /// <summary>
        /// FormatVersion25 is the last and highest label listed.
        /// </summary>
        internal const string FormatVersion25 = "2.5";
    }
}
