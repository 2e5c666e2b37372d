using System;
using System.Collections.Generic;
using System.Reflection;
using Torretia.DB_ActivityMonitor.Business;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torretia.DB_ActivityMonitor.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in on a free port and points the stored settings at it.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public readonly SqlServerStub.Server Server;

		public ServerFixture()
		{
			Server = new SqlServerStub.Server(0, new Dictionary<string, string> { { "sa", "secret" }, { "monitor", "watch" } }, new[] { "shop" });
			Server.Start();
			UseLogin("sa", "secret");
		}

		public string ServerName { get { return "localhost," + Server.Port; } }

		/// <summary>
		/// Stores SQL Server authentication with this login and drops the shared connection.
		/// </summary>
		public void UseLogin(string login, string password)
		{
			RegistryManager.Current.SetDatabaseServerName(ServerName);
			RegistryManager.Current.SetDatabaseTrustedConnection(false);
			RegistryManager.Current.SetDatabaseLoginName(login);
			RegistryManager.Current.SetDatabaseLoginPassword(password);
			try { ConnectionManager.Current.Dispose(); } catch (Exception) { }
		}

		public void Dispose()
		{
			Server.Stop();
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}
	}

	[CollectionDefinition("server")]
	public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
