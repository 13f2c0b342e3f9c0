namespace X690 {
  /// <summary>
  /// The identifier octet of a BER element: class, constructed bit and tag number (0 to 30).
  /// </summary>
  public class BERtag {
    public BERtype atp = BERtype.Universal;
    public bool isConstructed = false;
    public byte tag = 0;

    public BERtag() { }
    public BERtag(byte t) { atp = (BERtype)(t>>6); isConstructed = (t&0x20)!=0; tag = (byte)(t&0x1f); }

    public byte ToByte() { return (byte)(((int)atp<<6) | (isConstructed?0x20:0) | tag); }

    /// <summary>
    /// Universal types by name, anything else as its class and number.
    /// </summary>
    public override string ToString() {
      if(atp==BERtype.Universal) switch(tag) {
        case 2: return "INTEGER";
        case 4: return "OCTET STRING";
        case 5: return "NULL";
        case 6: return "OBJECT IDENTIFIER";
        case 16: return "SEQUENCE";
      }
      return atp.ToString().ToUpper()+" "+tag;
    }
  } // class BERtag
} // namespace X690
