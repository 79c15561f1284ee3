/*
 * Declares the two call sets of the admin console. One browses a Notes server's databases, views
 * and columns using a password. The other reads and changes the private address book settings and
 * previews their data.
 */
using System.Data;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Shared
{
    /// <summary>
    /// The admin console's server browsing calls.
    /// </summary>
    public interface IVDAdapterAdminConfigNotesCommon
    {
        void CheckPassword(string a_password);
        string GetDefaultServername(string a_password);
        string[] GetDatabaseNames(string a_password, string a_serverNames);
        string[] GetViewNames(string a_password, string a_serverName, string a_databaseName);
        string[] GetColumnNames(string a_password, string a_serverName, string a_databaseName, string a_view);
    }

    /// <summary>
    /// The admin console's calls on the private address book settings.
    /// </summary>
    public interface IVDAdapterAdminConfigNotesPriv
    {
        NotesPrivConfig Config { get; set; }
        VDPrivateAddressbookIndexConfig IndexConfig { get; set; }
        string[] GetUserViewNames(NotesPrivConfig a_notesConfig);
        void InitPreview(NotesPrivConfig a_notesConfig, string a_sid);
        /// <summary>
        /// Both previews take a start row and return through a_moreAvailable whether more rows
        /// follow. The example calls InitPreview before them.
        /// </summary>
        DataTable GetPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable);
        DataTable GetLookupPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable);
    }
}
