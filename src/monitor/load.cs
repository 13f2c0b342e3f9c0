/*
 * Polls a device over HTTP for a text report of tick counts and turns it into per-module
 * percentages shown in a ListView. GetLoad resets the CPU counters, fetches the report and hands
 * each line to process_line, which records the Total and Load lines and stores other lines as
 * ModuleEntry objects, then computes each entry's percentage. FillModuleList then creates or
 * updates one row per entry, showing the last GetLoad result.
 */
using System;
using System.Net;
using System.Collections;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace monitor
{ 
///////////////////////////////////////////

internal class ModuleEntry
{
	internal string name;
	ulong ticks;
	internal uint percentage;
	/// <summary>
	/// The row created by FillModuleList; once it is set, CalcPercentage also writes the percentage
	/// into its Tag for sorting.
	/// </summary>
	internal ListViewItem ListItem;

    public ModuleEntry(string name, string ticks)
	{
		this.name = name;
		update(ticks);
	}

	internal void update(string ticks)
	{
		this.ticks = Convert.ToUInt64(ticks);
	}

    internal void CalcPercentage(ulong total)
	{
		// Integer percent, rounded down: 37 ticks of 1000 gives 3. A total of zero gives 0.
		percentage = (0 == total) ? 0 : (uint) ((this.ticks*100) / total);
		// Non-zero ticks that round down to 0 percent are flagged with UInt32.MaxValue, which
		// FillModuleList shows as "~".
		if((0 == percentage) && (0 < ticks))
			percentage = UInt32.MaxValue;
		if(null != ListItem)
		    ListItem.Tag = percentage;
	}
}

///////////////////////////////////////////

internal class LoadMonitor
{
	string load_str;
	/// <summary>
	/// Keyed by module name, so entries are visited in name order; they are added or updated but
	/// never removed.
	/// </summary>
	SortedList mods = new SortedList(150);
	ulong ticks_cpu=0,ticks_idle=0;
	ulong ticks_total=0;
	/// <summary>
	/// When true, module shares are taken of CPU plus idle ticks; when false, of CPU ticks alone.
	/// </summary>
	internal bool to_cpu_idle=true;

	internal void FillModuleList(ListView lv)
	{
		IEnumerator enu = mods.GetEnumerator();
		while(enu.MoveNext())
		{
			DictionaryEntry de = (DictionaryEntry) enu.Current;
			ModuleEntry m = (ModuleEntry) de.Value;
			ListViewItem item = m.ListItem;
			if(null == item) //if ListViewItem
			{
				item = lv.Items.Add(m.name);
				item.Tag = m.percentage;
				if(UInt32.MaxValue == m.percentage)
					item.SubItems.Add("~");
				else
					item.SubItems.Add(m.percentage.ToString());
				m.ListItem = item;
			}
			else
			{
				if(UInt32.MaxValue == m.percentage)
					item.SubItems[1].Text = "~";
				else
					item.SubItems[1].Text = m.percentage.ToString();
			}
		}
	}

	internal string GetLoad(string ip, string user, string password)
	{
		ticks_cpu = 0;
		ticks_total = 0;

		string st = GetHttp("http://"+ip +"/!mod clr",user,password);
		string [] lines = st.Split('\n');
		foreach (string s in lines)
			process_line(s);
		CalcPercentage();
		UInt32 LoadCalc = (UInt32) ((ticks_cpu*100) / ticks_total);
		System.Console.WriteLine("Load calcuated="+LoadCalc.ToString());
		return load_str;
	}

	private string GetHttp(string url,string user,string password)
	{
		if(null == url || 0 == url.Length)
			return null;
		HttpWebRequest req = (HttpWebRequest)(WebRequest.Create(url));
		req.Credentials = new NetworkCredential(user,password);
		// Mono completes the request through the caller's SynchronizationContext, here the UI
		// thread that blocks below; begun without one, it completes on the thread pool.
		SynchronizationContext context = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(null);
		IAsyncResult res = req.BeginGetResponse(null,null);
		SynchronizationContext.SetSynchronizationContext(context);
		// Waits at most 3 seconds for the response, then aborts the request, freeing its
		// connection, and throws.
		bool succ = res.AsyncWaitHandle.WaitOne(3000,false);
		if(!succ)
		{
			req.Abort();
			throw new Exception("HTTP-GET for title failed!");
		}
		HttpWebResponse rsp = (HttpWebResponse) req.EndGetResponse(res);
		StreamReader reader = new StreamReader(rsp.GetResponseStream());
		char [] sResponse = new char[256];
		int iSize = reader.Read(sResponse,0,sResponse.Length);
		StringBuilder st = new StringBuilder(256);
		while(iSize>0)
		{
			st.Append(sResponse,0,iSize);
			iSize = reader.Read(sResponse,0,sResponse.Length);
		}
		rsp.Close(); // HttpWebResponse->close();
		return st.ToString();
	}

	private void process_line(string line)
	{
		// Keeps at most five non-empty tokens; repeated separators yield empty pieces, which are
		// skipped, and any "mods" token drops the whole line.
		StringBuilder [] sb = new StringBuilder[5];
		int i=0;
		foreach(string s in line.Split(' ','\r','\n'))
		{
			if(string.Empty !=s)
			{
				if(s.Equals("mods"))
					return;
				sb[i++] = new StringBuilder(s);
			}
			if(i>=sb.Length)
				break;
		}
		// The last else pairs with the Load test, so only lines of three or more tokens that are
		// neither Total nor Load reach Addmod, with the first token as name and the third as
		// ticks; for example "Total x 1200" sets ticks_cpu to 1200.
		if(i>=3)
			if("Total".Equals( sb[0].ToString()) )
				ticks_cpu = Convert.ToUInt64( sb[2].ToString(), 10);
			else if("Load".Equals(sb[0].ToString()))
			{
				Console.WriteLine("Load="+sb[1]);
				ticks_idle = Convert.ToUInt64(sb[2].ToString(),10);
				load_str = sb[1].ToString();
			}
		else
			Addmod(sb[0].ToString(), sb[2].ToString());
	}

	private void Addmod(string name, string ticks)
	{
		// A known name only gets new ticks, keeping its ListItem so its existing row is updated
		// rather than duplicated.
		int index = mods.IndexOfKey(name);
		ModuleEntry m = (index>=0) ? (ModuleEntry) mods.GetByIndex( index ) : null;
		if(null != m )
		{
			m.update(ticks);
			return;
		}
		mods.Add(name,new ModuleEntry(name, ticks));
	}

	private void CalcPercentage()
	{
		ticks_total = ticks_cpu + ticks_idle;

		IEnumerator enu = mods.GetEnumerator();
		while(enu.MoveNext())
		{
			DictionaryEntry de = (DictionaryEntry) enu.Current;
			ModuleEntry m = (ModuleEntry) de.Value;
			m.CalcPercentage(to_cpu_idle?ticks_total:ticks_cpu);
		}
	}
}
}
