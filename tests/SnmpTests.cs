using System;
using System.Linq;
using Asn1;
using Snmp;
using X690;
using Xunit;

// Against Debian's snmpd on 127.0.0.1 with tests/snmpd.conf, which tests/run starts.
public class SnmpTests
{
	static uint[] Oid(string dotted) { return dotted.Split('.').Select(uint.Parse).ToArray(); }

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
	public void SetsAValue()
	{
		ManagerSession rw = new ManagerSession("127.0.0.1", "private");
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
		Assert.Equal(columns, vb.Select(v => ((uint[]) v[0].Value)[9]));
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
		Exception e = Assert.Throws<Exception>(() => sess.Get(sess.VarBind(Oid("1.3.6.1.2.1.1.99.0"))));
		Assert.Contains("noSuchName", e.Message);
		Universal last = sess.VarBind(Oid("2.99"));
		Assert.False(sess.GetNext(ref last));
		Assert.Throws<Exception>(() => new ManagerSubTree(new ManagerSession("127.0.0.1", "private"), Oid("1.3.6.1.2.1.1.1"))[0].Value = new SnmpBER(0x04, "x"));
	}

	[Fact]
	public void CodecKeepsLengthsOidsIntegersCountersAndOctets()
	{
		Assert.Equal(new byte[] { 0x06, 0x07, 0x2B, 6, 1, 4, 1, 0x8F, 0x65 }, new SnmpBER(0x06, Oid("1.3.6.1.4.1.2021")).Encode());
		Assert.Equal(new byte[] { 0x02, 0x02, 0xFF, 0x7F }, new SnmpBER(0x02, -129L).Encode());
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
