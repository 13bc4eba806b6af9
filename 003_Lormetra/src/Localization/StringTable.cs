/*
 * Holds a table of strings stored back to back as UTF-8 in one shared byte array, and decodes each
 * string only when it is first asked for. Each public accessor TextN checks slot N of Cache. On a
 * miss it calls DecodeString with its own index, byte offset and byte length; DecodeString decodes
 * that slice, stores the result in the slot and returns it, so later calls get the stored string
 * back. Both static arrays must be assigned before the first accessor runs. Cache needs at least
 * 375 slots, and EncodedBytes needs at least 12827 bytes, because each slice begins exactly where
 * the one before it ends.
 */
namespace Localization {
    using System.Runtime.InteropServices;
    
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal partial class StringTable {
        
        /// <summary>
        /// Backing store for every entry. The slices are packed with no gaps or separators, so
        /// slice N starts at the sum of the byte lengths of slices 0 through N-1. The last slice
        /// ends at byte 12827 (12806 + 21), which is the minimum length this array can have. If one
        /// entry's bytes change to a different length, every later offset shifts, and every
        /// hard-coded offset after that entry must be updated by the same amount.
        /// </summary>
        internal static byte[] EncodedBytes;
        
        /// <summary>
        /// One slot per accessor, indexed 0 through 374, so it needs at least 375 elements. A null
        /// slot means the entry has not been decoded yet, and a non-null slot is returned as it is.
        /// Setting a slot back to null makes the next call decode it again. If the array itself is
        /// null, every accessor throws NullReferenceException before any decoding happens.
        /// </summary>
        internal static string[] Cache;
        
        /// <summary>
        /// Decodes one slice and memoizes it. index picks the Cache slot, while offset and length
        /// are byte positions in EncodedBytes, not character counts. The method does no range
        /// checks of its own. It relies on Encoding.GetString, which throws ArgumentNullException
        /// for a null array and ArgumentOutOfRangeException when offset + length runs past the end.
        /// In either case nothing is stored, and the next call tries again.
        /// </summary>
        private static string DecodeString(int index, int offset, int length) {
            // UTF-8 is variable width, so the resulting String.Length can be smaller than length
            // whenever the slice holds multi-byte characters. The default Encoding.UTF8 replaces
            // invalid or cut-off sequences with U+FFFD instead of throwing. A wrong offset that
            // stays in bounds therefore shows up as garbled text, not as an exception.
            string text = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, length);
            // The store comes before the return, so the next call for this index takes the cached
            // side of the ?? operator. Two threads that both miss at the same moment may each
            // decode the slice. The later write replaces the earlier one with a string of the same
            // content, but the two callers can receive different instances.
            Cache[index]=text;
            return text;
        }
        
        /// <summary>
        /// First entry, at offset 0. Its 4 bytes end at byte 4, which is exactly where Text1
        /// begins. Every accessor has this shape: ?? returns the cached string when the slot is
        /// non-null, and only a null slot pays for decoding.
        /// </summary>
        public static string Text0() {
            return Cache[0] ?? DecodeString(0, 0, 4);
        }
        
        /// <summary>
        /// Chain check: 4 + 20 = 24, the offset of Text2. Each accessor passes its own number both
        /// as the Cache index and as DecodeString's index, so a copied accessor must have both
        /// updated.
        /// </summary>
        public static string Text1() {
            return Cache[1] ?? DecodeString(1, 4, 20);
        }
        
        /// <summary>
        /// 24 + 107 = 131, the start of Text3. Being 107 bytes long, this is one of the larger
        /// entries near the front of the table.
        /// </summary>
        public static string Text2() {
            return Cache[2] ?? DecodeString(2, 24, 107);
        }
        
        /// <summary>
        /// 131 + 20 = 151, where Text4 begins.
        /// </summary>
        public static string Text3() {
            return Cache[3] ?? DecodeString(3, 131, 20);
        }
        
        public static string Text4() {
            return Cache[4] ?? DecodeString(4, 151, 11);
        }
        
        /// <summary>
        /// 162 + 64 = 226, the offset Text6 uses.
        /// </summary>
        public static string Text5() {
            return Cache[5] ?? DecodeString(5, 162, 64);
        }
        
        public static string Text6() {
            return Cache[6] ?? DecodeString(6, 226, 5);
        }
        
        public static string Text7() {
            return Cache[7] ?? DecodeString(7, 231, 4);
        }
        
        /// <summary>
        /// 235 + 7 = 242, the start of Text9.
        /// </summary>
        public static string Text8() {
            return Cache[8] ?? DecodeString(8, 235, 7);
        }
        
        public static string Text9() {
            return Cache[9] ?? DecodeString(9, 242, 22);
        }
        
        /// <summary>
        /// A 2-byte slice, 264 to 266. Two bytes decode to at most two characters, and to one if
        /// they form a single two-byte UTF-8 sequence.
        /// </summary>
        public static string Text10() {
            return Cache[10] ?? DecodeString(10, 264, 2);
        }
        
        /// <summary>
        /// Another 2-byte slice, 266 to 268. It sits right after Text10 and is a separate entry
        /// with its own cache slot, even though the lengths match.
        /// </summary>
        public static string Text11() {
            return Cache[11] ?? DecodeString(11, 266, 2);
        }
        
        public static string Text12() {
            return Cache[12] ?? DecodeString(12, 268, 33);
        }
        
        public static string Text13() {
            return Cache[13] ?? DecodeString(13, 301, 16);
        }
        
        public static string Text14() {
            return Cache[14] ?? DecodeString(14, 317, 43);
        }
        
        public static string Text15() {
            return Cache[15] ?? DecodeString(15, 360, 8);
        }
        
        public static string Text16() {
            return Cache[16] ?? DecodeString(16, 368, 24);
        }
        
        /// <summary>
        /// A 1-byte slice at 392. It decodes to a single character, and it still gets its own slot,
        /// so even a one-character entry is decoded once and then cached.
        /// </summary>
        public static string Text17() {
            return Cache[17] ?? DecodeString(17, 392, 1);
        }
        
        /// <summary>
        /// 393 + 30 = 423, the start of Text19.
        /// </summary>
        public static string Text18() {
            return Cache[18] ?? DecodeString(18, 393, 30);
        }
        
        public static string Text19() {
            return Cache[19] ?? DecodeString(19, 423, 12);
        }
        
        public static string Text20() {
            return Cache[20] ?? DecodeString(20, 435, 26);
        }
        
        public static string Text21() {
            return Cache[21] ?? DecodeString(21, 461, 11);
        }
        
        /// <summary>
        /// 472 + 48 = 520, where Text23 begins.
        /// </summary>
        public static string Text22() {
            return Cache[22] ?? DecodeString(22, 472, 48);
        }
        
        public static string Text23() {
            return Cache[23] ?? DecodeString(23, 520, 15);
        }
        
        /// <summary>
        /// A 1-byte slice at 535, directly followed by Text25 at 536.
        /// </summary>
        public static string Text24() {
            return Cache[24] ?? DecodeString(24, 535, 1);
        }
        
        public static string Text25() {
            return Cache[25] ?? DecodeString(25, 536, 22);
        }
        
        /// <summary>
        /// 558 + 48 = 606, the offset of Text27. It has the same length as Text22 but covers
        /// different bytes.
        /// </summary>
        public static string Text26() {
            return Cache[26] ?? DecodeString(26, 558, 48);
        }
        
        public static string Text27() {
            return Cache[27] ?? DecodeString(27, 606, 17);
        }
        
        public static string Text28() {
            return Cache[28] ?? DecodeString(28, 623, 40);
        }
        
        public static string Text29() {
            return Cache[29] ?? DecodeString(29, 663, 32);
        }
        
        /// <summary>
        /// A 1-byte slice at 695, ending at 696 where Text31 starts.
        /// </summary>
        public static string Text30() {
            return Cache[30] ?? DecodeString(30, 695, 1);
        }
        
        public static string Text31() {
            return Cache[31] ?? DecodeString(31, 696, 11);
        }
        
        /// <summary>
        /// 707 + 112 = 819, where Text33 begins. This is the first entry longer than 110 bytes.
        /// </summary>
        public static string Text32() {
            return Cache[32] ?? DecodeString(32, 707, 112);
        }
        
        public static string Text33() {
            return Cache[33] ?? DecodeString(33, 819, 13);
        }
        
        /// <summary>
        /// A 1-byte slice at 832, between Text33 and Text35.
        /// </summary>
        public static string Text34() {
            return Cache[34] ?? DecodeString(34, 832, 1);
        }
        
        public static string Text35() {
            return Cache[35] ?? DecodeString(35, 833, 17);
        }
        
        /// <summary>
        /// 850 + 108 = 958, the start of Text37.
        /// </summary>
        public static string Text36() {
            return Cache[36] ?? DecodeString(36, 850, 108);
        }
        
        public static string Text37() {
            return Cache[37] ?? DecodeString(37, 958, 28);
        }
        
        public static string Text38() {
            return Cache[38] ?? DecodeString(38, 986, 29);
        }
        
        public static string Text39() {
            return Cache[39] ?? DecodeString(39, 1015, 5);
        }
        
        public static string Text40() {
            return Cache[40] ?? DecodeString(40, 1020, 27);
        }
        
        public static string Text41() {
            return Cache[41] ?? DecodeString(41, 1047, 33);
        }
        
        public static string Text42() {
            return Cache[42] ?? DecodeString(42, 1080, 29);
        }
        
        public static string Text43() {
            return Cache[43] ?? DecodeString(43, 1109, 27);
        }
        
        public static string Text44() {
            return Cache[44] ?? DecodeString(44, 1136, 8);
        }
        
        public static string Text45() {
            return Cache[45] ?? DecodeString(45, 1144, 7);
        }
        
        /// <summary>
        /// 1151 + 105 = 1256, where Text47 begins.
        /// </summary>
        public static string Text46() {
            return Cache[46] ?? DecodeString(46, 1151, 105);
        }
        
        public static string Text47() {
            return Cache[47] ?? DecodeString(47, 1256, 4);
        }
        
        /// <summary>
        /// 1260 + 110 = 1370, the offset of Text49.
        /// </summary>
        public static string Text48() {
            return Cache[48] ?? DecodeString(48, 1260, 110);
        }
        
        public static string Text49() {
            return Cache[49] ?? DecodeString(49, 1370, 5);
        }
        
        /// <summary>
        /// 1375 + 109 = 1484, the start of Text51.
        /// </summary>
        public static string Text50() {
            return Cache[50] ?? DecodeString(50, 1375, 109);
        }
        
        /// <summary>
        /// 1484 + 68 = 1552. Text52 also has 68 bytes, starting at 1552, so the two entries cover
        /// adjacent, non-overlapping ranges.
        /// </summary>
        public static string Text51() {
            return Cache[51] ?? DecodeString(51, 1484, 68);
        }
        
        public static string Text52() {
            return Cache[52] ?? DecodeString(52, 1552, 68);
        }
        
        /// <summary>
        /// 1620 + 65 = 1685, where Text54 begins with the same length of 65.
        /// </summary>
        public static string Text53() {
            return Cache[53] ?? DecodeString(53, 1620, 65);
        }
        
        public static string Text54() {
            return Cache[54] ?? DecodeString(54, 1685, 65);
        }
        
        /// <summary>
        /// 1750 + 66 = 1816. Text56 repeats the length 66 and ends at 1882.
        /// </summary>
        public static string Text55() {
            return Cache[55] ?? DecodeString(55, 1750, 66);
        }
        
        public static string Text56() {
            return Cache[56] ?? DecodeString(56, 1816, 66);
        }
        
        public static string Text57() {
            return Cache[57] ?? DecodeString(57, 1882, 24);
        }
        
        public static string Text58() {
            return Cache[58] ?? DecodeString(58, 1906, 21);
        }
        
        public static string Text59() {
            return Cache[59] ?? DecodeString(59, 1927, 23);
        }
        
        public static string Text60() {
            return Cache[60] ?? DecodeString(60, 1950, 28);
        }
        
        public static string Text61() {
            return Cache[61] ?? DecodeString(61, 1978, 23);
        }
        
        public static string Text62() {
            return Cache[62] ?? DecodeString(62, 2001, 32);
        }
        
        /// <summary>
        /// 2033 + 60 = 2093, the start of Text64.
        /// </summary>
        public static string Text63() {
            return Cache[63] ?? DecodeString(63, 2033, 60);
        }
        
        public static string Text64() {
            return Cache[64] ?? DecodeString(64, 2093, 6);
        }
        
        public static string Text65() {
            return Cache[65] ?? DecodeString(65, 2099, 8);
        }
        
        public static string Text66() {
            return Cache[66] ?? DecodeString(66, 2107, 10);
        }
        
        /// <summary>
        /// 2117 + 98 = 2215, where Text68 begins.
        /// </summary>
        public static string Text67() {
            return Cache[67] ?? DecodeString(67, 2117, 98);
        }
        
        public static string Text68() {
            return Cache[68] ?? DecodeString(68, 2215, 27);
        }
        
        public static string Text69() {
            return Cache[69] ?? DecodeString(69, 2242, 66);
        }
        
        public static string Text70() {
            return Cache[70] ?? DecodeString(70, 2308, 25);
        }
        
        /// <summary>
        /// 2333 + 116 = 2449, the start of Text72. This ties with Text79 for the longest entry so
        /// far.
        /// </summary>
        public static string Text71() {
            return Cache[71] ?? DecodeString(71, 2333, 116);
        }
        
        public static string Text72() {
            return Cache[72] ?? DecodeString(72, 2449, 7);
        }
        
        /// <summary>
        /// 2456 + 75 = 2531, the offset of Text74.
        /// </summary>
        public static string Text73() {
            return Cache[73] ?? DecodeString(73, 2456, 75);
        }
        
        public static string Text74() {
            return Cache[74] ?? DecodeString(74, 2531, 36);
        }
        
        public static string Text75() {
            return Cache[75] ?? DecodeString(75, 2567, 40);
        }
        
        public static string Text76() {
            return Cache[76] ?? DecodeString(76, 2607, 36);
        }
        
        public static string Text77() {
            return Cache[77] ?? DecodeString(77, 2643, 27);
        }
        
        public static string Text78() {
            return Cache[78] ?? DecodeString(78, 2670, 55);
        }
        
        /// <summary>
        /// 2725 + 116 = 2841, where Text80 begins.
        /// </summary>
        public static string Text79() {
            return Cache[79] ?? DecodeString(79, 2725, 116);
        }
        
        /// <summary>
        /// 2841 + 76 = 2917, the start of Text81.
        /// </summary>
        public static string Text80() {
            return Cache[80] ?? DecodeString(80, 2841, 76);
        }
        
        public static string Text81() {
            return Cache[81] ?? DecodeString(81, 2917, 36);
        }
        
        public static string Text82() {
            return Cache[82] ?? DecodeString(82, 2953, 40);
        }
        
        public static string Text83() {
            return Cache[83] ?? DecodeString(83, 2993, 36);
        }
        
        public static string Text84() {
            return Cache[84] ?? DecodeString(84, 3029, 20);
        }
        
        /// <summary>
        /// 3049 + 111 = 3160, the offset Text86 uses.
        /// </summary>
        public static string Text85() {
            return Cache[85] ?? DecodeString(85, 3049, 111);
        }
        
        public static string Text86() {
            return Cache[86] ?? DecodeString(86, 3160, 15);
        }
        
        public static string Text87() {
            return Cache[87] ?? DecodeString(87, 3175, 17);
        }
        
        public static string Text88() {
            return Cache[88] ?? DecodeString(88, 3192, 11);
        }
        
        public static string Text89() {
            return Cache[89] ?? DecodeString(89, 3203, 7);
        }
        
        public static string Text90() {
            return Cache[90] ?? DecodeString(90, 3210, 6);
        }
        
        /// <summary>
        /// 3216 + 77 = 3293, where Text92 begins.
        /// </summary>
        public static string Text91() {
            return Cache[91] ?? DecodeString(91, 3216, 77);
        }
        
        public static string Text92() {
            return Cache[92] ?? DecodeString(92, 3293, 36);
        }
        
        public static string Text93() {
            return Cache[93] ?? DecodeString(93, 3329, 44);
        }
        
        public static string Text94() {
            return Cache[94] ?? DecodeString(94, 3373, 21);
        }
        
        /// <summary>
        /// 3394 + 106 = 3500, the start of Text96.
        /// </summary>
        public static string Text95() {
            return Cache[95] ?? DecodeString(95, 3394, 106);
        }
        
        public static string Text96() {
            return Cache[96] ?? DecodeString(96, 3500, 22);
        }
        
        public static string Text97() {
            return Cache[97] ?? DecodeString(97, 3522, 17);
        }
        
        public static string Text98() {
            return Cache[98] ?? DecodeString(98, 3539, 16);
        }
        
        /// <summary>
        /// This entry and Text100, Text101 and Text102 are each 9 bytes and run back to back: 3555,
        /// 3564, 3573, 3582, ending at 3591.
        /// </summary>
        public static string Text99() {
            return Cache[99] ?? DecodeString(99, 3555, 9);
        }
        
        public static string Text100() {
            return Cache[100] ?? DecodeString(100, 3564, 9);
        }
        
        public static string Text101() {
            return Cache[101] ?? DecodeString(101, 3573, 9);
        }
        
        public static string Text102() {
            return Cache[102] ?? DecodeString(102, 3582, 9);
        }
        
        public static string Text103() {
            return Cache[103] ?? DecodeString(103, 3591, 11);
        }
        
        /// <summary>
        /// Text104, Text105 and Text106 each span 23 bytes: 3602 to 3625, 3625 to 3648, and 3648 to
        /// 3671.
        /// </summary>
        public static string Text104() {
            return Cache[104] ?? DecodeString(104, 3602, 23);
        }
        
        public static string Text105() {
            return Cache[105] ?? DecodeString(105, 3625, 23);
        }
        
        public static string Text106() {
            return Cache[106] ?? DecodeString(106, 3648, 23);
        }
        
        public static string Text107() {
            return Cache[107] ?? DecodeString(107, 3671, 19);
        }
        
        public static string Text108() {
            return Cache[108] ?? DecodeString(108, 3690, 20);
        }
        
        public static string Text109() {
            return Cache[109] ?? DecodeString(109, 3710, 10);
        }
        
        public static string Text110() {
            return Cache[110] ?? DecodeString(110, 3720, 26);
        }
        
        public static string Text111() {
            return Cache[111] ?? DecodeString(111, 3746, 22);
        }
        
        /// <summary>
        /// Text112, Text113 and Text114 each take 33 bytes, together covering 3768 to 3867 (3 × 33
        /// = 99).
        /// </summary>
        public static string Text112() {
            return Cache[112] ?? DecodeString(112, 3768, 33);
        }
        
        public static string Text113() {
            return Cache[113] ?? DecodeString(113, 3801, 33);
        }
        
        public static string Text114() {
            return Cache[114] ?? DecodeString(114, 3834, 33);
        }
        
        public static string Text115() {
            return Cache[115] ?? DecodeString(115, 3867, 29);
        }
        
        public static string Text116() {
            return Cache[116] ?? DecodeString(116, 3896, 29);
        }
        
        public static string Text117() {
            return Cache[117] ?? DecodeString(117, 3925, 21);
        }
        
        public static string Text118() {
            return Cache[118] ?? DecodeString(118, 3946, 35);
        }
        
        public static string Text119() {
            return Cache[119] ?? DecodeString(119, 3981, 29);
        }
        
        /// <summary>
        /// Text120, Text121 and Text122 are 40 bytes each, covering 4010 to 4130.
        /// </summary>
        public static string Text120() {
            return Cache[120] ?? DecodeString(120, 4010, 40);
        }
        
        public static string Text121() {
            return Cache[121] ?? DecodeString(121, 4050, 40);
        }
        
        public static string Text122() {
            return Cache[122] ?? DecodeString(122, 4090, 40);
        }
        
        public static string Text123() {
            return Cache[123] ?? DecodeString(123, 4130, 36);
        }
        
        public static string Text124() {
            return Cache[124] ?? DecodeString(124, 4166, 36);
        }
        
        public static string Text125() {
            return Cache[125] ?? DecodeString(125, 4202, 28);
        }
        
        public static string Text126() {
            return Cache[126] ?? DecodeString(126, 4230, 42);
        }
        
        public static string Text127() {
            return Cache[127] ?? DecodeString(127, 4272, 26);
        }
        
        public static string Text128() {
            return Cache[128] ?? DecodeString(128, 4298, 36);
        }
        
        public static string Text129() {
            return Cache[129] ?? DecodeString(129, 4334, 25);
        }
        
        public static string Text130() {
            return Cache[130] ?? DecodeString(130, 4359, 29);
        }
        
        public static string Text131() {
            return Cache[131] ?? DecodeString(131, 4388, 7);
        }
        
        /// <summary>
        /// 4395 + 113 = 4508, the start of Text133.
        /// </summary>
        public static string Text132() {
            return Cache[132] ?? DecodeString(132, 4395, 113);
        }
        
        public static string Text133() {
            return Cache[133] ?? DecodeString(133, 4508, 10);
        }
        
        public static string Text134() {
            return Cache[134] ?? DecodeString(134, 4518, 13);
        }
        
        public static string Text135() {
            return Cache[135] ?? DecodeString(135, 4531, 10);
        }
        
        public static string Text136() {
            return Cache[136] ?? DecodeString(136, 4541, 21);
        }
        
        public static string Text137() {
            return Cache[137] ?? DecodeString(137, 4562, 19);
        }
        
        public static string Text138() {
            return Cache[138] ?? DecodeString(138, 4581, 19);
        }
        
        public static string Text139() {
            return Cache[139] ?? DecodeString(139, 4600, 15);
        }
        
        public static string Text140() {
            return Cache[140] ?? DecodeString(140, 4615, 36);
        }
        
        public static string Text141() {
            return Cache[141] ?? DecodeString(141, 4651, 49);
        }
        
        /// <summary>
        /// 4700 + 57 = 4757, where Text143 begins.
        /// </summary>
        public static string Text142() {
            return Cache[142] ?? DecodeString(142, 4700, 57);
        }
        
        public static string Text143() {
            return Cache[143] ?? DecodeString(143, 4757, 29);
        }
        
        public static string Text144() {
            return Cache[144] ?? DecodeString(144, 4786, 12);
        }
        
        public static string Text145() {
            return Cache[145] ?? DecodeString(145, 4798, 10);
        }
        
        public static string Text146() {
            return Cache[146] ?? DecodeString(146, 4808, 12);
        }
        
        public static string Text147() {
            return Cache[147] ?? DecodeString(147, 4820, 8);
        }
        
        public static string Text148() {
            return Cache[148] ?? DecodeString(148, 4828, 9);
        }
        
        public static string Text149() {
            return Cache[149] ?? DecodeString(149, 4837, 5);
        }
        
        public static string Text150() {
            return Cache[150] ?? DecodeString(150, 4842, 12);
        }
        
        public static string Text151() {
            return Cache[151] ?? DecodeString(151, 4854, 8);
        }
        
        public static string Text152() {
            return Cache[152] ?? DecodeString(152, 4862, 18);
        }
        
        public static string Text153() {
            return Cache[153] ?? DecodeString(153, 4880, 14);
        }
        
        public static string Text154() {
            return Cache[154] ?? DecodeString(154, 4894, 12);
        }
        
        public static string Text155() {
            return Cache[155] ?? DecodeString(155, 4906, 7);
        }
        
        public static string Text156() {
            return Cache[156] ?? DecodeString(156, 4913, 7);
        }
        
        /// <summary>
        /// A 3-byte slice, 4920 to 4923. It yields at most three characters, and fewer if the bytes
        /// form a multi-byte sequence.
        /// </summary>
        public static string Text157() {
            return Cache[157] ?? DecodeString(157, 4920, 3);
        }
        
        public static string Text158() {
            return Cache[158] ?? DecodeString(158, 4923, 14);
        }
        
        public static string Text159() {
            return Cache[159] ?? DecodeString(159, 4937, 10);
        }
        
        public static string Text160() {
            return Cache[160] ?? DecodeString(160, 4947, 14);
        }
        
        public static string Text161() {
            return Cache[161] ?? DecodeString(161, 4961, 7);
        }
        
        public static string Text162() {
            return Cache[162] ?? DecodeString(162, 4968, 22);
        }
        
        public static string Text163() {
            return Cache[163] ?? DecodeString(163, 4990, 12);
        }
        
        public static string Text164() {
            return Cache[164] ?? DecodeString(164, 5002, 19);
        }
        
        public static string Text165() {
            return Cache[165] ?? DecodeString(165, 5021, 13);
        }
        
        public static string Text166() {
            return Cache[166] ?? DecodeString(166, 5034, 18);
        }
        
        public static string Text167() {
            return Cache[167] ?? DecodeString(167, 5052, 19);
        }
        
        public static string Text168() {
            return Cache[168] ?? DecodeString(168, 5071, 10);
        }
        
        public static string Text169() {
            return Cache[169] ?? DecodeString(169, 5081, 19);
        }
        
        public static string Text170() {
            return Cache[170] ?? DecodeString(170, 5100, 6);
        }
        
        public static string Text171() {
            return Cache[171] ?? DecodeString(171, 5106, 15);
        }
        
        public static string Text172() {
            return Cache[172] ?? DecodeString(172, 5121, 16);
        }
        
        public static string Text173() {
            return Cache[173] ?? DecodeString(173, 5137, 10);
        }
        
        /// <summary>
        /// Another 3-byte slice, 5147 to 5150, followed by Text175.
        /// </summary>
        public static string Text174() {
            return Cache[174] ?? DecodeString(174, 5147, 3);
        }
        
        public static string Text175() {
            return Cache[175] ?? DecodeString(175, 5150, 21);
        }
        
        public static string Text176() {
            return Cache[176] ?? DecodeString(176, 5171, 15);
        }
        
        public static string Text177() {
            return Cache[177] ?? DecodeString(177, 5186, 13);
        }
        
        public static string Text178() {
            return Cache[178] ?? DecodeString(178, 5199, 16);
        }
        
        public static string Text179() {
            return Cache[179] ?? DecodeString(179, 5215, 23);
        }
        
        public static string Text180() {
            return Cache[180] ?? DecodeString(180, 5238, 9);
        }
        
        public static string Text181() {
            return Cache[181] ?? DecodeString(181, 5247, 13);
        }
        
        public static string Text182() {
            return Cache[182] ?? DecodeString(182, 5260, 6);
        }
        
        public static string Text183() {
            return Cache[183] ?? DecodeString(183, 5266, 14);
        }
        
        public static string Text184() {
            return Cache[184] ?? DecodeString(184, 5280, 7);
        }
        
        public static string Text185() {
            return Cache[185] ?? DecodeString(185, 5287, 15);
        }
        
        public static string Text186() {
            return Cache[186] ?? DecodeString(186, 5302, 8);
        }
        
        public static string Text187() {
            return Cache[187] ?? DecodeString(187, 5310, 9);
        }
        
        /// <summary>
        /// A 2-byte slice at 5319, ending at 5321 where Text189 begins.
        /// </summary>
        public static string Text188() {
            return Cache[188] ?? DecodeString(188, 5319, 2);
        }
        
        public static string Text189() {
            return Cache[189] ?? DecodeString(189, 5321, 10);
        }
        
        /// <summary>
        /// 5331 + 3 = 5334, the start of Text191.
        /// </summary>
        public static string Text190() {
            return Cache[190] ?? DecodeString(190, 5331, 3);
        }
        
        public static string Text191() {
            return Cache[191] ?? DecodeString(191, 5334, 9);
        }
        
        /// <summary>
        /// A 2-byte slice, 5343 to 5345.
        /// </summary>
        public static string Text192() {
            return Cache[192] ?? DecodeString(192, 5343, 2);
        }
        
        public static string Text193() {
            return Cache[193] ?? DecodeString(193, 5345, 22);
        }
        
        public static string Text194() {
            return Cache[194] ?? DecodeString(194, 5367, 6);
        }
        
        public static string Text195() {
            return Cache[195] ?? DecodeString(195, 5373, 29);
        }
        
        public static string Text196() {
            return Cache[196] ?? DecodeString(196, 5402, 13);
        }
        
        public static string Text197() {
            return Cache[197] ?? DecodeString(197, 5415, 23);
        }
        
        public static string Text198() {
            return Cache[198] ?? DecodeString(198, 5438, 7);
        }
        
        public static string Text199() {
            return Cache[199] ?? DecodeString(199, 5445, 24);
        }
        
        public static string Text200() {
            return Cache[200] ?? DecodeString(200, 5469, 22);
        }
        
        public static string Text201() {
            return Cache[201] ?? DecodeString(201, 5491, 9);
        }
        
        public static string Text202() {
            return Cache[202] ?? DecodeString(202, 5500, 26);
        }
        
        public static string Text203() {
            return Cache[203] ?? DecodeString(203, 5526, 13);
        }
        
        public static string Text204() {
            return Cache[204] ?? DecodeString(204, 5539, 29);
        }
        
        public static string Text205() {
            return Cache[205] ?? DecodeString(205, 5568, 16);
        }
        
        public static string Text206() {
            return Cache[206] ?? DecodeString(206, 5584, 21);
        }
        
        public static string Text207() {
            return Cache[207] ?? DecodeString(207, 5605, 7);
        }
        
        public static string Text208() {
            return Cache[208] ?? DecodeString(208, 5612, 27);
        }
        
        public static string Text209() {
            return Cache[209] ?? DecodeString(209, 5639, 17);
        }
        
        public static string Text210() {
            return Cache[210] ?? DecodeString(210, 5656, 18);
        }
        
        /// <summary>
        /// 5674 + 4 = 5678, where Text212 begins.
        /// </summary>
        public static string Text211() {
            return Cache[211] ?? DecodeString(211, 5674, 4);
        }
        
        public static string Text212() {
            return Cache[212] ?? DecodeString(212, 5678, 27);
        }
        
        public static string Text213() {
            return Cache[213] ?? DecodeString(213, 5705, 13);
        }
        
        public static string Text214() {
            return Cache[214] ?? DecodeString(214, 5718, 20);
        }
        
        public static string Text215() {
            return Cache[215] ?? DecodeString(215, 5738, 6);
        }
        
        public static string Text216() {
            return Cache[216] ?? DecodeString(216, 5744, 19);
        }
        
        public static string Text217() {
            return Cache[217] ?? DecodeString(217, 5763, 5);
        }
        
        public static string Text218() {
            return Cache[218] ?? DecodeString(218, 5768, 24);
        }
        
        public static string Text219() {
            return Cache[219] ?? DecodeString(219, 5792, 11);
        }
        
        public static string Text220() {
            return Cache[220] ?? DecodeString(220, 5803, 10);
        }
        
        public static string Text221() {
            return Cache[221] ?? DecodeString(221, 5813, 9);
        }
        
        public static string Text222() {
            return Cache[222] ?? DecodeString(222, 5822, 11);
        }
        
        /// <summary>
        /// 5833 + 69 = 5902, the offset of Text224.
        /// </summary>
        public static string Text223() {
            return Cache[223] ?? DecodeString(223, 5833, 69);
        }
        
        public static string Text224() {
            return Cache[224] ?? DecodeString(224, 5902, 14);
        }
        
        public static string Text225() {
            return Cache[225] ?? DecodeString(225, 5916, 29);
        }
        
        public static string Text226() {
            return Cache[226] ?? DecodeString(226, 5945, 19);
        }
        
        /// <summary>
        /// 5964 + 87 = 6051, the start of Text228.
        /// </summary>
        public static string Text227() {
            return Cache[227] ?? DecodeString(227, 5964, 87);
        }
        
        public static string Text228() {
            return Cache[228] ?? DecodeString(228, 6051, 20);
        }
        
        public static string Text229() {
            return Cache[229] ?? DecodeString(229, 6071, 7);
        }
        
        public static string Text230() {
            return Cache[230] ?? DecodeString(230, 6078, 18);
        }
        
        public static string Text231() {
            return Cache[231] ?? DecodeString(231, 6096, 5);
        }
        
        public static string Text232() {
            return Cache[232] ?? DecodeString(232, 6101, 28);
        }
        
        public static string Text233() {
            return Cache[233] ?? DecodeString(233, 6129, 20);
        }
        
        public static string Text234() {
            return Cache[234] ?? DecodeString(234, 6149, 30);
        }
        
        public static string Text235() {
            return Cache[235] ?? DecodeString(235, 6179, 19);
        }
        
        public static string Text236() {
            return Cache[236] ?? DecodeString(236, 6198, 29);
        }
        
        public static string Text237() {
            return Cache[237] ?? DecodeString(237, 6227, 21);
        }
        
        public static string Text238() {
            return Cache[238] ?? DecodeString(238, 6248, 31);
        }
        
        public static string Text239() {
            return Cache[239] ?? DecodeString(239, 6279, 28);
        }
        
        public static string Text240() {
            return Cache[240] ?? DecodeString(240, 6307, 27);
        }
        
        public static string Text241() {
            return Cache[241] ?? DecodeString(241, 6334, 16);
        }
        
        public static string Text242() {
            return Cache[242] ?? DecodeString(242, 6350, 26);
        }
        
        /// <summary>
        /// 6376 + 87 = 6463, where Text244 begins. It has the same length as Text227 but occupies
        /// different bytes.
        /// </summary>
        public static string Text243() {
            return Cache[243] ?? DecodeString(243, 6376, 87);
        }
        
        public static string Text244() {
            return Cache[244] ?? DecodeString(244, 6463, 24);
        }
        
        public static string Text245() {
            return Cache[245] ?? DecodeString(245, 6487, 10);
        }
        
        public static string Text246() {
            return Cache[246] ?? DecodeString(246, 6497, 27);
        }
        
        public static string Text247() {
            return Cache[247] ?? DecodeString(247, 6524, 6);
        }
        
        public static string Text248() {
            return Cache[248] ?? DecodeString(248, 6530, 37);
        }
        
        public static string Text249() {
            return Cache[249] ?? DecodeString(249, 6567, 40);
        }
        
        public static string Text250() {
            return Cache[250] ?? DecodeString(250, 6607, 24);
        }
        
        public static string Text251() {
            return Cache[251] ?? DecodeString(251, 6631, 12);
        }
        
        public static string Text252() {
            return Cache[252] ?? DecodeString(252, 6643, 30);
        }
        
        /// <summary>
        /// 6673 + 60 = 6733, the offset of Text254.
        /// </summary>
        public static string Text253() {
            return Cache[253] ?? DecodeString(253, 6673, 60);
        }
        
        public static string Text254() {
            return Cache[254] ?? DecodeString(254, 6733, 26);
        }
        
        /// <summary>
        /// 6759 + 77 = 6836, the start of Text256.
        /// </summary>
        public static string Text255() {
            return Cache[255] ?? DecodeString(255, 6759, 77);
        }
        
        public static string Text256() {
            return Cache[256] ?? DecodeString(256, 6836, 23);
        }
        
        public static string Text257() {
            return Cache[257] ?? DecodeString(257, 6859, 11);
        }
        
        public static string Text258() {
            return Cache[258] ?? DecodeString(258, 6870, 29);
        }
        
        public static string Text259() {
            return Cache[259] ?? DecodeString(259, 6899, 36);
        }
        
        public static string Text260() {
            return Cache[260] ?? DecodeString(260, 6935, 28);
        }
        
        public static string Text261() {
            return Cache[261] ?? DecodeString(261, 6963, 16);
        }
        
        public static string Text262() {
            return Cache[262] ?? DecodeString(262, 6979, 34);
        }
        
        /// <summary>
        /// 7013 + 50 = 7063, where Text264 begins.
        /// </summary>
        public static string Text263() {
            return Cache[263] ?? DecodeString(263, 7013, 50);
        }
        
        public static string Text264() {
            return Cache[264] ?? DecodeString(264, 7063, 25);
        }
        
        public static string Text265() {
            return Cache[265] ?? DecodeString(265, 7088, 13);
        }
        
        public static string Text266() {
            return Cache[266] ?? DecodeString(266, 7101, 31);
        }
        
        public static string Text267() {
            return Cache[267] ?? DecodeString(267, 7132, 20);
        }
        
        public static string Text268() {
            return Cache[268] ?? DecodeString(268, 7152, 20);
        }
        
        /// <summary>
        /// 7172 + 61 = 7233, the start of Text270.
        /// </summary>
        public static string Text269() {
            return Cache[269] ?? DecodeString(269, 7172, 61);
        }
        
        public static string Text270() {
            return Cache[270] ?? DecodeString(270, 7233, 18);
        }
        
        public static string Text271() {
            return Cache[271] ?? DecodeString(271, 7251, 13);
        }
        
        public static string Text272() {
            return Cache[272] ?? DecodeString(272, 7264, 23);
        }
        
        public static string Text273() {
            return Cache[273] ?? DecodeString(273, 7287, 22);
        }
        
        public static string Text274() {
            return Cache[274] ?? DecodeString(274, 7309, 20);
        }
        
        public static string Text275() {
            return Cache[275] ?? DecodeString(275, 7329, 15);
        }
        
        public static string Text276() {
            return Cache[276] ?? DecodeString(276, 7344, 25);
        }
        
        public static string Text277() {
            return Cache[277] ?? DecodeString(277, 7369, 24);
        }
        
        public static string Text278() {
            return Cache[278] ?? DecodeString(278, 7393, 25);
        }
        
        public static string Text279() {
            return Cache[279] ?? DecodeString(279, 7418, 20);
        }
        
        public static string Text280() {
            return Cache[280] ?? DecodeString(280, 7438, 28);
        }
        
        public static string Text281() {
            return Cache[281] ?? DecodeString(281, 7466, 20);
        }
        
        public static string Text282() {
            return Cache[282] ?? DecodeString(282, 7486, 30);
        }
        
        public static string Text283() {
            return Cache[283] ?? DecodeString(283, 7516, 22);
        }
        
        public static string Text284() {
            return Cache[284] ?? DecodeString(284, 7538, 18);
        }
        
        public static string Text285() {
            return Cache[285] ?? DecodeString(285, 7556, 19);
        }
        
        public static string Text286() {
            return Cache[286] ?? DecodeString(286, 7575, 23);
        }
        
        public static string Text287() {
            return Cache[287] ?? DecodeString(287, 7598, 21);
        }
        
        /// <summary>
        /// 7619 + 49 = 7668, where Text289 begins.
        /// </summary>
        public static string Text288() {
            return Cache[288] ?? DecodeString(288, 7619, 49);
        }
        
        public static string Text289() {
            return Cache[289] ?? DecodeString(289, 7668, 22);
        }
        
        public static string Text290() {
            return Cache[290] ?? DecodeString(290, 7690, 26);
        }
        
        public static string Text291() {
            return Cache[291] ?? DecodeString(291, 7716, 24);
        }
        
        /// <summary>
        /// 7740 + 54 = 7794, the offset of Text293.
        /// </summary>
        public static string Text292() {
            return Cache[292] ?? DecodeString(292, 7740, 54);
        }
        
        public static string Text293() {
            return Cache[293] ?? DecodeString(293, 7794, 14);
        }
        
        public static string Text294() {
            return Cache[294] ?? DecodeString(294, 7808, 18);
        }
        
        public static string Text295() {
            return Cache[295] ?? DecodeString(295, 7826, 17);
        }
        
        public static string Text296() {
            return Cache[296] ?? DecodeString(296, 7843, 20);
        }
        
        public static string Text297() {
            return Cache[297] ?? DecodeString(297, 7863, 7);
        }
        
        public static string Text298() {
            return Cache[298] ?? DecodeString(298, 7870, 18);
        }
        
        public static string Text299() {
            return Cache[299] ?? DecodeString(299, 7888, 19);
        }
        
        public static string Text300() {
            return Cache[300] ?? DecodeString(300, 7907, 28);
        }
        
        public static string Text301() {
            return Cache[301] ?? DecodeString(301, 7935, 19);
        }
        
        public static string Text302() {
            return Cache[302] ?? DecodeString(302, 7954, 28);
        }
        
        public static string Text303() {
            return Cache[303] ?? DecodeString(303, 7982, 16);
        }
        
        public static string Text304() {
            return Cache[304] ?? DecodeString(304, 7998, 17);
        }
        
        /// <summary>
        /// 8015 + 45 = 8060, the start of Text306.
        /// </summary>
        public static string Text305() {
            return Cache[305] ?? DecodeString(305, 8015, 45);
        }
        
        public static string Text306() {
            return Cache[306] ?? DecodeString(306, 8060, 9);
        }
        
        public static string Text307() {
            return Cache[307] ?? DecodeString(307, 8069, 15);
        }
        
        public static string Text308() {
            return Cache[308] ?? DecodeString(308, 8084, 20);
        }
        
        public static string Text309() {
            return Cache[309] ?? DecodeString(309, 8104, 15);
        }
        
        public static string Text310() {
            return Cache[310] ?? DecodeString(310, 8119, 12);
        }
        
        public static string Text311() {
            return Cache[311] ?? DecodeString(311, 8131, 15);
        }
        
        public static string Text312() {
            return Cache[312] ?? DecodeString(312, 8146, 14);
        }
        
        public static string Text313() {
            return Cache[313] ?? DecodeString(313, 8160, 6);
        }
        
        public static string Text314() {
            return Cache[314] ?? DecodeString(314, 8166, 12);
        }
        
        /// <summary>
        /// 8178 + 4 = 8182, where Text316 begins.
        /// </summary>
        public static string Text315() {
            return Cache[315] ?? DecodeString(315, 8178, 4);
        }
        
        public static string Text316() {
            return Cache[316] ?? DecodeString(316, 8182, 14);
        }
        
        public static string Text317() {
            return Cache[317] ?? DecodeString(317, 8196, 6);
        }
        
        public static string Text318() {
            return Cache[318] ?? DecodeString(318, 8202, 21);
        }
        
        public static string Text319() {
            return Cache[319] ?? DecodeString(319, 8223, 13);
        }
        
        public static string Text320() {
            return Cache[320] ?? DecodeString(320, 8236, 15);
        }
        
        public static string Text321() {
            return Cache[321] ?? DecodeString(321, 8251, 7);
        }
        
        public static string Text322() {
            return Cache[322] ?? DecodeString(322, 8258, 16);
        }
        
        /// <summary>
        /// 8274 + 118 = 8392, the start of Text324. This is the first entry longer than 116 bytes.
        /// </summary>
        public static string Text323() {
            return Cache[323] ?? DecodeString(323, 8274, 118);
        }
        
        public static string Text324() {
            return Cache[324] ?? DecodeString(324, 8392, 27);
        }
        
        public static string Text325() {
            return Cache[325] ?? DecodeString(325, 8419, 21);
        }
        
        public static string Text326() {
            return Cache[326] ?? DecodeString(326, 8440, 19);
        }
        
        public static string Text327() {
            return Cache[327] ?? DecodeString(327, 8459, 20);
        }
        
        public static string Text328() {
            return Cache[328] ?? DecodeString(328, 8479, 18);
        }
        
        /// <summary>
        /// 8497 + 211 = 8708, the offset of Text330. From about here on, several entries exceed 200
        /// bytes.
        /// </summary>
        public static string Text329() {
            return Cache[329] ?? DecodeString(329, 8497, 211);
        }
        
        public static string Text330() {
            return Cache[330] ?? DecodeString(330, 8708, 19);
        }
        
        public static string Text331() {
            return Cache[331] ?? DecodeString(331, 8727, 15);
        }
        
        public static string Text332() {
            return Cache[332] ?? DecodeString(332, 8742, 18);
        }
        
        /// <summary>
        /// 8760 + 217 = 8977, where Text334 begins.
        /// </summary>
        public static string Text333() {
            return Cache[333] ?? DecodeString(333, 8760, 217);
        }
        
        public static string Text334() {
            return Cache[334] ?? DecodeString(334, 8977, 23);
        }
        
        public static string Text335() {
            return Cache[335] ?? DecodeString(335, 9000, 22);
        }
        
        /// <summary>
        /// 9022 + 264 = 9286, the start of Text337.
        /// </summary>
        public static string Text336() {
            return Cache[336] ?? DecodeString(336, 9022, 264);
        }
        
        public static string Text337() {
            return Cache[337] ?? DecodeString(337, 9286, 20);
        }
        
        public static string Text338() {
            return Cache[338] ?? DecodeString(338, 9306, 20);
        }
        
        /// <summary>
        /// 9326 + 168 = 9494, the offset Text340 uses.
        /// </summary>
        public static string Text339() {
            return Cache[339] ?? DecodeString(339, 9326, 168);
        }
        
        public static string Text340() {
            return Cache[340] ?? DecodeString(340, 9494, 22);
        }
        
        /// <summary>
        /// 9516 + 58 = 9574, where Text342 begins.
        /// </summary>
        public static string Text341() {
            return Cache[341] ?? DecodeString(341, 9516, 58);
        }
        
        public static string Text342() {
            return Cache[342] ?? DecodeString(342, 9574, 21);
        }
        
        /// <summary>
        /// 9595 + 136 = 9731, the start of Text344.
        /// </summary>
        public static string Text343() {
            return Cache[343] ?? DecodeString(343, 9595, 136);
        }
        
        public static string Text344() {
            return Cache[344] ?? DecodeString(344, 9731, 25);
        }
        
        /// <summary>
        /// 9756 + 45 = 9801, the offset of Text346.
        /// </summary>
        public static string Text345() {
            return Cache[345] ?? DecodeString(345, 9756, 45);
        }
        
        public static string Text346() {
            return Cache[346] ?? DecodeString(346, 9801, 27);
        }
        
        public static string Text347() {
            return Cache[347] ?? DecodeString(347, 9828, 20);
        }
        
        public static string Text348() {
            return Cache[348] ?? DecodeString(348, 9848, 26);
        }
        
        /// <summary>
        /// 9874 + 303 = 10177, where Text350 begins. This is the first entry over 300 bytes.
        /// </summary>
        public static string Text349() {
            return Cache[349] ?? DecodeString(349, 9874, 303);
        }
        
        public static string Text350() {
            return Cache[350] ?? DecodeString(350, 10177, 29);
        }
        
        public static string Text351() {
            return Cache[351] ?? DecodeString(351, 10206, 24);
        }
        
        public static string Text352() {
            return Cache[352] ?? DecodeString(352, 10230, 28);
        }
        
        /// <summary>
        /// 10258 + 202 = 10460, the start of Text354.
        /// </summary>
        public static string Text353() {
            return Cache[353] ?? DecodeString(353, 10258, 202);
        }
        
        public static string Text354() {
            return Cache[354] ?? DecodeString(354, 10460, 20);
        }
        
        public static string Text355() {
            return Cache[355] ?? DecodeString(355, 10480, 9);
        }
        
        public static string Text356() {
            return Cache[356] ?? DecodeString(356, 10489, 19);
        }
        
        /// <summary>
        /// 10508 + 285 = 10793, the offset of Text358.
        /// </summary>
        public static string Text357() {
            return Cache[357] ?? DecodeString(357, 10508, 285);
        }
        
        public static string Text358() {
            return Cache[358] ?? DecodeString(358, 10793, 26);
        }
        
        public static string Text359() {
            return Cache[359] ?? DecodeString(359, 10819, 16);
        }
        
        public static string Text360() {
            return Cache[360] ?? DecodeString(360, 10835, 26);
        }
        
        /// <summary>
        /// 10861 + 371 = 11232, where Text362 begins.
        /// </summary>
        public static string Text361() {
            return Cache[361] ?? DecodeString(361, 10861, 371);
        }
        
        public static string Text362() {
            return Cache[362] ?? DecodeString(362, 11232, 20);
        }
        
        /// <summary>
        /// 11252 + 245 = 11497, the start of Text364.
        /// </summary>
        public static string Text363() {
            return Cache[363] ?? DecodeString(363, 11252, 245);
        }
        
        public static string Text364() {
            return Cache[364] ?? DecodeString(364, 11497, 26);
        }
        
        /// <summary>
        /// 11523 + 217 = 11740, the offset of Text366. It has the same length as Text333 but covers
        /// different bytes.
        /// </summary>
        public static string Text365() {
            return Cache[365] ?? DecodeString(365, 11523, 217);
        }
        
        public static string Text366() {
            return Cache[366] ?? DecodeString(366, 11740, 28);
        }
        
        public static string Text367() {
            return Cache[367] ?? DecodeString(367, 11768, 32);
        }
        
        public static string Text368() {
            return Cache[368] ?? DecodeString(368, 11800, 27);
        }
        
        /// <summary>
        /// 11827 + 212 = 12039, where Text370 begins.
        /// </summary>
        public static string Text369() {
            return Cache[369] ?? DecodeString(369, 11827, 212);
        }
        
        public static string Text370() {
            return Cache[370] ?? DecodeString(370, 12039, 24);
        }
        
        public static string Text371() {
            return Cache[371] ?? DecodeString(371, 12063, 23);
        }
        
        /// <summary>
        /// The longest entry: 12086 + 698 = 12784, the start of Text373. Its decoded length in
        /// characters can be below 698 if it holds multi-byte characters.
        /// </summary>
        public static string Text372() {
            return Cache[372] ?? DecodeString(372, 12086, 698);
        }
        
        /// <summary>
        /// 12784 + 22 = 12806, the offset of the final entry.
        /// </summary>
        public static string Text373() {
            return Cache[373] ?? DecodeString(373, 12784, 22);
        }
        
        /// <summary>
        /// The last slice ends at 12806 + 21 = 12827, which sets the minimum size of EncodedBytes.
        /// Its cache index 374 sets the minimum Cache length at 375. A new entry appended after it
        /// would start at 12827 and use index 375.
        /// </summary>
        public static string Text374() {
            return Cache[374] ?? DecodeString(374, 12806, 21);
        }
    }
}
