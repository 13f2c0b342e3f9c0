/*
 * Holds the connection settings in fields that the other windows read. read_config loads them from
 * a five-line file into the text boxes, and OK copies the boxes back into the fields and rewrites
 * the file. read_config must run before the dialog is shown, or the boxes stay empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace monitor
{
	/// <summary>
	/// The device's address and credentials, the SNMP community and the poll interval, kept in
	/// monitor.cfg beside the program, one value a line in that order.
	/// </summary>
	public class FormConfig : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelIp;
		private System.Windows.Forms.TextBox textBoxIp;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelCommunity;
		private System.Windows.Forms.TextBox textBoxCommunity;
		private System.Windows.Forms.Label labelInterval;
		private System.Windows.Forms.TextBox textBoxInterval;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		
		/// <summary>
		/// Resolved against the program's directory, not the working directory; the tests build the
		/// same path to write and delete the file.
		/// </summary>
		static readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "monitor.cfg");
		
		// ip stays null while nothing is saved
		internal string ip;
		internal string user;
		internal string password;
		/// <summary>
		/// These defaults stay when no file exists, and read_config still puts them in the boxes.
		/// </summary>
		internal string community = "public";
		internal int interval = 5;	// seconds between polls

		public FormConfig()
		{
			InitializeComponent();
		}
		
		internal void read_config()
		{
			if(File.Exists(path))
			{
				// Expects at least five lines, the fifth a whole number, in the order the OK
				// handler writes them.
				string [] l = File.ReadAllLines(path);
				ip = l[0];
				user = l[1];
				password = l[2];
				community = l[3];
				interval = Convert.ToInt32(l[4]);
			}
			textBoxIp.Text = ip;
			textBoxUser.Text = user;
			textBoxPassword.Text = password;
			textBoxCommunity.Text = community;
			textBoxInterval.Text = interval.ToString();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelIp = new System.Windows.Forms.Label();
			this.textBoxIp = new System.Windows.Forms.TextBox();
			this.labelUser = new System.Windows.Forms.Label();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.labelCommunity = new System.Windows.Forms.Label();
			this.textBoxCommunity = new System.Windows.Forms.TextBox();
			this.labelInterval = new System.Windows.Forms.Label();
			this.textBoxInterval = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelIp
			// 
			this.labelIp.Location = new System.Drawing.Point(8, 11);
			this.labelIp.Name = "labelIp";
			this.labelIp.Size = new System.Drawing.Size(104, 16);
			this.labelIp.Text = "IP";
			// 
			// textBoxIp
			// 
			this.textBoxIp.Location = new System.Drawing.Point(112, 8);
			this.textBoxIp.Name = "textBoxIp";
			this.textBoxIp.Size = new System.Drawing.Size(152, 20);
			this.textBoxIp.TabIndex = 0;
			// 
			// labelUser
			// 
			this.labelUser.Location = new System.Drawing.Point(8, 43);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(104, 16);
			this.labelUser.Text = "User";
			// 
			// textBoxUser
			// 
			this.textBoxUser.Location = new System.Drawing.Point(112, 40);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(152, 20);
			this.textBoxUser.TabIndex = 1;
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(8, 75);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(104, 16);
			this.labelPassword.Text = "Password";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(112, 72);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(152, 20);
			this.textBoxPassword.TabIndex = 2;
			// 
			// labelCommunity
			// 
			this.labelCommunity.Location = new System.Drawing.Point(8, 107);
			this.labelCommunity.Name = "labelCommunity";
			this.labelCommunity.Size = new System.Drawing.Size(104, 16);
			this.labelCommunity.Text = "SNMP community";
			// 
			// textBoxCommunity
			// 
			this.textBoxCommunity.Location = new System.Drawing.Point(112, 104);
			this.textBoxCommunity.Name = "textBoxCommunity";
			this.textBoxCommunity.Size = new System.Drawing.Size(152, 20);
			this.textBoxCommunity.TabIndex = 3;
			// 
			// labelInterval
			// 
			this.labelInterval.Location = new System.Drawing.Point(8, 139);
			this.labelInterval.Name = "labelInterval";
			this.labelInterval.Size = new System.Drawing.Size(104, 16);
			this.labelInterval.Text = "Interval [s]";
			// 
			// textBoxInterval
			// 
			this.textBoxInterval.Location = new System.Drawing.Point(112, 136);
			this.textBoxInterval.Name = "textBoxInterval";
			this.textBoxInterval.Size = new System.Drawing.Size(152, 20);
			this.textBoxInterval.TabIndex = 4;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(8, 176);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.TabIndex = 5;
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(192, 176);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			// 
			// FormConfig
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(272, 208);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.buttonCancel,
																		  this.buttonOk,
																		  this.textBoxInterval,
																		  this.labelInterval,
																		  this.textBoxCommunity,
																		  this.labelCommunity,
																		  this.textBoxPassword,
																		  this.labelPassword,
																		  this.textBoxUser,
																		  this.labelUser,
																		  this.textBoxIp,
																		  this.labelIp});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormConfig";
			this.Text = "Config";
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			ip = textBoxIp.Text;
			user = textBoxUser.Text;
			password = textBoxPassword.Text;
			community = textBoxCommunity.Text;
			interval = Convert.ToInt32(textBoxInterval.Text);
			File.WriteAllLines(path, new string[] { ip, user, password, community, interval.ToString() });
		}
	}
}
