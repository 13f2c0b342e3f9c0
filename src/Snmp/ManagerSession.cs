using System;
using System.Net;
using System.Net.Sockets;
using X690;
using Asn1;

namespace Snmp {
  /// <summary>
  /// SNMP version 1 requests to UDP port 161 of one agent, with one community.
  /// </summary>
  public class ManagerSession {
    MyUdpClient udp = new MyUdpClient();
    IPEndPoint agent;
    string community;
    int requestId = 0;
    // Version 1 error-status values, by number.
    static readonly string[] errors = { "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr" };

    /// <summary>
    /// agent is an address or a host name; the socket is IPv4, so is the address taken.
    /// </summary>
    public ManagerSession(string agent, string community) {
      IPAddress addr = Array.Find(Dns.GetHostAddresses(agent), a => a.AddressFamily==AddressFamily.InterNetwork);
      this.agent = new IPEndPoint(addr, 161);
      this.community = community;
    }

    /// <summary>
    /// A varbind of oid with a NULL value, as requests carry them.
    /// </summary>
    public Universal VarBind(uint[] oid) {
      return new SnmpBER(0x30, new SnmpBER[] { new SnmpBER(0x06, oid), new SnmpBER(0x05, null) });
    }

    /// <summary>
    /// One GetRequest for all varbinds; the reply's varbinds in their order, or null when no
    /// reply came.
    /// </summary>
    public Universal[] Get(params Universal[] varbinds) {
      Universal pdu = Request(SnmpType.GetRequest, varbinds);
      if(pdu==null) return null;
      Check(pdu);
      return (Universal[]) pdu[3].Value;
    }

    /// <summary>
    /// Replaces varbind with the next one of the agent; false on no reply or an error, as at the
    /// end of the agent's view.
    /// </summary>
    public bool GetNext(ref Universal varbind) {
      Universal pdu = Request(SnmpType.GetNextRequest, new Universal[] { varbind });
      if(pdu==null || (long) pdu[1].Value!=0) return false;
      varbind = pdu[3][0];
      return true;
    }

    public void Set(Universal varbind) {
      Universal pdu = Request(SnmpType.SetRequest, new Universal[] { varbind });
      if(pdu==null) throw new Exception("SNMP: no reply from "+agent);
      Check(pdu);
    }

    /// <summary>
    /// Sends one PDU and returns the reply's PDU, or null when none came in time; a late reply
    /// to an earlier request is passed over.
    /// </summary>
    Universal Request(SnmpType type, Universal[] varbinds) {
      Universal pdu = new SnmpBER((byte) type, new Universal[] {
        new SnmpBER(0x02, ++requestId), new SnmpBER(0x02, 0), new SnmpBER(0x02, 0), new SnmpBER(0x30, varbinds) });
      // version 0 is SNMPv1
      byte[] data = new SnmpBER(0x30, new Universal[] { new SnmpBER(0x02, 0), new SnmpBER(0x04, community), pdu }).Encode();
      udp.Send(data, data.Length, agent);
      IPEndPoint from = null;
      Universal answer;
      do {
        byte[] reply = udp.MyReceive(ref from);
        if(reply==null) return null;
        answer = new SnmpBER(reply)[2];
      } while((long) answer[0].Value!=requestId);
      return answer;
    }

    /// <summary>
    /// Throws when the reply's error-status is set, naming it and the varbind it points at.
    /// </summary>
    static void Check(Universal pdu) {
      long status = (long) pdu[1].Value;
      if(status!=0) throw new Exception("SNMP error "+errors[status]+" at varbind "+pdu[2]);
    }
  } // class ManagerSession
} // namespace Snmp
