// Stand-in for the host's index strategy of private address books: keeps each user's contacts and
// scan outcomes in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter
{
    [Serializable]
    public class VDPrivateAddressbookIndexConfig
    {
        public int ScanIntervalInMin { get; set; } = 60;

        public static VDPrivateAddressbookIndexConfig CreateFromXml(XElement a_element)
        {
            return new VDPrivateAddressbookIndexConfig { ScanIntervalInMin = (int?)a_element.Attribute("scanIntervalInMin") ?? 60 };
        }

        public override string ToString()
        {
            return ScanIntervalInMin.ToString();
        }
    }

    public class VDIndexUserInfoCSPA
    {
        public VDIndexUserInfoCSPA(string a_userId)
        {
            UserId = a_userId;
        }

        public string UserId { get; private set; }
        public List<RfcSearchResultEntry> Contacts { get; } = new List<RfcSearchResultEntry>();
        public int FinishedScans { get; set; }
        public int AbortedScans { get; set; }
    }

    public class VDIndexStrategyCSPA : IVDIndexStrategy
    {
        private readonly Dictionary<string, VDIndexUserInfoCSPA> m_users = new Dictionary<string, VDIndexUserInfoCSPA>();
        private string m_identityType;

        public event Action<VDIndexUserInfoCSPA> OnUserSchedule;
        public event Action<VDPrincipal> OnPopulatePrincipal;

        public void SetConfiguration(object a_adapter, VDPrivateAddressbookIndexConfig a_indexConfig, string a_identityType)
        {
            m_identityType = a_identityType;
        }

        public void Initialize()
        {
        }

        public void Deinitialize()
        {
        }

        /// <summary>
        /// The host brings a user's principal to the index: the user is known from then on and
        /// scheduled. Returns null when the principal has no identity of the index's type.
        /// </summary>
        public VDIndexUserInfoCSPA AddPrincipal(VDPrincipal a_principal)
        {
            OnPopulatePrincipal?.Invoke(a_principal);
            IVDIdentity identity = a_principal.GetIdentity(m_identityType);
            if (identity == null)
                return null;

            VDIndexUserInfoCSPA userInfo;
            if (!m_users.TryGetValue(identity.Id, out userInfo))
                m_users[identity.Id] = userInfo = new VDIndexUserInfoCSPA(identity.Id);
            Schedule(userInfo);
            return userInfo;
        }

        public void RescanIndex()
        {
            foreach (VDIndexUserInfoCSPA userInfo in m_users.Values.ToList())
                Schedule(userInfo);
        }

        private void Schedule(VDIndexUserInfoCSPA a_userInfo)
        {
            a_userInfo.Contacts.Clear();
            OnUserSchedule?.Invoke(a_userInfo);
        }

        public void AddContact(RfcSearchResultEntry a_entry, VDIndexUserInfoCSPA a_userInfo)
        {
            a_userInfo.Contacts.Add(a_entry);
        }

        public void ScanFinished(VDIndexUserInfoCSPA a_userInfo)
        {
            a_userInfo.FinishedScans++;
        }

        public void ScanAborted(VDIndexUserInfoCSPA a_userInfo)
        {
            a_userInfo.AbortedScans++;
        }
    }
}
