/*
 * Each listed text number gets a static accessor. It returns the string held at that number in
 * Cache, or, when that slot is null, hands the number with its offset and length to the
 * three-argument DecodeString. Offsets, Lengths and Cache are shared static arrays indexed by the
 * same number. All three must be assigned before the first accessor runs, and each must be long
 * enough for the highest number used.
 */
namespace Localization;

/// <summary>
/// Accessors 749 to 1034, declared in the pattern of StringTable.cs. Their texts lie beyond byte
/// 40044 of EncodedBytes, and the encoded table they are read from (its bytes, and each text's
/// offset and length) is not held in this repository: nothing assigns Offsets, Lengths, EncodedBytes
/// or Cache, so every accessor throws NullReferenceException where it is reached. Only the
/// accessors that the built files call are declared.
/// </summary>
internal partial class StringTable {
    /// <summary>
    /// Byte offset and byte length of each text in EncodedBytes, indexed by the accessor's number;
    /// they come with the encoded table. Cache needs at least 1035 slots for these accessors.
    /// </summary>
    internal static int[] Offsets;

    /// <summary>
    /// Lengths is paired with Offsets by index, because DecodeString reads both at the same
    /// position. Replacing one array without the other pairs each offset with the wrong length.
    /// </summary>
    internal static int[] Lengths;

    /// <summary>
    /// Offsets[index] and Lengths[index] are read before the overload is called. An index past
    /// either array throws IndexOutOfRangeException before any decoding, and an unassigned array
    /// throws NullReferenceException. For example, DecodeString(779) passes 779, Offsets[779] and
    /// Lengths[779].
    /// </summary>
    private static string DecodeString(int index) => DecodeString(index, Offsets[index], Lengths[index]);

    /// <summary>
    /// Trace: a non-null Cache[779] is returned unchanged without touching Offsets or Lengths. A
    /// null slot falls through ?? to DecodeString(779). Nothing in this accessor writes Cache.
    /// </summary>
    public static string LookupString779() => Cache[779] ?? DecodeString(779);
    /// <summary>
    /// The numbers are not contiguous, since 824 follows 779. The accessor name, the Cache slot and
    /// the DecodeString argument must therefore all carry the same number; an accessor that mixes
    /// them returns another text.
    /// </summary>
    public static string LookupString824() => Cache[824] ?? DecodeString(824);
    /// <summary>
    /// An empty string in the slot counts as cached, because ?? tests only for null.
    /// </summary>
    public static string LookupString898() => Cache[898] ?? DecodeString(898);
    public static string LookupString901() => Cache[901] ?? DecodeString(901);
    public static string LookupString902() => Cache[902] ?? DecodeString(902);
    public static string LookupString903() => Cache[903] ?? DecodeString(903);
    public static string LookupString904() => Cache[904] ?? DecodeString(904);
    public static string LookupString905() => Cache[905] ?? DecodeString(905);
    public static string LookupString906() => Cache[906] ?? DecodeString(906);
    public static string LookupString907() => Cache[907] ?? DecodeString(907);
    public static string LookupString908() => Cache[908] ?? DecodeString(908);
    public static string LookupString909() => Cache[909] ?? DecodeString(909);
    public static string LookupString910() => Cache[910] ?? DecodeString(910);
    public static string LookupString911() => Cache[911] ?? DecodeString(911);
    public static string LookupString922() => Cache[922] ?? DecodeString(922);
    public static string LookupString923() => Cache[923] ?? DecodeString(923);
    public static string LookupString924() => Cache[924] ?? DecodeString(924);
    public static string LookupString925() => Cache[925] ?? DecodeString(925);
    public static string LookupString926() => Cache[926] ?? DecodeString(926);
    public static string LookupString927() => Cache[927] ?? DecodeString(927);
    public static string LookupString928() => Cache[928] ?? DecodeString(928);
    public static string LookupString929() => Cache[929] ?? DecodeString(929);
    public static string LookupString930() => Cache[930] ?? DecodeString(930);
    public static string LookupString931() => Cache[931] ?? DecodeString(931);
    public static string LookupString932() => Cache[932] ?? DecodeString(932);
    public static string LookupString933() => Cache[933] ?? DecodeString(933);
    public static string LookupString934() => Cache[934] ?? DecodeString(934);
    public static string LookupString935() => Cache[935] ?? DecodeString(935);
    public static string LookupString936() => Cache[936] ?? DecodeString(936);
    public static string LookupString937() => Cache[937] ?? DecodeString(937);
    public static string LookupString938() => Cache[938] ?? DecodeString(938);
    public static string LookupString939() => Cache[939] ?? DecodeString(939);
    public static string LookupString940() => Cache[940] ?? DecodeString(940);
    public static string LookupString941() => Cache[941] ?? DecodeString(941);
    /// <summary>
    /// Numbers in the gap between 941 and 946 have no accessor here. A text in that gap needs its
    /// own accessor following this pattern, not a neighbouring one.
    /// </summary>
    public static string LookupString946() => Cache[946] ?? DecodeString(946);
    public static string LookupString948() => Cache[948] ?? DecodeString(948);
    public static string LookupString952() => Cache[952] ?? DecodeString(952);
    public static string LookupString953() => Cache[953] ?? DecodeString(953);
    public static string LookupString954() => Cache[954] ?? DecodeString(954);
    public static string LookupString957() => Cache[957] ?? DecodeString(957);
    public static string LookupString958() => Cache[958] ?? DecodeString(958);
    public static string LookupString963() => Cache[963] ?? DecodeString(963);
    public static string LookupString964() => Cache[964] ?? DecodeString(964);
    public static string LookupString965() => Cache[965] ?? DecodeString(965);
    public static string LookupString966() => Cache[966] ?? DecodeString(966);
    public static string LookupString967() => Cache[967] ?? DecodeString(967);
    public static string LookupString968() => Cache[968] ?? DecodeString(968);
    public static string LookupString969() => Cache[969] ?? DecodeString(969);
    public static string LookupString970() => Cache[970] ?? DecodeString(970);
    public static string LookupString971() => Cache[971] ?? DecodeString(971);
    public static string LookupString972() => Cache[972] ?? DecodeString(972);
    public static string LookupString973() => Cache[973] ?? DecodeString(973);
    public static string LookupString974() => Cache[974] ?? DecodeString(974);
    public static string LookupString975() => Cache[975] ?? DecodeString(975);
    public static string LookupString976() => Cache[976] ?? DecodeString(976);
    public static string LookupString977() => Cache[977] ?? DecodeString(977);
    public static string LookupString978() => Cache[978] ?? DecodeString(978);
    public static string LookupString979() => Cache[979] ?? DecodeString(979);
    public static string LookupString980() => Cache[980] ?? DecodeString(980);
    public static string LookupString981() => Cache[981] ?? DecodeString(981);
    public static string LookupString982() => Cache[982] ?? DecodeString(982);
    public static string LookupString983() => Cache[983] ?? DecodeString(983);
    public static string LookupString984() => Cache[984] ?? DecodeString(984);
    public static string LookupString985() => Cache[985] ?? DecodeString(985);
    public static string LookupString986() => Cache[986] ?? DecodeString(986);
    public static string LookupString987() => Cache[987] ?? DecodeString(987);
    public static string LookupString988() => Cache[988] ?? DecodeString(988);
    public static string LookupString989() => Cache[989] ?? DecodeString(989);
    public static string LookupString990() => Cache[990] ?? DecodeString(990);
    public static string LookupString991() => Cache[991] ?? DecodeString(991);
    public static string LookupString992() => Cache[992] ?? DecodeString(992);
    public static string LookupString993() => Cache[993] ?? DecodeString(993);
    public static string LookupString994() => Cache[994] ?? DecodeString(994);
    /// <summary>
    /// After 994 the next number is 1009, so from here on Cache, Offsets and Lengths must each hold
    /// more than 1009 entries.
    /// </summary>
    public static string LookupString1009() => Cache[1009] ?? DecodeString(1009);
    public static string LookupString1010() => Cache[1010] ?? DecodeString(1010);
    public static string LookupString1011() => Cache[1011] ?? DecodeString(1011);
    public static string LookupString1012() => Cache[1012] ?? DecodeString(1012);
    public static string LookupString1013() => Cache[1013] ?? DecodeString(1013);
    public static string LookupString1014() => Cache[1014] ?? DecodeString(1014);
    public static string LookupString1015() => Cache[1015] ?? DecodeString(1015);
    public static string LookupString1016() => Cache[1016] ?? DecodeString(1016);
    public static string LookupString1017() => Cache[1017] ?? DecodeString(1017);
    public static string LookupString1018() => Cache[1018] ?? DecodeString(1018);
    public static string LookupString1019() => Cache[1019] ?? DecodeString(1019);
    public static string LookupString1020() => Cache[1020] ?? DecodeString(1020);
    public static string LookupString1021() => Cache[1021] ?? DecodeString(1021);
    public static string LookupString1022() => Cache[1022] ?? DecodeString(1022);
    public static string LookupString1023() => Cache[1023] ?? DecodeString(1023);
    public static string LookupString1024() => Cache[1024] ?? DecodeString(1024);
    public static string LookupString1025() => Cache[1025] ?? DecodeString(1025);
    public static string LookupString1026() => Cache[1026] ?? DecodeString(1026);
    public static string LookupString1027() => Cache[1027] ?? DecodeString(1027);
    public static string LookupString1028() => Cache[1028] ?? DecodeString(1028);
    public static string LookupString1029() => Cache[1029] ?? DecodeString(1029);
    public static string LookupString1030() => Cache[1030] ?? DecodeString(1030);
    public static string LookupString1032() => Cache[1032] ?? DecodeString(1032);
    public static string LookupString1033() => Cache[1033] ?? DecodeString(1033);
    /// <summary>
    /// This is the highest number here, which is why Offsets and Lengths, like Cache, need at least
    /// 1035 entries.
    /// </summary>
    public static string LookupString1034() => Cache[1034] ?? DecodeString(1034);
}
