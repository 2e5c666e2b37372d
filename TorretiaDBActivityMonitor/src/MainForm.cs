/*
 * Main window that lists database connections in a read-only grid and refreshes it from the menu,
 * the toolbar or a one-second timer. Every refresh path ends in refreshView, which creates a
 * DatabaseManager on first use, fills the database drop-down once, and asks for connection data
 * for the selected database ID, or -1 for all of them. Closing the Options dialog disposes the
 * manager, so the next refresh builds a new one and refills the drop-down. With autorefresh on,
 * the timer counts timerAKT down from timerMAX and refreshes when it reaches zero.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Torretia.DB_ActivityMonitor.Business;
using System.Reflection;

namespace Torretia.DB_ActivityMonitor
{
	/// <summary>
	/// Main window showing the database connections.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuItem menu_File;
		private System.Windows.Forms.MenuItem menu_Edit;
		private System.Windows.Forms.MenuItem menu_View;
		private System.Windows.Forms.MenuItem menu_Tools;
		private System.Windows.Forms.MenuItem menu_Help;
		private System.Windows.Forms.MenuItem menu_Help_About;
		private System.Windows.Forms.MenuItem menu_Tools_Options;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menu_View_Refresh;
		private System.Windows.Forms.MenuItem menu_Edit_Filter;
		private System.Windows.Forms.MenuItem menu_File_Exit;
		private System.Windows.Forms.ToolBarButton tbarBtnRefresh;
		private System.Windows.Forms.ToolBarButton tbarBtnOptions;
		private System.Windows.Forms.ImageList imgListToolbar;
		private System.Windows.Forms.ToolBarButton tbarBtnSeparator;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ToolBar tbarDefault;
		private System.Windows.Forms.StatusBar sBar;
		private System.Windows.Forms.StatusBarPanel sBarPanel01;
		private System.Windows.Forms.DataGrid dGridConnections;
		private System.Windows.Forms.MenuItem menu_View_AutoRefresh;
		private System.Windows.Forms.Timer timerRefresh;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cboDatabases;
		private System.Windows.Forms.MenuItem menu_View_Top;
		/// <summary>
		/// Seconds left until the next automatic refresh. Each tick lowers it by one, and the end
		/// of refreshView resets it to timerMAX.
		/// </summary>
		int timerAKT = 1;
		/// <summary>
		/// Refresh period in whole seconds. It is overwritten from the stored refresh time whenever
		/// autorefresh is switched on.
		/// </summary>
		int timerMAX = 10;
		/// <summary>
		/// Stays null until the first refresh. Null means the next refresh creates a new manager
		/// and refills the database list.
		/// </summary>
		DatabaseManager databaseManager = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// The assembly name replaces the "Main" title set in InitializeComponent.
			this.Text = Assembly.GetExecutingAssembly().GetName().Name;
			// Mono's DataGrid throws when it loses the focus (a click on the toolbar) while it
			// has no data source, so it starts with an empty one.
			dGridConnections.DataSource = new DataTable();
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
					// The image list and the timer were created with components as their
					// container, so disposing it releases both.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menu_File = new System.Windows.Forms.MenuItem();
			this.menu_File_Exit = new System.Windows.Forms.MenuItem();
			this.menu_Edit = new System.Windows.Forms.MenuItem();
			this.menu_Edit_Filter = new System.Windows.Forms.MenuItem();
			this.menu_View = new System.Windows.Forms.MenuItem();
			this.menu_View_AutoRefresh = new System.Windows.Forms.MenuItem();
			this.menu_View_Refresh = new System.Windows.Forms.MenuItem();
			this.menu_View_Top = new System.Windows.Forms.MenuItem();
			this.menu_Tools = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menu_Tools_Options = new System.Windows.Forms.MenuItem();
			this.menu_Help = new System.Windows.Forms.MenuItem();
			this.menu_Help_About = new System.Windows.Forms.MenuItem();
			this.sBar = new System.Windows.Forms.StatusBar();
			this.sBarPanel01 = new System.Windows.Forms.StatusBarPanel();
			this.tbarDefault = new System.Windows.Forms.ToolBar();
			this.tbarBtnRefresh = new System.Windows.Forms.ToolBarButton();
			this.tbarBtnSeparator = new System.Windows.Forms.ToolBarButton();
			this.tbarBtnOptions = new System.Windows.Forms.ToolBarButton();
			this.imgListToolbar = new System.Windows.Forms.ImageList(this.components);
			this.dGridConnections = new System.Windows.Forms.DataGrid();
			this.timerRefresh = new System.Windows.Forms.Timer(this.components);
			this.cboDatabases = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.sBarPanel01)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dGridConnections)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menu_File,
																					 this.menu_Edit,
																					 this.menu_View,
																					 this.menu_Tools,
																					 this.menu_Help});
			// 
			// menu_File
			// 
			this.menu_File.Index = 0;
			this.menu_File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_File_Exit});
			this.menu_File.Text = "&File";
			// 
			// menu_File_Exit
			// 
			this.menu_File_Exit.Index = 0;
			this.menu_File_Exit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
			this.menu_File_Exit.Text = "&Exit";
			this.menu_File_Exit.Click += new System.EventHandler(this.menu_File_Exit_Click);
			// 
			// menu_Edit
			// 
			this.menu_Edit.Index = 1;
			this.menu_Edit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_Edit_Filter});
			this.menu_Edit.Text = "&Edit";
			this.menu_Edit.Visible = false;
			// 
			// menu_Edit_Filter
			// 
			this.menu_Edit_Filter.Index = 0;
			this.menu_Edit_Filter.Text = "&Filter";
			// 
			// menu_View
			// 
			this.menu_View.Index = 2;
			this.menu_View.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_View_AutoRefresh,
																					  this.menu_View_Refresh,
																					  this.menu_View_Top});
			this.menu_View.Text = "&View";
			// 
			// menu_View_AutoRefresh
			// 
			this.menu_View_AutoRefresh.Index = 0;
			this.menu_View_AutoRefresh.Text = "&Autorefresh";
			this.menu_View_AutoRefresh.Click += new System.EventHandler(this.menu_View_AutoRefresh_Click);
			// 
			// menu_View_Refresh
			// 
			this.menu_View_Refresh.Index = 1;
			this.menu_View_Refresh.Shortcut = System.Windows.Forms.Shortcut.F5;
			this.menu_View_Refresh.Text = "&Refresh";
			this.menu_View_Refresh.Click += new System.EventHandler(this.menu_View_Refresh_Click);
			// 
			// menu_View_Top
			// 
			this.menu_View_Top.Index = 2;
			this.menu_View_Top.Text = "Always on &Top";
			this.menu_View_Top.Click += new System.EventHandler(this.menu_View_Top_Click);
			// 
			// menu_Tools
			// 
			this.menu_Tools.Index = 3;
			this.menu_Tools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem8,
																					   this.menu_Tools_Options});
			this.menu_Tools.Text = "&Tools";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Text = "-";
			// 
			// menu_Tools_Options
			// 
			this.menu_Tools_Options.Index = 1;
			this.menu_Tools_Options.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menu_Tools_Options.Text = "&Options";
			this.menu_Tools_Options.Click += new System.EventHandler(this.menu_Tools_Options_Click);
			// 
			// menu_Help
			// 
			this.menu_Help.Index = 4;
			this.menu_Help.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_Help_About});
			this.menu_Help.Text = "&Help";
			// 
			// menu_Help_About
			// 
			this.menu_Help_About.Index = 0;
			this.menu_Help_About.Text = "&About";
			this.menu_Help_About.Click += new System.EventHandler(this.menu_Help_About_Click);
			// 
			// sBar
			// 
			this.sBar.Location = new System.Drawing.Point(0, 344);
			this.sBar.Name = "sBar";
			this.sBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					this.sBarPanel01});
			this.sBar.ShowPanels = true;
			this.sBar.Size = new System.Drawing.Size(472, 22);
			this.sBar.TabIndex = 1;
			// 
			// sBarPanel01
			// 
			this.sBarPanel01.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sBarPanel01.Width = 456;
			// 
			// tbarDefault
			// 
			this.tbarDefault.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbarDefault.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						   this.tbarBtnRefresh,
																						   this.tbarBtnSeparator,
																						   this.tbarBtnOptions});
			this.tbarDefault.DropDownArrows = true;
			this.tbarDefault.ImageList = this.imgListToolbar;
			this.tbarDefault.Location = new System.Drawing.Point(0, 0);
			this.tbarDefault.Name = "tbarDefault";
			this.tbarDefault.ShowToolTips = true;
			this.tbarDefault.Size = new System.Drawing.Size(472, 28);
			this.tbarDefault.TabIndex = 2;
			this.tbarDefault.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.tbarDefault.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbarDefault_ButtonClick);
			// 
			// tbarBtnRefresh
			// 
			this.tbarBtnRefresh.ImageIndex = 0;
			this.tbarBtnRefresh.Tag = "Refresh";
			this.tbarBtnRefresh.ToolTipText = "Refresh";
			// 
			// tbarBtnSeparator
			// 
			this.tbarBtnSeparator.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbarBtnOptions
			// 
			this.tbarBtnOptions.ImageIndex = 1;
			this.tbarBtnOptions.Tag = "Options";
			this.tbarBtnOptions.ToolTipText = "Options";
			// 
			// imgListToolbar
			// 
			this.imgListToolbar.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListToolbar.ImageStream")));
			this.imgListToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// dGridConnections
			// 
			this.dGridConnections.CaptionBackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.dGridConnections.CaptionText = "Server:";
			this.dGridConnections.DataMember = "";
			this.dGridConnections.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dGridConnections.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dGridConnections.Location = new System.Drawing.Point(0, 28);
			this.dGridConnections.Name = "dGridConnections";
			this.dGridConnections.ParentRowsVisible = false;
			this.dGridConnections.ReadOnly = true;
			this.dGridConnections.Size = new System.Drawing.Size(472, 316);
			this.dGridConnections.TabIndex = 5;
			// 
			// timerRefresh
			// 
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// cboDatabases
			// 
			this.cboDatabases.Location = new System.Drawing.Point(80, 4);
			this.cboDatabases.MaxDropDownItems = 15;
			this.cboDatabases.Name = "cboDatabases";
			this.cboDatabases.Size = new System.Drawing.Size(128, 21);
			this.cboDatabases.TabIndex = 6;
			this.cboDatabases.Visible = false;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 366);
			this.Controls.Add(this.cboDatabases);
			this.Controls.Add(this.dGridConnections);
			this.Controls.Add(this.tbarDefault);
			this.Controls.Add(this.sBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.MinimumSize = new System.Drawing.Size(480, 400);
			this.Name = "MainForm";
			this.Text = "Main";
			this.Load += new System.EventHandler(this.MainForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.sBarPanel01)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dGridConnections)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void handleExceptions(System.Exception ex)
		{
			Global.HandleException(ex);
		}

		private void menu_File_Exit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void menu_View_Refresh_Click(object sender, System.EventArgs e)
		{
			refreshView();
		}

		private void menu_Help_About_Click(object sender, System.EventArgs e)
		{
			using (Torretia.DB_ActivityMonitor.AboutForm about = new AboutForm())
			{
				about.ShowDialog(this);
			}
		}

		private void menu_View_AutoRefresh_Click(object sender, System.EventArgs e)
		{
			menu_View_AutoRefresh.Checked = !menu_View_AutoRefresh.Checked;
			handleAutorefresh();
		}

		private void handleAutorefresh()
		{
			this.timerRefresh.Enabled = menu_View_AutoRefresh.Checked;
			if (this.timerRefresh.Enabled)
			{
				// The stored refresh time is in milliseconds and is converted to whole seconds. A
				// value under 1000 gives 0, and then every tick refreshes. It is read before this
				// refresh, which sets timerAKT from it.
				timerMAX = RegistryManager.Current.GetRefreshTime() / 1000;
				refreshView();
				// The interval is set after the immediate refresh, so each later tick takes one
				// second off timerAKT.
				timerRefresh.Interval = 1000;
			}
			else
				sBarPanel01.Text = "Autorefresh disabled";
		}

		private void menu_Tools_Options_Click(object sender, System.EventArgs e)
		{
			showOptionForm();
		}

		private void timerRefresh_Tick(object sender, System.EventArgs e)
		{
			timerAKT--;
			// With timerMAX 10, the ticks take timerAKT from 10 down to 0, then refreshView resets
			// it to 10. The status line then reads "Autorefresh in 10 seconds" because it is
			// written after the refresh restores the old text.
			if (timerAKT <= 0)
				refreshView();
			sBarPanel01.Text = string.Format("Autorefresh in {0} seconds", timerAKT);
		}

		private void tbarDefault_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Dispatches on the Tag strings set in InitializeComponent. A button with any other
			// tag does nothing.
			switch(e.Button.Tag.ToString())
			{
				case "Refresh": 
					refreshView(); 
					break;
				case "Options": 
					showOptionForm();
					break;
			}
		}

		private void refreshView()
		{
			// The status text and cursor are saved so the finally block can restore them, even
			// when connecting or querying throws.
			string oldText = sBarPanel01.Text;
			System.Windows.Forms.Cursor oldCursor = this.Cursor;

			try
			{
				sBarPanel01.Text = "Connecting to Server.";
				this.Cursor = Cursors.WaitCursor;

				if (databaseManager == null)
				{
					databaseManager = new DatabaseManager();
					fillDDLDatabases();
				}

				int dbId = -1;
				// The combo is shown only after fillDDLDatabases runs. With no item selected, dbId
				// stays -1, which matches the "<ALL>" entry.
				if (cboDatabases.Visible && cboDatabases.SelectedItem != null)
				{
					Torretia.DB_ActivityMonitor.Data.DatabaseBean dbInfo = cboDatabases.Items[cboDatabases.SelectedIndex] as Torretia.DB_ActivityMonitor.Data.DatabaseBean;
					dbId = dbInfo.ID;
				}

				System.Data.DataSet ds = databaseManager.GetDatabaseConnectionInfos(dbId);

				// The factory refills the same table; Mono's DataGrid shows none of its rows when
				// it is bound again as it is, so the binding is dropped first.
				dGridConnections.DataSource = null;
				dGridConnections.DataSource = ds.Tables[0];
				// TopMost is applied again on every refresh so it follows the Always on Top menu
				// check.
				this.TopMost = menu_View_Top.Checked;
		
				this.Show();
			}
			catch (System.Exception ex)
			{
				handleExceptions(ex);
			}
			finally
			{
				sBarPanel01.Text = oldText;
				this.Cursor = oldCursor;
			}
			// This line sits outside the try, so the countdown restarts after a failed refresh as
			// well.
			this.timerAKT = timerMAX;
		}

		private void fillDDLDatabases()
		{
			cboDatabases.Items.Clear();
			try
			{
				// The "<ALL>" entry always comes first and carries ID -1, the same value
				// refreshView uses when nothing is selected.
				Torretia.DB_ActivityMonitor.Data.DatabaseBean databaseINFO = new Torretia.DB_ActivityMonitor.Data.DatabaseBean();
				databaseINFO.ID = -1;
				databaseINFO.DatabaseName = "<ALL>";
				
				cboDatabases.Items.Add(databaseINFO);

				Torretia.DB_ActivityMonitor.Data.DatabaseBean[] items = databaseManager.GetDatabaseList();
				if (items != null)
					cboDatabases.Items.AddRange(items);
			}
			catch (System.Exception ex)
			{
				handleExceptions(ex);
			}
			// The combo is made visible even when loading the list fails; it then holds only
			// "<ALL>".
			cboDatabases.Visible = true;
		}

		private void showOptionForm()
		{
			using (Torretia.DB_ActivityMonitor.OptionForm oForm = new OptionForm())
			{
				oForm.ShowDialog(this);
				if (databaseManager != null) 
				{
					// The manager is dropped however the dialog closed, so the next refresh starts
					// with a new manager.
					databaseManager.Dispose();
					databaseManager = null;
				}
			}

			// Reads the refresh time again and, if autorefresh is on, refreshes at once and
			// restarts the countdown.
			handleAutorefresh();
		}

		private void menu_View_Top_Click(object sender, System.EventArgs e)
		{
			menu_View_Top.Checked = !menu_View_Top.Checked;
			// The form's TopMost follows the menu check at once rather than waiting for the next
			// refresh.
			this.TopMost = menu_View_Top.Checked;
			this.Show();
		}


	}
}
