using System;
using System.Net;
using System.Net.Sockets;

namespace Snmp 
{
	// A wrapper for the UdpClient
	// Adds a timeout option for receiving data
	class MyUdpClient: UdpClient
	{
		internal MyUdpClient(): base()
		{
		}

		/// <summary>
		/// Waits 500 ms. Returns null on timeout or zero bytes, else a copy cut to the received
		/// length.
		/// </summary>
		public byte[] MyReceive(ref IPEndPoint remoteEP)
		{
		byte [] buff = new byte[2048];
		int bytes=0;
		IAsyncResult res = Client.BeginReceive(buff,0,buff.Length,SocketFlags.None,null,null);
		bool succ = res.AsyncWaitHandle.WaitOne(500,false);
		if(!succ || (0>=(bytes=Client.EndReceive(res))) )
			return null;
		byte [] rdata = new byte[bytes];
		Array.Copy(buff,0,rdata,0,bytes);
		return rdata;
		}
    }
}
