using System;
using System.Collections;
using System.IO;
using System.Text;

namespace X690 {
  /// <summary>
  /// One BER element. Value is a long for an INTEGER, the text of an OCTET STRING (one char per
  /// byte), null for NULL, a uint[] for an OBJECT IDENTIFIER, the children of a constructed
  /// element, and the bytes of anything else.
  /// </summary>
  public class Universal {
    public BERtag Tag;
    public object Value;
    // Latin-1 maps each byte to one char and back, so any OCTET STRING survives as text.
    static readonly Encoding octets = Encoding.GetEncoding(28591);

    public Universal() { }
    public Universal(BERtag tag, object value) { Tag = tag; Value = value; }
    /// <summary>
    /// Decodes the element at the start of data.
    /// </summary>
    public Universal(byte[] data) { int pos = 0; Decode(data, ref pos); }

    /// <summary>
    /// The children of a constructed element; of a varbind, [0] is the OID and [1] the value.
    /// </summary>
    public Universal this[int i] {
      get { return ((Universal[]) Value)[i]; }
      set { ((Universal[]) Value)[i] = value; }
    }

    protected virtual BERtag NewTag(byte t) { return new BERtag(t); }

    /// <summary>
    /// Decodes a child; children are of the same class as their parent.
    /// </summary>
    protected virtual Universal Element(byte[] data, ref int pos) {
      Universal u = new Universal();
      u.Decode(data, ref pos);
      return u;
    }

    protected void Decode(byte[] data, ref int pos) {
      Tag = NewTag(data[pos++]);
      int len = data[pos++];
      if(len>=0x80) {
        int n = len&0x7f;
        for(len=0; n>0; n--) len = (len<<8) | data[pos++];
      }
      int end = pos+len;
      if(Tag.isConstructed) {
        ArrayList children = new ArrayList();
        while(pos<end) children.Add(Element(data, ref pos));
        Value = children.ToArray(GetType());
      } else {
        byte[] c = new byte[len];
        Array.Copy(data, pos, c, 0, len);
        pos = end;
        Value = DecodeValue(c);
      }
    }

    protected virtual object DecodeValue(byte[] c) {
      if(Tag.atp==BERtype.Universal) switch(Tag.tag) {
        case 2: return Integer(c, true);
        case 4: return octets.GetString(c);
        case 5: return null;
        case 6: return Oid(c);
      }
      return c;
    }

    /// <summary>
    /// A two's complement INTEGER as a long, or an unsigned one as a ulong.
    /// </summary>
    protected static object Integer(byte[] c, bool signed) {
      long n = (signed && c.Length>0 && c[0]>=0x80) ? -1 : 0;
      foreach(byte b in c) n = (n<<8) | b;
      if(signed) return n;
      return (ulong) n;
    }

    static uint[] Oid(byte[] c) {
      ArrayList oid = new ArrayList();
      uint v = 0;
      foreach(byte b in c) {
        v = (v<<7) | (uint)(b&0x7f);
        if(b>=0x80) continue;
        // The first sub-identifier packs the first two arcs as 40*a+b.
        if(oid.Count==0) { uint a = Math.Min(v/40, 2); oid.Add(a); v -= 40*a; }
        oid.Add(v);
        v = 0;
      }
      return (uint[]) oid.ToArray(typeof(uint));
    }

    public byte[] Encode() {
      byte[] c = Contents();
      MemoryStream m = new MemoryStream();
      m.WriteByte(Tag.ToByte());
      if(c.Length<0x80) m.WriteByte((byte) c.Length);
      else {
        int n = 1;
        while(n<4 && (c.Length>>(8*n))!=0) n++;
        m.WriteByte((byte)(0x80|n));
        while(n-->0) m.WriteByte((byte)(c.Length>>(8*n)));
      }
      m.Write(c, 0, c.Length);
      return m.ToArray();
    }

    byte[] Contents() {
      MemoryStream m = new MemoryStream();
      if(Value==null) return new byte[0];
      if(Value is Universal[]) foreach(Universal u in (Universal[]) Value) { byte[] b = u.Encode(); m.Write(b, 0, b.Length); }
      else if(Value is uint[]) {
        uint[] oid = (uint[]) Value;
        SubId(m, oid[0]*40+oid[1]);
        for(int i=2; i<oid.Length; i++) SubId(m, oid[i]);
      }
      else if(Value is string) return octets.GetBytes((string) Value);
      else if(Value is byte[]) return (byte[]) Value;
      else if(Value is ulong || Value is uint) return Number(Convert.ToUInt64(Value), false);
      else { long n = Convert.ToInt64(Value); return Number((ulong) n, n<0); }
      return m.ToArray();
    }

    /// <summary>
    /// Seven bits an octet, most significant first, the high bit set on all but the last.
    /// </summary>
    static void SubId(MemoryStream m, uint v) {
      int n = 0;
      for(uint t=v>>7; t>0; t>>=7) n++;
      for(; n>=0; n--) m.WriteByte((byte)(((v>>(7*n))&0x7f) | (n>0 ? 0x80u : 0u)));
    }

    /// <summary>
    /// The fewest two's complement octets: an unsigned value with its high bit set keeps a leading 0.
    /// </summary>
    static byte[] Number(ulong v, bool negative) {
      byte[] b = new byte[9];
      b[0] = negative ? (byte)0xff : (byte)0;
      for(int i=8; i>0; i--, v>>=8) b[i] = (byte) v;
      int s = 0;
      while(s<8 && ((b[s]==0 && b[s+1]<0x80) || (b[s]==0xff && b[s+1]>=0x80))) s++;
      byte[] r = new byte[9-s];
      Array.Copy(b, s, r, 0, r.Length);
      return r;
    }

    /// <summary>
    /// The value as text: "NULL", an OID in dots, otherwise the value's own text.
    /// </summary>
    public override string ToString() {
      if(Value==null) return "NULL";
      if(Value is uint[]) return string.Join(".", (uint[]) Value);
      return Value.ToString();
    }
  } // class Universal
} // namespace X690
