/*
 * Checks the private Notes adapter's configuration path. A NotesPrivConfiguration from TestHost is
 * serialized and passed to VDAdapterNotesPriv.SetConfiguration, after which the adapter exposes
 * its settings, or ends in ConfigurationError when NotesPrivConfig.CheckValidation rejects a
 * setting. Other tests walk the adapter through its state sequence and round-trip a configuration
 * through Serialize and Deserialize. They also feed the engine's config XML to the admin-side
 * VDAdapterConfigNotesPriv, check how NotesDBConfigCreator merges a user's database with the
 * shared settings, and read ResX messages by reflection.
 */
using System;
using System.Xml.Linq;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using Xunit;

namespace VDirAdapterNotesPriv.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SetConfigurationConfiguresTheEngine()
        {
            // TestHost sets only Name and the Notes password and server, so values like priority
            // 400 and fuzzy search come from the configuration's defaults; the Mail01 part of
            // CreateNewData matches the CN of that server.
            NotesPrivConfiguration configuration = TestHost.NewConfiguration();
            VDAdapterNotesPriv adapter = TestHost.NewAdapter(configuration);

            Assert.Equal("Private", adapter.Name);
            Assert.Equal(configuration.Guid, adapter.Guid);
            Assert.Equal("private", adapter.Classification);
            Assert.Equal(400, adapter.Priority);
            Assert.True(adapter.UseFuzzySearch);
            Assert.Equal("names.nsf|Mail01|NOTESPRIVATE|Person", adapter.CreateNewData);
            Assert.Equal("FirstName", adapter.Mapping["NotesMapping"].Attributes["givenName"]);
            // An empty LastError shows that SetConfiguration went through without recording an
            // error.
            Assert.Equal(string.Empty, adapter.LastError);
        }

        [Fact]
        public void AConfigurationThatFailsValidationLeavesConfigurationError()
        {
            NotesPrivConfiguration configuration = TestHost.NewConfiguration();
            // Disabling identification by xphone is one of the settings CheckValidation rejects,
            // so SetConfiguration records a deserializing error whose text mentions how to
            // identify users.
            configuration.NotesConfig.IdentifyByXphone = false;

            VDAdapterNotesPriv adapter = TestHost.NewAdapter(configuration);

            Assert.Equal(VDAdapterState.ConfigurationError, adapter.State);
            Assert.StartsWith("Error deserializing Configuration!", adapter.LastError);
            Assert.Contains("identify users", adapter.LastError);
        }

        /// <summary>
        /// Each row changes one property on an otherwise default NotesPrivConfig: a blank database
        /// file name, a filter or view switched on without its name, or a zero cache timeout.
        /// </summary>
        [Theory]
        [InlineData("IdentifyByXphone", false)]
        [InlineData("DatabaseFilename", " ")]
        [InlineData("UserDBFileUseFilter", true)]
        [InlineData("UserDBFileUseView", true)]
        [InlineData("LookupCacheTimeoutInMin", 0)]
        public void CheckValidationRejectsSettingsThatCannotWork(string a_setting, object a_value)
        {
            NotesPrivConfig config = new NotesPrivConfig();
            // Validating the untouched defaults first proves that each row's single change causes
            // the throw.
            config.CheckValidation();

            // The property is found by name through reflection, so a renamed property makes
            // GetProperty return null and the row fails with a NullReferenceException instead.
            typeof(NotesPrivConfig).GetProperty(a_setting).SetValue(config, a_value);

            Assert.Throws<InvalidOperationException>(() => config.CheckValidation());
        }

        [Fact]
        public void LifeCycle()
        {
            VDAdapterNotesPriv adapter = TestHost.NewAdapter(TestHost.NewConfiguration());

            // BeginInitialize, ActivateAdapter, DeactivateAdapter, CleanUp and BeginDeinitialize
            // give the states Idle, Activated, Inactivated and Deinitialized in that order; the
            // state after CleanUp is not checked.
            adapter.BeginInitialize();
            Assert.Equal(VDAdapterState.Idle, adapter.State);
            adapter.ActivateAdapter();
            Assert.Equal(VDAdapterState.Activated, adapter.State);
            adapter.DeactivateAdapter();
            Assert.Equal(VDAdapterState.Inactivated, adapter.State);
            adapter.CleanUp();
            adapter.BeginDeinitialize();
            Assert.Equal(VDAdapterState.Deinitialized, adapter.State);
        }

        [Fact]
        public void BeginInitializeWithoutConfigurationGivesError()
        {
            // With a null argument and no SetConfiguration call, BeginInitialize sets Error and a
            // non-empty LastError instead of throwing.
            VDAdapterNotesPriv adapter = new VDAdapterNotesPriv(null);

            adapter.BeginInitialize();

            Assert.Equal(VDAdapterState.Error, adapter.State);
            Assert.NotEmpty(adapter.LastError);
        }

        [Fact]
        public void SerializeDeserializeGivesAnEqualIndependentConfiguration()
        {
            NotesPrivConfiguration configuration = TestHost.NewConfiguration();

            NotesPrivConfiguration copy = VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(configuration.Serialize());

            Assert.Equal(configuration, copy);
            Assert.Equal("Private", copy.Name);
            // UseFilter reads back false because TestHost never sets it.
            Assert.False(copy.NotesConfig.UseFilter);
            // Changing the copy's nested password and its Name makes the two unequal while the
            // original keeps its Name, so equality compares contents.
            copy.NotesConfig.Password = "other";
            copy.Name = "Other";
            Assert.NotEqual(configuration, copy);
            Assert.Equal("Private", configuration.Name);
        }

        [Fact]
        public void TheEnginesConfigXmlIsReadBackByTheAdminSide()
        {
            NotesPrivConfiguration configuration = TestHost.NewConfiguration();
            // View and filter are both switched on, yet the admin side reads back the view
            // settings and UseFilter as false.
            configuration.NotesConfig.UserDBFileUseView = true;
            configuration.NotesConfig.UserDBFileViewname = "Contacts";
            configuration.NotesConfig.UseFilter = true;
            XElement xml = TestHost.NewAdapter(configuration).CreateConfigXml();
            // An Index element with type Manual and a 15-minute scan interval is added by hand;
            // the admin side reads it into IndexConfig and writes it back as IndexStrategyType.
            xml.Add(new XElement("Index", new XAttribute("type", "Manual"), new XAttribute("scanIntervalInMin", 15)));

            VDAdapterConfigNotesPriv admin = new VDAdapterConfigNotesPriv(null);
            admin.SetConfiguration(xml);

            Assert.Equal(TestHost.Password, admin.Config.Password);
            Assert.Equal("Contacts", admin.Config.UserDBFileViewname);
            Assert.True(admin.Config.UserDBFileUseView);
            Assert.False(admin.Config.UseFilter);
            Assert.Equal(15, admin.IndexConfig.ScanIntervalInMin);
            // GetConfiguration returns text that the engine-side Deserialize accepts, closing the
            // loop from engine XML through the admin side and back.
            Assert.Equal("Manual", VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(admin.GetConfiguration()).IndexStrategyType);
        }

        [Fact]
        public void ConfigXmlWithoutSpecialConfigAndIndexIsReadFromTheRoot()
        {
            // The NotesPrivConfig XML sits directly under the Adapter root beside ClassVersion,
            // with no wrapping element, and SetConfiguration still finds the password there.
            XElement xml = new XElement("Adapter", new XElement("ClassVersion", "1.0"), new NotesPrivConfig { Password = "pw" }.CreateConfigXml());

            VDAdapterConfigNotesPriv admin = new VDAdapterConfigNotesPriv(null);
            admin.SetConfiguration(xml);

            Assert.Equal("pw", admin.Config.Password);
        }

        [Fact]
        public void NotesDBConfigCreatorPrefersTheUsersServer()
        {
            NotesPrivConfig config = new NotesPrivConfig { Password = "pw", Servername = "CN=Main/O=Acme", UserDBFileUseFilter = true, UserDBFileFilter = "Form=\"Person\"", UserDBFileUseView = true, UserDBFileViewname = "Contacts" };

            // The shared config supplies password, filter and view; the UserDBData supplies the
            // user's own server and database file.
            NotesDBConfig own = NotesDBConfigCreator.Create(config, new UserDBData("CN=Mail02/O=Acme", "mail\\x.nsf"));

            Assert.Equal("CN=Mail02/O=Acme", own.Servername);
            Assert.Equal("mail\\x.nsf", own.DatabaseFilename);
            Assert.Equal("pw", own.Password);
            Assert.True(own.UseFilter);
            Assert.Equal("Form=\"Person\"", own.Filter);
            Assert.True(own.UseView);
            Assert.Equal("Contacts", own.Viewname);
            // An empty server in UserDBData makes Create fall back to the shared Servername, while
            // a non-empty one takes precedence.
            Assert.Equal("CN=Main/O=Acme", NotesDBConfigCreator.Create(config, new UserDBData(string.Empty, "mail\\x.nsf")).Servername);
        }

        [Fact]
        public void ResXMessagesResolveFromTheEmbeddedResource()
        {
            // ResX is looked up by its full name through reflection, so its accessibility does not
            // matter; a renamed type makes resX null.
            Type resX = typeof(NotesPrivDefines).Assembly.GetType("CALBEREL.Atlas.VDir.Adapter.Notes.ResX");

            Assert.Equal("das Besondere an mir!", resX.GetProperty("Ids_DescrLogCategory").GetValue(null));
            // Replace strips carriage returns so the expected text matches whether the resource
            // uses CRLF or LF line ends.
            Assert.Equal("Deinitalizing Bexause of Error: a\nStackTrace: b", ((string)resX.GetMethod("Ids_ExcDeinitalizingBecauseOfError").Invoke(null, new object[] { "a", "b" })).Replace("\r", string.Empty));
            Assert.Equal("Error deserializing Configuration!\n Exception: c", ((string)resX.GetMethod("Ids_Log_Ex_DeserializingConfiguration").Invoke(null, new object[] { "c" })).Replace("\r", string.Empty));
        }
    }
}
