/*
 * Rebuilds strings from numeric tables held in static state. GetE takes a 1-based index, undoes a
 * chained XOR over stored longs and reads each character from a 7x7 grid picked by a packed key.
 * GetF adds table entries per character into a SecureString and copies the result to a managed
 * string. The static constructor must fill the tables and call Initialize before either method can
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace VELBELIO.Data.NextDB
{
  public static class NextDbUtilHelper
  {

    #region Static fields

    private static Random _rand = new Random();
    #endregion

    #region Fields

    private static Dictionary<int, int[,]> _charGrids = new Dictionary<int, int[,]>();
    private static Dictionary<int, long[]> _encodedStrings = new Dictionary<int, long[]>();
    /// <summary>
    /// _gridOrder[i] is the key whose value in _gridKeys is i, and GetE searches it to turn a
    /// packed key back into a grid index.
    /// </summary>
    private static int[] _gridOrder;
    private static Dictionary<int, int[,]> _defaultCharGrids;
    private static Dictionary<int, long[]> _defaultEncodedStrings;
    private static Dictionary<int, int> _gridKeys;
    private static long[] _byteTable;
    private static Dictionary<int, long[]> _baseIndexes;
    private static Dictionary<int, long[]> _offsetIndexes;
    private static Dictionary<int, long> _lengthIndexes;

    #endregion



    #region Constructor

    static NextDbUtilHelper()
    {

      #region Fields

      _defaultCharGrids = new Dictionary<int, int[,]>
      {
        { 0, new int[7, 7] },
        { 1, new int[7, 7] },
        { 2, new int[7, 7] },
        { 3, new int[7, 7] }
      };

      _defaultEncodedStrings = new Dictionary<int, long[]>
      {
        { 0, new long[0] },
        { 1, new long[0] },
        { 2, new long[0] },
        { 3, new long[0] },
        { 4, new long[0] },
        { 5, new long[0] },
        { 6, new long[0] }
      };

      _gridKeys = new Dictionary<int, int> { { 25608, 0 }, { 27872, 2 }, { 32579, 3 }, { 22539, 1 } };

      _byteTable = new long[256];

      _baseIndexes = new Dictionary<int, long[]>
      {
        { 0, new long[9] }
      };

      _offsetIndexes = new Dictionary<int, long[]>
      {
        { 0, new long[9] }
      };

      _lengthIndexes = new Dictionary<int, long> { { 0, 51L } };

      #endregion

      Initialize(_defaultCharGrids, _defaultEncodedStrings, _gridKeys);
    }
    #endregion

    #region private static voids

    private static void Initialize(Dictionary<int, int[,]> charGrids, Dictionary<int, long[]> encodedStrings,
      Dictionary<int, int> gridKeys)
    {
      _charGrids = charGrids;
      _encodedStrings = encodedStrings;
      _gridOrder = new int[gridKeys.Count];
      for (int i = 0; i < gridKeys.Count; i++)
      {
        // First throws unless the values of gridKeys are exactly 0 to Count-1, and a duplicated
        // value leaves some index unmatched.
        _gridOrder[i] = gridKeys.First(p => p.Value == i).Key;
      }
    }

    #endregion

    #region public static methods
    /// <summary>
    /// index is 1-based, so 0 or less returns an empty string. Otherwise it is reduced by one and
    /// used both as a key and as a results slot, so it must be below the dictionary's count.
    /// </summary>
    public static string GetE(int index = 0)
    {
      if (index > 0)
      {
        index--;
      }
      else
      {
        return "";
      }

      string[] results = new string[_encodedStrings.Count];
      Array.Clear(results, 0, results.Length);
      var keys = new List<int>(_encodedStrings.Keys);
      var sb = new StringBuilder();
      for (int i = 0; i < keys.Count; i++)
      {
        var key = keys[i];
        long[] encoded = index == -327
          ? _encodedStrings[key]
          : _encodedStrings[index];
        var decoded = new long[encoded.Count()];
        Array.Copy(encoded, decoded, encoded.Length);
        // Runs from the end down so each entry is XORed with its predecessor's stored value, not a
        // decoded one: stored [5, 3] becomes [5, 6].
        for (int j = decoded.Length - 1; j > 0; j--)
        {
          decoded[j] ^= decoded[j - 1];
        }

        foreach (long value in decoded)
        {
          // Bits 0-15 give the row, 16-31 the column and 32-47 the grid key, so 0x0000000100020003
          // is row 3, column 2, key 1. Row and column must be below 7.
          long row = value - ((value >> 0x10) << 0x10);
          long column = (value >> 0x10) - ((value >> 0x20) << 0x10);
          var gridKey = (short)((value >> 0x20) - ((value >> 0x30) << 0x20));
          int gridIndex = Array.IndexOf(_gridOrder, gridKey);
          sb.Append((char)_charGrids[gridIndex][row, column]);
        }

        if (index != -327)
        {
          results[index] = sb.ToString();
          break;
        }

        results[key] = sb.ToString();
        sb.Clear();
      }

      return results[index];
    }

    public static string GetF(int index = 0)
    {
      var str = new SecureString();
      // The character count is itself a table entry reached through _lengthIndexes, and the base
      // and offset arrays must hold that many entries.
      for (int i = 0; i < _byteTable[_lengthIndexes[index]]; i++)
      {
        // The offset's sign picks add or subtract and its absolute value the position, so a base
        // value of 100 with offset -3 and table[3] = 2 gives 98. Sums outside the char range throw
        // OverflowException.
        str.AppendChar(
          Convert.ToChar(_byteTable[_baseIndexes[index][i]] +
                         (_byteTable[Math.Abs(_offsetIndexes[index][i])] * Math.Sign(_offsetIndexes[index][i]))));
      }

      return ToUnsecureString(str);
    }

    private static string ToUnsecureString(SecureString value)
    {
      IntPtr bstr = Marshal.SecureStringToBSTR(value);
      try
      {
        return Marshal.PtrToStringBSTR(bstr);
      }
      finally
      {
        // Runs even if reading throws, so the unmanaged copy is always freed.
        Marshal.FreeBSTR(bstr);
      }
    }

    #endregion
  }
}
