/*
 * Computes the CRC-32 of a whole byte array or of the slice that ends before _end, using one table
 * lookup per byte; the table is built once, when the class is first used.
 */
using System;

// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320)
public static class Crc32
{
  static uint[] FTable = Make_Table();

  static uint[] Make_Table()
  {
    uint[] _table = new uint[256];
    for (uint i = 0; i < 256; i++)
    {
      uint c = i;
      for (int k = 0; k < 8; k++)
      {
        c = ((c & 1) != 0) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
      }
      _table[i] = c;
    }
    return _table;
  }

  // 整個陣列
  public static uint Compute(byte[] _data)
  {
    return Compute(_data, 0, _data.Length);
  }

  // _start 到 _end (不含 _end)
  public static uint Compute(byte[] _data, int _start, int _end)
  {
    // Because the register starts at all ones and is inverted at the end, an empty range gives 0.
    uint crc = 0xFFFFFFFFu;
    for (int i = _start; i < _end; i++)
    {
      crc = FTable[(crc ^ _data[i]) & 0xFF] ^ (crc >> 8);
    }
    return crc ^ 0xFFFFFFFFu;
  }
}
