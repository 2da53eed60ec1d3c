/*
 * Rebuilds strings from static numeric tables. Each string index selects a group of longs in
 * codeData. GetE undoes a chained XOR over that group, splits each long into row, column and type
 * fields, and maps the type through typeOrder to one of the char tables. The cell found there is
 * appended as a character. The static constructor wires the three dictionaries into the private
 * fields before first use, and NextDbUtil.GetB caches what GetE returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using VELBELIO.Shared;

using Path = System.IO.Path;

namespace VELBELIO.Data.NextDB
{
    public static class NextDbUtilHelper
    {
        /// <summary>
        /// These two initial dictionaries are replaced by Initialize as soon as the class is first
        /// used.
        /// </summary>
        private static Dictionary<int, int[,]> _charTables = new Dictionary<int, int[,]>();
        private static Dictionary<int, long[]> _encodedGroups = new Dictionary<int, long[]>();

        /// <summary>
        /// Position i holds the type code whose order is i, so looking up a code here gives the
        /// char-table key.
        /// </summary>
        private static int[] _tableTypes;

        static NextDbUtilHelper()
        {
            // Static field initializers run in textual order before this body, so charData,
            // codeData and typeOrder are already filled when passed in.
            Initialize(charData, codeData, typeOrder);
        }

        private static void Initialize(Dictionary<int, int[,]> charTables, Dictionary<int, long[]> encodedGroups, Dictionary<int, int> tableTypeOrder)
        {
            _charTables = charTables;
            _encodedGroups = encodedGroups;
            _tableTypes = new int[tableTypeOrder.Count];

            for (int i = 0; i < tableTypeOrder.Count; i++)
            {
                // This inverts typeOrder, which must map its codes to exactly 0 to Count-1, or
                // First throws InvalidOperationException. For example, the order {a:1, b:0} would
                // give {b, a}.
                _tableTypes[i] = tableTypeOrder.First(p => p.Value == i).Key;
            }
        }

        #region Data

        // encripted static data
        private static Dictionary<int, int[,]> charData = new Dictionary<int, int[,]>()
        {
            { 0, new int[7, 7] },
            { 1, new int[7, 7] },
            { 2, new int[7, 7] },
            { 3, new int[7, 7] }
        };

        /// <summary>
        /// Each key is the GetE argument minus one, and each long packs the row, column and type
        /// fields read in GetE.
        /// </summary>
        private static Dictionary<int, long[]> codeData = new Dictionary<int, long[]>()
        {
            { 0, new long[]{ 139925739732996,65543,139925739536390,43190191259652,139925739601920,30008936562690} },
            { 1, new long[]{ 109985522712581,30008936824836,109985522778114,30008936497153,109985522515969,30008936693767,131576323244036,30008936693762,139925739864068,43190191521799,96804267884547} },
            { 2, new long[]{ 109985522581510,9792525631494,119709328801797,327687,96804268277766,58183922417666,119709328801795,196608,96804268212228,65983582568455,109985522581506,30008936759296,139925739798531,30008936497157,139925739601924,43190191128578,96804268277761,58183922089988,83184926982146,21590800793607,119709328867332,58183921958919,119709328867333} },
            { 3, new long[]{ 139925739536386,30008936562690,131576323309569,9792525762564,88935888191492,58183922155521,83184927047684,21590801055748,119709328605184,58183921958912,88935887863810,58183922155527,83184926982145,43190191259651,73942157230083,43190191390725,96804268015621,43190191128580,83184926916615,58183922286595,96804268343303,65543,109985522843650,9792525434884,88935888125958,9792525434882,109985522581511,65983582699521,73942156967939,65983582633984,73942157033475,52364241469442,73942157033476,52364241534981,83184926851077,21590800596996,139925739732994,21590800793601,83184926654468} },
            { 4, new long[]{ 109985522647044,9792525697029,109985522843652,65983582896133,96804268081159,58183922352135,96804267884549,43190191259648,83184926654464,58183922089989,83184926654471,52364241338374,73942157295616,65983582896134,73942157033476,52364241534976,131576323571714,30008936562694,139925739798530,43190191194114,83184927047682,21590800662535,131576323244037,30008936890374,139925739798534,458758,139925739864064,30008936562692,73942157033479,52364241403910,88935888191494,58183922352130,96804268212230,0,139925739536389,21590800596997,131576323244039,9792525631493,109985522974725} },
            { 5, new long[]{ 119709328539650,21590800793606,83184926720002,58183922417671,83184926982146,43190191456263,139925739601922,30008936497153,73942157230087,52364241403905,83184926654465,43190191325187,83184926916614,52364241731589,73942157426689,43190191259655,96804268081159,43190191456261,73942157033479,30008936824839,131576323506180,52364241534976,131576323571717,9792525500419,119709328801794,58183922221059,88935887929351,65983582699522,96804268146691,262145,96804268277762,58183922286592,88935888060421,58183922024455,83184926720006,21590800990213,139925739667460,21590801055745,131576323440640} },
            { 6, new long[]{ 109985522712580,9792525565956,119709328539650,58183922417668,119709328605191,9792525828100,119709328801797,21590800662529,131576323440641,52364241338371,73942157295623,43190191456258,96804267950083,65983583027206,73942157099014,30008936628226,131576323571712,52364241403905,83184926785541,21590800662531,83184926654469,58183921958913,96804267884544,65983582699526,109985522712581,393221,96804268343303,43190191456263,139925739601923,43190191128579,83184926588933,52364241469446,131576323309571,52364241600514,88935888191489,52364241666048,83184926785537,58183922352128,96804268146693} }
        };

        private static Dictionary<int, int> typeOrder = new Dictionary<int, int>()
        {
            { 25608, 0 },
            { 27872, 2 },
            { 32579, 3 },
            { 22539, 1 }
        };

        public static string GetE(int keyIndex = 0)
        {
            // Index 0 or any negative value returns an empty string; positive values become
            // zero-based group keys.
            if (keyIndex > 0)
            {
                keyIndex--;
            }
            else
            {
                return "";
            }

            string[] sKeys = new string[_encodedGroups.Count];
            Array.Clear(sKeys, 0, sKeys.Length);

            List<int> keys = new List<int>(_encodedGroups.Keys);

            StringBuilder sb = new StringBuilder();
            for (int group = 0; group < keys.Count; group++)
            {
                int k = keys[group];

                // lArr is the group stored under keyIndex; an index with no group throws
                // KeyNotFoundException.
                long[] lArr = (keyIndex == -327 ) ? _encodedGroups[k] : _encodedGroups[keyIndex];

                // let's copy lArr (because we are modifying it here, and it can be used outside this method)
                long[] lArrSansBug = new long[lArr.Count()];
                // The decoding below works in place, so it runs on a copy to leave the shared
                // group intact for later calls.
                Array.Copy(lArr, lArrSansBug, lArr.Length);

                // reverse the differential encoding
                for (int i = lArrSansBug.Length - 1; i > 0; i--)
                {
                    // Each element is XORed with its predecessor, walking from the end so that
                    // predecessor is still in its stored form. For example, {5, 6} becomes {5, 3};
                    // a forward walk would XOR with an already decoded value.
                    lArrSansBug[i] = lArrSansBug[i] ^ lArrSansBug[i - 1];
                }

                foreach (long l in lArrSansBug)
                {
                    // The shift pair takes 16-bit fields through an arithmetic right shift. Row is
                    // bits 0 to 15, column is bits 16 to 31, type is bits 32 to 47, and the top 16
                    // bits are ignored. For example, 0x000300020001 gives row 1, column 2 and type
                    // 3.
                    long rowVal = (l << 48) >> 48;
                    long colVal = (l << 32) >> 48;
                    short type = (short)((l << 16) >> 48);

                    // The position of the type code is the char-table key; an unknown code gives
                    // -1 and throws KeyNotFoundException on lookup.
                    int typeIndex = Array.IndexOf(_tableTypes, type);

                    sb.Append((char)(_charTables[typeIndex][rowVal, colVal]));
                }

                // Only the requested group is decoded, so the loop ends after its first pass.
                if (keyIndex != -327)
                {
                    sKeys[keyIndex] = sb.ToString();
                    break;
                }

                sKeys[k] = sb.ToString();
                sb.Clear();
            }
                                    
            return sKeys[keyIndex];
        }

        #endregion
    }
}
