/*
 * Abstract base for data beans: column values live in a shared hashtable, and equality and hashing
 * both follow GetUniqueID.
 */
using System;
using System.Collections;

namespace Torretia.DB_ActivityMonitor.Data
{
	/// <summary>
	/// Beschreibung für BasicBean.
	/// </summary>
	public abstract class BasicBean
	{
		protected Hashtable	hashColumns	= new Hashtable();


		/// <summary>
		/// Without an override this returns Guid.Empty, so such beans all compare equal.
		/// </summary>
		public virtual Guid GetUniqueID()
		{
		  return Guid.Empty;
		}

		public override bool Equals(System.Object obj)
		{
			if (obj is BasicBean)
			{
				return GetUniqueID().Equals(((BasicBean)obj).GetUniqueID());
			}

			return false;
		}


		public override int GetHashCode()
		{
			return GetUniqueID().GetHashCode();
		}


		public override String ToString()
		{
			return "<Unknown DataBean>";
		}
	}
}
