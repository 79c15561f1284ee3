/*
 * Holds one Notes database's connection, filter and view settings as plain properties, with no
 * defaults or checks, so the strings start as null.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Connection settings of one Notes database.
    /// </summary>
    public class NotesDBConfig
    {
        public string Password { get; set; }
        public string Servername { get; set; }
        public string DatabaseFilename { get; set; }
        public bool UseFilter { get; set; }
        public string Filter { get; set; }
        public bool UseView { get; set; }
        public string Viewname { get; set; }
    }
}
