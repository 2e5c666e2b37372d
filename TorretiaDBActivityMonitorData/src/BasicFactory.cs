/*
 * Abstract base for factories that run queries over a connection and optional transaction handed
 * in by the caller, which subclasses read from the protected fields. Dispose runs the subclass
 * cleanup hook first and then closes the connection only if autoClose was set.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// Beschreibung für BasicFactory.
	/// </summary>
	public abstract class BasicFactory : IDisposable
	{
		#region member variables
		protected SqlConnection	_sqlCon		= null;
		protected SqlTransaction	_sqlTrans	= null;
		protected bool 			_autoCloseCon = false;
		#endregion
		//-------------------------------------------------------------
		#region constructor
		protected BasicFactory(SqlConnection con, SqlTransaction trans, bool autoClose)
		{
			_sqlCon = con;
			_sqlTrans = trans;
			_autoCloseCon = autoClose;
		}
		#endregion
		//-------------------------------------------------------------
		#region Dispose
		/// <summary>
		/// Implementierung des Dispose-Patterns
		/// </summary>
		public void Dispose()
		{
			Dispose( true );	// Freigeben von Code aus
			if (_autoCloseCon && _sqlCon != null)
				_sqlCon.Close();
		}


		protected virtual void Dispose( bool disposing )
		{
		}
		#endregion
		//-------------------------------------------------------------
		#region methods
		public abstract BasicBean getUniqueByID(Guid id);


		protected virtual string escapeQuotes(string param) 
		{
			// Doubles each single quote for SQL string literals, e.g. O'Neil becomes O''Neil;
			// strings without a quote come back unchanged.
			if (param.IndexOf("'")<0) return param;
			StringBuilder str = new StringBuilder(param);
			str.Replace("'", "''");
			return str.ToString();
		}
		#endregion
	}
}
