/*
 * Drives the main window and its configuration and SNMP windows as a user would. Each test writes
 * monitor.cfg and the device table before a start, then reads the results back from named
 * controls. All tests share that file, the table and local UDP agents, so parallel runs are
 * switched off. Dispose frees the main window a test has started.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using monitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Through the windows as the program joins them, against the device stand-in that tests/run
// starts at DEVICE with its table in DEVICE_TABLE, and snmpd on 127.0.0.1.
public class MonitorTests : IDisposable
{
	static readonly string device = Environment.GetEnvironmentVariable("DEVICE");
	static readonly string table = Environment.GetEnvironmentVariable("DEVICE_TABLE");
	/// <summary>
	/// Same path as FormConfig resolves, so both Save and the OK button write the file that the
	/// program reads.
	/// </summary>
	static readonly string cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "monitor.cfg");
	Form1 form;

	// An hour between polls, so that only the test's own calls poll.
	static void Save(string password)
	{
		// Five lines in FormConfig's order: address, user, password, community, interval.
		File.WriteAllLines(cfg, new string[] { device, "admin", password, "public", "3600" });
	}

	static void Table(int ip, int tcp, int snmp)
	{
		// Totals of 1000 and 800 are the two bases of the shares. With ip at 80 ticks, its share
		// of all ticks is 8, and with radioButtonCpu checked it is 10.
		File.WriteAllText(table, "mods ticks\nip 1 " + ip + "\ntcp 2 " + tcp + "\nsnmp 3 " + snmp + "\nhttp 4 0\nTotal 1000 800\nLoad 80% 200\n");
	}

	Form1 Started()
	{
		form = new Form1();
		form.Show();
		return form;
	}

	static string[] Rows(Form f)
	{
		// Each row is its name and its share, e.g. "tcp 16".
		return ((ListView) f.Controls["listViewModules"]).Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray();
	}

	public void Dispose()
	{
		if(form != null) form.Dispose();
	}

	[Fact]
	public void PollsTheDeviceHighestLoadFirst()
	{
		Save("admin");
		Table(80, 160, 5);
		Started().UpdateList();
		Assert.Equal("80%", form.Controls["labelLoad"].Text);
		// 160 of 1000 ticks gives 16. snmp's 5 ticks are more than none but under one percent, so
		// they show as ~.
		Assert.Equal(new[] { "tcp 16", "ip 8", "snmp ~", "http 0" }, Rows(form));

		ListViewItem ip = ((ListView) form.Controls["listViewModules"]).Items[1];
		Table(80, 10, 400);
		form.UpdateList();
		Assert.Equal(new[] { "snmp 40", "ip 8", "tcp 1", "http 0" }, Rows(form));
		// The ip row is the same object after the re-sort, so rows are expected to be moved, not
		// rebuilt.
		Assert.Same(ip, ((ListView) form.Controls["listViewModules"]).Items[1]);
	}

	[Fact]
	public void SharesAreOfCpuOrOfCpuAndIdle()
	{
		Save("admin");
		Table(80, 160, 5);
		Started().UpdateList();
		Assert.Contains("ip 8", Rows(form));
		((RadioButton) form.Controls["radioButtonCpu"]).Checked = true;
		form.UpdateList();
		Assert.Contains("ip 10", Rows(form));
	}

	[Fact]
	public void WrongPasswordStopsPollingWithTheError()
	{
		Save("wrong");
		Table(80, 160, 5);
		Started().UpdateList();
		Assert.Contains("401", form.Controls["statusBar1"].Text);
		Assert.Empty(Rows(form));
	}

	[Fact]
	public void ConfigSavedByOkIsReadAtTheNextStart()
	{
		File.Delete(cfg);
		FormConfig config = new FormConfig();
		config.read_config();
		Assert.Null(config.ip);

		config.Show();
		config.Controls["textBoxIp"].Text = device;
		config.Controls["textBoxUser"].Text = "admin";
		config.Controls["textBoxPassword"].Text = "admin";
		config.Controls["textBoxInterval"].Text = "3600";
		((Button) config.Controls["buttonOk"]).PerformClick();
		config.Dispose();

		// The community is left as read_config filled it, the default public.
		Table(80, 160, 5);
		Assert.Equal("CPU Load: " + device, Started().Text);
		form.UpdateList();
		Assert.Equal("80%", form.Controls["labelLoad"].Text);
	}

	[Fact]
	public void SnmpWindowShowsTheInterfacesAndTheirFigures()
	{
		Save("admin");
		FormConfig config = new FormConfig();
		config.ip = "127.0.0.1";
		Form_Snmp snmp = new Form_Snmp();
		snmp.formParent = Started();
		snmp.Show();
		ComboBox ifs = (ComboBox) snmp.Controls["comboBoxIf"];
		ListView figures = (ListView) snmp.Controls["listViewCounters"];

		snmp.GetIf(config);
		Assert.Contains("lo", ifs.Items.Cast<object>().Select(i => i.ToString()));
		Assert.True(long.Parse(figures.Items[7].SubItems[1].Text) > 0);	// inUcast of lo: SNMP itself

		// another interface starts afresh: no rate on its first poll
		ifs.SelectedIndex = ifs.Items.Count - 1;
		System.Threading.Thread.Sleep(100);
		// Selecting the last interface raised SelectedIndexChanged, which cleared the ixtara_snmp
		// state; that is why every rate reads 0.
		snmp.GetIf(config);
		Assert.All(figures.Items.Cast<ListViewItem>().Skip(2), i => Assert.Equal("0", i.SubItems[2].Text));
		// so does lo, whose counters are not zero, after Clear as by Stop
		snmp.Clear();
		System.Threading.Thread.Sleep(100);
		snmp.GetIf(config);
		Assert.Equal("0", figures.Items[7].SubItems[2].Text);

		snmp.Clear();
		Assert.Empty(ifs.Items);
		config.community = "wrong";
		// A wrong community gets no reply, so no interfaces are listed.
		snmp.GetIf(config);
		Assert.Empty(ifs.Items);
		snmp.Dispose();
	}
}
