/*
 * Drives the private controls of MainForm and AboutForm through reflection, using the fixture's
 * Field helper, against the stub server. The tests cover the title, toolbar and always-on-top
 * toggle, a manual refresh with and without a database filter, the autorefresh countdown and the
 * About labels. Each form is shown before any check, because the checks depend on what its Load
 * handling fills in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torretia.DB_ActivityMonitor.Data;
using Xunit;
using static Torretia.DB_ActivityMonitor.Tests.ServerFixture;

namespace Torretia.DB_ActivityMonitor.Tests
{
	[Collection("server")]
	public class MainFormTests
	{
		readonly ServerFixture fixture;

		public MainFormTests(ServerFixture fixture)
		{
			this.fixture = fixture;
			fixture.UseLogin("sa", "secret");
		}

		/// <summary>
		/// The grid's DataSource is taken to be the DataTable of sessions from the last refresh.
		/// </summary>
		static DataTable Grid(MainForm form)
		{
			return (DataTable)Field<DataGrid>(form, "dGridConnections").DataSource;
		}

		[Fact]
		public void StartSetsTitleAndAlwaysOnTopToggles()
		{
			using (var form = new MainForm())
			{
				form.Show();
				Assert.Equal(typeof(MainForm).Assembly.GetName().Name, form.Text);
				ToolBar toolbar = Field<ToolBar>(form, "tbarDefault");
				Assert.Equal(2, toolbar.ImageList.Images.Count);
				// A click on the toolbar takes the focus from the grid, which must not throw.
				Field<DataGrid>(form, "dGridConnections").Select();
				toolbar.Select();

				MenuItem top = Field<MenuItem>(form, "menu_View_Top");
				top.PerformClick();
				Assert.True(top.Checked);
				Assert.True(form.TopMost);
				top.PerformClick();
				Assert.False(form.TopMost);
			}
		}

		[Fact]
		public void RefreshFillsDatabasesAndSessionsThenFiltersByDatabase()
		{
			// Pooling=false makes disposing this connection really close its socket, so the stub
			// drops the session. Opening it adds a second session, in shop, next to the form's
			// own.
			using (var other = new SqlConnection(string.Format("Data Source={0};Initial Catalog=shop;user id=monitor;password=watch;Pooling=false;", fixture.ServerName)))
			using (var form = new MainForm())
			{
				other.Open();
				form.Show();
				Field<MenuItem>(form, "menu_View_Refresh").PerformClick();

				ComboBox databases = Field<ComboBox>(form, "cboDatabases");
				Assert.True(databases.Visible);
				Assert.Equal(new[] { "<ALL>", "master", "model", "msdb", "shop", "tempdb" },
					databases.Items.Cast<object>().Select(o => o.ToString()));
				DataTable sessions = Grid(form);
				// The form's own connection reports the entry assembly's name as its program and
				// sits in master, dbid 1.
				Assert.Contains(sessions.Rows.Cast<DataRow>(), r => (string)r["program_name"] == Assembly.GetEntryAssembly().GetName().Name && (short)r["dbid"] == 1);
				Assert.Contains(sessions.Rows.Cast<DataRow>(), r => (string)r["loginame"] == "monitor" && (string)r["dbname"] == "shop");

				// Index 4 is shop: 0 is "<ALL>", then master, model and msdb. The form's own
				// session, in master, is filtered out, which leaves only the monitor login.
				databases.SelectedIndex = 4;
				Field<MenuItem>(form, "menu_View_Refresh").PerformClick();
				DataRow only = Assert.Single(Grid(form).Rows.Cast<DataRow>());
				Assert.Equal("monitor", only["loginame"]);
				Assert.Equal(1, Field<DataGrid>(form, "dGridConnections").VisibleRowCount);
				// After a manual refresh the status panel is expected to be empty.
				Assert.Equal(string.Empty, Field<StatusBarPanel>(form, "sBarPanel01").Text);
			}
		}

		[Fact]
		public void AutorefreshCountsDownAndDisables()
		{
			using (var form = new MainForm())
			{
				form.Show();
				MenuItem auto = Field<MenuItem>(form, "menu_View_AutoRefresh");
				StatusBarPanel status = Field<StatusBarPanel>(form, "sBarPanel01");
				auto.PerformClick();
				Assert.True(Field<Timer>(form, "timerRefresh").Enabled);
				Assert.NotNull(Grid(form));
				// The Tick handler is called directly so the test does not wait for the timer's
				// interval.
				typeof(MainForm).GetMethod("timerRefresh_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
				Assert.Matches(@"^Autorefresh in \d+ seconds$", status.Text);

				auto.PerformClick();
				Assert.False(Field<Timer>(form, "timerRefresh").Enabled);
				Assert.Equal("Autorefresh disabled", status.Text);
			}
		}

		[Fact]
		public void AboutShowsNameAndVersion()
		{
			using (var about = new AboutForm())
			{
				about.Show();
				AssemblyName name = typeof(AboutForm).Assembly.GetName();
				Assert.Equal(name.Name, Field<Label>(about, "lblName").Text);
				// Contains, not Equal, because the label reads "Version " followed by the version.
				Assert.Contains(name.Version.ToString(), Field<Label>(about, "lblVersion").Text);
			}
		}
	}
}
