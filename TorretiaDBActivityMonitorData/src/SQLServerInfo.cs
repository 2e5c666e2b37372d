namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// Holds no data at present.
	/// </summary>
	public class SQLServerInfo
	{
		#region Constructors

		/// <summary>
		/// Constructs a new <see cref="SQLServerInfo"/> instance.
		/// </summary>
		public SQLServerInfo()
		{
		}

		#endregion
	}
}
