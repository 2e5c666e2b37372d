/*
 * Runs the data layer against the stub server of the shared fixture: listing sessions and
 * databases through DatabaseManager, paging inside a transaction through DatabaseFactory, and
 * reconnecting after a refused login. Because the tests share the "server" collection, they run
 * one at a time against the same stored settings.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Torretia.DB_ActivityMonitor.Business;
using Torretia.DB_ActivityMonitor.Data;
using Xunit;

namespace Torretia.DB_ActivityMonitor.Tests
{
	[Collection("server")]
	public class DataTests
	{
		readonly ServerFixture fixture;

		public DataTests(ServerFixture fixture)
		{
			this.fixture = fixture;
			// xUnit builds a new instance for each test, so every test starts with the sa login
			// and no shared connection.
			fixture.UseLogin("sa", "secret");
		}

		[Fact]
		public void DatabaseManagerListsSessionsAndDatabases()
		{
			using (var manager = new DatabaseManager())
			{
				// Disposing another manager leaves the shared connection to this one.
				new DatabaseManager().Dispose();
				DataRow own = Assert.Single(manager.GetDatabaseConnectionInfos().Tables[0].Rows.Cast<DataRow>());
				Assert.Equal("sa", own["loginame"]);
				Assert.Equal("master", own["dbname"]);
				// Database 5 is shop (after master, tempdb, model and msdb), and no session is in
				// it.
				Assert.Empty(manager.GetDatabaseConnectionInfos(5).Tables[0].Rows);
				Assert.Equal(new[] { "master", "model", "msdb", "shop", "tempdb" }, manager.GetDatabaseList().Select(d => d.DatabaseName));
			}
		}

		[Fact]
		public void FactoryPagesJoinsTheTransactionAndGivesNullWhenNoRowMatches()
		{
			using (SqlConnection con = ConnectionManager.Current.createNewConnection())
			using (SqlTransaction trans = con.BeginTransaction())
			using (var factory = new DatabaseFactory(con, trans, true))
			{
				Assert.NotEmpty(factory.GetDatabaseConnectionInfos(1).Tables[0].Rows);
				const string sql = "select dbid,name from master.dbo.sysdatabases order by name";
				DatabaseBean[] page = factory.GetBeanArray(sql, 1, 2);
				Assert.Equal(new[] { "model", "msdb" }, page.Select(d => d.DatabaseName));
				// model is third in the server's own list, so its ID is 3 even though it is second
				// by name.
				Assert.Equal(3, page[0].ID);
				Assert.Null(factory.GetBeanArray(sql, 5, 2));
			}
		}

		[Fact]
		public void RefusedLoginThrowsAndDisposeReconnectsWithNewSettings()
		{
			fixture.UseLogin("sa", "wrong");
			// Assert.Throws requires exactly System.Exception, not a subclass such as
			// SqlException.
			Assert.Throws<Exception>(() => ConnectionManager.Current);

			fixture.UseLogin("monitor", "watch");
			using (var manager = new DatabaseManager())
				Assert.Equal("monitor", manager.GetDatabaseConnectionInfos().Tables[0].Rows[0]["loginame"]);
		}
	}
}
