using System;
using System.Data;
using Torretia.DB_ActivityMonitor.Data;

namespace Torretia.DB_ActivityMonitor.Business
{
	/// <summary>
	/// Summary description for DatabaseManager.
	/// </summary>
	public class DatabaseManager : IDisposable
	{
		// Data layer factories
		private DatabaseFactory _databaseFactory = null;
		private DataSet _ds = null;
		// Managers not yet disposed; the shared connection is dropped with the last of them.
		private static int _openManagers = 0;

		public DatabaseManager()
		{
			// Every DatabaseManager shares the one connection of ConnectionManager.Current, so its
			// factory leaves it open.
			_databaseFactory = new DatabaseFactory(ConnectionManager.Current.getConnection(), null, false);
			_openManagers++;
		}
		/// <summary>
		/// Implements IDisposable
		/// </summary>
		public void Dispose()
		{
			_databaseFactory.Dispose();
			// The last manager closes the shared connection, so the next one connects with the
			// settings read then; other managers keep using it until then.
			if (--_openManagers == 0)
				ConnectionManager.Current.Dispose();
		}


		public DataSet GetDatabaseConnectionInfos()
		{
			// -1 is passed to the overload that takes a database id.
			_ds = GetDatabaseConnectionInfos(-1);			
			return _ds;
		}

		public DataSet GetDatabaseConnectionInfos(int idDB)
		{
			_ds = _databaseFactory.GetDatabaseConnectionInfos(idDB);
			return _ds;
		}

		public DatabaseBean[] GetDatabaseList()
		{
			return _databaseFactory.GetBeanArray();
		}

	}
}
