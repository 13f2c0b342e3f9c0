using System;
using Snmp;
using X690;
using System.Net.Sockets;

namespace Snmp
{
 /// <summary>
/// A single OID/value pair that can be set and retrieved.
/// </summary>
public class ManagerItem {
	protected ManagerSession sess;
	
	// Value of the OID/value pair. Can be set.
	private Universal varbind;
	/// <summary>
	/// Index 0 of the varbind holds the OID, index 1 the value.
	/// </summary>
	public Universal Value {
		get { return varbind[1]; }
		set {
		   // Items built from an OID are read at once, so they can never be set. Only items from a
		   // given varbind can.
		   if(!canset) throw new Exception("ManagerItem has been already READ from");
               varbind[1] = value; // OID must stay the same
				sess.Set(varbind);
			}
	}

	// OID of this OID/value pair.
	public uint[] Oid { get { return (uint[]) varbind[0].Value; } }

	  bool canset=true;
	
	/// <summary>
	/// Constructor that creates session associated with this item and
	/// gets the value of actual OID.
	/// </summary>
	public ManagerItem (ManagerSession s, uint [] oid) {
		sess = s;
		varbind = s.VarBind(oid);
		Refresh();
	}   
	/// <summary>
	/// For internal use only.
	/// </summary>
	public ManagerItem (ManagerSession s, Universal v) {
		sess = s;
		varbind = v;
	}
	
	/// <summary>
	/// Updates the value of the actual OID.
	/// </summary>
	public void Refresh() {
		// The first varbind of the reply replaces the stored one, and setting is barred from then
		// on.
		varbind = sess.Get(varbind)[0];
		canset=false;
	}
  } // class ManagerItem
} // namespace Snmp
