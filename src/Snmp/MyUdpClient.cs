using System;
using System.Net;
using System.Net.Sockets;

namespace Snmp 
{
	// A wrapper for the UdpClient
	// Adds a timeout option for receiving data
	class MyUdpClient: UdpClient
	{
		byte [] buff = new byte[2048];
		IAsyncResult pending = null;

		internal MyUdpClient(): base()
		{
		}

		/// <summary>
		/// Waits 500 ms. Returns null on timeout or zero bytes, else a copy cut to the received
		/// length. A receive left by a timeout is waited on again, so no later datagram is lost to it.
		/// </summary>
		public byte[] MyReceive(ref IPEndPoint remoteEP)
		{
		int bytes=0;
		if(pending == null)
			pending = Client.BeginReceive(buff,0,buff.Length,SocketFlags.None,null,null);
		IAsyncResult res = pending;
		bool succ = res.AsyncWaitHandle.WaitOne(500,false);
		if(succ)
			pending = null;
		if(!succ || (0>=(bytes=Client.EndReceive(res))) )
			return null;
		byte [] rdata = new byte[bytes];
		Array.Copy(buff,0,rdata,0,bytes);
		return rdata;
		}
    }
}
