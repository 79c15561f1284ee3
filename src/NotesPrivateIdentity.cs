/*
 * Identifies a user of the private Notes adapter by mail address, with a flag for index searches;
 * its ACL checks answer false for every entry and right.
 */
using System;
using System.Runtime.Serialization;

using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	[Serializable()]
	[DataContract()]
	public class NotesPrivateIdentity : IVDIdentity
	{
		public const string IdentityType = "NotesPrivateIdentity";
		public const string Name = "NotesPrivate";

		/// <summary>
		/// Mail address and flag are the only values carried through data-contract serialization.
		/// </summary>
		[DataMember()]
		private string m_mailaddress;
		[DataMember()]
		private bool m_isIndexSearch;

		public NotesPrivateIdentity(string a_mailaddress, bool isIndexSearch)
		{
			m_isIndexSearch = isIndexSearch;
			m_mailaddress = a_mailaddress.Trim().ToLower();
		}

		public NotesPrivateIdentity(string a_mailaddress)
			: this(a_mailaddress, false)
		{
		}

		string IVDIdentity.IdentityType
		{
			get
			{
				return IdentityType;
			}
		}

		string IVDIdentity.Name
		{
			get
			{
				return Name;
			}
		}

		string IVDIdentity.Id
		{
			get
			{
				return m_mailaddress;
			}
		}

		public bool CheckAcl(VDAccessControlList a_acl, VDAccessRight a_right)
		{
			return false;
		}

		bool IVDIdentity.MatchAce(VDAccessControlEntry a_ace)
		{
			return false;
		}

		public bool IsIndexSearch
		{
			get
			{
				return m_isIndexSearch;
			}
		}
	}
}
