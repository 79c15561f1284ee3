/*
 * Runs the Notes private address book adapter from the command line and prints what it serves. It
 * registers one host user for each InternetAddress in the data file, then configures, initializes
 * and activates the adapter. It builds each user's index through the CSPA index strategy and
 * prints the contacts, then browses servers, databases, views and previews through the admin
 * config. The calls follow the adapter's lifecycle order: SetConfiguration, BeginInitialize,
 * ActivateAdapter, then the index and admin calls, then DeactivateAdapter, CleanUp and
 * BeginDeinitialize. Exit codes are 0 for success, 1 for any exception, 2 for a missing data file
 * and 3 for a configuration error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.Process;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Security;

namespace Example
{
    /// <summary>
    /// Does the host's part: starts the adapter on the stand-in data and prints what it serves.
    /// Arguments: [data file] [adapter configuration XML].
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] a_args)
        {
            // Any exception from Run, including one from a malformed XML file or an invalid cast,
            // is printed as its message only and gives exit code 1.
            try
            {
                return Run(a_args);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }

        private static int Run(string[] a_args)
        {
            // The first argument replaces the default data file and is resolved once against the
            // current directory, so the existence check and the later reads use the same absolute
            // path.
            if (a_args.Length > 0)
                NotesProcessStandIn.DataFile = Path.GetFullPath(a_args[0]);
            if (!File.Exists(NotesProcessStandIn.DataFile))
            {
                Console.WriteLine("Data file not found: " + NotesProcessStandIn.DataFile);
                return 2;
            }
            Console.WriteLine("Data file: " + NotesProcessStandIn.DataFile);

            // The host's users: one for each mail address in the data.
            Dictionary<string, ATGuid> users = new Dictionary<string, ATGuid>();
            // Descendants finds Document elements at any depth. A repeated address is registered
            // again under a new guid, and the dictionary keeps only the last one.
            foreach (XAttribute mail in XElement.Load(NotesProcessStandIn.DataFile).Descendants("Document").Attributes("InternetAddress"))
            {
                users[mail.Value] = ATGuid.NewGuid();
                ATUserManager.Instance.SetUser(users[mail.Value], mail.Value);
            }
            Console.WriteLine("Host users: " + string.Join(", ", users.Keys));

            // Without a second argument, GetConfiguration returns whatever the fresh import object
            // holds, and that goes into the adapter unchanged.
            VDAdapterConfigNotesPriv import = new VDAdapterConfigNotesPriv(null);
            if (a_args.Length > 1)
            {
                import.SetConfiguration(XElement.Load(a_args[1]));
                Console.WriteLine("Configuration imported from " + a_args[1]);
            }

            VDAdapterNotesPriv adapter = new VDAdapterNotesPriv(null);
            adapter.SetConfiguration(import.GetConfiguration());
            Console.WriteLine("SetConfiguration: " + adapter.State);
            // A rejected configuration shows as ConfigurationError with the reason in LastError,
            // and the run stops before initialization.
            if (adapter.State == VDAdapterState.ConfigurationError)
            {
                Console.WriteLine(adapter.LastError);
                return 3;
            }
            adapter.BeginInitialize();
            Console.WriteLine("BeginInitialize: " + adapter.State);
            adapter.ActivateAdapter();
            Console.WriteLine("Activate: " + adapter.State);

            // The cast expects a VDIndexStrategyCSPA. Any other strategy throws
            // InvalidCastException, which Main reports as exit code 1.
            VDIndexStrategyCSPA strategy = (VDIndexStrategyCSPA)adapter.IndexStrategy;
            foreach (KeyValuePair<string, ATGuid> user in users)
            {
                VDIndexUserInfoCSPA userInfo = strategy.AddPrincipal(PrincipalOf(user.Value));
                // A null result is treated as a user without a Notes identity and is skipped.
                if (userInfo == null)
                {
                    Console.WriteLine("Index of {0}: no Notes identity", user.Key);
                    continue;
                }
                // Any FinishedScans count above zero is printed as finished, and zero is printed
                // as aborted.
                Console.WriteLine("Index of {0}: {1}, {2} contacts", user.Key, userInfo.FinishedScans > 0 ? "finished" : "aborted", userInfo.Contacts.Count);
                foreach (RfcSearchResultEntry contact in userInfo.Contacts)
                    Console.WriteLine("  " + contact);
            }
            Console.WriteLine("State: " + adapter.State);

            // Keys and Values of one dictionary enumerate in the same order, so first and
            // users.Keys.First() name the same user. An empty data file makes First throw, and
            // Main reports that as exit code 1.
            ATGuid first = users.Values.First();
            IVDIdentity identity = adapter.CreateNewPrincipalForSearch(PrincipalOf(first)).GetIdentity(NotesPrivateIdentity.IdentityType);
            // GetIdentity may return null, which is printed as none.
            Console.WriteLine("Search identity of {0}: {1}", users.Keys.First(), identity == null ? "none" : identity.IdentityType + " " + identity.Id);

            VDAdapterConfigNotesPriv admin = (VDAdapterConfigNotesPriv)adapter.GetAdapterConfig();
            // This sets the admin side's current user to the first host user before the browsing
            // and preview calls.
            ATAuthenticationServices.ClientIdentity = new ATClientIdentity { UserGuid = first };
            string password = admin.Config.Password;
            string server = admin.GetDefaultServername(password);
            Console.WriteLine("Default server: " + server);
            foreach (string database in admin.GetDatabaseNames(password, server))
            {
                Console.WriteLine("  Database " + database);
                foreach (string view in admin.GetViewNames(password, server, database))
                    Console.WriteLine("    View {0}: {1}", view, string.Join(", ", admin.GetColumnNames(password, server, database, view)));
            }
            bool moreAvailable;
            // InitPreview runs before both previews. Each preview starts at row 0 and reports
            // through moreAvailable whether further rows exist.
            admin.InitPreview(admin.Config, string.Empty);
            Print("Preview of " + users.Keys.First(), admin.GetPreview(admin.Config, 0, out moreAvailable), moreAvailable);
            Print("Lookup preview", admin.GetLookupPreview(admin.Config, 0, out moreAvailable), moreAvailable);
            admin.Deinitialize(false);

            Console.WriteLine(adapter.CreateConfigXml());
            adapter.DeactivateAdapter();
            Console.WriteLine("Deactivate: " + adapter.State);
            // CleanUp and BeginDeinitialize come only after DeactivateAdapter, which keeps the
            // shutdown in reverse order of startup.
            adapter.CleanUp();
            adapter.BeginDeinitialize();
            Console.WriteLine("BeginDeinitialize: " + adapter.State);
            return 0;
        }

        /// <summary>
        /// The guid goes in its default string form, which CachedMailIdenityManager parses back
        /// with new Guid.
        /// </summary>
        private static VDPrincipal PrincipalOf(ATGuid a_userGuid)
        {
            VDPrincipal principal = new VDPrincipal();
            principal.AddIdentity(new VDHostIdentity(VDHostIdentity.TypeUser, a_userGuid.ToString()));
            return principal;
        }

        private static void Print(string a_title, DataTable a_table, bool a_moreAvailable)
        {
            Console.WriteLine("{0} ({1}, more available: {2}):", a_title, a_table.TableName, a_moreAvailable);
            // Null columns are left out, so rows of one table may list different columns.
            foreach (DataRow row in a_table.Rows)
                Console.WriteLine("  " + string.Join(", ", a_table.Columns.Cast<DataColumn>().Where(a_column => !row.IsNull(a_column)).Select(a_column => a_column.ColumnName + "=" + row[a_column])));
        }
    }
}
