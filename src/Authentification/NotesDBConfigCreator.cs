/*
 * Builds the database settings for one user's database from the shared private configuration plus
 * that user's server and file name.
 */
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	public static class NotesDBConfigCreator
	{
		public static NotesDBConfig Create(NotesPrivConfig a_privConfig, UserDBData a_userDbData)
		{
			var res = new NotesDBConfig
			{
				Password = a_privConfig.Password,
				Servername = (!String.IsNullOrEmpty(a_userDbData.Servername) ? a_userDbData.Servername : a_privConfig.Servername),
				DatabaseFilename = a_userDbData.DbFilename,
				UseFilter = a_privConfig.UserDBFileUseFilter,
				Filter = a_privConfig.UserDBFileFilter,
				UseView = a_privConfig.UserDBFileUseView,
				Viewname = a_privConfig.UserDBFileViewname
			};

			return res;
		}
	}
}
