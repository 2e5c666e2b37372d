using System;

using Microsoft.Win32;


using Torretia.DB_ActivityMonitor.Data;


namespace Torretia.DB_ActivityMonitor.Business
{
	/// <summary>
	/// RegistryManager for database settings and application settings	
	/// </summary>
	public class RegistryManager : IDisposable
	{
		// Define the keys in the registry, where all data for use local runtime settings are stored
		const string HKCUKey_Level01 = @"Software";
		const string HKCUKey_Level02 = @"Sample Labs";
		const string HKCUKey_Level03 = @"DB-ActivityMonitor";
		/// <summary>
		/// An empty level is skipped when the key path is opened, so the path ends at the level
		/// above it.
		/// </summary>
		const string HKCUKey_Level04 = @"";

		private static RegistryManager _self = null;
		/// <summary>
		/// Static, so every instance reads and writes the same key, the last one opened.
		/// </summary>
		private static RegistryKey _regkey = null;

		#region Constructor

		public RegistryManager()
		{
			RegistryManager_onChange(null);
		}
		/// <summary>
		/// Disposes the Registrymanager
		/// </summary>
		public void Dispose()
		{
			_regkey.Close();
			_self = null;
		}		
		/// <summary>
		/// The public GetInstance
		/// </summary>
		public static RegistryManager Current
		{
			get
			{
				if ( _self == null )
				{
					_self = new RegistryManager();
				}
				return _self;
			}
		}

		#endregion


		#region Private Methods

		
		private void RegistryManager_onChange(Object sender)
		{
			try
			{
				// http://msdn.microsoft.com/library/en-us/cpref/html/frlrfMicrosoftWin32Registry.asp 
				// http://support.microsoft.com/default.aspx?scid=kb;en-us;322756&Product=rdo
				// http://support.microsoft.com/default.aspx?scid=kb;en-us;256986 3.2.4.2	Use HKCU Instead of HKEY_LOCAL_MACHINE 
				// if the application runs in a test mode and not really to be installed! 
				_regkey = Registry.CurrentUser.OpenSubKey(HKCUKey_Level01, true);
				// Note, if your Application is already installed in local mashine,that may be the reason
				// if your not get the right (actual) data from your registry-database. 
				// Look always into the right place to find the designated RegistryKey .

				if (HKCUKey_Level02.Trim().Length > 0) 
				{
					_regkey = GetOrCreateKey(_regkey, HKCUKey_Level02);
				}

				if ( HKCUKey_Level03.Trim().Length > 0 ) 
				{
					_regkey = GetOrCreateKey(_regkey, HKCUKey_Level03);
				}
				if ( HKCUKey_Level04.Trim().Length > 0 ) 
				{
					_regkey = GetOrCreateKey(_regkey, HKCUKey_Level04);
				}
				
			}
			catch ( Exception e )
			{
				throw new Exception("Error opening Registry",e);
			}
		}

		private RegistryKey GetOrCreateKey(RegistryKey baseKey, String subkey)
		{
			RegistryKey regkey = null;
			try
			{	
				// Opened writable so the Set methods can store values; a subkey that does not
				// exist yet is created.
				regkey = baseKey.OpenSubKey(subkey, true);
				if (regkey == null) 
				{
					regkey = baseKey.CreateSubKey(subkey);
				}
				// The caller goes on with the subkey alone, so the parent key is closed.
				baseKey.Close();
			}
			catch ( Exception e )
			{
				throw new Exception("RegistryManager: getOrCreateKey",e);
			}
			return regkey;
		}

		private String GetRegistryValue(RegistryKey regKey, String keyForValue, String defaultValue)
		{
			String regvalue = GetRegistryValue(regKey, keyForValue);
			// A value that is missing is written with the default on the first read, so later
			// reads find it stored.
			if (regvalue == null) 
			{
				// if there is not, than the registry is empty, we must fill it with the default values
				SetRegistryValue(regKey, keyForValue, defaultValue);
				regvalue = GetRegistryValue(regKey, keyForValue);
				if (regvalue == null) 
				{
					regvalue = defaultValue;
				}
            }
			return regvalue;        
		}

		private String GetRegistryValue(RegistryKey regKey, String keyForValue)
		{
			// Reads through the shared static key, not through the regKey argument. A value that
			// is not a string comes back as null.
			return _regkey.GetValue(keyForValue) as string;
		}

		private void SetRegistryValue(RegistryKey regKey, String keyForValue, String strValue)
		{
			regKey.SetValue(keyForValue, strValue);
		} 

		#endregion 

		#region Public Methods

		#region DatabaseServerName

		public String GetDatabaseServerName()
		{
			return GetRegistryValue(_regkey, 
						                     "DatabaseServerName", 
							                 "localhost");			
		}
		public void SetDatabaseServerName(String databaseServerName)
		{
			try
			{				
				SetRegistryValue(_regkey, 
							    "DatabaseServerName", 
								 databaseServerName); 
			}
			catch ( Exception e)
			{
				throw new Exception("RegistryManager: SetDatabaseServerName",e);
			}
		}

		#endregion

		#region DatabaseTrustedConnection

		public Boolean GetDatabaseTrustedConnection()
		{
			Boolean databaseTrustedConnection = true;
			// Stored as "TRUE" or "FALSE"; Convert.ToBoolean ignores case, and any other text
			// throws a FormatException.
			databaseTrustedConnection = Convert.ToBoolean(GetRegistryValue(_regkey, 
				                                                           "DatabaseTrustedConnection", 
				                                                           databaseTrustedConnection.ToString().ToUpper()));			
			return databaseTrustedConnection;
		}
		public void SetDatabaseTrustedConnection(Boolean trustedConnection)
		{
			try
			{				
				SetRegistryValue(_regkey,
								"DatabaseTrustedConnection",
								trustedConnection.ToString().ToUpper());
			}
			catch( Exception e)
			{
				throw new Exception("RegistryManager: setDatabaseTrustedConnection",e);
			}
		}

		#endregion

		#region DatabaseLoginName

		public String GetDatabaseLoginName()
		{
			// No default is given, so a missing login name comes back as null and is not written.
			return GetRegistryValue(_regkey, 
											     "DatabaseLoginName");			
		}
		public void SetDatabaseLoginName(String databaseLoginName)
		{
			try 
			{				
				SetRegistryValue(_regkey,
								 "DatabaseLoginName",
								 databaseLoginName);
			}
			catch( Exception e)
			{
				throw new Exception("RegistryManager: setDatabaseLoginName",e);
			}
		}

		#endregion

		#region DatabaseLoginPassword

		public String GetDatabaseLoginPassword()
		{
			return GetRegistryValue(_regkey, 
													 "DatabaseLoginPassword");			
		}
		public void SetDatabaseLoginPassword(String databaseLoginPassword)
		{
			try
			{				
				SetRegistryValue(_regkey, 
								 "DatabaseLoginPassword",
								 databaseLoginPassword);
			}
			catch( Exception e)
			{
				throw new Exception("RegistryManager: setDatabaseLoginPassword",e);
			}
		}

		#endregion
		
		#region RefreshTime
	
		public int GetRefreshTime()
		{
			int refreshTime = 1;
			// Milliseconds. A missing value is stored as "1", and text that is not a number throws
			// here.
			refreshTime = Convert.ToInt32(GetRegistryValue(_regkey, 
													       "RefreshTime", 
				                                           refreshTime.ToString()));
			// 1 means that no interval has been chosen, and 5000 ms is used.
			if ( refreshTime == 1)
			{
				refreshTime = 5000;
			}
			// Anything under one second, including zero and negative values, is raised to 1000 ms;
			// for example 250 becomes 1000.
			if ( refreshTime < 1000 )
			{
				refreshTime = 1000;
			}
			return refreshTime;
		}
		public void SetRefreshTime(int refreshTime)
		{
			try
			{
				SetRegistryValue(_regkey,
							     "RefreshTime",
							     refreshTime.ToString());
			}
			catch( Exception e)
			{
				throw new Exception("RegistryManager: setRefreshTime",e);
			}
		}
		
		#endregion

		#endregion
	}
}
