/*
 * Holds a sysdatabases row's ID and name in the inherited hashtable, keyed by DatabaseColumns. A
 * column counts as null when its key is absent, which setNull causes and isNull checks.
 */
using System;
using System.Text;


namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// Summary description for DatabaseBean.
	/// </summary>
	public class DatabaseBean : BasicBean
	{
		#region constructor
		public DatabaseBean()
		{
		}
		#endregion
		//---------------------------------------------------------------
		#region methods
		public void setNull(DatabaseColumns column)
		{
			hashColumns.Remove(column);
		}


		public bool isNull(DatabaseColumns column)
		{
			return (!hashColumns.ContainsKey(column));
		}
		#endregion
		//---------------------------------------------------------------
		#region properties
		public int ID
		{
			// Reading ID while it is null throws, because the missing key gives null and the
			// unboxing cast to int fails.
			get {return (int)hashColumns[DatabaseColumns.ID];}
			set {hashColumns[DatabaseColumns.ID] = value;}
		}
		
		
		public string DatabaseName
		{
			get {return hashColumns[DatabaseColumns.DatabaseName] as string;}
			set {hashColumns[DatabaseColumns.DatabaseName] = value;}
		}
		#endregion
		//---------------------------------------------------------------
		#region system methods
		public override String ToString()
		{
			StringBuilder str = new StringBuilder();
			// Shows <n.a.> when the name is unset.
			str.Append((!isNull(DatabaseColumns.DatabaseName) ? DatabaseName: "<n.a.>"));
			return str.ToString();
		}
		#endregion
	}
}
