/*
 * Carries summary figures about a database file as public mutable fields, with no behavior.
 */
using VELBELIO.Data.DF.Utils;
using System;
using System.Transactions;

namespace VELBELIO.Data.NextDB
{
	public class VelbelioFileInfo
	{
		#region Fields

		public int Version;

		public int Revision;
		public long PeopleCount;
		public long MediaCount;
		public string HomePersonName;

		#endregion
	}
}
