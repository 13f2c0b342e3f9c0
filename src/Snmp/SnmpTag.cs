/*
 * A BER tag for SNMP: universal tags print as the base class does, others as their upper-case
 * SnmpType name.
 */
using System;
using X690;

namespace Snmp {
  
  public class SnmpTag: BERtag {
    public SnmpTag(SnmpType s): base((byte) s) { }
    public SnmpTag() { }
    public SnmpTag(byte t): base(t) { }
    public override string ToString() { if(atp==BERtype.Universal) return base.ToString(); else return ((SnmpType)this.ToByte()).ToString().ToUpper(); }
  } // class SnmpTag
} // namespace Snmp
