using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;


namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// Summary description for DatabaseFactory.
	/// </summary>
	public class DatabaseFactory : BasicFactory
	{
		/// <summary>
		/// One data set is reused across calls, so each call clears and refills what earlier
		/// callers got back.
		/// </summary>
		private DataSet			_ds		= null;
		


		public DatabaseFactory(SqlConnection con, SqlTransaction trans, bool autoClose) 
      : base(con, trans, autoClose)
		{
		}


		#region new bean reference fillup function - Octopus
	  private DatabaseBean fillBean(SqlDataReader dataReader) 
	  {
      DatabaseBean dataBean = new DatabaseBean();
      // sysdatabases gives dbid as smallint, hence GetInt16; null columns stay unset in the bean.
      if (!dataReader.IsDBNull(dataReader.GetOrdinal("dbid")))
        dataBean.ID = dataReader.GetInt16(dataReader.GetOrdinal("dbid"));
      if (!dataReader.IsDBNull(dataReader.GetOrdinal("name")))
        dataBean.DatabaseName = dataReader.GetString(dataReader.GetOrdinal("name"));
		  return dataBean;
	  }

    /// <summary>
    /// Writes null for any unset bean column so the row mirrors the bean.
    /// </summary>
    private DataRow fillRow(DataRow row, DatabaseBean dataBean) 
		{
      if (dataBean.isNull(DatabaseColumns.ID))
        row["dbid"] = DBNull.Value;
      else
        row["dbid"] = dataBean.ID;

      if (dataBean.isNull(DatabaseColumns.DatabaseName))
        row["name"] = DBNull.Value;
      else
        row["name"] = dataBean.DatabaseName;
      
      return row;
		}
		#endregion


		#region - overrides
		public override BasicBean getUniqueByID(Guid id)
		{
			return null;
		}


		#endregion overrides

    public DataSet GetDatabaseConnectionInfos(int idDB)
    {
      SqlDataAdapter dataAdapter = null;
      string sql = String.Empty;
      try
      {
        // make SQL statement
        sql += "select";
        sql += "    master.dbo.sysprocesses.spid";
        sql += "  , master.dbo.sysprocesses.dbid";
        sql += "  , db_name(master.dbo.sysprocesses.dbid) as dbname";
        sql += "  , master.dbo.sysprocesses.program_name";
        sql += "  , rtrim(master.dbo.sysprocesses.loginame) as loginame";
        sql += "  , master.dbo.sysprocesses.login_time";
        sql += "  , master.dbo.sysprocesses.hostname";
        sql += "  , master.dbo.sysprocesses.status";
        sql += " from  master.dbo.sysprocesses ";
        // A negative idDB lists sessions on all databases; zero or more filters on that dbid.
        if (idDB >= 0)
        {
          sql += " where ";
          // The dbid goes in as a parameter, not as text in the statement.
          sql += "    master.dbo.sysprocesses.dbid = @dbid";
        }

        // create data adapter
        dataAdapter = new SqlDataAdapter(sql, this._sqlCon);
        dataAdapter.SelectCommand.Transaction = _sqlTrans;
        if (idDB >= 0)
          dataAdapter.SelectCommand.Parameters.AddWithValue("@dbid", idDB);
        // create data container
        if (_ds == null)
          _ds = new DataSet();
        // Clear drops earlier rows but leaves the tables, so Fill adds into the existing table.
        _ds.Clear();
        // fill container with data
        dataAdapter.Fill(_ds);
      }
      catch(Exception exc)
      {
        // The statement text goes into the message to help trace failures.
        throw new DataException("DatabaseManager: getDatabaseConnectionInfos('" + sql + "') failed", exc);
      }
      finally
      {
        if (dataAdapter != null)
          dataAdapter.Dispose();
      }
      return _ds;
    }


    /// <summary>
    /// the sql statement returns the complete database table
    /// </summary>
    public DatabaseBean[] GetBeanArray()
    {
      // create sql statement
      StringBuilder sql = new StringBuilder();
      sql.Append("select dbid,name");
      sql.Append(" from master.dbo.sysdatabases  ");
      // Sorting by name keeps the start/count paging in the same order on each call.
      sql.Append(" order by name ");

      return this.GetBeanArray(sql.ToString());
    }


    public DatabaseBean[] GetBeanArray(string sql)
    {
      // Zero skipped and UInt32.MaxValue as count in effect means every row.
      return this.GetBeanArray(sql, 0, UInt32.MaxValue);
    }


    /// <summary>
    /// returns a flexible amount of records, starting at position "start", not exceeding "count"
    /// </summary>
    public DatabaseBean[] GetBeanArray(string sql, uint start, uint count)
    {
      DatabaseBean[] beanArray = null;
      SqlDataReader  dataReader = null;
      SqlCommand  dataCommand   = null;
      try
      {
        // create command
        dataCommand = new SqlCommand(sql, _sqlCon);
        // Needed when the connection has an open transaction; the command must join it or it
        // fails.
        dataCommand.Transaction = _sqlTrans;

        // create DataReader
        dataReader = dataCommand.ExecuteReader();

        // create some helper container
        ArrayList beanList = new ArrayList();
        // cur is 1-based, so rows 1..start are skipped; e.g. start 2, count 3 gives rows 3, 4 and
        // 5.
        int cur = 0;

        // loop through each row of the data reader
        while ((dataReader.Read()) && (count > 0))
        {
          // count current record number
          cur++;

          // read only records which are above or equal to start
          if (cur > start)
          {
            // fillup the DataBean and insert it to helper container
            beanList.Add(fillBean(dataReader));
            // Reading stops when count hits zero, so later rows are never read.
            count--;
          }
        }

        //if there are records, make an array
        if (beanList.Count > 0) 
        {
          // convert the container collection into an array
          beanArray = new DatabaseBean[beanList.Count];
          // When no row matches, the result stays null and not an empty array; callers must check.
          beanList.CopyTo(beanArray, 0);
        }
      }
      catch(Exception exc)
      {
        throw new DataException("DatabaseFactory: getBeanArray('" + sql + "') failed", exc);
      }
      finally
      {
        // release any data retrieval
        if (dataReader != null)
        {
          // The reader is closed before the command is disposed.
          if ((!dataReader.IsClosed))
            dataReader.Close();
        }
        if (dataCommand != null)
          dataCommand.Dispose();
      }
      return beanArray;
    }
  }
}
