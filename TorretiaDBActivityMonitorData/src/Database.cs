using System;

namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// relations between columns of the sysdatabases table & DatabaseBean
	/// </summary>
	public struct Database
	{
		/// <summary>
		/// Column names as in sysdatabases; only dbid and name are read by the factory.
		/// </summary>
		public const string ID         = "dbid";
		public const string DatabaseName = "name";
		public const string SID        = "SID";
		public const string Mode       = "Mode";
		public const string Status     = "Status";
		public const string Status2    = "Status2";
		public const string CreationDate  = "CreationDate";
		public const string Reserved   = "Reserved";
		public const string Category   = "Category";
		public const string CmptLevel  = "CmptLevel";
		public const string Filename   = "Filename";
		public const string Version    = "Version";
	}


	/// <summary>
	/// all columns of the sysdatabases table, for the bean hashtable
	/// </summary>
	public enum DatabaseColumns
	{ID
	, DatabaseName
	, SID
	, Mode
	, Status
	, Status2
	, CreationDate
	, Reserved
	, Category
	, CmptLevel
	, Filename
	, Version
	}
}
