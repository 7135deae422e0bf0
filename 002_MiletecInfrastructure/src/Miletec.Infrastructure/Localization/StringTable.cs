/*
 * Serves a fixed set of text values, each read on demand from one shared UTF-8 byte buffer and
 * remembered after its first read. Every public accessor owns one slot number and one byte range
 * (offset and length) in EncodedData. On a call it returns the string already in its CachedStrings
 * slot, or, if that slot is still null, hands its slot, offset and length to DecodeString, which
 * decodes the bytes, stores the result in the slot and returns it. Both static arrays must be
 * assigned before any accessor runs. Later calls for the same slot never touch EncodedData again.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Localization
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes of all strings, packed end to end with no separators or length
        /// prefixes. The accessors carry the byte ranges themselves, so the buffer's contents and
        /// the offset/length pairs below must change together. The last range ends at byte 21598,
        /// so the array must be at least that long. It is not assigned in this class, so it must be
        /// set before the first accessor call, or Encoding.UTF8.GetString throws
        /// ArgumentNullException.
        /// </summary>
        internal static byte[] EncodedData;

        /// <summary>
        /// Per-slot cache of decoded strings, where a null entry means the slot has not been
        /// decoded yet. Slots run from 0 to 374, so the array needs at least 375 elements, or the
        /// higher accessors throw IndexOutOfRangeException. It must be assigned before the first
        /// accessor call. Replacing it with a new, all-null array makes every accessor decode again
        /// on its next call.
        /// </summary>
        internal static string[] CachedStrings;

        /// <summary>
        /// Decodes length bytes of EncodedData starting at offset, writes the result into
        /// CachedStrings[index] and returns that same string. The index is only the cache slot and
        /// plays no part in choosing the bytes, so a caller passing a mismatched index would fill
        /// another accessor's slot. Every accessor shown passes its own slot number here.
        /// </summary>
        private static string DecodeString(int index, int offset, int length)
        {
            // Length counts bytes, not characters. A multi-byte UTF-8 sequence gives one char, or
            // two for a surrogate pair, so the returned string can be shorter than length.
            // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than throwing. If
            // offset plus length runs past the end of the array, GetString throws
            // ArgumentOutOfRangeException.
            string value = Encoding.UTF8.GetString(EncodedData, offset, length);
            // Storing before returning is what makes later calls skip decoding. GetString never
            // returns null, so a filled slot stays non-null, and even a zero-length range would
            // cache an empty string that the ?? test then accepts. Two threads that both find the
            // slot empty will each decode, and the later write replaces the earlier one with an
            // equal string.
            CachedStrings[index] = value;
            // Returns the same instance that was just cached, so the first call and every later
            // call for this slot give the same string object, as long as the cache array itself is
            // not replaced.
            return value;
        }

        /// <summary>
        /// This is the pattern every accessor follows: check its own slot with ??, and only on null
        /// fall back to DecodeString with the same slot number. Slot 0 reads bytes 0 to 2 (offset
        /// 0, length 3), and the next range starts at byte 3.
        /// </summary>
        public static string GetString000() => CachedStrings[0] ?? DecodeString(0, 0, 3);

        /// <summary>
        /// Ranges are packed back to back. Here 3 + 8 = 11, and 11 is the offset used by slot 2.
        /// Changing one length without shifting the offsets after it would make neighbouring
        /// strings overlap or leave gaps.
        /// </summary>
        public static string GetString001() => CachedStrings[1] ?? DecodeString(1, 3, 8);

        /// <summary>
        /// Bytes 11 to 18. The range ends at 11 + 8 = 19, which is where slot 3 starts.
        /// </summary>
        public static string GetString002() => CachedStrings[2] ?? DecodeString(2, 11, 8);

        public static string GetString003() => CachedStrings[3] ?? DecodeString(3, 19, 5);

        /// <summary>
        /// Offset 24 plus length 15 gives 39, the start of slot 5. This shows the chain continuing
        /// without a gap.
        /// </summary>
        public static string GetString004() => CachedStrings[4] ?? DecodeString(4, 24, 15);

        public static string GetString005() => CachedStrings[5] ?? DecodeString(5, 39, 3);

        public static string GetString006() => CachedStrings[6] ?? DecodeString(6, 42, 8);

        public static string GetString007() => CachedStrings[7] ?? DecodeString(7, 50, 12);

        public static string GetString008() => CachedStrings[8] ?? DecodeString(8, 62, 15);

        public static string GetString009() => CachedStrings[9] ?? DecodeString(9, 77, 16);

        public static string GetString010() => CachedStrings[10] ?? DecodeString(10, 93, 10);

        public static string GetString011() => CachedStrings[11] ?? DecodeString(11, 103, 5);

        public static string GetString012() => CachedStrings[12] ?? DecodeString(12, 108, 5);

        public static string GetString013() => CachedStrings[13] ?? DecodeString(13, 113, 7);

        public static string GetString014() => CachedStrings[14] ?? DecodeString(14, 120, 7);

        public static string GetString015() => CachedStrings[15] ?? DecodeString(15, 127, 10);

        public static string GetString016() => CachedStrings[16] ?? DecodeString(16, 137, 11);

        public static string GetString017() => CachedStrings[17] ?? DecodeString(17, 148, 11);

        public static string GetString018() => CachedStrings[18] ?? DecodeString(18, 159, 12);

        public static string GetString019() => CachedStrings[19] ?? DecodeString(19, 171, 5);

        public static string GetString020() => CachedStrings[20] ?? DecodeString(20, 176, 5);

        /// <summary>
        /// A longer entry: 58 bytes from 181 reach 239, which is exactly slot 22's offset.
        /// </summary>
        public static string GetString021() => CachedStrings[21] ?? DecodeString(21, 181, 58);

        public static string GetString022() => CachedStrings[22] ?? DecodeString(22, 239, 74);

        public static string GetString023() => CachedStrings[23] ?? DecodeString(23, 313, 15);

        public static string GetString024() => CachedStrings[24] ?? DecodeString(24, 328, 35);

        public static string GetString025() => CachedStrings[25] ?? DecodeString(25, 363, 15);

        public static string GetString026() => CachedStrings[26] ?? DecodeString(26, 378, 38);

        public static string GetString027() => CachedStrings[27] ?? DecodeString(27, 416, 12);

        /// <summary>
        /// 428 + 76 = 504, which is slot 29's offset. The lengths vary freely, and only the running
        /// sum fixes where the next string begins.
        /// </summary>
        public static string GetString028() => CachedStrings[28] ?? DecodeString(28, 428, 76);

        public static string GetString029() => CachedStrings[29] ?? DecodeString(29, 504, 4);

        public static string GetString030() => CachedStrings[30] ?? DecodeString(30, 508, 6);

        public static string GetString031() => CachedStrings[31] ?? DecodeString(31, 514, 18);

        public static string GetString032() => CachedStrings[32] ?? DecodeString(32, 532, 42);

        public static string GetString033() => CachedStrings[33] ?? DecodeString(33, 574, 4);

        public static string GetString034() => CachedStrings[34] ?? DecodeString(34, 578, 8);

        public static string GetString035() => CachedStrings[35] ?? DecodeString(35, 586, 5);

        public static string GetString036() => CachedStrings[36] ?? DecodeString(36, 591, 5);

        public static string GetString037() => CachedStrings[37] ?? DecodeString(37, 596, 7);

        public static string GetString038() => CachedStrings[38] ?? DecodeString(38, 603, 5);

        public static string GetString039() => CachedStrings[39] ?? DecodeString(39, 608, 12);

        public static string GetString040() => CachedStrings[40] ?? DecodeString(40, 620, 17);

        public static string GetString041() => CachedStrings[41] ?? DecodeString(41, 637, 11);

        public static string GetString042() => CachedStrings[42] ?? DecodeString(42, 648, 53);

        public static string GetString043() => CachedStrings[43] ?? DecodeString(43, 701, 9);

        public static string GetString044() => CachedStrings[44] ?? DecodeString(44, 710, 35);

        public static string GetString045() => CachedStrings[45] ?? DecodeString(45, 745, 14);

        public static string GetString046() => CachedStrings[46] ?? DecodeString(46, 759, 21);

        public static string GetString047() => CachedStrings[47] ?? DecodeString(47, 780, 11);

        public static string GetString048() => CachedStrings[48] ?? DecodeString(48, 791, 22);

        public static string GetString049() => CachedStrings[49] ?? DecodeString(49, 813, 11);

        public static string GetString050() => CachedStrings[50] ?? DecodeString(50, 824, 39);

        public static string GetString051() => CachedStrings[51] ?? DecodeString(51, 863, 15);

        public static string GetString052() => CachedStrings[52] ?? DecodeString(52, 878, 30);

        public static string GetString053() => CachedStrings[53] ?? DecodeString(53, 908, 15);

        public static string GetString054() => CachedStrings[54] ?? DecodeString(54, 923, 30);

        public static string GetString055() => CachedStrings[55] ?? DecodeString(55, 953, 18);

        public static string GetString056() => CachedStrings[56] ?? DecodeString(56, 971, 32);

        /// <summary>
        /// Slot 57 covers bytes 1003 to 1015, and slot 58 begins at 1016.
        /// </summary>
        public static string GetString057() => CachedStrings[57] ?? DecodeString(57, 1003, 13);

        public static string GetString058() => CachedStrings[58] ?? DecodeString(58, 1016, 26);

        public static string GetString059() => CachedStrings[59] ?? DecodeString(59, 1042, 13);

        public static string GetString060() => CachedStrings[60] ?? DecodeString(60, 1055, 26);

        public static string GetString061() => CachedStrings[61] ?? DecodeString(61, 1081, 16);

        public static string GetString062() => CachedStrings[62] ?? DecodeString(62, 1097, 30);

        public static string GetString063() => CachedStrings[63] ?? DecodeString(63, 1127, 19);

        public static string GetString064() => CachedStrings[64] ?? DecodeString(64, 1146, 37);

        public static string GetString065() => CachedStrings[65] ?? DecodeString(65, 1183, 21);

        public static string GetString066() => CachedStrings[66] ?? DecodeString(66, 1204, 69);

        public static string GetString067() => CachedStrings[67] ?? DecodeString(67, 1273, 19);

        public static string GetString068() => CachedStrings[68] ?? DecodeString(68, 1292, 60);

        public static string GetString069() => CachedStrings[69] ?? DecodeString(69, 1352, 21);

        public static string GetString070() => CachedStrings[70] ?? DecodeString(70, 1373, 52);

        public static string GetString071() => CachedStrings[71] ?? DecodeString(71, 1425, 12);

        public static string GetString072() => CachedStrings[72] ?? DecodeString(72, 1437, 46);

        public static string GetString073() => CachedStrings[73] ?? DecodeString(73, 1483, 13);

        public static string GetString074() => CachedStrings[74] ?? DecodeString(74, 1496, 38);

        public static string GetString075() => CachedStrings[75] ?? DecodeString(75, 1534, 16);

        public static string GetString076() => CachedStrings[76] ?? DecodeString(76, 1550, 30);

        public static string GetString077() => CachedStrings[77] ?? DecodeString(77, 1580, 8);

        /// <summary>
        /// 90 bytes from 1588 end at 1678, the offset of slot 79.
        /// </summary>
        public static string GetString078() => CachedStrings[78] ?? DecodeString(78, 1588, 90);

        public static string GetString079() => CachedStrings[79] ?? DecodeString(79, 1678, 17);

        public static string GetString080() => CachedStrings[80] ?? DecodeString(80, 1695, 31);

        public static string GetString081() => CachedStrings[81] ?? DecodeString(81, 1726, 13);

        public static string GetString082() => CachedStrings[82] ?? DecodeString(82, 1739, 52);

        public static string GetString083() => CachedStrings[83] ?? DecodeString(83, 1791, 18);

        public static string GetString084() => CachedStrings[84] ?? DecodeString(84, 1809, 70);

        public static string GetString085() => CachedStrings[85] ?? DecodeString(85, 1879, 18);

        public static string GetString086() => CachedStrings[86] ?? DecodeString(86, 1897, 81);

        public static string GetString087() => CachedStrings[87] ?? DecodeString(87, 1978, 17);

        public static string GetString088() => CachedStrings[88] ?? DecodeString(88, 1995, 90);

        public static string GetString089() => CachedStrings[89] ?? DecodeString(89, 2085, 16);

        public static string GetString090() => CachedStrings[90] ?? DecodeString(90, 2101, 29);

        public static string GetString091() => CachedStrings[91] ?? DecodeString(91, 2130, 16);

        public static string GetString092() => CachedStrings[92] ?? DecodeString(92, 2146, 41);

        public static string GetString093() => CachedStrings[93] ?? DecodeString(93, 2187, 20);

        public static string GetString094() => CachedStrings[94] ?? DecodeString(94, 2207, 83);

        public static string GetString095() => CachedStrings[95] ?? DecodeString(95, 2290, 13);

        /// <summary>
        /// 2303 + 96 = 2399, the next offset. This and the other long ranges decode exactly as the
        /// short ones do, with the cost paid once per slot.
        /// </summary>
        public static string GetString096() => CachedStrings[96] ?? DecodeString(96, 2303, 96);

        public static string GetString097() => CachedStrings[97] ?? DecodeString(97, 2399, 14);

        public static string GetString098() => CachedStrings[98] ?? DecodeString(98, 2413, 62);

        public static string GetString099() => CachedStrings[99] ?? DecodeString(99, 2475, 22);

        public static string GetString100() => CachedStrings[100] ?? DecodeString(100, 2497, 66);

        public static string GetString101() => CachedStrings[101] ?? DecodeString(101, 2563, 8);

        public static string GetString102() => CachedStrings[102] ?? DecodeString(102, 2571, 8);

        public static string GetString103() => CachedStrings[103] ?? DecodeString(103, 2579, 22);

        /// <summary>
        /// Lengths jump here from tens of bytes to hundreds: 624 bytes from 2601 end at 3225, where
        /// slot 105 starts. Decoding is still lazy, so a large range costs nothing until its
        /// accessor is first called.
        /// </summary>
        public static string GetString104() => CachedStrings[104] ?? DecodeString(104, 2601, 624);

        public static string GetString105() => CachedStrings[105] ?? DecodeString(105, 3225, 953);

        public static string GetString106() => CachedStrings[106] ?? DecodeString(106, 4178, 633);

        public static string GetString107() => CachedStrings[107] ?? DecodeString(107, 4811, 732);

        /// <summary>
        /// 5543 + 1169 = 6712, which is slot 109's offset.
        /// </summary>
        public static string GetString108() => CachedStrings[108] ?? DecodeString(108, 5543, 1169);

        /// <summary>
        /// At 1274 bytes, the longest range in the table: bytes 6712 to 7985. Slot 110 starts at
        /// 7986.
        /// </summary>
        public static string GetString109() => CachedStrings[109] ?? DecodeString(109, 6712, 1274);

        public static string GetString110() => CachedStrings[110] ?? DecodeString(110, 7986, 108);

        public static string GetString111() => CachedStrings[111] ?? DecodeString(111, 8094, 190);

        /// <summary>
        /// 8284 + 1156 = 9440, the offset that slot 113 uses.
        /// </summary>
        public static string GetString112() => CachedStrings[112] ?? DecodeString(112, 8284, 1156);

        public static string GetString113() => CachedStrings[113] ?? DecodeString(113, 9440, 635);

        public static string GetString114() => CachedStrings[114] ?? DecodeString(114, 10075, 499);

        public static string GetString115() => CachedStrings[115] ?? DecodeString(115, 10574, 104);

        public static string GetString116() => CachedStrings[116] ?? DecodeString(116, 10678, 185);

        public static string GetString117() => CachedStrings[117] ?? DecodeString(117, 10863, 108);

        public static string GetString118() => CachedStrings[118] ?? DecodeString(118, 10971, 431);

        public static string GetString119() => CachedStrings[119] ?? DecodeString(119, 11402, 792);

        public static string GetString120() => CachedStrings[120] ?? DecodeString(120, 12194, 186);

        public static string GetString121() => CachedStrings[121] ?? DecodeString(121, 12380, 917);

        public static string GetString122() => CachedStrings[122] ?? DecodeString(122, 13297, 186);

        public static string GetString123() => CachedStrings[123] ?? DecodeString(123, 13483, 793);

        public static string GetString124() => CachedStrings[124] ?? DecodeString(124, 14276, 186);

        public static string GetString125() => CachedStrings[125] ?? DecodeString(125, 14462, 92);

        public static string GetString126() => CachedStrings[126] ?? DecodeString(126, 14554, 678);

        public static string GetString127() => CachedStrings[127] ?? DecodeString(127, 15232, 657);

        public static string GetString128() => CachedStrings[128] ?? DecodeString(128, 15889, 94);

        public static string GetString129() => CachedStrings[129] ?? DecodeString(129, 15983, 487);

        public static string GetString130() => CachedStrings[130] ?? DecodeString(130, 16470, 108);

        public static string GetString131() => CachedStrings[131] ?? DecodeString(131, 16578, 104);

        /// <summary>
        /// After the long block, the short entries resume: 16682 + 8 = 16690, slot 133's offset.
        /// </summary>
        public static string GetString132() => CachedStrings[132] ?? DecodeString(132, 16682, 8);

        public static string GetString133() => CachedStrings[133] ?? DecodeString(133, 16690, 5);

        /// <summary>
        /// A one-byte range, byte 16695 only. Whatever that byte holds, the result has exactly one
        /// char, either the byte's own character or U+FFFD. Slot 135 starts at 16696.
        /// </summary>
        public static string GetString134() => CachedStrings[134] ?? DecodeString(134, 16695, 1);

        public static string GetString135() => CachedStrings[135] ?? DecodeString(135, 16696, 22);

        public static string GetString136() => CachedStrings[136] ?? DecodeString(136, 16718, 31);

        public static string GetString137() => CachedStrings[137] ?? DecodeString(137, 16749, 17);

        public static string GetString138() => CachedStrings[138] ?? DecodeString(138, 16766, 17);

        public static string GetString139() => CachedStrings[139] ?? DecodeString(139, 16783, 36);

        public static string GetString140() => CachedStrings[140] ?? DecodeString(140, 16819, 18);

        public static string GetString141() => CachedStrings[141] ?? DecodeString(141, 16837, 31);

        public static string GetString142() => CachedStrings[142] ?? DecodeString(142, 16868, 23);

        public static string GetString143() => CachedStrings[143] ?? DecodeString(143, 16891, 38);

        public static string GetString144() => CachedStrings[144] ?? DecodeString(144, 16929, 27);

        public static string GetString145() => CachedStrings[145] ?? DecodeString(145, 16956, 38);

        public static string GetString146() => CachedStrings[146] ?? DecodeString(146, 16994, 20);

        public static string GetString147() => CachedStrings[147] ?? DecodeString(147, 17014, 32);

        public static string GetString148() => CachedStrings[148] ?? DecodeString(148, 17046, 16);

        public static string GetString149() => CachedStrings[149] ?? DecodeString(149, 17062, 29);

        public static string GetString150() => CachedStrings[150] ?? DecodeString(150, 17091, 18);

        public static string GetString151() => CachedStrings[151] ?? DecodeString(151, 17109, 30);

        public static string GetString152() => CachedStrings[152] ?? DecodeString(152, 17139, 23);

        public static string GetString153() => CachedStrings[153] ?? DecodeString(153, 17162, 16);

        public static string GetString154() => CachedStrings[154] ?? DecodeString(154, 17178, 39);

        public static string GetString155() => CachedStrings[155] ?? DecodeString(155, 17217, 21);

        public static string GetString156() => CachedStrings[156] ?? DecodeString(156, 17238, 38);

        public static string GetString157() => CachedStrings[157] ?? DecodeString(157, 17276, 18);

        public static string GetString158() => CachedStrings[158] ?? DecodeString(158, 17294, 37);

        public static string GetString159() => CachedStrings[159] ?? DecodeString(159, 17331, 20);

        public static string GetString160() => CachedStrings[160] ?? DecodeString(160, 17351, 32);

        public static string GetString161() => CachedStrings[161] ?? DecodeString(161, 17383, 23);

        public static string GetString162() => CachedStrings[162] ?? DecodeString(162, 17406, 32);

        public static string GetString163() => CachedStrings[163] ?? DecodeString(163, 17438, 20);

        public static string GetString164() => CachedStrings[164] ?? DecodeString(164, 17458, 6);

        public static string GetString165() => CachedStrings[165] ?? DecodeString(165, 17464, 7);

        public static string GetString166() => CachedStrings[166] ?? DecodeString(166, 17471, 16);

        public static string GetString167() => CachedStrings[167] ?? DecodeString(167, 17487, 43);

        public static string GetString168() => CachedStrings[168] ?? DecodeString(168, 17530, 14);

        public static string GetString169() => CachedStrings[169] ?? DecodeString(169, 17544, 9);

        public static string GetString170() => CachedStrings[170] ?? DecodeString(170, 17553, 13);

        public static string GetString171() => CachedStrings[171] ?? DecodeString(171, 17566, 55);

        public static string GetString172() => CachedStrings[172] ?? DecodeString(172, 17621, 15);

        public static string GetString173() => CachedStrings[173] ?? DecodeString(173, 17636, 76);

        public static string GetString174() => CachedStrings[174] ?? DecodeString(174, 17712, 12);

        public static string GetString175() => CachedStrings[175] ?? DecodeString(175, 17724, 30);

        public static string GetString176() => CachedStrings[176] ?? DecodeString(176, 17754, 12);

        public static string GetString177() => CachedStrings[177] ?? DecodeString(177, 17766, 46);

        public static string GetString178() => CachedStrings[178] ?? DecodeString(178, 17812, 15);

        public static string GetString179() => CachedStrings[179] ?? DecodeString(179, 17827, 41);

        public static string GetString180() => CachedStrings[180] ?? DecodeString(180, 17868, 15);

        public static string GetString181() => CachedStrings[181] ?? DecodeString(181, 17883, 70);

        public static string GetString182() => CachedStrings[182] ?? DecodeString(182, 17953, 11);

        public static string GetString183() => CachedStrings[183] ?? DecodeString(183, 17964, 28);

        public static string GetString184() => CachedStrings[184] ?? DecodeString(184, 17992, 10);

        public static string GetString185() => CachedStrings[185] ?? DecodeString(185, 18002, 34);

        public static string GetString186() => CachedStrings[186] ?? DecodeString(186, 18036, 16);

        /// <summary>
        /// 113 bytes from 18052 end at 18165, which is slot 188's offset.
        /// </summary>
        public static string GetString187() => CachedStrings[187] ?? DecodeString(187, 18052, 113);

        public static string GetString188() => CachedStrings[188] ?? DecodeString(188, 18165, 7);

        public static string GetString189() => CachedStrings[189] ?? DecodeString(189, 18172, 40);

        public static string GetString190() => CachedStrings[190] ?? DecodeString(190, 18212, 12);

        public static string GetString191() => CachedStrings[191] ?? DecodeString(191, 18224, 25);

        public static string GetString192() => CachedStrings[192] ?? DecodeString(192, 18249, 44);

        public static string GetString193() => CachedStrings[193] ?? DecodeString(193, 18293, 70);

        public static string GetString194() => CachedStrings[194] ?? DecodeString(194, 18363, 13);

        public static string GetString195() => CachedStrings[195] ?? DecodeString(195, 18376, 59);

        /// <summary>
        /// Another one-byte range, at 18435. Slot 197 follows at 18436.
        /// </summary>
        public static string GetString196() => CachedStrings[196] ?? DecodeString(196, 18435, 1);

        /// <summary>
        /// Two bytes, 18436 and 18437, which decode to one or two chars depending on how the bytes
        /// form UTF-8 sequences. Slot 198 starts at 18438.
        /// </summary>
        public static string GetString197() => CachedStrings[197] ?? DecodeString(197, 18436, 2);

        public static string GetString198() => CachedStrings[198] ?? DecodeString(198, 18438, 15);

        public static string GetString199() => CachedStrings[199] ?? DecodeString(199, 18453, 8);

        public static string GetString200() => CachedStrings[200] ?? DecodeString(200, 18461, 6);

        public static string GetString201() => CachedStrings[201] ?? DecodeString(201, 18467, 9);

        public static string GetString202() => CachedStrings[202] ?? DecodeString(202, 18476, 18);

        public static string GetString203() => CachedStrings[203] ?? DecodeString(203, 18494, 8);

        public static string GetString204() => CachedStrings[204] ?? DecodeString(204, 18502, 10);

        public static string GetString205() => CachedStrings[205] ?? DecodeString(205, 18512, 10);

        public static string GetString206() => CachedStrings[206] ?? DecodeString(206, 18522, 8);

        public static string GetString207() => CachedStrings[207] ?? DecodeString(207, 18530, 62);

        public static string GetString208() => CachedStrings[208] ?? DecodeString(208, 18592, 57);

        public static string GetString209() => CachedStrings[209] ?? DecodeString(209, 18649, 45);

        public static string GetString210() => CachedStrings[210] ?? DecodeString(210, 18694, 63);

        public static string GetString211() => CachedStrings[211] ?? DecodeString(211, 18757, 12);

        public static string GetString212() => CachedStrings[212] ?? DecodeString(212, 18769, 59);

        public static string GetString213() => CachedStrings[213] ?? DecodeString(213, 18828, 44);

        public static string GetString214() => CachedStrings[214] ?? DecodeString(214, 18872, 63);

        public static string GetString215() => CachedStrings[215] ?? DecodeString(215, 18935, 42);

        public static string GetString216() => CachedStrings[216] ?? DecodeString(216, 18977, 11);

        public static string GetString217() => CachedStrings[217] ?? DecodeString(217, 18988, 53);

        public static string GetString218() => CachedStrings[218] ?? DecodeString(218, 19041, 9);

        public static string GetString219() => CachedStrings[219] ?? DecodeString(219, 19050, 8);

        public static string GetString220() => CachedStrings[220] ?? DecodeString(220, 19058, 32);

        public static string GetString221() => CachedStrings[221] ?? DecodeString(221, 19090, 26);

        public static string GetString222() => CachedStrings[222] ?? DecodeString(222, 19116, 28);

        /// <summary>
        /// One byte at 19144, with slot 224 starting at 19145.
        /// </summary>
        public static string GetString223() => CachedStrings[223] ?? DecodeString(223, 19144, 1);

        public static string GetString224() => CachedStrings[224] ?? DecodeString(224, 19145, 10);

        public static string GetString225() => CachedStrings[225] ?? DecodeString(225, 19155, 24);

        public static string GetString226() => CachedStrings[226] ?? DecodeString(226, 19179, 8);

        public static string GetString227() => CachedStrings[227] ?? DecodeString(227, 19187, 7);

        public static string GetString228() => CachedStrings[228] ?? DecodeString(228, 19194, 23);

        public static string GetString229() => CachedStrings[229] ?? DecodeString(229, 19217, 7);

        public static string GetString230() => CachedStrings[230] ?? DecodeString(230, 19224, 6);

        public static string GetString231() => CachedStrings[231] ?? DecodeString(231, 19230, 30);

        public static string GetString232() => CachedStrings[232] ?? DecodeString(232, 19260, 7);

        public static string GetString233() => CachedStrings[233] ?? DecodeString(233, 19267, 7);

        public static string GetString234() => CachedStrings[234] ?? DecodeString(234, 19274, 28);

        public static string GetString235() => CachedStrings[235] ?? DecodeString(235, 19302, 23);

        /// <summary>
        /// 19325 + 152 = 19477, matching slot 237.
        /// </summary>
        public static string GetString236() => CachedStrings[236] ?? DecodeString(236, 19325, 152);

        public static string GetString237() => CachedStrings[237] ?? DecodeString(237, 19477, 26);

        public static string GetString238() => CachedStrings[238] ?? DecodeString(238, 19503, 11);

        public static string GetString239() => CachedStrings[239] ?? DecodeString(239, 19514, 28);

        public static string GetString240() => CachedStrings[240] ?? DecodeString(240, 19542, 22);

        public static string GetString241() => CachedStrings[241] ?? DecodeString(241, 19564, 7);

        public static string GetString242() => CachedStrings[242] ?? DecodeString(242, 19571, 15);

        public static string GetString243() => CachedStrings[243] ?? DecodeString(243, 19586, 4);

        public static string GetString244() => CachedStrings[244] ?? DecodeString(244, 19590, 15);

        public static string GetString245() => CachedStrings[245] ?? DecodeString(245, 19605, 11);

        public static string GetString246() => CachedStrings[246] ?? DecodeString(246, 19616, 18);

        public static string GetString247() => CachedStrings[247] ?? DecodeString(247, 19634, 40);

        public static string GetString248() => CachedStrings[248] ?? DecodeString(248, 19674, 8);

        /// <summary>
        /// One byte at 19682. The next range starts at 19683.
        /// </summary>
        public static string GetString249() => CachedStrings[249] ?? DecodeString(249, 19682, 1);

        public static string GetString250() => CachedStrings[250] ?? DecodeString(250, 19683, 4);

        public static string GetString251() => CachedStrings[251] ?? DecodeString(251, 19687, 6);

        public static string GetString252() => CachedStrings[252] ?? DecodeString(252, 19693, 12);

        public static string GetString253() => CachedStrings[253] ?? DecodeString(253, 19705, 14);

        public static string GetString254() => CachedStrings[254] ?? DecodeString(254, 19719, 68);

        public static string GetString255() => CachedStrings[255] ?? DecodeString(255, 19787, 7);

        public static string GetString256() => CachedStrings[256] ?? DecodeString(256, 19794, 48);

        public static string GetString257() => CachedStrings[257] ?? DecodeString(257, 19842, 7);

        public static string GetString258() => CachedStrings[258] ?? DecodeString(258, 19849, 23);

        public static string GetString259() => CachedStrings[259] ?? DecodeString(259, 19872, 9);

        public static string GetString260() => CachedStrings[260] ?? DecodeString(260, 19881, 61);

        public static string GetString261() => CachedStrings[261] ?? DecodeString(261, 19942, 11);

        public static string GetString262() => CachedStrings[262] ?? DecodeString(262, 19953, 31);

        public static string GetString263() => CachedStrings[263] ?? DecodeString(263, 19984, 6);

        public static string GetString264() => CachedStrings[264] ?? DecodeString(264, 19990, 40);

        public static string GetString265() => CachedStrings[265] ?? DecodeString(265, 20030, 11);

        /// <summary>
        /// 98 bytes from 20041 end at 20139, slot 267's offset.
        /// </summary>
        public static string GetString266() => CachedStrings[266] ?? DecodeString(266, 20041, 98);

        public static string GetString267() => CachedStrings[267] ?? DecodeString(267, 20139, 10);

        public static string GetString268() => CachedStrings[268] ?? DecodeString(268, 20149, 96);

        public static string GetString269() => CachedStrings[269] ?? DecodeString(269, 20245, 11);

        public static string GetString270() => CachedStrings[270] ?? DecodeString(270, 20256, 57);

        public static string GetString271() => CachedStrings[271] ?? DecodeString(271, 20313, 39);

        public static string GetString272() => CachedStrings[272] ?? DecodeString(272, 20352, 16);

        public static string GetString273() => CachedStrings[273] ?? DecodeString(273, 20368, 39);

        public static string GetString274() => CachedStrings[274] ?? DecodeString(274, 20407, 17);

        public static string GetString275() => CachedStrings[275] ?? DecodeString(275, 20424, 89);

        public static string GetString276() => CachedStrings[276] ?? DecodeString(276, 20513, 18);

        /// <summary>
        /// 20531 + 100 = 20631, the offset of slot 278.
        /// </summary>
        public static string GetString277() => CachedStrings[277] ?? DecodeString(277, 20531, 100);

        public static string GetString278() => CachedStrings[278] ?? DecodeString(278, 20631, 10);

        public static string GetString279() => CachedStrings[279] ?? DecodeString(279, 20641, 77);

        public static string GetString280() => CachedStrings[280] ?? DecodeString(280, 20718, 11);

        public static string GetString281() => CachedStrings[281] ?? DecodeString(281, 20729, 78);

        public static string GetString282() => CachedStrings[282] ?? DecodeString(282, 20807, 17);

        public static string GetString283() => CachedStrings[283] ?? DecodeString(283, 20824, 87);

        public static string GetString284() => CachedStrings[284] ?? DecodeString(284, 20911, 13);

        public static string GetString285() => CachedStrings[285] ?? DecodeString(285, 20924, 5);

        public static string GetString286() => CachedStrings[286] ?? DecodeString(286, 20929, 9);

        public static string GetString287() => CachedStrings[287] ?? DecodeString(287, 20938, 7);

        public static string GetString288() => CachedStrings[288] ?? DecodeString(288, 20945, 11);

        public static string GetString289() => CachedStrings[289] ?? DecodeString(289, 20956, 9);

        public static string GetString290() => CachedStrings[290] ?? DecodeString(290, 20965, 12);

        public static string GetString291() => CachedStrings[291] ?? DecodeString(291, 20977, 12);

        public static string GetString292() => CachedStrings[292] ?? DecodeString(292, 20989, 7);

        public static string GetString293() => CachedStrings[293] ?? DecodeString(293, 20996, 9);

        public static string GetString294() => CachedStrings[294] ?? DecodeString(294, 21005, 9);

        public static string GetString295() => CachedStrings[295] ?? DecodeString(295, 21014, 10);

        public static string GetString296() => CachedStrings[296] ?? DecodeString(296, 21024, 10);

        public static string GetString297() => CachedStrings[297] ?? DecodeString(297, 21034, 11);

        public static string GetString298() => CachedStrings[298] ?? DecodeString(298, 21045, 12);

        public static string GetString299() => CachedStrings[299] ?? DecodeString(299, 21057, 10);

        public static string GetString300() => CachedStrings[300] ?? DecodeString(300, 21067, 10);

        public static string GetString301() => CachedStrings[301] ?? DecodeString(301, 21077, 16);

        public static string GetString302() => CachedStrings[302] ?? DecodeString(302, 21093, 14);

        public static string GetString303() => CachedStrings[303] ?? DecodeString(303, 21107, 15);

        public static string GetString304() => CachedStrings[304] ?? DecodeString(304, 21122, 9);

        public static string GetString305() => CachedStrings[305] ?? DecodeString(305, 21131, 12);

        public static string GetString306() => CachedStrings[306] ?? DecodeString(306, 21143, 10);

        public static string GetString307() => CachedStrings[307] ?? DecodeString(307, 21153, 14);

        public static string GetString308() => CachedStrings[308] ?? DecodeString(308, 21167, 13);

        public static string GetString309() => CachedStrings[309] ?? DecodeString(309, 21180, 11);

        public static string GetString310() => CachedStrings[310] ?? DecodeString(310, 21191, 12);

        public static string GetString311() => CachedStrings[311] ?? DecodeString(311, 21203, 7);

        public static string GetString312() => CachedStrings[312] ?? DecodeString(312, 21210, 7);

        public static string GetString313() => CachedStrings[313] ?? DecodeString(313, 21217, 9);

        public static string GetString314() => CachedStrings[314] ?? DecodeString(314, 21226, 10);

        public static string GetString315() => CachedStrings[315] ?? DecodeString(315, 21236, 13);

        public static string GetString316() => CachedStrings[316] ?? DecodeString(316, 21249, 10);

        public static string GetString317() => CachedStrings[317] ?? DecodeString(317, 21259, 13);

        public static string GetString318() => CachedStrings[318] ?? DecodeString(318, 21272, 12);

        public static string GetString319() => CachedStrings[319] ?? DecodeString(319, 21284, 11);

        public static string GetString320() => CachedStrings[320] ?? DecodeString(320, 21295, 6);

        public static string GetString321() => CachedStrings[321] ?? DecodeString(321, 21301, 12);

        public static string GetString322() => CachedStrings[322] ?? DecodeString(322, 21313, 5);

        public static string GetString323() => CachedStrings[323] ?? DecodeString(323, 21318, 6);

        public static string GetString324() => CachedStrings[324] ?? DecodeString(324, 21324, 4);

        public static string GetString325() => CachedStrings[325] ?? DecodeString(325, 21328, 12);

        /// <summary>
        /// Two bytes at 21340 and 21341. Slot 327 begins at 21342.
        /// </summary>
        public static string GetString326() => CachedStrings[326] ?? DecodeString(326, 21340, 2);

        public static string GetString327() => CachedStrings[327] ?? DecodeString(327, 21342, 9);

        public static string GetString328() => CachedStrings[328] ?? DecodeString(328, 21351, 4);

        public static string GetString329() => CachedStrings[329] ?? DecodeString(329, 21355, 5);

        public static string GetString330() => CachedStrings[330] ?? DecodeString(330, 21360, 4);

        public static string GetString331() => CachedStrings[331] ?? DecodeString(331, 21364, 7);

        public static string GetString332() => CachedStrings[332] ?? DecodeString(332, 21371, 9);

        public static string GetString333() => CachedStrings[333] ?? DecodeString(333, 21380, 4);

        public static string GetString334() => CachedStrings[334] ?? DecodeString(334, 21384, 5);

        public static string GetString335() => CachedStrings[335] ?? DecodeString(335, 21389, 8);

        public static string GetString336() => CachedStrings[336] ?? DecodeString(336, 21397, 6);

        public static string GetString337() => CachedStrings[337] ?? DecodeString(337, 21403, 5);

        /// <summary>
        /// Bytes 21408 and 21409. The next two-byte range, slot 339, starts at 21410.
        /// </summary>
        public static string GetString338() => CachedStrings[338] ?? DecodeString(338, 21408, 2);

        public static string GetString339() => CachedStrings[339] ?? DecodeString(339, 21410, 2);

        public static string GetString340() => CachedStrings[340] ?? DecodeString(340, 21412, 4);

        public static string GetString341() => CachedStrings[341] ?? DecodeString(341, 21416, 5);

        public static string GetString342() => CachedStrings[342] ?? DecodeString(342, 21421, 7);

        public static string GetString343() => CachedStrings[343] ?? DecodeString(343, 21428, 3);

        public static string GetString344() => CachedStrings[344] ?? DecodeString(344, 21431, 5);

        public static string GetString345() => CachedStrings[345] ?? DecodeString(345, 21436, 9);

        public static string GetString346() => CachedStrings[346] ?? DecodeString(346, 21445, 2);

        public static string GetString347() => CachedStrings[347] ?? DecodeString(347, 21447, 4);

        public static string GetString348() => CachedStrings[348] ?? DecodeString(348, 21451, 4);

        public static string GetString349() => CachedStrings[349] ?? DecodeString(349, 21455, 5);

        public static string GetString350() => CachedStrings[350] ?? DecodeString(350, 21460, 6);

        public static string GetString351() => CachedStrings[351] ?? DecodeString(351, 21466, 5);

        public static string GetString352() => CachedStrings[352] ?? DecodeString(352, 21471, 6);

        public static string GetString353() => CachedStrings[353] ?? DecodeString(353, 21477, 4);

        public static string GetString354() => CachedStrings[354] ?? DecodeString(354, 21481, 12);

        /// <summary>
        /// Two bytes from 21493, with slot 356 starting at 21495.
        /// </summary>
        public static string GetString355() => CachedStrings[355] ?? DecodeString(355, 21493, 2);

        public static string GetString356() => CachedStrings[356] ?? DecodeString(356, 21495, 9);

        public static string GetString357() => CachedStrings[357] ?? DecodeString(357, 21504, 4);

        public static string GetString358() => CachedStrings[358] ?? DecodeString(358, 21508, 5);

        public static string GetString359() => CachedStrings[359] ?? DecodeString(359, 21513, 4);

        public static string GetString360() => CachedStrings[360] ?? DecodeString(360, 21517, 7);

        public static string GetString361() => CachedStrings[361] ?? DecodeString(361, 21524, 9);

        public static string GetString362() => CachedStrings[362] ?? DecodeString(362, 21533, 4);

        public static string GetString363() => CachedStrings[363] ?? DecodeString(363, 21537, 5);

        public static string GetString364() => CachedStrings[364] ?? DecodeString(364, 21542, 8);

        public static string GetString365() => CachedStrings[365] ?? DecodeString(365, 21550, 6);

        public static string GetString366() => CachedStrings[366] ?? DecodeString(366, 21556, 5);

        public static string GetString367() => CachedStrings[367] ?? DecodeString(367, 21561, 2);

        public static string GetString368() => CachedStrings[368] ?? DecodeString(368, 21563, 2);

        public static string GetString369() => CachedStrings[369] ?? DecodeString(369, 21565, 4);

        public static string GetString370() => CachedStrings[370] ?? DecodeString(370, 21569, 5);

        public static string GetString371() => CachedStrings[371] ?? DecodeString(371, 21574, 7);

        public static string GetString372() => CachedStrings[372] ?? DecodeString(372, 21581, 3);

        /// <summary>
        /// 21584 + 5 = 21589, which is the final slot's offset.
        /// </summary>
        public static string GetString373() => CachedStrings[373] ?? DecodeString(373, 21584, 5);

        /// <summary>
        /// Last slot: bytes 21589 to 21597, ending at 21589 + 9 = 21598. That sum is the minimum
        /// EncodedData length. Slot 374 is also the highest index, so CachedStrings needs at least
        /// 375 elements. Adding an entry means choosing slot 375 and offset 21598, and growing both
        /// arrays to match.
        /// </summary>
        public static string GetString374() => CachedStrings[374] ?? DecodeString(374, 21589, 9);
    }
}
