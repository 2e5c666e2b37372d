using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Torretia.DB_ActivityMonitor.Business
{
	/// <summary>
	/// Summary description for ConnectionManager.
	/// </summary>
	public class ConnectionManager: IDisposable
	{
		#region Fields

		/// <summary>
		/// The single shared connection; null until the constructor builds it, and again after
		/// Dispose.
		/// </summary>
		private SqlConnection _sqlCon = null;
		private string _connectionString = string.Empty;
		private static ConnectionManager _self = null;

		#endregion 
		#region Constructor

		/// <summary>
		/// Lazily creates the one instance. There is no locking, so two threads reading this at
		/// once can each build an instance and a connection.
		/// </summary>
		public static ConnectionManager Current
		{
			get
			{
				if ( _self == null )
				{
					_self = new ConnectionManager();
				}
				return _self;
			}
		}
		/// <summary>
		/// private
		/// </summary>
		private  ConnectionManager()
		{
			// Building the instance opens a connection at once, so a wrong server name or login
			// makes this property throw.
			ConnectionManager_onChange(null);
		}

		#endregion

		#region Event Handler

		private void  ConnectionManager_onChange(Object sender)
		{
			_connectionString = string.Empty;
			// Names the connection after the entry assembly so the server can tell this tool's
			// sessions apart; GetEntryAssembly returns null when there is no managed entry point,
			// and this line then throws.
			_connectionString += String.Format("APPLICATION NAME={0};", Assembly.GetEntryAssembly().GetName().Name);
			_connectionString += String.Format("Data Source={0};", RegistryManager.Current.GetDatabaseServerName());
			_connectionString += "Initial Catalog=master;";			
			// Either Windows authentication or the stored login name and password, never both.
			if ( RegistryManager.Current.GetDatabaseTrustedConnection()  )
			{
				_connectionString += "Integrated Security=SSPI;";
			}
			else
			{
				_connectionString += String.Format("user id={0};",RegistryManager.Current.GetDatabaseLoginName());
				_connectionString += String.Format("password={0};",RegistryManager.Current.GetDatabaseLoginPassword());
			}
			_connectionString += "Persist Security Info=False;" ;
			// With pooling off, closing a connection really ends the server session, so each
			// refresh does not leave a pooled session behind.
			_connectionString += "Pooling=false;" ;
			// Close and dispose the current connection if one exists
			if ( _sqlCon != null )
			{
				_sqlCon.Close();
				_sqlCon.Dispose();
				_sqlCon = null;
			}
			// Get new database connection
			_sqlCon = getConnection();
		}

		#endregion

		#region IDisposable members
		/// <summary>
		/// Clean up
		/// </summary>
		public void Dispose()
		{
			// Close connection
			if ( _sqlCon != null )
			{
				_sqlCon.Close();
				_sqlCon.Dispose();
				_sqlCon = null;
			}
			// Clearing the instance makes the next Current build a new one and reconnect with the
			// settings read then.
			_self = null;
		}

		#endregion

		#region Properties

		#endregion

		#region Private Methods
		#endregion

		#region Public Methods
		/// <summary>
		/// Create and open a connection to the database
		/// </summary>
		/// <returns></returns>
		public SqlConnection  createNewConnection()
		{
			SqlConnection sqlConn;
			// Create connection, based on current connect settings
			try
			{
				// Always returns a new open connection; the caller owns it and must close it, as
				// it is not the shared one.
				sqlConn = new SqlConnection(_connectionString);
				
				if ( sqlConn.State != ConnectionState.Open )
				{
					sqlConn.Open();
				}
				return sqlConn;
			}
			catch ( Exception e )
			{
				throw new Exception("DatabaseManager: Create Connection failed!", e);
			}
		}
		/// <summary>
		/// Get the current database connection
		/// </summary>
		/// <returns></returns>
		public SqlConnection getConnection()
		{
			try
			{
				// Check if connection exists and get new connection if needed
				if ( _sqlCon == null)
				{
					// Creates the shared connection only once; later calls return the same object
					// even if it has been closed.
					_sqlCon = createNewConnection();
				}
				return _sqlCon;
			}
			catch ( Exception e )
			{
				throw new Exception("DatabaseManager: Get Connection failed!", e);
			}
		}

		#endregion

	}
}
