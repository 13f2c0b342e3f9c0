/*
 * Shows nine counters of one interface in a list, refreshed by GetIf with the configuration's
 * address and community. The interface list is fetched once and kept until Clear empties it.
 * Changing the selection resets the ixtara_snmp state, so the next poll starts without a rate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace monitor
{
	/// <summary>
	/// Bandwidth and error rates of one interface of the device, read by ixtara_snmp on each poll
	/// of the main window.
	/// </summary>
	public class Form_Snmp : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox comboBoxIf;
		private System.Windows.Forms.ListView listViewCounters;
		private System.Windows.Forms.ColumnHeader columnCounter;
		private System.Windows.Forms.ColumnHeader columnValue;
		private System.Windows.Forms.ColumnHeader columnPerSec;
		
		/// <summary>
		/// Must be set before Show and kept until close: Load places the window beside it, and
		/// Closed calls back into it.
		/// </summary>
		internal Form1 formParent;
		/// <summary>
		/// One object for the window's whole life, so what one poll leaves is there for the next.
		/// </summary>
		private ixtara_snmp snmp = new ixtara_snmp();

		public Form_Snmp()
		{
			InitializeComponent();
		}
		
		internal void GetIf(FormConfig config)
		{
			// Fetching only while the list is empty keeps the selection from one poll to the next;
			// Clear empties the list to force a new fetch.
			if(comboBoxIf.Items.Count == 0)
				snmp.GetInterfaces(config.ip, config.community, comboBoxIf);
			// With no interfaces listed GetBandwidth returns false without polling.
			if(!snmp.GetBandwidth(config.ip, config.community, (uint) comboBoxIf.SelectedIndex))
				return;
			// Rows in the order of InitializeComponent; the bandwidths have no rate.
			long [] values = { snmp.in_bw, snmp.out_bw, snmp.inDiscards, snmp.inErrors, snmp.outDiscards,
								 snmp.outErrors, snmp.outQLen, snmp.inUcast, snmp.inNUcast };
			long [] persec = { 0, 0, snmp.persec_inDiscards, snmp.persec_inErrors, snmp.persec_outDiscards,
								 snmp.persec_outErrors, snmp.persec_outQLen, snmp.persec_inUcast, snmp.persec_inNUcast };
			for(int i = 0; i < values.Length; i++)
			{
				listViewCounters.Items[i].SubItems[1].Text = values[i].ToString();
				listViewCounters.Items[i].SubItems[2].Text = (i < 2) ? "" : persec[i].ToString();
			}
		}
		
		internal void Clear()
		{
			// A new session is opened on the next poll, with the address and community then set.
			snmp.Stop();
			comboBoxIf.Items.Clear();
			foreach(ListViewItem item in listViewCounters.Items)
			{
				item.SubItems[1].Text = "";
				item.SubItems[2].Text = "";
			}
		}
		
		internal void PositionAdapt()
		{
			// Puts the window against the parent's right edge, with the tops aligned; the Manual
			// start position keeps Windows from moving it.
			Location = new Point(formParent.Right, formParent.Top);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.comboBoxIf = new System.Windows.Forms.ComboBox();
			this.listViewCounters = new System.Windows.Forms.ListView();
			this.columnCounter = new System.Windows.Forms.ColumnHeader();
			this.columnValue = new System.Windows.Forms.ColumnHeader();
			this.columnPerSec = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// comboBoxIf
			// 
			this.comboBoxIf.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxIf.Location = new System.Drawing.Point(8, 8);
			this.comboBoxIf.Name = "comboBoxIf";
			this.comboBoxIf.Size = new System.Drawing.Size(256, 21);
			this.comboBoxIf.TabIndex = 0;
			this.comboBoxIf.SelectedIndexChanged += new System.EventHandler(this.comboBoxIf_SelectedIndexChanged);
			// 
			// listViewCounters
			// 
			this.listViewCounters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																											   this.columnCounter,
																											   this.columnValue,
																											   this.columnPerSec});
			this.listViewCounters.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
																											   new System.Windows.Forms.ListViewItem(new string[] {"in [kbit/s]", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"out [kbit/s]", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"inDiscards", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"inErrors", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"outDiscards", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"outErrors", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"outQLen", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"inUcast", "", ""}),
																											   new System.Windows.Forms.ListViewItem(new string[] {"inNUcast", "", ""})});
			this.listViewCounters.Location = new System.Drawing.Point(8, 40);
			this.listViewCounters.Name = "listViewCounters";
			this.listViewCounters.Size = new System.Drawing.Size(256, 184);
			this.listViewCounters.TabIndex = 1;
			this.listViewCounters.View = System.Windows.Forms.View.Details;
			// 
			// columnCounter
			// 
			this.columnCounter.Text = "Counter";
			this.columnCounter.Width = 96;
			// 
			// columnValue
			// 
			this.columnValue.Text = "Value";
			this.columnValue.Width = 80;
			// 
			// columnPerSec
			// 
			this.columnPerSec.Text = "per sec";
			this.columnPerSec.Width = 60;
			// 
			// Form_Snmp
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 232);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listViewCounters,
																		  this.comboBoxIf});
			this.Name = "Form_Snmp";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SNMP";
			this.Closed += new System.EventHandler(this.Form_Snmp_Closed);
			this.Load += new System.EventHandler(this.Form_Snmp_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void comboBoxIf_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// no delta spans two interfaces
			snmp.Clear();
		}

		private void Form_Snmp_Load(object sender, System.EventArgs e)
		{
			PositionAdapt();
		}

		private void Form_Snmp_Closed(object sender, System.EventArgs e)
		{
			formParent.LostFormSnmp();
		}
	}
}
