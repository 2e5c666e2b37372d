/*
 * Edits the database connection settings and the refresh time held by RegistryManager.Current. The
 * Load handler copies every stored value into the controls. Only the OK button's Click handler
 * writes them back, so Cancel or closing the dialog leaves the stored settings unchanged. The
 * login name and password boxes start disabled and are enabled only while SQL Server
 * authentication is selected.
 */
using System;
using System.Windows.Forms;
using Torretia.DB_ActivityMonitor.Business;

namespace Torretia.DB_ActivityMonitor
{
	/// <summary>
	/// Dialog to edit the connection settings and the refresh time kept by the RegistryManager.
	/// </summary>
	public class OptionForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblServerName;
		private System.Windows.Forms.TextBox txtServerName;
		private System.Windows.Forms.GroupBox grpAuthentication;
		private System.Windows.Forms.RadioButton rbWindows;
		private System.Windows.Forms.RadioButton rbSqlServer;
		private System.Windows.Forms.Label lblLoginName;
		private System.Windows.Forms.TextBox txtLoginName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblRefreshTime;
		private System.Windows.Forms.NumericUpDown numRefreshTime;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public OptionForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void OptionForm_Load(object sender, System.EventArgs e)
		{
			RegistryManager settings = RegistryManager.Current;
			txtServerName.Text = settings.GetDatabaseServerName();
			rbWindows.Checked = settings.GetDatabaseTrustedConnection();
			// Setting rbWindows to false alone would leave both buttons unchecked, so this line
			// makes sure one is always selected. It also changes rbSqlServer.Checked, which raises
			// the event that enables the login boxes; with a trusted connection that event never
			// fires, and the boxes keep their disabled state.
			rbSqlServer.Checked = !rbWindows.Checked;
			txtLoginName.Text = settings.GetDatabaseLoginName();
			txtPassword.Text = settings.GetDatabaseLoginPassword();
			// NumericUpDown throws if the value lies outside Minimum (0 by default) and Maximum
			// (int.MaxValue), so a negative stored refresh time fails here.
			numRefreshTime.Value = settings.GetRefreshTime();
		}

		private void rbSqlServer_CheckedChanged(object sender, System.EventArgs e)
		{
			// Login name and password are only used with SQL Server authentication.
			txtLoginName.Enabled = rbSqlServer.Checked;
			txtPassword.Enabled = rbSqlServer.Checked;
		}

		/// <summary>
		/// The login name and password are saved even when Windows authentication is chosen, so the
		/// text kept in the disabled boxes survives a switch back and forth.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			RegistryManager settings = RegistryManager.Current;
			settings.SetDatabaseServerName(txtServerName.Text);
			settings.SetDatabaseTrustedConnection(rbWindows.Checked);
			settings.SetDatabaseLoginName(txtLoginName.Text);
			settings.SetDatabaseLoginPassword(txtPassword.Text);
			// The cast cannot overflow, because the control's Maximum is int.MaxValue and it shows
			// no decimal places.
			settings.SetRefreshTime((int)numRefreshTime.Value);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblServerName = new System.Windows.Forms.Label();
			this.txtServerName = new System.Windows.Forms.TextBox();
			this.grpAuthentication = new System.Windows.Forms.GroupBox();
			this.rbWindows = new System.Windows.Forms.RadioButton();
			this.rbSqlServer = new System.Windows.Forms.RadioButton();
			this.lblLoginName = new System.Windows.Forms.Label();
			this.txtLoginName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblRefreshTime = new System.Windows.Forms.Label();
			this.numRefreshTime = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpAuthentication.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numRefreshTime)).BeginInit();
			this.SuspendLayout();
			// 
			// lblServerName
			// 
			this.lblServerName.Location = new System.Drawing.Point(16, 16);
			this.lblServerName.Name = "lblServerName";
			this.lblServerName.Size = new System.Drawing.Size(104, 16);
			this.lblServerName.TabIndex = 0;
			this.lblServerName.Text = "&Server name:";
			// 
			// txtServerName
			// 
			this.txtServerName.Location = new System.Drawing.Point(128, 14);
			this.txtServerName.Name = "txtServerName";
			this.txtServerName.Size = new System.Drawing.Size(192, 20);
			this.txtServerName.TabIndex = 1;
			// 
			// grpAuthentication
			// 
			this.grpAuthentication.Controls.Add(this.rbWindows);
			this.grpAuthentication.Controls.Add(this.rbSqlServer);
			this.grpAuthentication.Location = new System.Drawing.Point(16, 44);
			this.grpAuthentication.Name = "grpAuthentication";
			this.grpAuthentication.Size = new System.Drawing.Size(304, 68);
			this.grpAuthentication.TabIndex = 2;
			this.grpAuthentication.TabStop = false;
			this.grpAuthentication.Text = "Authentication";
			// 
			// rbWindows
			// 
			this.rbWindows.Location = new System.Drawing.Point(12, 18);
			this.rbWindows.Name = "rbWindows";
			this.rbWindows.Size = new System.Drawing.Size(280, 20);
			this.rbWindows.TabIndex = 0;
			this.rbWindows.Text = "&Windows authentication";
			// 
			// rbSqlServer
			// 
			this.rbSqlServer.Location = new System.Drawing.Point(12, 40);
			this.rbSqlServer.Name = "rbSqlServer";
			this.rbSqlServer.Size = new System.Drawing.Size(280, 20);
			this.rbSqlServer.TabIndex = 1;
			this.rbSqlServer.Text = "SQL Server &authentication";
			this.rbSqlServer.CheckedChanged += new System.EventHandler(this.rbSqlServer_CheckedChanged);
			// 
			// lblLoginName
			// 
			this.lblLoginName.Location = new System.Drawing.Point(16, 124);
			this.lblLoginName.Name = "lblLoginName";
			this.lblLoginName.Size = new System.Drawing.Size(104, 16);
			this.lblLoginName.TabIndex = 3;
			this.lblLoginName.Text = "&Login name:";
			// 
			// txtLoginName
			// 
			this.txtLoginName.Enabled = false;
			this.txtLoginName.Location = new System.Drawing.Point(128, 122);
			this.txtLoginName.Name = "txtLoginName";
			this.txtLoginName.Size = new System.Drawing.Size(192, 20);
			this.txtLoginName.TabIndex = 4;
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(16, 152);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(104, 16);
			this.lblPassword.TabIndex = 5;
			this.lblPassword.Text = "&Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Enabled = false;
			this.txtPassword.Location = new System.Drawing.Point(128, 150);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(192, 20);
			this.txtPassword.TabIndex = 6;
			// 
			// lblRefreshTime
			// 
			this.lblRefreshTime.Location = new System.Drawing.Point(16, 180);
			this.lblRefreshTime.Name = "lblRefreshTime";
			this.lblRefreshTime.Size = new System.Drawing.Size(104, 16);
			this.lblRefreshTime.TabIndex = 7;
			this.lblRefreshTime.Text = "&Refresh time (ms):";
			// 
			// numRefreshTime
			// 
			this.numRefreshTime.Increment = new System.Decimal(1000);
			this.numRefreshTime.Location = new System.Drawing.Point(128, 178);
			this.numRefreshTime.Maximum = new System.Decimal(int.MaxValue);
			this.numRefreshTime.Name = "numRefreshTime";
			this.numRefreshTime.Size = new System.Drawing.Size(96, 20);
			this.numRefreshTime.TabIndex = 8;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(164, 214);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(245, 214);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			// 
			// OptionForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(336, 250);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.numRefreshTime);
			this.Controls.Add(this.lblRefreshTime);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.txtLoginName);
			this.Controls.Add(this.lblLoginName);
			this.Controls.Add(this.grpAuthentication);
			this.Controls.Add(this.txtServerName);
			this.Controls.Add(this.lblServerName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Load += new System.EventHandler(this.OptionForm_Load);
			this.grpAuthentication.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numRefreshTime)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
