/*
 * Drives the admin-side VDAdapterConfigNotesPriv object that TestHost builds on a new
 * configuration: its own settings and proxy state, the mapping it sends to the worker behind
 * Connection(), and the Notes browsing, preview and source-data calls that the worker answers from
 * its loaded data file. Each test starts with AdminFor, which changes the static
 * ATAuthenticationServices.ClientIdentity, so a test's results depend on the mail passed there.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Process;
using CALBEREL.Atlas.VDir.ExternalProcess.Server;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace VDirAdapterNotesPriv.Tests
{
    /// <summary>
    /// One class, so that its tests, which set the admin side's current user, run one after the other.
    /// </summary>
    public class AdminConfigTests
    {
        /// <summary>
        /// The same SID is passed for every user, yet anna.berg and carl.dahl get different rows,
        /// so these tests check the data chosen by the current user's mail, not by this value.
        /// </summary>
        private const string Sid = "S-1-5-21-1-2-3-1001";

        /// <summary>
        /// Registers a new TestHost user under the mail, makes it the client identity, and returns
        /// the admin config of a new adapter; an empty mail gives a user with no directory entry.
        /// </summary>
        private static VDAdapterConfigNotesPriv AdminFor(string a_currentUsersMail)
        {
            ATAuthenticationServices.ClientIdentity = new ATClientIdentity { UserGuid = TestHost.NewUser(a_currentUsersMail) };
            return (VDAdapterConfigNotesPriv)TestHost.NewAdapter(TestHost.NewConfiguration()).GetAdapterConfig();
        }

        [Fact]
        public void SettingsAndProxyManagement()
        {
            VDAdapterConfigNotesPriv admin = AdminFor("anna.berg@acme.example");

            admin.Name = "Renamed";
            // The snapshot is taken after the rename but before the priority change, so
            // Deserialize at 754 still yields the priority the new configuration was created with,
            // 400, not 7.
            VDAdapterSerial snapshot = admin.GetConfiguration();
            admin.SetConfigValue("Priority", "7");
            admin.DbApplicaton = "Contacts app";

            Assert.Equal("Renamed", admin.Name);
            Assert.Equal(7, admin.Priority);
            Assert.Equal(400, VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(snapshot).Priority);
            Assert.Equal("Contacts app", admin.DbApplicaton);

            // The flag picks what is switched: true acts on proxy monitoring, false on the
            // connection. So Initialize(true) at 762 leaves Connection() throwing, and only
            // Initialize(false) at 765 restores it.
            admin.Deinitialize(true);
            Assert.False(admin.IsProxyMonitoringActive);
            Assert.NotNull(admin.Connection());
            admin.Deinitialize(false);
            Assert.Throws<InvalidOperationException>(() => admin.Connection());
            admin.Initialize(true);
            Assert.True(admin.IsProxyMonitoringActive);
            Assert.Throws<InvalidOperationException>(() => admin.Connection());
            admin.Initialize(false);
            Assert.NotNull(admin.Connection());
        }

        [Fact]
        public void TheChangedMappingIsSentToTheProcess()
        {
            VDAdapterConfigNotesPriv admin = AdminFor("anna.berg@acme.example");
            VDMapping mapping = new VDMapping();
            mapping.Add("cn", "FullName");

            Assert.Equal(new[] { "NotesMapping" }, admin.GetMappingKeys());
            Assert.Equal("LastName", admin.GetDefaultMapping("NotesMapping").Attributes["sn"]);
            admin.SetCurrentMapping("NotesMapping", mapping);
            Assert.Same(mapping, admin.GetCurrentMapping("NotesMapping"));
            // The worker rebuilds its Configuration from the sent serial through SetConfiguration,
            // which is why the new cn entry can be read back from Connection().
            Assert.True(admin.SendActualConfigurationIfNeeded());
            Assert.Equal("FullName", ((NotesProcessStandIn)admin.Connection()).Configuration.Mapping.Attributes["cn"]);
        }

        [Fact]
        public void NotesBrowsingAsTheDataHasIt()
        {
            VDAdapterConfigNotesPriv admin = AdminFor("anna.berg@acme.example");

            // Assert.Throws requires exactly Exception, so these pass only if the worker's fault
            // reaches the caller as a plain Exception, not as a FaultException.
            Assert.Throws<Exception>(() => admin.CheckPassword("wrong"));
            admin.CheckPassword(TestHost.Password);
            Assert.Equal("CN=Mail01/O=Acme", admin.GetDefaultServername(TestHost.Password));
            Assert.Equal(new[] { "names.nsf", "mail\\cdahl.nsf" }, admin.GetDatabaseNames(TestHost.Password, "CN=Mail01/O=Acme"));
            Assert.Equal(new[] { "Contacts", "Groups" }, admin.GetViewNames(TestHost.Password, "CN=Mail02/O=Acme", "mail\\aberg.nsf"));
            Assert.Equal(new[] { "FirstName", "LastName", "MailAddress" }, admin.GetColumnNames(TestHost.Password, "CN=Mail01/O=Acme", "mail\\cdahl.nsf", "Contacts"));
            Assert.Throws<Exception>(() => admin.GetViewNames(TestHost.Password, "CN=Nowhere/O=Acme", "names.nsf"));
            // names.nsf is listed on Mail01 (see 792), so the failure here comes from looking up a
            // view named Contacts in that database.
            Assert.Throws<Exception>(() => admin.GetColumnNames(TestHost.Password, "CN=Mail01/O=Acme", "names.nsf", "Contacts"));
        }

        [Fact]
        public void PreviewsArePagedFromTheUsersDatabase()
        {
            VDAdapterConfigNotesPriv admin = AdminFor("anna.berg@acme.example");
            bool moreAvailable;

            admin.InitPreview(admin.Config, Sid);
            // Pages hold two documents. Page 0 reports more because the user's database has over
            // two; page 2 reports none, so it has at most four.
            DataTable first = admin.GetPreview(admin.Config, 0, out moreAvailable);
            Assert.True(moreAvailable);
            DataTable second = admin.GetPreview(admin.Config, 2, out moreAvailable);
            Assert.False(moreAvailable);
            DataTable lookup = admin.GetLookupPreview(admin.Config, 0, out moreAvailable);

            Assert.Equal("Contacts", first.TableName);
            // The fourth document has no FirstName item. Columns are built from the items of every
            // document, so its row keeps DBNull in that column.
            Assert.Equal(new object[] { "Ida", "Karl", "Mia", DBNull.Value }, first.Rows.Cast<DataRow>().Concat(second.Rows.Cast<DataRow>()).Select(a_row => a_row["FirstName"]));
            Assert.Equal(new[] { "Contacts", "Groups" }, admin.GetUserViewNames(admin.Config));
            // This moreAvailable comes from the lookup call at 810, meaning the directory holds
            // more than two matching entries.
            Assert.True(moreAvailable);
            Assert.Equal(new object[] { "Anna Berg", "Carl Dahl" }, lookup.Rows.Cast<DataRow>().Select(a_row => a_row["FullName"]));
        }

        [Fact]
        public void SourceDataOfTheCurrentUser()
        {
            VDAdapterConfigNotesPriv admin = AdminFor("carl.dahl@acme.example");

            // Columns are the distinct item names of the user's documents, in the order they are
            // first met.
            Assert.Equal(new[] { "Form", "FirstName", "LastName", "MailAddress", "OfficePhoneNumber" }, admin.GetSourceColumns("NotesMapping", Sid).Select(a_column => a_column.Name));
            Assert.True(admin.InitializeSourceDataConnection("NotesMapping"));
            Assert.Equal("Hahn", admin.GetNextSourceData("NotesMapping", Sid).Values["LastName"]);
            // Null on the second call means carl.dahl's database yields one document.
            // InitializeSourceDataConnection resets the record position, so 829 gets that document
            // again.
            Assert.Null(admin.GetNextSourceData("NotesMapping", Sid));
            Assert.True(admin.InitializeSourceDataConnection("NotesMapping"));
            Assert.NotNull(admin.GetNextSourceData("NotesMapping", Sid));

            // The empty mail matches no directory entry, so the user's database cannot be found
            // and the call faults.
            Assert.Throws<Exception>(() => AdminFor(string.Empty).GetNextSourceData("NotesMapping", Sid));
        }

        [Fact]
        public void UnknownStrategyTypesGoToTheBase()
        {
            XElement columns = new XElement("Columns");

            VDTransferStrategySettings settings = (VDTransferStrategySettings)AdminFor("anna.berg@acme.example").CreateTSSFromXml("Generic", columns);

            Assert.Equal("Generic", settings.StrategyType);
            // For a strategy type it does not know, the call returns settings that keep the same
            // XElement instance rather than a copy.
            Assert.Same(columns, settings.Config);
        }
    }
}
