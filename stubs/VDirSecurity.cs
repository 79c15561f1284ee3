// Stand-in for the host's VDir security types: principals carry the identities the host gives them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Security
{
    [Serializable]
    public class VDAccessControlList
    {
    }

    public class VDAccessControlEntry
    {
    }

    public enum VDAccessRight
    {
        Read
    }

    public interface IVDIdentity
    {
        string IdentityType { get; }
        string Name { get; }
        string Id { get; }
        bool MatchAce(VDAccessControlEntry a_ace);
    }

    /// <summary>
    /// The identities the host gives a user: its user id in the user manager, its Windows SID.
    /// </summary>
    public class VDHostIdentity : IVDIdentity
    {
        public const string TypeUser = "AtlasUser";
        public const string TypeWindowsSid = "WindowsSid";

        public VDHostIdentity(string a_identityType, string a_id)
        {
            IdentityType = a_identityType;
            Id = a_id;
        }

        public string IdentityType { get; private set; }
        public string Name { get { return IdentityType; } }
        public string Id { get; private set; }

        public bool MatchAce(VDAccessControlEntry a_ace)
        {
            return false;
        }
    }

    public class VDPrincipal
    {
        private readonly List<IVDIdentity> m_identities = new List<IVDIdentity>();

        public void AddIdentity(IVDIdentity a_identity)
        {
            m_identities.Add(a_identity);
        }

        public IVDIdentity GetIdentity(string a_identityType)
        {
            return m_identities.FirstOrDefault(a_identity => a_identity.IdentityType == a_identityType);
        }

        public bool ContainsIdentity(string a_identityType)
        {
            return GetIdentity(a_identityType) != null;
        }
    }
}
