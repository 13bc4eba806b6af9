/*
 * Returns the numbered strings 375 through 748, one public static accessor per index. Each
 * accessor reads its own slot of the shared static Cache and returns that value when it is not
 * null; otherwise it passes the same index, a start value and a length value to DecodeString and
 * returns the result. Across all 374 methods the start and length pairs form one unbroken chain:
 * each start equals the previous start plus the previous length. The chain runs from 12827 at
 * index 375 to 39920 + 124 = 40044 after index 748. Cache must accept every index used here, up to
 * 748. Nothing here takes a lock, so two threads that both find a slot null can each call
 * DecodeString for it.
 */
namespace Localization;
internal partial class StringTable {
    /// <summary>
    /// The first argument repeats the method's own number, 375, and must match the Cache slot read
    /// on the left of ??. If the two differ, the slot checked and the index handed to DecodeString
    /// disagree. The chain starts here at 12827; with a length of 201, the next entry begins at
    /// 12827 + 201 = 13028, the start passed for 376. The enclosing class is internal, so these
    /// public methods can be reached only from inside the same assembly.
    /// </summary>
    public static string GetCachedString375() {
        return Cache[375] ?? DecodeString(375, 12827, 201);
    }
    /// <summary>
    /// Only a null slot reaches DecodeString. Any non-null value already in Cache[376] is returned
    /// unchanged, so a value placed in the slot takes precedence over the span at 13028 of length
    /// 24.
    /// </summary>
    public static string GetCachedString376() {
        return Cache[376] ?? DecodeString(376, 13028, 24);
    }
    /// <summary>
    /// The start 13052 is 13028 + 24, carried over from 376. Each start is the sum of every earlier
    /// length on top of 12827, so changing one length means moving every later start by the same
    /// difference. Otherwise later entries would point into their neighbours' spans.
    /// </summary>
    public static string GetCachedString377() {
        return Cache[377] ?? DecodeString(377, 13052, 23);
    }
    /// <summary>
    /// Length 222 is the first long span in this run. The sum 13075 + 222 = 13297 is exactly the
    /// start of 379, so long and short entries follow each other with no gap in the numbers.
    /// </summary>
    public static string GetCachedString378() {
        return Cache[378] ?? DecodeString(378, 13075, 222);
    }
    public static string GetCachedString379() {
        return Cache[379] ?? DecodeString(379, 13297, 19);
    }
    /// <summary>
    /// The distance between any two starts equals the sum of the lengths in between. For example,
    /// 13316 − 12827 = 489 = 201 + 24 + 23 + 222 + 19, the lengths of 375 through 379. This gives a
    /// quick check after editing any entry.
    /// </summary>
    public static string GetCachedString380() {
        return Cache[380] ?? DecodeString(380, 13316, 18);
    }
    public static string GetCachedString381() {
        return Cache[381] ?? DecodeString(381, 13334, 231);
    }
    public static string GetCachedString382() {
        return Cache[382] ?? DecodeString(382, 13565, 24);
    }
    public static string GetCachedString383() {
        return Cache[383] ?? DecodeString(383, 13589, 23);
    }
    public static string GetCachedString384() {
        return Cache[384] ?? DecodeString(384, 13612, 217);
    }
    public static string GetCachedString385() {
        return Cache[385] ?? DecodeString(385, 13829, 23);
    }
    public static string GetCachedString386() {
        return Cache[386] ?? DecodeString(386, 13852, 21);
    }
    public static string GetCachedString387() {
        return Cache[387] ?? DecodeString(387, 13873, 22);
    }
    /// <summary>
    /// The ?? operator evaluates its right side only when Cache[388] is null. Once the slot holds a
    /// value, DecodeString is not called at all, and the arguments 13895 and 275 are never
    /// evaluated. The next start, 14170, is 13895 + 275.
    /// </summary>
    public static string GetCachedString388() {
        return Cache[388] ?? DecodeString(388, 13895, 275);
    }
    public static string GetCachedString389() {
        return Cache[389] ?? DecodeString(389, 14170, 30);
    }
    public static string GetCachedString390() {
        return Cache[390] ?? DecodeString(390, 14200, 15);
    }
    public static string GetCachedString391() {
        return Cache[391] ?? DecodeString(391, 14215, 29);
    }
    /// <summary>
    /// At 453, no span from 375 through 650 is longer. The sum 14244 + 453 = 14697 gives the start
    /// of 393. The cost of a null slot here therefore differs from that of short neighbours such as
    /// 394.
    /// </summary>
    public static string GetCachedString392() {
        return Cache[392] ?? DecodeString(392, 14244, 453);
    }
    public static string GetCachedString393() {
        return Cache[393] ?? DecodeString(393, 14697, 19);
    }
    /// <summary>
    /// Length 9 from 14716 ends at 14725, the start of 395. Short and long entries use the
    /// identical pattern; only the third argument reflects the size.
    /// </summary>
    public static string GetCachedString394() {
        return Cache[394] ?? DecodeString(394, 14716, 9);
    }
    public static string GetCachedString395() {
        return Cache[395] ?? DecodeString(395, 14725, 16);
    }
    public static string GetCachedString396() {
        return Cache[396] ?? DecodeString(396, 14741, 17);
    }
    public static string GetCachedString397() {
        return Cache[397] ?? DecodeString(397, 14758, 18);
    }
    public static string GetCachedString398() {
        return Cache[398] ?? DecodeString(398, 14776, 39);
    }
    public static string GetCachedString399() {
        return Cache[399] ?? DecodeString(399, 14815, 23);
    }
    public static string GetCachedString400() {
        return Cache[400] ?? DecodeString(400, 14838, 14);
    }
    public static string GetCachedString401() {
        return Cache[401] ?? DecodeString(401, 14852, 15);
    }
    /// <summary>
    /// The sum 14867 + 108 = 14975 gives the start of 403. The long span sits between two entries
    /// of 15 and 17, and the chain still closes exactly.
    /// </summary>
    public static string GetCachedString402() {
        return Cache[402] ?? DecodeString(402, 14867, 108);
    }
    public static string GetCachedString403() {
        return Cache[403] ?? DecodeString(403, 14975, 17);
    }
    public static string GetCachedString404() {
        return Cache[404] ?? DecodeString(404, 14992, 112);
    }
    public static string GetCachedString405() {
        return Cache[405] ?? DecodeString(405, 15104, 22);
    }
    public static string GetCachedString406() {
        return Cache[406] ?? DecodeString(406, 15126, 61);
    }
    public static string GetCachedString407() {
        return Cache[407] ?? DecodeString(407, 15187, 12);
    }
    /// <summary>
    /// Length 6 is among the shortest spans here; only 585, at 4, is shorter, and 586 is also 6.
    /// The sum 15199 + 6 = 15205 is the start of 409.
    /// </summary>
    public static string GetCachedString408() {
        return Cache[408] ?? DecodeString(408, 15199, 6);
    }
    public static string GetCachedString409() {
        return Cache[409] ?? DecodeString(409, 15205, 20);
    }
    public static string GetCachedString410() {
        return Cache[410] ?? DecodeString(410, 15225, 15);
    }
    public static string GetCachedString411() {
        return Cache[411] ?? DecodeString(411, 15240, 25);
    }
    public static string GetCachedString412() {
        return Cache[412] ?? DecodeString(412, 15265, 24);
    }
    public static string GetCachedString413() {
        return Cache[413] ?? DecodeString(413, 15289, 25);
    }
    public static string GetCachedString414() {
        return Cache[414] ?? DecodeString(414, 15314, 20);
    }
    public static string GetCachedString415() {
        return Cache[415] ?? DecodeString(415, 15334, 29);
    }
    public static string GetCachedString416() {
        return Cache[416] ?? DecodeString(416, 15363, 28);
    }
    public static string GetCachedString417() {
        return Cache[417] ?? DecodeString(417, 15391, 24);
    }
    public static string GetCachedString418() {
        return Cache[418] ?? DecodeString(418, 15415, 20);
    }
    public static string GetCachedString419() {
        return Cache[419] ?? DecodeString(419, 15435, 30);
    }
    public static string GetCachedString420() {
        return Cache[420] ?? DecodeString(420, 15465, 42);
    }
    public static string GetCachedString421() {
        return Cache[421] ?? DecodeString(421, 15507, 26);
    }
    public static string GetCachedString422() {
        return Cache[422] ?? DecodeString(422, 15533, 73);
    }
    public static string GetCachedString423() {
        return Cache[423] ?? DecodeString(423, 15606, 27);
    }
    public static string GetCachedString424() {
        return Cache[424] ?? DecodeString(424, 15633, 22);
    }
    public static string GetCachedString425() {
        return Cache[425] ?? DecodeString(425, 15655, 32);
    }
    public static string GetCachedString426() {
        return Cache[426] ?? DecodeString(426, 15687, 31);
    }
    public static string GetCachedString427() {
        return Cache[427] ?? DecodeString(427, 15718, 31);
    }
    public static string GetCachedString428() {
        return Cache[428] ?? DecodeString(428, 15749, 27);
    }
    public static string GetCachedString429() {
        return Cache[429] ?? DecodeString(429, 15776, 28);
    }
    public static string GetCachedString430() {
        return Cache[430] ?? DecodeString(430, 15804, 24);
    }
    public static string GetCachedString431() {
        return Cache[431] ?? DecodeString(431, 15828, 27);
    }
    public static string GetCachedString432() {
        return Cache[432] ?? DecodeString(432, 15855, 51);
    }
    public static string GetCachedString433() {
        return Cache[433] ?? DecodeString(433, 15906, 25);
    }
    public static string GetCachedString434() {
        return Cache[434] ?? DecodeString(434, 15931, 50);
    }
    public static string GetCachedString435() {
        return Cache[435] ?? DecodeString(435, 15981, 36);
    }
    /// <summary>
    /// The sum 16017 + 91 = 16108 gives the start of 437. Entries 437 through 439 then return to
    /// lengths of 18 to 22.
    /// </summary>
    public static string GetCachedString436() {
        return Cache[436] ?? DecodeString(436, 16017, 91);
    }
    public static string GetCachedString437() {
        return Cache[437] ?? DecodeString(437, 16108, 19);
    }
    public static string GetCachedString438() {
        return Cache[438] ?? DecodeString(438, 16127, 18);
    }
    public static string GetCachedString439() {
        return Cache[439] ?? DecodeString(439, 16145, 22);
    }
    /// <summary>
    /// The sum 16167 + 86 = 16253 is the start of 441. Any entry added between 440 and 441 would
    /// need its own index and start. Every later start would also have to shift by the new length.
    /// </summary>
    public static string GetCachedString440() {
        return Cache[440] ?? DecodeString(440, 16167, 86);
    }
    public static string GetCachedString441() {
        return Cache[441] ?? DecodeString(441, 16253, 29);
    }
    public static string GetCachedString442() {
        return Cache[442] ?? DecodeString(442, 16282, 43);
    }
    public static string GetCachedString443() {
        return Cache[443] ?? DecodeString(443, 16325, 31);
    }
    public static string GetCachedString444() {
        return Cache[444] ?? DecodeString(444, 16356, 27);
    }
    public static string GetCachedString445() {
        return Cache[445] ?? DecodeString(445, 16383, 27);
    }
    public static string GetCachedString446() {
        return Cache[446] ?? DecodeString(446, 16410, 56);
    }
    public static string GetCachedString447() {
        return Cache[447] ?? DecodeString(447, 16466, 24);
    }
    public static string GetCachedString448() {
        return Cache[448] ?? DecodeString(448, 16490, 28);
    }
    public static string GetCachedString449() {
        return Cache[449] ?? DecodeString(449, 16518, 31);
    }
    public static string GetCachedString450() {
        return Cache[450] ?? DecodeString(450, 16549, 38);
    }
    public static string GetCachedString451() {
        return Cache[451] ?? DecodeString(451, 16587, 27);
    }
    public static string GetCachedString452() {
        return Cache[452] ?? DecodeString(452, 16614, 22);
    }
    public static string GetCachedString453() {
        return Cache[453] ?? DecodeString(453, 16636, 22);
    }
    public static string GetCachedString454() {
        return Cache[454] ?? DecodeString(454, 16658, 32);
    }
    /// <summary>
    /// Entries 455 through 464 use lengths of only 20 to 23 and advance in steps of that size. For
    /// example, 16690 + 20 = 16710 for 456, and 16886 + 21 = 16907 at the end of the group for 465.
    /// </summary>
    public static string GetCachedString455() {
        return Cache[455] ?? DecodeString(455, 16690, 20);
    }
    public static string GetCachedString456() {
        return Cache[456] ?? DecodeString(456, 16710, 21);
    }
    public static string GetCachedString457() {
        return Cache[457] ?? DecodeString(457, 16731, 22);
    }
    public static string GetCachedString458() {
        return Cache[458] ?? DecodeString(458, 16753, 23);
    }
    public static string GetCachedString459() {
        return Cache[459] ?? DecodeString(459, 16776, 22);
    }
    public static string GetCachedString460() {
        return Cache[460] ?? DecodeString(460, 16798, 23);
    }
    public static string GetCachedString461() {
        return Cache[461] ?? DecodeString(461, 16821, 22);
    }
    public static string GetCachedString462() {
        return Cache[462] ?? DecodeString(462, 16843, 23);
    }
    public static string GetCachedString463() {
        return Cache[463] ?? DecodeString(463, 16866, 20);
    }
    public static string GetCachedString464() {
        return Cache[464] ?? DecodeString(464, 16886, 21);
    }
    public static string GetCachedString465() {
        return Cache[465] ?? DecodeString(465, 16907, 25);
    }
    public static string GetCachedString466() {
        return Cache[466] ?? DecodeString(466, 16932, 26);
    }
    public static string GetCachedString467() {
        return Cache[467] ?? DecodeString(467, 16958, 19);
    }
    public static string GetCachedString468() {
        return Cache[468] ?? DecodeString(468, 16977, 21);
    }
    /// <summary>
    /// Entries 469 through 478 keep lengths of 15 to 19. The sum 16998 + 16 = 17014 gives the start
    /// of 470, and the group ends at 17154 + 16 = 17170, the start of 479.
    /// </summary>
    public static string GetCachedString469() {
        return Cache[469] ?? DecodeString(469, 16998, 16);
    }
    public static string GetCachedString470() {
        return Cache[470] ?? DecodeString(470, 17014, 17);
    }
    public static string GetCachedString471() {
        return Cache[471] ?? DecodeString(471, 17031, 18);
    }
    public static string GetCachedString472() {
        return Cache[472] ?? DecodeString(472, 17049, 18);
    }
    public static string GetCachedString473() {
        return Cache[473] ?? DecodeString(473, 17067, 18);
    }
    public static string GetCachedString474() {
        return Cache[474] ?? DecodeString(474, 17085, 19);
    }
    public static string GetCachedString475() {
        return Cache[475] ?? DecodeString(475, 17104, 17);
    }
    public static string GetCachedString476() {
        return Cache[476] ?? DecodeString(476, 17121, 18);
    }
    public static string GetCachedString477() {
        return Cache[477] ?? DecodeString(477, 17139, 15);
    }
    public static string GetCachedString478() {
        return Cache[478] ?? DecodeString(478, 17154, 16);
    }
    /// <summary>
    /// Entries 479 and 480 both have length 11 but distinct starts, 17170 and 17181. Equal lengths
    /// never share a start, because each start moves past the previous span.
    /// </summary>
    public static string GetCachedString479() {
        return Cache[479] ?? DecodeString(479, 17170, 11);
    }
    public static string GetCachedString480() {
        return Cache[480] ?? DecodeString(480, 17181, 11);
    }
    public static string GetCachedString481() {
        return Cache[481] ?? DecodeString(481, 17192, 32);
    }
    public static string GetCachedString482() {
        return Cache[482] ?? DecodeString(482, 17224, 24);
    }
    public static string GetCachedString483() {
        return Cache[483] ?? DecodeString(483, 17248, 13);
    }
    public static string GetCachedString484() {
        return Cache[484] ?? DecodeString(484, 17261, 22);
    }
    public static string GetCachedString485() {
        return Cache[485] ?? DecodeString(485, 17283, 24);
    }
    public static string GetCachedString486() {
        return Cache[486] ?? DecodeString(486, 17307, 18);
    }
    public static string GetCachedString487() {
        return Cache[487] ?? DecodeString(487, 17325, 23);
    }
    public static string GetCachedString488() {
        return Cache[488] ?? DecodeString(488, 17348, 30);
    }
    public static string GetCachedString489() {
        return Cache[489] ?? DecodeString(489, 17378, 23);
    }
    public static string GetCachedString490() {
        return Cache[490] ?? DecodeString(490, 17401, 14);
    }
    public static string GetCachedString491() {
        return Cache[491] ?? DecodeString(491, 17415, 11);
    }
    public static string GetCachedString492() {
        return Cache[492] ?? DecodeString(492, 17426, 23);
    }
    public static string GetCachedString493() {
        return Cache[493] ?? DecodeString(493, 17449, 24);
    }
    public static string GetCachedString494() {
        return Cache[494] ?? DecodeString(494, 17473, 23);
    }
    public static string GetCachedString495() {
        return Cache[495] ?? DecodeString(495, 17496, 23);
    }
    public static string GetCachedString496() {
        return Cache[496] ?? DecodeString(496, 17519, 24);
    }
    /// <summary>
    /// The sum 17543 + 10 = 17553 is the start of 498, and 498 ends at 17553 + 28 = 17581, where
    /// 499 begins.
    /// </summary>
    public static string GetCachedString497() {
        return Cache[497] ?? DecodeString(497, 17543, 10);
    }
    public static string GetCachedString498() {
        return Cache[498] ?? DecodeString(498, 17553, 28);
    }
    /// <summary>
    /// From here through 506 the lengths rise to 66–125, compared with mostly 10–30 just before.
    /// The sum 17581 + 82 = 17663 gives the start of 500.
    /// </summary>
    public static string GetCachedString499() {
        return Cache[499] ?? DecodeString(499, 17581, 82);
    }
    public static string GetCachedString500() {
        return Cache[500] ?? DecodeString(500, 17663, 81);
    }
    public static string GetCachedString501() {
        return Cache[501] ?? DecodeString(501, 17744, 66);
    }
    public static string GetCachedString502() {
        return Cache[502] ?? DecodeString(502, 17810, 70);
    }
    public static string GetCachedString503() {
        return Cache[503] ?? DecodeString(503, 17880, 84);
    }
    public static string GetCachedString504() {
        return Cache[504] ?? DecodeString(504, 17964, 73);
    }
    public static string GetCachedString505() {
        return Cache[505] ?? DecodeString(505, 18037, 91);
    }
    /// <summary>
    /// Length 125 closes the longer group begun at 499. The sum 18128 + 125 = 18253 is the start of
    /// 507, after which short entries resume.
    /// </summary>
    public static string GetCachedString506() {
        return Cache[506] ?? DecodeString(506, 18128, 125);
    }
    public static string GetCachedString507() {
        return Cache[507] ?? DecodeString(507, 18253, 27);
    }
    public static string GetCachedString508() {
        return Cache[508] ?? DecodeString(508, 18280, 25);
    }
    public static string GetCachedString509() {
        return Cache[509] ?? DecodeString(509, 18305, 41);
    }
    public static string GetCachedString510() {
        return Cache[510] ?? DecodeString(510, 18346, 11);
    }
    public static string GetCachedString511() {
        return Cache[511] ?? DecodeString(511, 18357, 28);
    }
    public static string GetCachedString512() {
        return Cache[512] ?? DecodeString(512, 18385, 14);
    }
    public static string GetCachedString513() {
        return Cache[513] ?? DecodeString(513, 18399, 31);
    }
    /// <summary>
    /// The sum 18430 + 64 = 18494 is the start of 515. Entries 513 through 518 alternate between
    /// about 31 and about 64–73, and each start is still the previous start plus its length.
    /// </summary>
    public static string GetCachedString514() {
        return Cache[514] ?? DecodeString(514, 18430, 64);
    }
    public static string GetCachedString515() {
        return Cache[515] ?? DecodeString(515, 18494, 31);
    }
    public static string GetCachedString516() {
        return Cache[516] ?? DecodeString(516, 18525, 73);
    }
    public static string GetCachedString517() {
        return Cache[517] ?? DecodeString(517, 18598, 31);
    }
    public static string GetCachedString518() {
        return Cache[518] ?? DecodeString(518, 18629, 67);
    }
    public static string GetCachedString519() {
        return Cache[519] ?? DecodeString(519, 18696, 20);
    }
    public static string GetCachedString520() {
        return Cache[520] ?? DecodeString(520, 18716, 71);
    }
    public static string GetCachedString521() {
        return Cache[521] ?? DecodeString(521, 18787, 19);
    }
    public static string GetCachedString522() {
        return Cache[522] ?? DecodeString(522, 18806, 93);
    }
    public static string GetCachedString523() {
        return Cache[523] ?? DecodeString(523, 18899, 33);
    }
    public static string GetCachedString524() {
        return Cache[524] ?? DecodeString(524, 18932, 108);
    }
    public static string GetCachedString525() {
        return Cache[525] ?? DecodeString(525, 19040, 27);
    }
    public static string GetCachedString526() {
        return Cache[526] ?? DecodeString(526, 19067, 54);
    }
    public static string GetCachedString527() {
        return Cache[527] ?? DecodeString(527, 19121, 25);
    }
    /// <summary>
    /// The sum 19146 + 151 = 19297 is the start of 529. A slot that is null at every call leads to
    /// a DecodeString call with these same three values each time.
    /// </summary>
    public static string GetCachedString528() {
        return Cache[528] ?? DecodeString(528, 19146, 151);
    }
    public static string GetCachedString529() {
        return Cache[529] ?? DecodeString(529, 19297, 38);
    }
    public static string GetCachedString530() {
        return Cache[530] ?? DecodeString(530, 19335, 49);
    }
    public static string GetCachedString531() {
        return Cache[531] ?? DecodeString(531, 19384, 83);
    }
    public static string GetCachedString532() {
        return Cache[532] ?? DecodeString(532, 19467, 38);
    }
    public static string GetCachedString533() {
        return Cache[533] ?? DecodeString(533, 19505, 56);
    }
    public static string GetCachedString534() {
        return Cache[534] ?? DecodeString(534, 19561, 55);
    }
    public static string GetCachedString535() {
        return Cache[535] ?? DecodeString(535, 19616, 20);
    }
    public static string GetCachedString536() {
        return Cache[536] ?? DecodeString(536, 19636, 30);
    }
    public static string GetCachedString537() {
        return Cache[537] ?? DecodeString(537, 19666, 22);
    }
    public static string GetCachedString538() {
        return Cache[538] ?? DecodeString(538, 19688, 33);
    }
    public static string GetCachedString539() {
        return Cache[539] ?? DecodeString(539, 19721, 27);
    }
    public static string GetCachedString540() {
        return Cache[540] ?? DecodeString(540, 19748, 37);
    }
    public static string GetCachedString541() {
        return Cache[541] ?? DecodeString(541, 19785, 24);
    }
    public static string GetCachedString542() {
        return Cache[542] ?? DecodeString(542, 19809, 74);
    }
    public static string GetCachedString543() {
        return Cache[543] ?? DecodeString(543, 19883, 23);
    }
    public static string GetCachedString544() {
        return Cache[544] ?? DecodeString(544, 19906, 37);
    }
    public static string GetCachedString545() {
        return Cache[545] ?? DecodeString(545, 19943, 19);
    }
    public static string GetCachedString546() {
        return Cache[546] ?? DecodeString(546, 19962, 28);
    }
    public static string GetCachedString547() {
        return Cache[547] ?? DecodeString(547, 19990, 34);
    }
    /// <summary>
    /// The sum 20024 + 187 = 20211 gives the start of 549. Entries 548, 550 and 554 are the long
    /// ones in this stretch, at 187, 123 and 177.
    /// </summary>
    public static string GetCachedString548() {
        return Cache[548] ?? DecodeString(548, 20024, 187);
    }
    public static string GetCachedString549() {
        return Cache[549] ?? DecodeString(549, 20211, 36);
    }
    /// <summary>
    /// The sum 20247 + 123 = 20370 is the start of 551.
    /// </summary>
    public static string GetCachedString550() {
        return Cache[550] ?? DecodeString(550, 20247, 123);
    }
    public static string GetCachedString551() {
        return Cache[551] ?? DecodeString(551, 20370, 18);
    }
    /// <summary>
    /// Length 7 from 20388 ends at 20395, the start of 553.
    /// </summary>
    public static string GetCachedString552() {
        return Cache[552] ?? DecodeString(552, 20388, 7);
    }
    public static string GetCachedString553() {
        return Cache[553] ?? DecodeString(553, 20395, 20);
    }
    /// <summary>
    /// The sum 20415 + 177 = 20592 is the start of 555, which is followed by the 9-length entry 556
    /// at 20618.
    /// </summary>
    public static string GetCachedString554() {
        return Cache[554] ?? DecodeString(554, 20415, 177);
    }
    public static string GetCachedString555() {
        return Cache[555] ?? DecodeString(555, 20592, 26);
    }
    public static string GetCachedString556() {
        return Cache[556] ?? DecodeString(556, 20618, 9);
    }
    public static string GetCachedString557() {
        return Cache[557] ?? DecodeString(557, 20627, 28);
    }
    public static string GetCachedString558() {
        return Cache[558] ?? DecodeString(558, 20655, 34);
    }
    public static string GetCachedString559() {
        return Cache[559] ?? DecodeString(559, 20689, 50);
    }
    public static string GetCachedString560() {
        return Cache[560] ?? DecodeString(560, 20739, 83);
    }
    public static string GetCachedString561() {
        return Cache[561] ?? DecodeString(561, 20822, 95);
    }
    public static string GetCachedString562() {
        return Cache[562] ?? DecodeString(562, 20917, 33);
    }
    public static string GetCachedString563() {
        return Cache[563] ?? DecodeString(563, 20950, 31);
    }
    public static string GetCachedString564() {
        return Cache[564] ?? DecodeString(564, 20981, 10);
    }
    public static string GetCachedString565() {
        return Cache[565] ?? DecodeString(565, 20991, 14);
    }
    public static string GetCachedString566() {
        return Cache[566] ?? DecodeString(566, 21005, 16);
    }
    public static string GetCachedString567() {
        return Cache[567] ?? DecodeString(567, 21021, 28);
    }
    public static string GetCachedString568() {
        return Cache[568] ?? DecodeString(568, 21049, 14);
    }
    public static string GetCachedString569() {
        return Cache[569] ?? DecodeString(569, 21063, 12);
    }
    public static string GetCachedString570() {
        return Cache[570] ?? DecodeString(570, 21075, 22);
    }
    public static string GetCachedString571() {
        return Cache[571] ?? DecodeString(571, 21097, 16);
    }
    public static string GetCachedString572() {
        return Cache[572] ?? DecodeString(572, 21113, 33);
    }
    public static string GetCachedString573() {
        return Cache[573] ?? DecodeString(573, 21146, 35);
    }
    public static string GetCachedString574() {
        return Cache[574] ?? DecodeString(574, 21181, 18);
    }
    public static string GetCachedString575() {
        return Cache[575] ?? DecodeString(575, 21199, 28);
    }
    public static string GetCachedString576() {
        return Cache[576] ?? DecodeString(576, 21227, 14);
    }
    public static string GetCachedString577() {
        return Cache[577] ?? DecodeString(577, 21241, 30);
    }
    public static string GetCachedString578() {
        return Cache[578] ?? DecodeString(578, 21271, 16);
    }
    public static string GetCachedString579() {
        return Cache[579] ?? DecodeString(579, 21287, 35);
    }
    public static string GetCachedString580() {
        return Cache[580] ?? DecodeString(580, 21322, 28);
    }
    public static string GetCachedString581() {
        return Cache[581] ?? DecodeString(581, 21350, 27);
    }
    public static string GetCachedString582() {
        return Cache[582] ?? DecodeString(582, 21377, 12);
    }
    public static string GetCachedString583() {
        return Cache[583] ?? DecodeString(583, 21389, 22);
    }
    public static string GetCachedString584() {
        return Cache[584] ?? DecodeString(584, 21411, 20);
    }
    /// <summary>
    /// Length 4 is the smallest in this range. The sum 21431 + 4 = 21435 is the start of 586, whose
    /// own length of 6 brings the chain to 21441.
    /// </summary>
    public static string GetCachedString585() {
        return Cache[585] ?? DecodeString(585, 21431, 4);
    }
    public static string GetCachedString586() {
        return Cache[586] ?? DecodeString(586, 21435, 6);
    }
    public static string GetCachedString587() {
        return Cache[587] ?? DecodeString(587, 21441, 18);
    }
    public static string GetCachedString588() {
        return Cache[588] ?? DecodeString(588, 21459, 24);
    }
    public static string GetCachedString589() {
        return Cache[589] ?? DecodeString(589, 21483, 10);
    }
    public static string GetCachedString590() {
        return Cache[590] ?? DecodeString(590, 21493, 25);
    }
    public static string GetCachedString591() {
        return Cache[591] ?? DecodeString(591, 21518, 32);
    }
    public static string GetCachedString592() {
        return Cache[592] ?? DecodeString(592, 21550, 27);
    }
    public static string GetCachedString593() {
        return Cache[593] ?? DecodeString(593, 21577, 12);
    }
    public static string GetCachedString594() {
        return Cache[594] ?? DecodeString(594, 21589, 45);
    }
    public static string GetCachedString595() {
        return Cache[595] ?? DecodeString(595, 21634, 24);
    }
    public static string GetCachedString596() {
        return Cache[596] ?? DecodeString(596, 21658, 26);
    }
    public static string GetCachedString597() {
        return Cache[597] ?? DecodeString(597, 21684, 12);
    }
    public static string GetCachedString598() {
        return Cache[598] ?? DecodeString(598, 21696, 25);
    }
    /// <summary>
    /// The sum 21721 + 110 = 21831 is the start of 600, and 600 adds 50 to reach 21881 for 601.
    /// </summary>
    public static string GetCachedString599() {
        return Cache[599] ?? DecodeString(599, 21721, 110);
    }
    public static string GetCachedString600() {
        return Cache[600] ?? DecodeString(600, 21831, 50);
    }
    /// <summary>
    /// The sum 21881 + 210 = 22091 gives the start of 602. Entries 602 and 603 then use only 13 and
    /// 11.
    /// </summary>
    public static string GetCachedString601() {
        return Cache[601] ?? DecodeString(601, 21881, 210);
    }
    public static string GetCachedString602() {
        return Cache[602] ?? DecodeString(602, 22091, 13);
    }
    public static string GetCachedString603() {
        return Cache[603] ?? DecodeString(603, 22104, 11);
    }
    public static string GetCachedString604() {
        return Cache[604] ?? DecodeString(604, 22115, 33);
    }
    public static string GetCachedString605() {
        return Cache[605] ?? DecodeString(605, 22148, 31);
    }
    public static string GetCachedString606() {
        return Cache[606] ?? DecodeString(606, 22179, 41);
    }
    public static string GetCachedString607() {
        return Cache[607] ?? DecodeString(607, 22220, 56);
    }
    public static string GetCachedString608() {
        return Cache[608] ?? DecodeString(608, 22276, 33);
    }
    /// <summary>
    /// The sum 22309 + 151 = 22460 is the start of 610.
    /// </summary>
    public static string GetCachedString609() {
        return Cache[609] ?? DecodeString(609, 22309, 151);
    }
    public static string GetCachedString610() {
        return Cache[610] ?? DecodeString(610, 22460, 27);
    }
    public static string GetCachedString611() {
        return Cache[611] ?? DecodeString(611, 22487, 88);
    }
    public static string GetCachedString612() {
        return Cache[612] ?? DecodeString(612, 22575, 31);
    }
    public static string GetCachedString613() {
        return Cache[613] ?? DecodeString(613, 22606, 98);
    }
    /// <summary>
    /// The sum 22704 + 145 = 22849 is the start of 615. Entry 621 also has length 145 but starts at
    /// 23107, so equal lengths at different indexes stay independent.
    /// </summary>
    public static string GetCachedString614() {
        return Cache[614] ?? DecodeString(614, 22704, 145);
    }
    public static string GetCachedString615() {
        return Cache[615] ?? DecodeString(615, 22849, 31);
    }
    public static string GetCachedString616() {
        return Cache[616] ?? DecodeString(616, 22880, 52);
    }
    public static string GetCachedString617() {
        return Cache[617] ?? DecodeString(617, 22932, 37);
    }
    public static string GetCachedString618() {
        return Cache[618] ?? DecodeString(618, 22969, 75);
    }
    public static string GetCachedString619() {
        return Cache[619] ?? DecodeString(619, 23044, 27);
    }
    public static string GetCachedString620() {
        return Cache[620] ?? DecodeString(620, 23071, 36);
    }
    /// <summary>
    /// The sum 23107 + 145 = 23252 gives the start of 622.
    /// </summary>
    public static string GetCachedString621() {
        return Cache[621] ?? DecodeString(621, 23107, 145);
    }
    public static string GetCachedString622() {
        return Cache[622] ?? DecodeString(622, 23252, 30);
    }
    public static string GetCachedString623() {
        return Cache[623] ?? DecodeString(623, 23282, 52);
    }
    public static string GetCachedString624() {
        return Cache[624] ?? DecodeString(624, 23334, 26);
    }
    public static string GetCachedString625() {
        return Cache[625] ?? DecodeString(625, 23360, 48);
    }
    public static string GetCachedString626() {
        return Cache[626] ?? DecodeString(626, 23408, 37);
    }
    public static string GetCachedString627() {
        return Cache[627] ?? DecodeString(627, 23445, 45);
    }
    public static string GetCachedString628() {
        return Cache[628] ?? DecodeString(628, 23490, 41);
    }
    public static string GetCachedString629() {
        return Cache[629] ?? DecodeString(629, 23531, 30);
    }
    public static string GetCachedString630() {
        return Cache[630] ?? DecodeString(630, 23561, 105);
    }
    public static string GetCachedString631() {
        return Cache[631] ?? DecodeString(631, 23666, 37);
    }
    public static string GetCachedString632() {
        return Cache[632] ?? DecodeString(632, 23703, 80);
    }
    public static string GetCachedString633() {
        return Cache[633] ?? DecodeString(633, 23783, 41);
    }
    public static string GetCachedString634() {
        return Cache[634] ?? DecodeString(634, 23824, 18);
    }
    public static string GetCachedString635() {
        return Cache[635] ?? DecodeString(635, 23842, 45);
    }
    public static string GetCachedString636() {
        return Cache[636] ?? DecodeString(636, 23887, 41);
    }
    /// <summary>
    /// The sum 23928 + 109 = 24037 is the start of 638.
    /// </summary>
    public static string GetCachedString637() {
        return Cache[637] ?? DecodeString(637, 23928, 109);
    }
    public static string GetCachedString638() {
        return Cache[638] ?? DecodeString(638, 24037, 40);
    }
    public static string GetCachedString639() {
        return Cache[639] ?? DecodeString(639, 24077, 16);
    }
    public static string GetCachedString640() {
        return Cache[640] ?? DecodeString(640, 24093, 16);
    }
    public static string GetCachedString641() {
        return Cache[641] ?? DecodeString(641, 24109, 10);
    }
    public static string GetCachedString642() {
        return Cache[642] ?? DecodeString(642, 24119, 18);
    }
    public static string GetCachedString643() {
        return Cache[643] ?? DecodeString(643, 24137, 22);
    }
    /// <summary>
    /// As a span check, 24181 − 24077 = 104 = 16 + 16 + 10 + 18 + 22 + 22, the lengths of 639
    /// through 644.
    /// </summary>
    public static string GetCachedString644() {
        return Cache[644] ?? DecodeString(644, 24159, 22);
    }
    /// <summary>
    /// The sum 24181 + 154 = 24335 is the start of 646.
    /// </summary>
    public static string GetCachedString645() {
        return Cache[645] ?? DecodeString(645, 24181, 154);
    }
    public static string GetCachedString646() {
        return Cache[646] ?? DecodeString(646, 24335, 47);
    }
    public static string GetCachedString647() {
        return Cache[647] ?? DecodeString(647, 24382, 30);
    }
    /// <summary>
    /// The sum 24412 + 402 = 24814 gives the start of 649. From 648 through 676, lengths in the
    /// hundreds mostly alternate with short ones such as 25, 17 or 37.
    /// </summary>
    public static string GetCachedString648() {
        return Cache[648] ?? DecodeString(648, 24412, 402);
    }
    public static string GetCachedString649() {
        return Cache[649] ?? DecodeString(649, 24814, 25);
    }
    public static string GetCachedString650() {
        return Cache[650] ?? DecodeString(650, 24839, 399);
    }
    public static string GetCachedString651() {
        return Cache[651] ?? DecodeString(651, 25238, 462);
    }
    public static string GetCachedString652() {
        return Cache[652] ?? DecodeString(652, 25700, 314);
    }
    public static string GetCachedString653() {
        return Cache[653] ?? DecodeString(653, 26014, 82);
    }
    public static string GetCachedString654() {
        return Cache[654] ?? DecodeString(654, 26096, 268);
    }
    public static string GetCachedString655() {
        return Cache[655] ?? DecodeString(655, 26364, 55);
    }
    public static string GetCachedString656() {
        return Cache[656] ?? DecodeString(656, 26419, 48);
    }
    /// <summary>
    /// The sum 26467 + 612 = 27079 is the start of 658. Among the entries up to this point, only
    /// 676 and 668 exceed it.
    /// </summary>
    public static string GetCachedString657() {
        return Cache[657] ?? DecodeString(657, 26467, 612);
    }
    public static string GetCachedString658() {
        return Cache[658] ?? DecodeString(658, 27079, 32);
    }
    public static string GetCachedString659() {
        return Cache[659] ?? DecodeString(659, 27111, 392);
    }
    public static string GetCachedString660() {
        return Cache[660] ?? DecodeString(660, 27503, 17);
    }
    /// <summary>
    /// The sum 27520 + 521 = 28041 gives the start of 662.
    /// </summary>
    public static string GetCachedString661() {
        return Cache[661] ?? DecodeString(661, 27520, 521);
    }
    public static string GetCachedString662() {
        return Cache[662] ?? DecodeString(662, 28041, 37);
    }
    /// <summary>
    /// The sum 28078 + 549 = 28627 is the start of 664.
    /// </summary>
    public static string GetCachedString663() {
        return Cache[663] ?? DecodeString(663, 28078, 549);
    }
    public static string GetCachedString664() {
        return Cache[664] ?? DecodeString(664, 28627, 433);
    }
    public static string GetCachedString665() {
        return Cache[665] ?? DecodeString(665, 29060, 373);
    }
    public static string GetCachedString666() {
        return Cache[666] ?? DecodeString(666, 29433, 54);
    }
    public static string GetCachedString667() {
        return Cache[667] ?? DecodeString(667, 29487, 412);
    }
    /// <summary>
    /// Length 1411 is the largest in this range. The sum 29899 + 1411 = 31310 is the start of 669,
    /// so this one entry covers about a twentieth of the whole chain from 12827 to 40044.
    /// </summary>
    public static string GetCachedString668() {
        return Cache[668] ?? DecodeString(668, 29899, 1411);
    }
    public static string GetCachedString669() {
        return Cache[669] ?? DecodeString(669, 31310, 401);
    }
    public static string GetCachedString670() {
        return Cache[670] ?? DecodeString(670, 31711, 418);
    }
    public static string GetCachedString671() {
        return Cache[671] ?? DecodeString(671, 32129, 449);
    }
    public static string GetCachedString672() {
        return Cache[672] ?? DecodeString(672, 32578, 417);
    }
    public static string GetCachedString673() {
        return Cache[673] ?? DecodeString(673, 32995, 25);
    }
    /// <summary>
    /// The sum 33020 + 540 = 33560 is the start of 675.
    /// </summary>
    public static string GetCachedString674() {
        return Cache[674] ?? DecodeString(674, 33020, 540);
    }
    public static string GetCachedString675() {
        return Cache[675] ?? DecodeString(675, 33560, 25);
    }
    /// <summary>
    /// Length 841 is second only to 668. The sum 33585 + 841 = 34426 gives the start of 677.
    /// </summary>
    public static string GetCachedString676() {
        return Cache[676] ?? DecodeString(676, 33585, 841);
    }
    public static string GetCachedString677() {
        return Cache[677] ?? DecodeString(677, 34426, 20);
    }
    public static string GetCachedString678() {
        return Cache[678] ?? DecodeString(678, 34446, 81);
    }
    public static string GetCachedString679() {
        return Cache[679] ?? DecodeString(679, 34527, 23);
    }
    /// <summary>
    /// The sum 34550 + 232 = 34782 is the start of 681.
    /// </summary>
    public static string GetCachedString680() {
        return Cache[680] ?? DecodeString(680, 34550, 232);
    }
    public static string GetCachedString681() {
        return Cache[681] ?? DecodeString(681, 34782, 202);
    }
    public static string GetCachedString682() {
        return Cache[682] ?? DecodeString(682, 34984, 98);
    }
    public static string GetCachedString683() {
        return Cache[683] ?? DecodeString(683, 35082, 13);
    }
    public static string GetCachedString684() {
        return Cache[684] ?? DecodeString(684, 35095, 36);
    }
    public static string GetCachedString685() {
        return Cache[685] ?? DecodeString(685, 35131, 56);
    }
    public static string GetCachedString686() {
        return Cache[686] ?? DecodeString(686, 35187, 44);
    }
    public static string GetCachedString687() {
        return Cache[687] ?? DecodeString(687, 35231, 66);
    }
    public static string GetCachedString688() {
        return Cache[688] ?? DecodeString(688, 35297, 45);
    }
    public static string GetCachedString689() {
        return Cache[689] ?? DecodeString(689, 35342, 72);
    }
    /// <summary>
    /// The sum 35414 + 161 = 35575 is the start of 691.
    /// </summary>
    public static string GetCachedString690() {
        return Cache[690] ?? DecodeString(690, 35414, 161);
    }
    public static string GetCachedString691() {
        return Cache[691] ?? DecodeString(691, 35575, 40);
    }
    public static string GetCachedString692() {
        return Cache[692] ?? DecodeString(692, 35615, 64);
    }
    public static string GetCachedString693() {
        return Cache[693] ?? DecodeString(693, 35679, 59);
    }
    public static string GetCachedString694() {
        return Cache[694] ?? DecodeString(694, 35738, 49);
    }
    public static string GetCachedString695() {
        return Cache[695] ?? DecodeString(695, 35787, 101);
    }
    public static string GetCachedString696() {
        return Cache[696] ?? DecodeString(696, 35888, 88);
    }
    /// <summary>
    /// The sum 35976 + 172 = 36148 gives the start of 698.
    /// </summary>
    public static string GetCachedString697() {
        return Cache[697] ?? DecodeString(697, 35976, 172);
    }
    public static string GetCachedString698() {
        return Cache[698] ?? DecodeString(698, 36148, 47);
    }
    public static string GetCachedString699() {
        return Cache[699] ?? DecodeString(699, 36195, 151);
    }
    /// <summary>
    /// The sum 36346 + 80 = 36426 is the start of 701.
    /// </summary>
    public static string GetCachedString700() {
        return Cache[700] ?? DecodeString(700, 36346, 80);
    }
    public static string GetCachedString701() {
        return Cache[701] ?? DecodeString(701, 36426, 33);
    }
    /// <summary>
    /// The sum 36459 + 130 = 36589 is the start of 703.
    /// </summary>
    public static string GetCachedString702() {
        return Cache[702] ?? DecodeString(702, 36459, 130);
    }
    public static string GetCachedString703() {
        return Cache[703] ?? DecodeString(703, 36589, 63);
    }
    public static string GetCachedString704() {
        return Cache[704] ?? DecodeString(704, 36652, 69);
    }
    public static string GetCachedString705() {
        return Cache[705] ?? DecodeString(705, 36721, 42);
    }
    public static string GetCachedString706() {
        return Cache[706] ?? DecodeString(706, 36763, 61);
    }
    public static string GetCachedString707() {
        return Cache[707] ?? DecodeString(707, 36824, 46);
    }
    public static string GetCachedString708() {
        return Cache[708] ?? DecodeString(708, 36870, 50);
    }
    public static string GetCachedString709() {
        return Cache[709] ?? DecodeString(709, 36920, 42);
    }
    public static string GetCachedString710() {
        return Cache[710] ?? DecodeString(710, 36962, 38);
    }
    public static string GetCachedString711() {
        return Cache[711] ?? DecodeString(711, 37000, 32);
    }
    public static string GetCachedString712() {
        return Cache[712] ?? DecodeString(712, 37032, 42);
    }
    public static string GetCachedString713() {
        return Cache[713] ?? DecodeString(713, 37074, 48);
    }
    public static string GetCachedString714() {
        return Cache[714] ?? DecodeString(714, 37122, 44);
    }
    public static string GetCachedString715() {
        return Cache[715] ?? DecodeString(715, 37166, 31);
    }
    public static string GetCachedString716() {
        return Cache[716] ?? DecodeString(716, 37197, 32);
    }
    public static string GetCachedString717() {
        return Cache[717] ?? DecodeString(717, 37229, 23);
    }
    public static string GetCachedString718() {
        return Cache[718] ?? DecodeString(718, 37252, 30);
    }
    public static string GetCachedString719() {
        return Cache[719] ?? DecodeString(719, 37282, 17);
    }
    /// <summary>
    /// The sum 37299 + 53 = 37352 is the start of 721.
    /// </summary>
    public static string GetCachedString720() {
        return Cache[720] ?? DecodeString(720, 37299, 53);
    }
    public static string GetCachedString721() {
        return Cache[721] ?? DecodeString(721, 37352, 41);
    }
    public static string GetCachedString722() {
        return Cache[722] ?? DecodeString(722, 37393, 22);
    }
    public static string GetCachedString723() {
        return Cache[723] ?? DecodeString(723, 37415, 55);
    }
    public static string GetCachedString724() {
        return Cache[724] ?? DecodeString(724, 37470, 21);
    }
    public static string GetCachedString725() {
        return Cache[725] ?? DecodeString(725, 37491, 48);
    }
    public static string GetCachedString726() {
        return Cache[726] ?? DecodeString(726, 37539, 51);
    }
    public static string GetCachedString727() {
        return Cache[727] ?? DecodeString(727, 37590, 58);
    }
    public static string GetCachedString728() {
        return Cache[728] ?? DecodeString(728, 37648, 43);
    }
    public static string GetCachedString729() {
        return Cache[729] ?? DecodeString(729, 37691, 40);
    }
    public static string GetCachedString730() {
        return Cache[730] ?? DecodeString(730, 37731, 67);
    }
    /// <summary>
    /// Entries 731 through 738 all have lengths from 135 to 260. The sum 37798 + 170 = 37968 is the
    /// start of 732.
    /// </summary>
    public static string GetCachedString731() {
        return Cache[731] ?? DecodeString(731, 37798, 170);
    }
    public static string GetCachedString732() {
        return Cache[732] ?? DecodeString(732, 37968, 172);
    }
    public static string GetCachedString733() {
        return Cache[733] ?? DecodeString(733, 38140, 135);
    }
    public static string GetCachedString734() {
        return Cache[734] ?? DecodeString(734, 38275, 177);
    }
    public static string GetCachedString735() {
        return Cache[735] ?? DecodeString(735, 38452, 161);
    }
    public static string GetCachedString736() {
        return Cache[736] ?? DecodeString(736, 38613, 146);
    }
    public static string GetCachedString737() {
        return Cache[737] ?? DecodeString(737, 38759, 164);
    }
    /// <summary>
    /// The sum 38923 + 260 = 39183 gives the start of 739. Entries 739 through 743 drop back to
    /// between 18 and 75.
    /// </summary>
    public static string GetCachedString738() {
        return Cache[738] ?? DecodeString(738, 38923, 260);
    }
    public static string GetCachedString739() {
        return Cache[739] ?? DecodeString(739, 39183, 48);
    }
    public static string GetCachedString740() {
        return Cache[740] ?? DecodeString(740, 39231, 50);
    }
    public static string GetCachedString741() {
        return Cache[741] ?? DecodeString(741, 39281, 75);
    }
    public static string GetCachedString742() {
        return Cache[742] ?? DecodeString(742, 39356, 18);
    }
    public static string GetCachedString743() {
        return Cache[743] ?? DecodeString(743, 39374, 43);
    }
    /// <summary>
    /// The sum 39417 + 131 = 39548 is the start of 745. The final four entries, 744 through 747,
    /// then use lengths of 115 to 135 before 748.
    /// </summary>
    public static string GetCachedString744() {
        return Cache[744] ?? DecodeString(744, 39417, 131);
    }
    public static string GetCachedString745() {
        return Cache[745] ?? DecodeString(745, 39548, 135);
    }
    public static string GetCachedString746() {
        return Cache[746] ?? DecodeString(746, 39683, 115);
    }
    public static string GetCachedString747() {
        return Cache[747] ?? DecodeString(747, 39798, 122);
    }
    /// <summary>
    /// This is the last entry, and its span ends at 39920 + 124 = 40044. An entry for index 749
    /// that continues the chain would start at 40044, and Cache would then have to accept index
    /// 749.
    /// </summary>
    public static string GetCachedString748() {
        return Cache[748] ?? DecodeString(748, 39920, 124);
    }
}
