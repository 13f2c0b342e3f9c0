using System;
using System.Collections;
using Snmp;
using X690;

namespace Snmp {
  /// <summary>
  /// An array of OID/value pairs. 
  /// This class actually stands for a subtree of OID/value pairs.
  /// OID/value pairs can be accessed by indexer.
  /// </summary>
  public class ManagerSubTree {
    protected ManagerSession sess;
    ArrayList values = new ArrayList();
    uint [] start = null;

    /// <summary>
    /// Constructor that associates session object with this instance and 
    /// retrieves initial subtree which will include lexicographic OIDs
    /// which are the children of this OID.
    /// </summary>
    public ManagerSubTree(ManagerSession s, uint[] oid) {
      sess = s;
      start = oid;
      Refresh();
    }

    /// <summary>
    /// True when a is a prefix of b.
    /// </summary>
    bool Match(uint[] a, uint[] b) {
      if(b.Length<a.Length) return false;
      for(int i=0; i<a.Length; i++) if(a[i]!=b[i]) return false;

      return true;
    }
    /// <summary>
    /// True when a comes after b in lexicographic order.
    /// </summary>
    bool After(uint[] a, uint[] b) {
      for(int i=0; i<a.Length && i<b.Length; i++) if(a[i]!=b[i]) return a[i]>b[i];

      return a.Length>b.Length;
    }
    /// <summary>
    /// "Grows" the subtree changing this way all variations of it.
    /// </summary>
    public void Refresh() {
      Universal v = sess.VarBind(start);
      values.Clear();
      uint [] last = start;

      // Walks by GetNext until the agent returns an OID outside the start subtree or GetNext
      // fails. Earlier results are cleared first.
      while(sess.GetNext(ref v)) {
		uint [] supplied_oid = (uint[]) v[0].Value;
        if(!Match(start, supplied_oid)) return;
        // An OID that does not come after the previous one would walk back or loop, so it is
        // rejected.
        if(!After(supplied_oid, last)) throw new Exception("Non-compliant agent");
        values.Add(v);
        // Copied so the next request does not share the array of the stored OID.
        last = new uint[supplied_oid.Length];
        for(int i=0; i<supplied_oid.Length; i++) last[i] = supplied_oid[i];
        v = sess.VarBind(last);
      }
    }
    
    /// <summary>
    /// Subtree's OID/value pairs cout.
    /// </summary>
    public int Length { get { return values.Count; } }

    /// <summary>
    /// ManagerSubTree indexer, provides access to every OID/value pair in this subtree.
    /// </summary>
    public ManagerItem this[int x] { get { return new ManagerItem(sess, (Universal) values[x]); } }
  } // class ManagerSubTree
} // namespace Snmp
