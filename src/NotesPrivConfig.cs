/*
 * Holds the adapter's Notes settings and round-trips them through XML by reflection over every
 * public property. CreateConfigXml writes one child element per property under NotesConfig.
 * CreateFromXml reads back each child it finds and converts it with the invariant culture. Equals
 * and GetHashCode also go through the properties, so an added public property is serialized and
 * compared without further code. CheckValidation throws on combinations that cannot work.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The Notes settings of the adapter: the lookup database that gives each user's mail database,
    /// how users are identified, and how their databases are read.
    /// </summary>
    [Serializable]
    public class NotesPrivConfig
    {
        private const string ElementName = "NotesConfig";

        public string Password { get; set; } = string.Empty;
        public string Servername { get; set; } = string.Empty;
        public string DatabaseFilename { get; set; } = "names.nsf";
        public string FormularName { get; set; } = "Person";
        public bool UseFilter { get; set; }
        public bool UserDBFileUseFilter { get; set; }
        public string UserDBFileFilter { get; set; } = string.Empty;
        public bool UserDBFileUseView { get; set; }
        public string UserDBFileViewname { get; set; } = string.Empty;
        public bool IdentifyByAD { get; set; }
        public bool IdentifyByXphone { get; set; } = true;
        public bool LookupCacheEnabled { get; set; } = true;
        public int LookupCacheTimeoutInMin { get; set; } = 60;

        /// <summary>
        /// GetProperties returns every public instance property. Any property added here must be
        /// convertible from a string by Convert.ChangeType, or reading it back fails.
        /// </summary>
        private static PropertyInfo[] Settings
        {
            get { return typeof(NotesPrivConfig).GetProperties(); }
        }

        /// <summary>
        /// Reads the settings from the element that CreateConfigXml writes, inside a_parent; a
        /// missing setting keeps its default.
        /// </summary>
        public static NotesPrivConfig CreateFromXml(XElement a_parent)
        {
            NotesPrivConfig result = new NotesPrivConfig();
            XElement element = a_parent.Element(ElementName);
            if (element == null)
                return result;

            foreach (PropertyInfo setting in Settings)
            {
                XElement item = element.Element(setting.Name);
                if (item != null)
                    setting.SetValue(result, Convert.ChangeType(item.Value, setting.PropertyType, CultureInfo.InvariantCulture));
            }
            return result;
        }

        public XElement CreateConfigXml()
        {
            // XElement writes bools as "true" or "false" and ints in invariant form, both of which
            // CreateFromXml parses back.
            return new XElement(ElementName, Settings.Select(a_setting => new XElement(a_setting.Name, a_setting.GetValue(this))));
        }

        /// <summary>
        /// Throws on settings that cannot work.
        /// </summary>
        public void CheckValidation()
        {
            // The defaults pass every check: IdentifyByXphone is true, the lookup database is
            // names.nsf with the form Person, and the timeout is 60.
            if (!IdentifyByAD && !IdentifyByXphone)
                throw new InvalidOperationException("No way to identify users is switched on.");
            if (string.IsNullOrWhiteSpace(DatabaseFilename) || string.IsNullOrWhiteSpace(FormularName))
                throw new InvalidOperationException("The lookup database and its form must be named.");
            if (UserDBFileUseFilter && string.IsNullOrWhiteSpace(UserDBFileFilter))
                throw new InvalidOperationException("The user database filter is switched on, but none is given.");
            if (UserDBFileUseView && string.IsNullOrWhiteSpace(UserDBFileViewname))
                throw new InvalidOperationException("The user database view is switched on, but none is named.");
            // A timeout of 0 or less is accepted while the cache is off.
            if (LookupCacheEnabled && LookupCacheTimeoutInMin <= 0)
                throw new InvalidOperationException("The lookup cache is switched on without a timeout.");
        }

        public override bool Equals(object obj)
        {
            NotesPrivConfig config = obj as NotesPrivConfig;
            // Each property is compared with object.Equals, so strings compare by value,
            // case-sensitively.
            return config != null && Settings.All(a_setting => Equals(a_setting.GetValue(this), a_setting.GetValue(config)));
        }

        public override int GetHashCode()
        {
            // Equal property values give the same XML text, so equal configs always get equal
            // hashes.
            return CreateConfigXml().ToString().GetHashCode();
        }
    }
}
