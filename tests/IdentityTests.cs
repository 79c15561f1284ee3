/*
 * Checks how VDAdapterNotesPriv.CreateNewPrincipalForSearch gives a principal a
 * NotesPrivateIdentity. The identity's Id is the user's mail from ATUserManager, trimmed and
 * lower-cased. An active adapter keeps a looked-up mail until it is deactivated and reactivated,
 * unless LookupCacheEnabled is off. NotesMailOf reduces each result to that mail or null.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace VDirAdapterNotesPriv.Tests
{
    public class IdentityTests
    {
        private static string NotesMailOf(VDAdapterNotesPriv a_adapter, VDPrincipal a_principal)
        {
            // Returns null when the new principal holds no identity of the Notes type, so tests
            // can assert Null for every way the lookup finds nothing.
            IVDIdentity identity = a_adapter.CreateNewPrincipalForSearch(a_principal).GetIdentity(NotesPrivateIdentity.IdentityType);
            return identity == null ? null : identity.Id;
        }

        [Fact]
        public void CreateNewPrincipalForSearchGivesTheUsersNotesIdentity()
        {
            VDAdapterNotesPriv adapter = TestHost.ActiveAdapter(TestHost.NewConfiguration());
            VDPrincipal holder = new VDPrincipal();
            IVDIdentity held = new NotesPrivateIdentity("held@acme.example");
            holder.AddIdentity(held);

            // The registered mail has surrounding spaces and capitals; the identity's Id comes
            // back trimmed and lower-case.
            Assert.Equal("anna.berg@acme.example", NotesMailOf(adapter, TestHost.PrincipalOf(TestHost.NewUser(" Anna.Berg@Acme.example "))));
            // A principal that already holds a Notes identity gets that same instance back rather
            // than a new one.
            Assert.Same(held, adapter.CreateNewPrincipalForSearch(holder).GetIdentity(NotesPrivateIdentity.IdentityType));
            // An empty mail gives no identity, and neither does an adapter that was only
            // configured, never initialized and activated.
            Assert.Null(NotesMailOf(adapter, TestHost.PrincipalOf(TestHost.NewUser(string.Empty))));
            Assert.Null(NotesMailOf(TestHost.NewAdapter(TestHost.NewConfiguration()), TestHost.PrincipalOf(TestHost.NewUser("anna.berg@acme.example"))));
        }

        [Fact]
        public void TheDirectoryLookupWithoutADirectoryServerFindsNoMail()
        {
            NotesPrivConfiguration configuration = TestHost.NewConfiguration();
            // With IdentifyByAD on, the user's mail is empty and only a Windows SID is added, so
            // only a directory lookup could supply a mail; none is found.
            configuration.NotesConfig.IdentifyByAD = true;
            VDPrincipal principal = TestHost.PrincipalOf(TestHost.NewUser(string.Empty));
            principal.AddIdentity(new VDHostIdentity(VDHostIdentity.TypeWindowsSid, "S-1-5-21-1-2-3-1001"));

            Assert.Null(NotesMailOf(TestHost.ActiveAdapter(configuration), principal));
        }

        [Fact]
        public void TheLookupCacheKeepsAFreshMailUntilTheAdapterRestarts()
        {
            VDAdapterNotesPriv adapter = TestHost.ActiveAdapter(TestHost.NewConfiguration());
            ATGuid user = TestHost.NewUser("old@acme.example");
            VDPrincipal principal = TestHost.PrincipalOf(user);

            Assert.Equal("old@acme.example", NotesMailOf(adapter, principal));
            ATUserManager.Instance.SetUser(user, "new@acme.example");
            // The changed mail is not seen while the adapter stays active, because the first
            // result is kept.
            Assert.Equal("old@acme.example", NotesMailOf(adapter, principal));
            adapter.DeactivateAdapter();
            // Deactivating and reactivating drops the kept result, so the new mail appears.
            adapter.ActivateAdapter();
            Assert.Equal("new@acme.example", NotesMailOf(adapter, principal));

            NotesPrivConfiguration uncached = TestHost.NewConfiguration();
            // With the cache off, each call reads the current mail, so the next change shows at
            // once.
            uncached.NotesConfig.LookupCacheEnabled = false;
            adapter = TestHost.ActiveAdapter(uncached);
            Assert.Equal("new@acme.example", NotesMailOf(adapter, principal));
            ATUserManager.Instance.SetUser(user, "newer@acme.example");
            Assert.Equal("newer@acme.example", NotesMailOf(adapter, principal));
        }
    }
}
