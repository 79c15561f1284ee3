/*
 * Sets up what the tests need: configurations with a fixed password and server, adapters that are
 * either configured or active, and users registered with ATUserManager under a new guid.
 * PrincipalOf wraps a user guid into a principal through a host user identity.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Security;

namespace VDirAdapterNotesPriv.Tests
{
    /// <summary>
    /// The host's part: configurations for the shipped data file, adapters and users.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>
        /// Notes password set in every configuration from NewConfiguration; tests compare against
        /// it after round trips.
        /// </summary>
        public const string Password = "notes-id";

        public static NotesPrivConfiguration NewConfiguration()
        {
            NotesPrivConfiguration configuration = new NotesPrivConfiguration { Name = "Private" };
            configuration.NotesConfig.Password = Password;
            configuration.NotesConfig.Servername = "CN=Mail01/O=Acme";
            return configuration;
        }

        public static VDAdapterNotesPriv NewAdapter(NotesPrivConfiguration a_configuration)
        {
            VDAdapterNotesPriv adapter = new VDAdapterNotesPriv(null);
            // The adapter receives only the serialized text, so later changes to a_configuration
            // do not reach it.
            adapter.SetConfiguration(a_configuration.Serialize());
            return adapter;
        }

        public static VDAdapterNotesPriv ActiveAdapter(NotesPrivConfiguration a_configuration)
        {
            VDAdapterNotesPriv adapter = NewAdapter(a_configuration);
            // BeginInitialize runs before ActivateAdapter; an adapter from NewAdapter alone gives
            // no Notes identity.
            adapter.BeginInitialize();
            adapter.ActivateAdapter();
            return adapter;
        }

        public static ATGuid NewUser(string a_mail)
        {
            ATGuid userGuid = ATGuid.NewGuid();
            // ATUserManager.Instance is shared across tests; a fresh guid per call keeps their
            // users apart.
            ATUserManager.Instance.SetUser(userGuid, a_mail);
            return userGuid;
        }

        public static VDPrincipal PrincipalOf(ATGuid a_userGuid)
        {
            VDPrincipal principal = new VDPrincipal();
            principal.AddIdentity(new VDHostIdentity(VDHostIdentity.TypeUser, a_userGuid.ToString()));
            return principal;
        }
    }
}
