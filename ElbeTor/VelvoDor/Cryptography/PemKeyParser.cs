using System;
using System.Security.Cryptography;

namespace ElbeTor.VelvoDor.Cryptography
{
  /// <summary>
  /// Reads the DER body of a PEM public key (SubjectPublicKeyInfo) for DSA:
  /// SEQUENCE { SEQUENCE { OID, SEQUENCE { p, q, g } }, BIT STRING { INTEGER y } }.
  /// </summary>
  class PemKeyParser
  {
    private readonly byte[] der;

    public PemKeyParser(byte[] der)
    {
      this.der = der;
    }

    public DSAParameters ParseDSAPublicKey()
    {
      var info = new AsnParser(der);
      info.NextSequence();
      info.NextSequence();
      info.Next(0x06);
      info.NextSequence();
      var p = TrimLeadingZero(info.NextInteger());
      var q = TrimLeadingZero(info.NextInteger());
      var g = TrimLeadingZero(info.NextInteger());
      var bits = info.Next(0x03);
      var y = TrimLeadingZero(new AsnParser(bits, 1).NextInteger());
      return new DSAParameters { P = p, Q = q, G = PadTo(g, p.Length), Y = PadTo(y, p.Length) };
    }

    /// <summary>
    /// Drops the zero byte that DER puts before a positive integer whose top bit is set. A shorter value
    /// is padded to the 20 bytes of a DSA signature half, so that r and s join into the 40-byte form.
    /// </summary>
    public static byte[] TrimLeadingZero(byte[] value)
    {
      if (value.Length < 2 || value[0] != 0 || (value[1] & 0x80) == 0)
        return PadTo(value, 20);
      var trimmed = new byte[value.Length - 1];
      Array.Copy(value, 1, trimmed, 0, trimmed.Length);
      return PadTo(trimmed, 20);
    }

    private static byte[] PadTo(byte[] value, int length)
    {
      if (value.Length >= length)
        return value;
      var padded = new byte[length];
      Array.Copy(value, 0, padded, length - value.Length, value.Length);
      return padded;
    }
  }

  /// <summary>
  /// Walks DER elements in order: NextSequence steps into a SEQUENCE, the others return an element's content.
  /// </summary>
  class AsnParser
  {
    private readonly byte[] data;
    private int position;

    public AsnParser(byte[] data, int start = 0)
    {
      this.data = data;
      position = start;
    }

    public void NextSequence()
    {
      ReadHeader(0x30);
    }

    public bool NextIs(byte tag)
    {
      return data[position] == tag;
    }

    public byte[] NextInteger()
    {
      return Next(0x02);
    }

    public byte[] Next(byte tag)
    {
      int length = ReadHeader(tag);
      var content = new byte[length];
      Array.Copy(data, position, content, 0, length);
      position += length;
      return content;
    }

    private int ReadHeader(byte tag)
    {
      if (data[position++] != tag)
        throw new FormatException("Unexpected DER tag.");
      int length = data[position++];
      if (length > 0x80)
      {
        int count = length & 0x7F;
        length = 0;
        for (int i = 0; i < count; i++)
          length = (length << 8) | data[position++];
      }
      if (length < 0 || position + length > data.Length)
        throw new FormatException("Bad DER length.");
      return length;
    }
  }
}
