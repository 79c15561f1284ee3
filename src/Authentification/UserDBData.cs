/*
 * Serializable pair of server name and database file name for one user's database, set only by the
 * constructor; ToString appends both to the base type name.
 */
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	[Serializable]
	public class UserDBData
	{
		public string DbFilename { get; private set; }
		public string Servername { get; private set; }

		public UserDBData(string a_servername, string a_dbFilename)
		{
			Servername = a_servername;
			DbFilename = a_dbFilename;
		}

		public override string ToString()
		{
			return String.Format("{0} Servername: {1} DBFilename: {2} ", base.ToString(), Servername, DbFilename);
		}
	}
}
