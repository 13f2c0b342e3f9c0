/*
 * A Windows Forms window that polls a remote host for load figures, showing the total in a label
 * and per-module percentages in a sorted list. Start builds a System.Timers timer from the
 * configured interval, and each tick arrives on a pool thread. OnTimer hands the tick to the UI
 * thread through Invoke, where UpdateList queries a LoadMonitor that is created on the first tick
 * after each stop. Any failure calls Stop, which ends polling and clears the views; polling
 * restarts only when the config dialog is accepted. A second window, toggled by the SNMP checkbox,
 * is refreshed on each tick while visible and dropped if it throws.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

namespace monitor
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ColumnHeader columnModule;
		private System.Windows.Forms.ColumnHeader columnPercentage;
		private System.Windows.Forms.ListView listViewModules;
		private System.Windows.Forms.Label labelLoad;
		private System.Windows.Forms.Button buttonConfig;
		/// <summary>
		/// Null after LostFormSnmp until the checkbox handler rebuilds it, so the Move and Resize
		/// handlers check it first.
		/// </summary>
		private Form_Snmp formSnmp;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Timers.Timer timer;
		
		private FormConfig formConfig = new FormConfig();
		private System.Windows.Forms.RadioButton radioButtonCpu;
		private System.Windows.Forms.RadioButton radioButtonCpuIdle;
		
		private System.Windows.Forms.CheckBox checkBoxSnmp;
		
		/// <summary>
		/// Null after every Stop, so the next tick builds a fresh monitor that takes the current
		/// radio choice.
		/// </summary>
		private LoadMonitor	load;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Each Sort call in UpdateList orders the rows with this comparer.
			listViewModules.ListViewItemSorter = new monitor.ListViewComparer();
			
			NewSnmp();
		}
		
		private void NewSnmp()
		{
			formSnmp   = new Form_Snmp();
			formSnmp.formParent = this;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Polling stops before the message is shown, so a failing host is not queried again until
		/// the user reconfigures.
		/// </summary>
		private void SetExc(System.Exception exc)
		{
			Stop();
			this.statusBar1.Text = exc.Message;
		}
		private void ClearExc()
		{
			this.statusBar1.Text = null;
		}
		private bool isConfigValid()
		{			
			if(formConfig.ip == null)	return false;
			return true;
		}

		// Marshals the timer callback onto the UI thread
		internal delegate void DelegateSynchronized();
		public void OnTimerDelegate()
		{
			UpdateList();
		}
		
		public void OnTimer(Object source, ElapsedEventArgs e)
		{
			// Controls may be touched only from their own thread, so the pool thread blocks here
			// until UpdateList finishes on the UI thread.
			Invoke(new DelegateSynchronized(OnTimerDelegate));
		}
		
		internal void UpdateList()
		{
			ClearExc();
			if(load == null) {
				load = new LoadMonitor();
				load.to_cpu_idle = radioButtonCpuIdle.Checked;
			}
			try{
				
				 isConfigValid();
				 labelLoad.Text = load.GetLoad(formConfig.ip, formConfig.user, formConfig.password);
				 load.FillModuleList(listViewModules);
				 
				 listViewModules.Sort();
				 
				 // IF Form_Snmp is already open...
				 try {
					 if(formSnmp != null && formSnmp.Visible)	
					 {
					 	formSnmp.GetIf(formConfig);
					 }
				 } catch(System.Exception exc) {
					this.statusBar1.Text = "Snmp Trouble: " + exc.Message;
					LostFormSnmp();
				 }
			}
			catch(System.Exception exc) {
				SetExc(exc);	
			}
		}
		
		/// <summary>
		/// Every step checks for null first, so this can run when nothing has started.
		/// </summary>
		private void Stop()
		{
			if(timer != null)
			{
				timer.Stop();
				timer.Dispose();
			}
			timer = null;
			
			if (listViewModules.Items != null)
				listViewModules.Items.Clear();
			
			if(formSnmp != null)
				formSnmp.Clear();
				
			load = null;
		}
		
		private void Start()
		{
			Text = "CPU Load: " + formConfig.ip;
			// create a new timer
			timer = new System.Timers.Timer(formConfig.interval * 1000);
			timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimer);
			timer.AutoReset = true;
			timer.Start();
		}
		private void Config()
		{
			Stop();
			formConfig.read_config();
			// Blocks until the dialog closes; Cancel leaves polling stopped.
			DialogResult result = formConfig.ShowDialog();
			if(DialogResult.OK == result)
			{
				Start();
			}
		}
		private void Moveresize()
		{
		}
		internal void LostFormSnmp()
		{
			// Unchecking fires checkBoxSnmp_CheckedChanged, which hides the old window while
			// formSnmp still refers to it; the window is disposed and the reference cleared only
			// afterwards.
			checkBoxSnmp.Checked = false;
			formSnmp.Dispose();
			formSnmp = null;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonClose = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.listViewModules = new System.Windows.Forms.ListView();
			this.columnModule = new System.Windows.Forms.ColumnHeader();
			this.columnPercentage = new System.Windows.Forms.ColumnHeader();
			this.labelLoad = new System.Windows.Forms.Label();
			this.buttonConfig = new System.Windows.Forms.Button();
			this.radioButtonCpu = new System.Windows.Forms.RadioButton();
			this.radioButtonCpuIdle = new System.Windows.Forms.RadioButton();
			this.checkBoxSnmp = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new System.Drawing.Point(192, 528);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 559);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(272, 22);
			this.statusBar1.TabIndex = 1;
			// 
			// listViewModules
			// 
			this.listViewModules.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																											   this.columnModule,
																											   this.columnPercentage});
			this.listViewModules.Location = new System.Drawing.Point(8, 48);
			this.listViewModules.Name = "listViewModules";
			this.listViewModules.Size = new System.Drawing.Size(256, 472);
			this.listViewModules.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.listViewModules.TabIndex = 2;
			this.listViewModules.View = System.Windows.Forms.View.Details;
			// 
			// columnModule
			// 
			this.columnModule.Text = "Module";
			this.columnModule.Width = 109;
			// 
			// columnPercentage
			// 
			this.columnPercentage.Text = "Percentage[%]";
			this.columnPercentage.Width = 92;
			// 
			// labelLoad
			// 
			this.labelLoad.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelLoad.Location = new System.Drawing.Point(120, 8);
			this.labelLoad.Name = "labelLoad";
			this.labelLoad.Size = new System.Drawing.Size(144, 40);
			this.labelLoad.TabIndex = 4;
			this.labelLoad.Text = "Load";
			// 
			// buttonConfig
			// 
			this.buttonConfig.Location = new System.Drawing.Point(8, 528);
			this.buttonConfig.Name = "buttonConfig";
			this.buttonConfig.TabIndex = 5;
			this.buttonConfig.Text = "Config";
			this.buttonConfig.Click += new System.EventHandler(this.buttonConfig_Click);
			// 
			// radioButtonCpu
			// 
			this.radioButtonCpu.Location = new System.Drawing.Point(8, 24);
			this.radioButtonCpu.Name = "radioButtonCpu";
			this.radioButtonCpu.Size = new System.Drawing.Size(104, 16);
			this.radioButtonCpu.TabIndex = 6;
			this.radioButtonCpu.Text = "to cpu";
			this.radioButtonCpu.CheckedChanged += new System.EventHandler(this.radioButtonCpu_CheckedChanged);
			// 
			// radioButtonCpuIdle
			// 
			this.radioButtonCpuIdle.Location = new System.Drawing.Point(8, 8);
			this.radioButtonCpuIdle.Name = "radioButtonCpuIdle";
			this.radioButtonCpuIdle.Size = new System.Drawing.Size(104, 16);
			this.radioButtonCpuIdle.TabIndex = 7;
			this.radioButtonCpuIdle.Text = "to cpu+idle";
			// 
			// checkBoxSnmp
			// 
			this.checkBoxSnmp.Location = new System.Drawing.Point(112, 528);
			this.checkBoxSnmp.Name = "checkBoxSnmp";
			this.checkBoxSnmp.Size = new System.Drawing.Size(56, 24);
			this.checkBoxSnmp.TabIndex = 9;
			this.checkBoxSnmp.Text = "SNMP";
			this.checkBoxSnmp.CheckedChanged += new System.EventHandler(this.checkBoxSnmp_CheckedChanged);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 581);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.checkBoxSnmp,
																		  this.radioButtonCpuIdle,
																		  this.radioButtonCpu,
																		  this.buttonConfig,
																		  this.labelLoad,
																		  this.listViewModules,
																		  this.statusBar1,
																		  this.buttonClose});
			this.Name = "Form1";
			this.Text = "CPU Load";
			this.Resize += new System.EventHandler(this.Form1_Resize);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Move += new System.EventHandler(this.Form1_Move);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void buttonConfig_Click(object sender, System.EventArgs e)
		{
			Config();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			formConfig.read_config();
			// With no IP configured, the dialog opens at once instead of polling.
			if(!isConfigValid())
			{
				Config();
			}
			else
				Start();
			
			// The first tick reads this selection when it creates load. Later flips of the radio
			// pair reach an existing load through radioButtonCpu_CheckedChanged.
			radioButtonCpuIdle.Checked = true;
		}

		private void radioButtonCpu_CheckedChanged(object sender, System.EventArgs e)
		{
			if(load != null) {
				load.to_cpu_idle = radioButtonCpuIdle.Checked;
			}
		}

		private void Form1_Move(object sender, System.EventArgs e)
		{
			if(formSnmp != null)
				formSnmp.PositionAdapt();
		}

		private void Form1_Resize(object sender, System.EventArgs e)
		{
			if(formSnmp != null)
				formSnmp.PositionAdapt();
		}

		private void checkBoxSnmp_CheckedChanged(object sender, System.EventArgs e)
		{
			// Rebuilds the window after LostFormSnmp has disposed it.
			if(formSnmp == null) {
				NewSnmp();
			}
			if(checkBoxSnmp.Checked)
			{	
				// Cleared before showing; the next tick fills it through GetIf.
				formSnmp.Clear();
				formSnmp.Show();
			} else {
				formSnmp.Hide();
			}
		}
	}
}
