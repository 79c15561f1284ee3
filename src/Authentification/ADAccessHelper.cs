/*
 * Reads the mail attribute of a directory object found over LDAP by its security identifier and
 * returns it as a string, or an empty string when nothing is found or the lookup fails.
 */
using System;
using System.DirectoryServices;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	static class ADAccessHelper
	{
		private const string Ldap_Connect = "LDAP://<SID={0}>";
		private const string Attribute_Mail = "mail";

		public static string GetMailFromSid(string a_sid)
		{
			string ret = string.Empty;
			try
			{
				// Bind or read errors are caught below and logged as warnings, so callers get an
				// empty string instead of an exception.
				using (DirectoryEntry de = new DirectoryEntry(string.Format(Ldap_Connect, a_sid)))
				{
					PropertyValueCollection prop = de.Properties[Attribute_Mail];
					if (prop != null)
					{
						if (prop.Value != null)
						{
							if (prop.Value is string)
							{
								ret = prop.Value.ToString();
							}
							else if (prop.Value is object[])
							{
								object[] oVal = (object[])prop.Value;
								if (oVal.Length > 0)
								{
									ret = oVal[0].ToString();
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.NotesPriv.LOG_WARNING("ADAccessHelper.GetMailFromSid", ex);
			}

			return ret;
		}
	}
}
