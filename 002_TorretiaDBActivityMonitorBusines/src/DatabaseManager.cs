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

		public DatabaseManager()
		{
			// Every DatabaseManager shares the one connection of ConnectionManager.Current.
			_databaseFactory = new DatabaseFactory(ConnectionManager.Current.getConnection(), null, true);
		}
		/// <summary>
		/// Implements IDisposable
		/// </summary>
		public void Dispose()
		{
			_databaseFactory.Dispose();
			// This also closes the shared connection for every other user of
			// ConnectionManager.Current.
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
