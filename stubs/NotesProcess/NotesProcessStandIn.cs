// Stand-in for the external worker VDirAdapterNotesPrivProcess.exe: the part the engine and the admin
// console use, served from the data file that stands in for the Notes servers.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.ExternalProcess.Shared;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Process
{
    public class NotesProcessStandIn : IVDAdapterNotesPrivAdminConfigProcess, IVDSearchProcess
    {
        public const int PreviewPageSize = 2;

        /// <summary>
        /// The data file read when the process starts.
        /// </summary>
        public static string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NotesData.xml");

        private readonly XElement m_data = XElement.Load(DataFile);
        private NotesDBConfig m_previewDatabase;
        private int m_nextRecord;

        public NotesPrivConfiguration Configuration { get; private set; } = new NotesPrivConfiguration();

        public static void Main()
        {
            Console.WriteLine("Stand-in: the host loads this worker into its own process.");
        }

        private static FaultException<VDFaultContract> Fault(string a_message)
        {
            return new FaultException<VDFaultContract>(new VDFaultContract(a_message), a_message);
        }

        private static bool NameIs(XElement a_element, string a_attribute, string a_name)
        {
            return string.Equals((string)a_element.Attribute(a_attribute), a_name, StringComparison.OrdinalIgnoreCase);
        }

        private static string[] Names(IEnumerable<XElement> a_elements, string a_attribute)
        {
            return a_elements.Select(a_element => (string)a_element.Attribute(a_attribute)).ToArray();
        }

        private XElement Server(string a_password, string a_serverName)
        {
            CheckPassword(a_password);
            string name = string.IsNullOrEmpty(a_serverName) ? (string)m_data.Attribute("defaultServer") : a_serverName;
            return m_data.Elements("Server").FirstOrDefault(a_server => NameIs(a_server, "name", name)) ?? throw Fault("Unknown server " + name);
        }

        private XElement Database(string a_password, string a_serverName, string a_databaseName)
        {
            return Server(a_password, a_serverName).Elements("Database").FirstOrDefault(a_db => NameIs(a_db, "file", a_databaseName)) ?? throw Fault("Unknown database " + a_databaseName);
        }

        private static XElement View(XElement a_database, string a_view)
        {
            return a_database.Elements("View").FirstOrDefault(a_element => NameIs(a_element, "name", a_view)) ?? throw Fault("Unknown view " + a_view);
        }

        private IEnumerable<XElement> DirectoryEntries(NotesPrivConfig a_config)
        {
            return Database(a_config.Password, a_config.Servername, a_config.DatabaseFilename).Elements("Document").Where(a_document => NameIs(a_document, "Form", a_config.FormularName));
        }

        /// <summary>
        /// The user's mail database, found through the lookup database's directory entry.
        /// </summary>
        private NotesDBConfig UserDatabase(NotesPrivConfig a_config, string a_mail)
        {
            XElement entry = DirectoryEntries(a_config).FirstOrDefault(a_document => NameIs(a_document, "InternetAddress", a_mail)) ?? throw Fault("No directory entry for '" + a_mail + "'");
            return NotesDBConfigCreator.Create(a_config, new UserDBData((string)entry.Attribute("MailServer"), (string)entry.Attribute("MailFile")));
        }

        private List<XElement> Documents(NotesDBConfig a_database)
        {
            XElement database = Database(a_database.Password, a_database.Servername, a_database.DatabaseFilename);
            IEnumerable<XElement> documents = database.Elements("Document");
            if (a_database.UseView)
            {
                string form = (string)View(database, a_database.Viewname).Attribute("form");
                documents = documents.Where(a_document => NameIs(a_document, "Form", form));
            }
            return documents.ToList();
        }

        private static string[] ItemNames(IEnumerable<XElement> a_documents)
        {
            return a_documents.SelectMany(a_document => a_document.Attributes()).Select(a_item => a_item.Name.LocalName).Distinct().ToArray();
        }

        private static DataTable Page(List<XElement> a_documents, int a_startNumber, out bool a_moreAvailable)
        {
            DataTable table = new DataTable();
            foreach (string item in ItemNames(a_documents))
                table.Columns.Add(item);
            foreach (XElement document in a_documents.Skip(a_startNumber).Take(PreviewPageSize))
            {
                DataRow row = table.NewRow();
                foreach (XAttribute item in document.Attributes())
                    row[item.Name.LocalName] = item.Value;
                table.Rows.Add(row);
            }
            a_moreAvailable = a_documents.Count > a_startNumber + PreviewPageSize;
            return table;
        }

        public void SetConfiguration(VDAdapterSerial a_configuration)
        {
            Configuration = VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(a_configuration);
        }

        public bool InitializeSourceDataConnection(string a_mappingKey)
        {
            m_nextRecord = 0;
            return true;
        }

        public void CheckPassword(string a_password)
        {
            if (a_password != (string)m_data.Attribute("password"))
                throw Fault("Wrong password.");
        }

        public string GetDefaultServername(string a_password)
        {
            CheckPassword(a_password);
            return (string)m_data.Attribute("defaultServer");
        }

        public string[] GetDatabaseNames(string a_password, string a_serverName)
        {
            return Names(Server(a_password, a_serverName).Elements("Database"), "file");
        }

        public string[] GetViewNames(string a_password, string a_serverName, string a_databaseName)
        {
            return Names(Database(a_password, a_serverName, a_databaseName).Elements("View"), "name");
        }

        public string[] GetColumnNames(string a_password, string a_serverName, string a_databaseName, string a_view)
        {
            return ((string)View(Database(a_password, a_serverName, a_databaseName), a_view).Attribute("columns")).Split(',');
        }

        public void InitPreview(NotesPrivConfig a_notesConfig, string a_mail)
        {
            m_previewDatabase = UserDatabase(a_notesConfig, a_mail);
        }

        private NotesDBConfig PreviewDatabase
        {
            get { return m_previewDatabase ?? throw Fault("No preview was initialized."); }
        }

        public DataTable GetPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable)
        {
            return Page(Documents(PreviewDatabase), a_startNumber, out a_moreAvailable);
        }

        public string[] GetUserViewNames(NotesPrivConfig a_notesConfig)
        {
            NotesDBConfig database = PreviewDatabase;
            return Names(Database(database.Password, database.Servername, database.DatabaseFilename).Elements("View"), "name");
        }

        public DataTable GetLookupPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable)
        {
            return Page(DirectoryEntries(a_notesConfig).ToList(), a_startNumber, out a_moreAvailable);
        }

        public IVDColumn[] GetSourceColumns(string a_mappingKey, string a_id)
        {
            return ItemNames(Documents(UserDatabase(Configuration.NotesConfig, a_id))).Select(a_item => new VDColumn(a_item)).ToArray();
        }

        public VDRecord GetNextSourceData(string a_mappingKey, string a_id)
        {
            List<XElement> documents = Documents(UserDatabase(Configuration.NotesConfig, a_id));
            if (m_nextRecord >= documents.Count)
                return null;

            VDRecord record = new VDRecord();
            foreach (XAttribute item in documents[m_nextRecord++].Attributes())
                record.Values[item.Name.LocalName] = item.Value;
            return record;
        }

        /// <summary>
        /// The documents of the user's database, for the principal's NotesPrivateIdentity.
        /// </summary>
        public List<RfcSearchResultEntry> Search(RfcSearchRequest a_request)
        {
            Security.IVDIdentity identity = a_request.Principal.GetIdentity(NotesPrivateIdentity.IdentityType) ?? throw Fault("No Notes identity.");
            NotesDBConfig database = UserDatabase(Configuration.NotesConfig, identity.Id);
            return Documents(database).Select((a_document, a_index) => new RfcSearchResultEntry(
                database.DatabaseFilename + "#" + a_index,
                a_document.Attributes().ToDictionary(a_item => a_item.Name.LocalName, a_item => a_item.Value))).ToList();
        }
    }
}
