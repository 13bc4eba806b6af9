#nullable disable
namespace Strings {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The add-in's hidden texts, declared in the pattern of 003's Localization.StringTable. The
    /// encoded table they are read from, its bytes and each text's offset and length, is not held
    /// in this repository, so nothing assigns EncodedBytes, Offsets, Lengths or Cache, and every
    /// accessor throws NullReferenceException where it is reached.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal partial class StringTable {
        
        /// <summary>
        /// Every text back to back as UTF-8, as in the encoded table.
        /// </summary>
        internal static byte[] EncodedBytes;
        
        /// <summary>
        /// Byte offset and byte length of each text in EncodedBytes, indexed by the accessor's
        /// number; they come with the encoded table.
        /// </summary>
        internal static int[] Offsets;
        
        /// <summary>
        /// Must have an entry at every index that Offsets has.
        /// </summary>
        internal static int[] Lengths;
        
        /// <summary>
        /// One slot per text (at least 223 entries); a null slot means not decoded yet.
        /// </summary>
        internal static string[] Cache;
        
        /// <summary>
        /// Accessors share one slot per number: the first call decodes the text and stores it, and
        /// later calls return the stored string. If two threads race, both decode the same bytes
        /// and store equal strings.
        /// </summary>
        private static string DecodeString(int index) {
            // Offsets[index] plus Lengths[index] must lie within EncodedBytes, or GetString throws
            // ArgumentOutOfRangeException. Invalid UTF-8 is replaced by U+FFFD, not rejected.
            string text = System.Text.Encoding.UTF8.GetString(EncodedBytes, Offsets[index], Lengths[index]);
            // Only a null slot counts as not decoded, so a text of length zero is also cached once
            // read.
            Cache[index]=text;
            return text;
        }
        
        /// <summary>
        /// An accessor's number is its slot in Cache, Offsets and Lengths. Renumbering one makes it
        /// read another text.
        /// </summary>
        public static string StringResource0() => Cache[0] ?? DecodeString(0);
        public static string StringResource1() => Cache[1] ?? DecodeString(1);
        public static string StringResource2() => Cache[2] ?? DecodeString(2);
        public static string StringResource3() => Cache[3] ?? DecodeString(3);
        public static string StringResource4() => Cache[4] ?? DecodeString(4);
        public static string StringResource5() => Cache[5] ?? DecodeString(5);
        public static string StringResource6() => Cache[6] ?? DecodeString(6);
        public static string StringResource7() => Cache[7] ?? DecodeString(7);
        public static string StringResource8() => Cache[8] ?? DecodeString(8);
        public static string StringResource9() => Cache[9] ?? DecodeString(9);
        public static string StringResource10() => Cache[10] ?? DecodeString(10);
        public static string StringResource11() => Cache[11] ?? DecodeString(11);
        public static string StringResource12() => Cache[12] ?? DecodeString(12);
        public static string StringResource13() => Cache[13] ?? DecodeString(13);
        public static string StringResource14() => Cache[14] ?? DecodeString(14);
        public static string StringResource15() => Cache[15] ?? DecodeString(15);
        public static string StringResource16() => Cache[16] ?? DecodeString(16);
        public static string StringResource17() => Cache[17] ?? DecodeString(17);
        public static string StringResource18() => Cache[18] ?? DecodeString(18);
        public static string StringResource19() => Cache[19] ?? DecodeString(19);
        public static string StringResource20() => Cache[20] ?? DecodeString(20);
        public static string StringResource21() => Cache[21] ?? DecodeString(21);
        public static string StringResource22() => Cache[22] ?? DecodeString(22);
        public static string StringResource23() => Cache[23] ?? DecodeString(23);
        public static string StringResource24() => Cache[24] ?? DecodeString(24);
        public static string StringResource25() => Cache[25] ?? DecodeString(25);
        public static string StringResource26() => Cache[26] ?? DecodeString(26);
        public static string StringResource27() => Cache[27] ?? DecodeString(27);
        public static string StringResource28() => Cache[28] ?? DecodeString(28);
        /// <summary>
        /// No accessor exists for 29 or 30; their slots stay unused here and must not be reused for
        /// other texts.
        /// </summary>
        public static string StringResource31() => Cache[31] ?? DecodeString(31);
        public static string StringResource32() => Cache[32] ?? DecodeString(32);
        public static string StringResource33() => Cache[33] ?? DecodeString(33);
        public static string StringResource34() => Cache[34] ?? DecodeString(34);
        public static string StringResource35() => Cache[35] ?? DecodeString(35);
        public static string StringResource36() => Cache[36] ?? DecodeString(36);
        public static string StringResource37() => Cache[37] ?? DecodeString(37);
        public static string StringResource38() => Cache[38] ?? DecodeString(38);
        public static string StringResource39() => Cache[39] ?? DecodeString(39);
        public static string StringResource40() => Cache[40] ?? DecodeString(40);
        public static string StringResource41() => Cache[41] ?? DecodeString(41);
        public static string StringResource42() => Cache[42] ?? DecodeString(42);
        public static string StringResource43() => Cache[43] ?? DecodeString(43);
        public static string StringResource44() => Cache[44] ?? DecodeString(44);
        public static string StringResource45() => Cache[45] ?? DecodeString(45);
        public static string StringResource46() => Cache[46] ?? DecodeString(46);
        public static string StringResource47() => Cache[47] ?? DecodeString(47);
        public static string StringResource48() => Cache[48] ?? DecodeString(48);
        public static string StringResource49() => Cache[49] ?? DecodeString(49);
        public static string StringResource50() => Cache[50] ?? DecodeString(50);
        public static string StringResource51() => Cache[51] ?? DecodeString(51);
        public static string StringResource52() => Cache[52] ?? DecodeString(52);
        public static string StringResource53() => Cache[53] ?? DecodeString(53);
        public static string StringResource54() => Cache[54] ?? DecodeString(54);
        public static string StringResource55() => Cache[55] ?? DecodeString(55);
        public static string StringResource56() => Cache[56] ?? DecodeString(56);
        public static string StringResource57() => Cache[57] ?? DecodeString(57);
        public static string StringResource58() => Cache[58] ?? DecodeString(58);
        public static string StringResource59() => Cache[59] ?? DecodeString(59);
        public static string StringResource60() => Cache[60] ?? DecodeString(60);
        public static string StringResource61() => Cache[61] ?? DecodeString(61);
        public static string StringResource62() => Cache[62] ?? DecodeString(62);
        public static string StringResource63() => Cache[63] ?? DecodeString(63);
        public static string StringResource64() => Cache[64] ?? DecodeString(64);
        public static string StringResource65() => Cache[65] ?? DecodeString(65);
        public static string StringResource66() => Cache[66] ?? DecodeString(66);
        public static string StringResource67() => Cache[67] ?? DecodeString(67);
        public static string StringResource68() => Cache[68] ?? DecodeString(68);
        public static string StringResource69() => Cache[69] ?? DecodeString(69);
        /// <summary>
        /// No accessor exists for 70 or 71.
        /// </summary>
        public static string StringResource72() => Cache[72] ?? DecodeString(72);
        public static string StringResource73() => Cache[73] ?? DecodeString(73);
        public static string StringResource74() => Cache[74] ?? DecodeString(74);
        public static string StringResource75() => Cache[75] ?? DecodeString(75);
        public static string StringResource76() => Cache[76] ?? DecodeString(76);
        public static string StringResource77() => Cache[77] ?? DecodeString(77);
        public static string StringResource78() => Cache[78] ?? DecodeString(78);
        public static string StringResource79() => Cache[79] ?? DecodeString(79);
        /// <summary>
        /// From here the numbers jump: 80 to 89, 91 to 99, 104 to 106 and 108 to 186 have no
        /// accessor.
        /// </summary>
        public static string StringResource90() => Cache[90] ?? DecodeString(90);
        public static string StringResource100() => Cache[100] ?? DecodeString(100);
        public static string StringResource101() => Cache[101] ?? DecodeString(101);
        public static string StringResource102() => Cache[102] ?? DecodeString(102);
        public static string StringResource103() => Cache[103] ?? DecodeString(103);
        public static string StringResource107() => Cache[107] ?? DecodeString(107);
        public static string StringResource187() => Cache[187] ?? DecodeString(187);
        public static string StringResource188() => Cache[188] ?? DecodeString(188);
        public static string StringResource189() => Cache[189] ?? DecodeString(189);
        public static string StringResource190() => Cache[190] ?? DecodeString(190);
        public static string StringResource191() => Cache[191] ?? DecodeString(191);
        public static string StringResource192() => Cache[192] ?? DecodeString(192);
        public static string StringResource193() => Cache[193] ?? DecodeString(193);
        public static string StringResource194() => Cache[194] ?? DecodeString(194);
        public static string StringResource195() => Cache[195] ?? DecodeString(195);
        public static string StringResource196() => Cache[196] ?? DecodeString(196);
        public static string StringResource197() => Cache[197] ?? DecodeString(197);
        public static string StringResource198() => Cache[198] ?? DecodeString(198);
        public static string StringResource199() => Cache[199] ?? DecodeString(199);
        public static string StringResource200() => Cache[200] ?? DecodeString(200);
        public static string StringResource201() => Cache[201] ?? DecodeString(201);
        public static string StringResource202() => Cache[202] ?? DecodeString(202);
        public static string StringResource203() => Cache[203] ?? DecodeString(203);
        public static string StringResource204() => Cache[204] ?? DecodeString(204);
        public static string StringResource205() => Cache[205] ?? DecodeString(205);
        public static string StringResource206() => Cache[206] ?? DecodeString(206);
        public static string StringResource207() => Cache[207] ?? DecodeString(207);
        public static string StringResource208() => Cache[208] ?? DecodeString(208);
        public static string StringResource209() => Cache[209] ?? DecodeString(209);
        public static string StringResource210() => Cache[210] ?? DecodeString(210);
        public static string StringResource211() => Cache[211] ?? DecodeString(211);
        public static string StringResource212() => Cache[212] ?? DecodeString(212);
        public static string StringResource213() => Cache[213] ?? DecodeString(213);
        public static string StringResource214() => Cache[214] ?? DecodeString(214);
        public static string StringResource215() => Cache[215] ?? DecodeString(215);
        public static string StringResource216() => Cache[216] ?? DecodeString(216);
        public static string StringResource217() => Cache[217] ?? DecodeString(217);
        public static string StringResource218() => Cache[218] ?? DecodeString(218);
        public static string StringResource219() => Cache[219] ?? DecodeString(219);
        public static string StringResource220() => Cache[220] ?? DecodeString(220);
        public static string StringResource221() => Cache[221] ?? DecodeString(221);
        /// <summary>
        /// The highest number is 222, which is why Cache needs at least 223 slots.
        /// </summary>
        public static string StringResource222() => Cache[222] ?? DecodeString(222);
    }
}
