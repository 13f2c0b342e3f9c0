using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Asn1;
using monitor;
using Snmp;
using X690;
using Xunit;

// Against Debian's snmpd on 127.0.0.1 with tests/snmpd.conf, which tests/run starts.
public class SnmpTests
{
	static uint[] Oid(string dotted) { return dotted.Split('.').Select(uint.Parse).ToArray(); }

	// A stand-in agent on 127.0.0.2:161 for what snmpd never does: request n gets a GetResponse
	// with the varbinds that answer(n, its PDU) gives, or none when that is null.
	static UdpClient Agent(Func<int, Universal, Universal> answer)
	{
		// Port 161 because ManagerSession always sends there; only the address tells the two
		// agents apart.
		UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 161));
		new Thread(() => {
			try {
				for(int n = 0; ; n++) {
					IPEndPoint from = null;
					SnmpBER msg = new SnmpBER(udp.Receive(ref from));
					Universal varbinds = answer(n, msg[2]);
					if(varbinds == null) continue;
					// Echoing the request-id and the zero error fields makes ManagerSession take
					// this as the answer, with no error.
					byte[] reply = new SnmpBER(0x30, new Universal[] { msg[0], msg[1], new SnmpBER((byte) SnmpType.GetResponse,
						new Universal[] { msg[2][0], msg[2][1], msg[2][2], varbinds }) }).Encode();
					udp.Send(reply, reply.Length, from);
				}
			} catch(Exception) { }	// closed at the test's end
		}) { IsBackground = true }.Start();
		return udp;
	}

	static Universal Binds(params Universal[][] pairs)
	{
		return new SnmpBER(0x30, pairs.Select(p => (Universal) new SnmpBER(0x30, p)).ToArray());
	}

	[Fact]
	public void ReadsOneValue()
	{
		ManagerItem item = new ManagerItem(new ManagerSession("127.0.0.1", "public"), Oid("1.3.6.1.2.1.1.1.0"));
		Assert.StartsWith("Linux", item.Value.ToString());
	}

	[Fact]
	public void WalksASubtree()
	{
		ManagerSubTree st = new ManagerSubTree(new ManagerSession("127.0.0.1", "public"), Oid("1.3.6.1.2.1.2.2.1.2"));
		Assert.True(st.Length > 0);
		Assert.Contains("lo", Enumerable.Range(0, st.Length).Select(i => st[i].Value.ToString()));
		Assert.Equal(Oid("1.3.6.1.2.1.2.2.1.2.1"), st[0].Oid);
	}

	[Fact]
	public void WalkEndsWhenTheAgentDoesNotAdvance()
	{
		// After 50 requests the agent falls silent, so the test cannot run on endlessly.
		using(Agent((n, pdu) => n < 50 ? pdu[3] : null))	// answers GetNext with the OID asked for
			Assert.Throws<Exception>(() => new ManagerSubTree(new ManagerSession("127.0.0.2", "public"), Oid("1.3.6.1.2.1.2.2.1.2")));
	}

	[Fact]
	public void LateOrLostRepliesLoseNoLaterOne()
	{
		// the first request is never answered, the second after its timeout, the third at once
		using(Agent((n, pdu) => { if(n == 1) Thread.Sleep(700); return n == 0 ? null : pdu[3]; })) {
			ManagerSession sess = new ManagerSession("127.0.0.2", "public");
			// Request 0 gets no reply, so Get returns null once the receive wait ends.
			Assert.Null(sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.1.0"))));
			// The 700 ms delay must outlast the receive wait. The late reply, with request-id 2,
			// arrives while the third Get is waiting, and that loop skips it because its id is not
			// 3.
			Assert.Null(sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.2.0"))));
			Universal[] vb = sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.3.0")));
			Assert.Equal(Oid("1.3.6.1.2.1.1.3.0"), vb[0][0].Value);
		}
	}

	[Fact]
	public void BandwidthStaysPositiveAcrossAnOctetCounterWrap()
	{
		// one interface, then its counters: in-octets 2^32-296, then 99704 after 100000 more
		Universal ifDescr = new SnmpBER(0x06, Oid("1.3.6.1.2.1.2.2.1.2.1")), ifType = new SnmpBER(0x06, Oid("1.3.6.1.2.1.2.2.1.3.1"));
		// Index 9 of each requested OID is its column. Column 10 gets the two values in turn, and
		// every other column gets 0. Only a difference modulo 2^32 gives the increase; the plain
		// 99704 − 4294967000 would be negative.
		using(Agent((n, pdu) => n == 0 ? Binds(new[] { ifDescr, new SnmpBER(0x04, "eth0") })
			: n == 1 ? Binds(new[] { ifType, new SnmpBER(0x02, 6) })
			: Binds(((Universal[]) pdu[3].Value).Select(v => new[] { v[0], new SnmpBER((byte) SnmpType.Counter32,
				((uint[]) v[0].Value)[9] != 10 ? 0u : n == 2 ? 4294967000u : 99704u) }).ToArray()))) {
			ixtara_snmp snmp = new ixtara_snmp();
			// The GetNext after ifDescr.1 lands on ifType, outside the column, so exactly one
			// interface is found.
			Assert.True(snmp.GetInterfaces("127.0.0.2", "public", new ComboBox()));
			Assert.True(snmp.GetBandwidth("127.0.0.2", "public", 0));
			Thread.Sleep(100);
			Assert.True(snmp.GetBandwidth("127.0.0.2", "public", 0));
			Assert.True(snmp.in_bw > 0);
		}
	}

	[Fact]
	public void SetsAValue()
	{
		ManagerSession rw = new ManagerSession("127.0.0.1", "private");
		// Ticks make the text new on each run, so a value left over from an earlier run cannot
		// pass.
		string text = "rack " + DateTime.Now.Ticks;
		new ManagerSubTree(rw, Oid("1.3.6.1.2.1.1.6"))[0].Value = new SnmpBER(0x04, text);
		Assert.Equal(text, new ManagerItem(rw, Oid("1.3.6.1.2.1.1.6.0")).Value.ToString());
	}

	[Fact]
	public void GetsSeveralOidsInOneRequest()
	{
		ManagerSession sess = new ManagerSession("127.0.0.1", "public");
		uint[] columns = { 10, 16, 13, 14, 19, 20, 21, 11, 12 };
		Universal[] vb = sess.Get(columns.Select(c => sess.VarBind(new uint[] { 1, 3, 6, 1, 2, 1, 2, 2, 1, c, 1 })).ToArray());
		// The reply keeps the request's order, and each value decodes as ulong because SnmpBER
		// decodes counters and gauges as unsigned.
		Assert.Equal(columns, vb.Select(v => ((uint[]) v[0].Value)[9]));
		// The cast to SnmpBER[] holds because decoding builds each child array with the parent's
		// own type.
		Assert.All(vb, v => Assert.IsType<ulong>(((SnmpBER[]) v.Value)[1].Value));
	}

	[Fact]
	public void WrongCommunityGetsNoReply()
	{
		ManagerSession sess = new ManagerSession("127.0.0.1", "wrong");
		Assert.Null(sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.1.0"))));
	}

	[Fact]
	public void ErrorStatusThrowsOrEndsAWalk()
	{
		ManagerSession sess = new ManagerSession("127.0.0.1", "public");
		// Error-status 2, noSuchName in ManagerSession's table, comes back for an OID the agent
		// lacks, and Check throws.
		Exception e = Assert.Throws<Exception>(() => sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.99.0"))));
		Assert.Contains("noSuchName", e.Message);
		// 2.99 encodes as the single sub-identifier 179 (40*2+99). Decoding caps the first arc at
		// 2 and gives 2.99 back, and the agent's error after it makes GetNext return false.
		Universal last = sess.VarBind(Oid("2.99"));
		Assert.False(sess.GetNext(ref last));
		Assert.Throws<Exception>(() => new ManagerSubTree(new ManagerSession("127.0.0.1", "private"), Oid("1.3.6.1.2.1.1.1"))[0].Value = new SnmpBER(0x04, "x"));
	}

	[Fact]
	public void CodecKeepsLengthsOidsIntegersCountersAndOctets()
	{
		// 43 = 40*1+3 packs the first two arcs. 2021 = 15*128+101 becomes 0x8F 0x65, where the
		// high bit marks that another octet follows.
		Assert.Equal(new byte[] { 0x06, 0x07, 0x2B, 6, 1, 4, 1, 0x8F, 0x65 }, new SnmpBER(0x06, Oid("1.3.6.1.4.1.2021")).Encode());
		// -129 fills nine octets with 0xFF and ends in 0x7F. Leading 0xFF octets are dropped while
		// the next octet keeps its high bit, which leaves FF 7F.
		Assert.Equal(new byte[] { 0x02, 0x02, 0xFF, 0x7F }, new SnmpBER(0x02, -129L).Encode());
		// 2^31 needs a leading 0 to stay positive, so it takes five contents octets.
		Assert.Equal(new byte[] { 0x41, 0x05, 0, 0x80, 0, 0, 0 }, new SnmpBER((byte) SnmpType.Counter32, 2147483648u).Encode());
		byte[] longText = new SnmpBER(0x04, new string('x', 200)).Encode();
		Assert.Equal(new byte[] { 0x04, 0x81, 200 }, longText.Take(3));

		string octets = "\u00e4\u00ff\u0080";
		SnmpBER back = new SnmpBER(new SnmpBER(0x30, new Universal[] {
			new SnmpBER(0x06, Oid("1.3.6.1.4.1.2021")), new SnmpBER(0x02, -129L),
			new SnmpBER((byte) SnmpType.Gauge32, 4294967295u), new SnmpBER(0x04, new string('x', 200)),
			new SnmpBER(0x04, octets), new SnmpBER(0x05, null) }).Encode());
		Assert.Equal("1.3.6.1.4.1.2021", back[0].ToString());
		Assert.Equal(-129L, back[1].Value);
		Assert.Equal("4294967295", back[2].ToString());
		Assert.Equal(200, back[3].ToString().Length);
		Assert.Equal(new byte[] { 0x04, 3, 0xE4, 0xFF, 0x80 }, back[4].Encode());
		Assert.Equal(octets, back[4].ToString());
		Assert.Equal("NULL", back[5].ToString());
		Assert.IsType<SnmpBER[]>(back.Value);
	}
}
