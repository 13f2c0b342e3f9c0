using Snmp;
using X690;

namespace Asn1 {
  /// <summary>
  /// The BER element SNMP messages are made of: its tags are SnmpTags, its children SnmpBERs,
  /// and counters, gauges and time ticks decode as unsigned numbers.
  /// </summary>
  public class SnmpBER: Universal {
    public SnmpBER() { }
    /// <summary>
    /// An element to send, e.g. new SnmpBER(0x04, "text") for an OCTET STRING.
    /// </summary>
    public SnmpBER(byte tag, object value): base(new SnmpTag(tag), value) { }
    public SnmpBER(byte[] data): base(data) { }

    protected override BERtag NewTag(byte t) { return new SnmpTag(t); }

    protected override Universal Element(byte[] data, ref int pos) {
      SnmpBER s = new SnmpBER();
      s.Decode(data, ref pos);
      return s;
    }

    protected override object DecodeValue(byte[] c) {
      switch((SnmpType) Tag.ToByte()) {
        case SnmpType.Counter32:
        case SnmpType.Gauge32:
        case SnmpType.TimeTicks:
        case SnmpType.Counter64:
          return Integer(c, false);
      }
      return base.DecodeValue(c);
    }
  } // class SnmpBER
} // namespace Asn1
