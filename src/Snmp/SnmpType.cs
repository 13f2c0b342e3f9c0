namespace Snmp {
  /// <summary>
  /// SNMP's application types and PDUs, as their identifier octets.
  /// </summary>
  public enum SnmpType: byte {
    IpAddress = 0x40,
    Counter32 = 0x41,
    Gauge32 = 0x42,
    TimeTicks = 0x43,
    Opaque = 0x44,
    Counter64 = 0x46,
    GetRequest = 0xA0,
    GetNextRequest = 0xA1,
    GetResponse = 0xA2,
    SetRequest = 0xA3,
    Trap = 0xA4
  } // enum SnmpType
} // namespace Snmp
