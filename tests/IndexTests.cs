/*
 * Checks the CSPA index strategy of an active VDAdapterNotesPriv. AddPrincipal scans the Notes
 * data for a user's contacts and counts finished or aborted scans on the returned
 * VDIndexUserInfoCSPA. Reconfiguring and reactivating the adapter rescans users already added, and
 * no scan worker is running at the checked points.
 */
using System.Linq;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Security;
using Xunit;

namespace VDirAdapterNotesPriv.Tests
{
    public class IndexTests
    {
        private static string[] FirstNames(VDIndexUserInfoCSPA a_user)
        {
            // Gives each contact's FirstName in order, or null for a contact without that
            // attribute, so a whole list can be compared at once.
            return a_user.Contacts.Select(a_contact => a_contact.Attributes.ContainsKey("FirstName") ? a_contact.Attributes["FirstName"] : null).ToArray();
        }

        [Fact]
        public void AUserBroughtToTheIndexHoldsTheContactsOfTheData()
        {
            VDAdapterNotesPriv adapter = TestHost.ActiveAdapter(TestHost.NewConfiguration());
            VDIndexStrategyCSPA strategy = (VDIndexStrategyCSPA)adapter.IndexStrategy;

            VDIndexUserInfoCSPA anna = strategy.AddPrincipal(TestHost.PrincipalOf(TestHost.NewUser("anna.berg@acme.example")));
            VDIndexUserInfoCSPA carl = strategy.AddPrincipal(TestHost.PrincipalOf(TestHost.NewUser("carl.dahl@acme.example")));

            // The fourth contact has no FirstName; one finished scan is counted.
            Assert.Equal(new[] { "Ida", "Karl", "Mia", null }, FirstNames(anna));
            Assert.Equal(1, anna.FinishedScans);
            Assert.Equal(new[] { "Gustav" }, FirstNames(carl));
            Assert.Empty(adapter.GetRunningIndexScanSearchWorkers());

            adapter.DeactivateAdapter();
            NotesPrivConfiguration withView = TestHost.NewConfiguration();
            withView.NotesConfig.UserDBFileUseView = true;
            withView.NotesConfig.UserDBFileViewname = "Contacts";
            // The new configuration goes in while the adapter is deactivated. ActivateAdapter then
            // rescans both users, raising each FinishedScans from 1 to 2, and with the view the
            // contact without a first name is no longer returned.
            adapter.SetConfiguration(withView.Serialize());
            adapter.ActivateAdapter();

            Assert.Equal(new[] { "Ida", "Karl", "Mia" }, FirstNames(anna));
            Assert.Equal(2, anna.FinishedScans);
            Assert.Equal(2, carl.FinishedScans);
        }

        [Fact]
        public void ScansThatCannotRunAreRecordedAborted()
        {
            VDAdapterNotesPriv adapter = TestHost.ActiveAdapter(TestHost.NewConfiguration());
            VDIndexStrategyCSPA strategy = (VDIndexStrategyCSPA)adapter.IndexStrategy;

            VDIndexUserInfoCSPA eva = strategy.AddPrincipal(TestHost.PrincipalOf(TestHost.NewUser("eva.frank@acme.example")));

            // This user's scan is counted as aborted and leaves no contacts.
            Assert.Equal(1, eva.AbortedScans);
            Assert.Empty(eva.Contacts);

            adapter.DeactivateAdapter();
            VDPrincipal principal = new VDPrincipal();
            principal.AddIdentity(new NotesPrivateIdentity("anna.berg@acme.example"));
            // A principal added to a deactivated adapter, even one already holding a Notes
            // identity, gets an aborted scan and no finished one.
            VDIndexUserInfoCSPA anna = strategy.AddPrincipal(principal);

            Assert.Equal(1, anna.AbortedScans);
            Assert.Equal(0, anna.FinishedScans);
            Assert.Empty(adapter.GetRunningIndexScanSearchWorkers());
        }
    }
}
