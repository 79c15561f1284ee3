/*
 * Holds the settings of the private Notes address book adapter and converts them between binary
 * serialization through ISerializable, the XML read by SetConfiguration and written by
 * CreateConfigXml, and the adapter serial of the base class. The parameterless constructor and a
 * failed deserialization fill the same defaults, so a half-read object is overwritten rather than
 * used. The inherited mapping dictionary is exposed as one mapping stored under the key
 * NotesMapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

using System.Runtime.Serialization;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
  [Serializable]
  public class NotesPrivConfiguration : VDAdapterConfiguration<NotesPrivConfiguration>, ISerializable
  {

    public Version ClassVersion { get; internal set; }
    public string IndexStrategyType { get; set; }
    public VDPrivateAddressbookIndexConfig IndexConfig { get; set; }

    public NotesPrivConfig NotesConfig { get; internal set; }

    #region obsolete Properties

    /// <summary>
    /// Wird für den DebugConfigurator benötigt um (alle Adapter generisch auswerten zu können)
    /// </summary>
    public VDMapping Mapping
    {
      // Returns the first entry in enumeration order, whatever its key, and null for a missing or
      // empty dictionary.
      get
      {
        if (m_baseData.Mapping == null)
          return null;
        if (m_baseData.Mapping.Count < 1)
          return null;
        return m_baseData.Mapping.ElementAt(0).Value;
      }

      set
      {
        if (m_baseData.Mapping == null)
          m_baseData.Mapping = new Dictionary<string, VDMapping>();

        // An existing NotesMapping entry is replaced in place; otherwise all other entries are
        // removed first, e.g. {"Other": m1} becomes {"NotesMapping": value}.
        if (m_baseData.Mapping.ContainsKey("NotesMapping"))
        {
          m_baseData.Mapping["NotesMapping"] = value;
        }
        else
        {
          m_baseData.Mapping.Clear();
          m_baseData.Mapping.Add("NotesMapping", value);
        }
      }
    }
    #endregion

    public NotesPrivConfiguration()
    {
      InitWithDefaultValues();
    }

    private void InitWithDefaultValues()
    {
      // Created before the setters below because the Mapping setter writes into it.
      m_baseData = new VDAdapterSerial();

      m_baseData.AdapterType = "NOTES_PRIVATE"; // für AdapterMappingStrategyFactory
      Classification = "private";
      Priority = 400;
      UseFuzzySearch = true; // standardmäßig aktiv
      ClassVersion = new Version(1, 0);
      IndexStrategyType = "CyclicScanForPrivateAddressbook";
      IndexConfig = new VDPrivateAddressbookIndexConfig();
      Mapping = MappingHelper.CreateDefaultMappingForNotesPrivate();
      DialParamGuid = VDTelephonyServices.GetDefaultDialParamGuid();
      NotesConfig = new NotesPrivConfig();
      // UseFilter is forced off here and again after reading XML in SetConfiguration.
      NotesConfig.UseFilter = false;
    }

    /// <summary>
    /// Reads the four values GetObjectData writes under the same names; if one is missing or of the
    /// wrong type, GetValue throws, a warning is logged and all fields get their defaults.
    /// </summary>
    public NotesPrivConfiguration(SerializationInfo info, StreamingContext context)
    {
      try
      {
        ClassVersion = (Version)info.GetValue("ClassVersion", typeof(Version));
        IndexStrategyType = (string)info.GetValue("IndexStrategyType", typeof(string));
        IndexConfig = (VDPrivateAddressbookIndexConfig)info.GetValue("IndexConfig", typeof(VDPrivateAddressbookIndexConfig));
        NotesConfig = (NotesPrivConfig)info.GetValue("NotesConfig", typeof(NotesPrivConfig));
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("NotesPubConfiguration.NotesPubConfiguration(SerializationInfo info, StreamingContext context)", e);
        InitWithDefaultValues();
      }
    }

    /// <summary>
    /// A failure while adding values is logged, not passed on to the formatter.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      try
      {
        info.AddValue("ClassVersion", ClassVersion);
        info.AddValue("IndexStrategyType", IndexStrategyType);
        info.AddValue("IndexConfig", IndexConfig);
        info.AddValue("NotesConfig", NotesConfig);
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("NotesPrivConfiguration.GetObjectData", e);
      }
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      NotesPrivConfiguration conf = obj as NotesPrivConfiguration;
      if (conf == null)
        return false;

      if (!ClassVersion.Equals(conf.ClassVersion))
        return false;
      if (!IndexStrategyType.Equals(conf.IndexStrategyType))
        return false;
      if (!NotesConfig.Equals(conf.NotesConfig))
        return false;

      return true;
    }

    /// <summary>
    /// Hashes the concatenated text of the four values; null members format as empty text instead
    /// of throwing.
    /// </summary>
    public override int GetHashCode()
    {
      return string.Format(
        "{0}{1}{2}{3}",
        ClassVersion,
        IndexStrategyType,
        IndexConfig,
        NotesConfig).GetHashCode();
    }

    /// <summary>
    /// Exceptions are logged with the name of the element being read and then swallowed, so values
    /// assigned before the failure stay set.
    /// </summary>
    internal void SetConfiguration(XElement a_configXml)
    {
      XElement element = a_configXml;
      XElement item = null;
      try
      {
        element = a_configXml.Element("Index");
        if (element != null)
        {
          XAttribute attrType = element.Attribute("type");
          if (attrType != null)
            IndexStrategyType = attrType.Value;
          IndexConfig = VDPrivateAddressbookIndexConfig.CreateFromXml(element);
        }

        // ClassVersion and Notes settings come from SpecialConfig when present, else from the root
        // when Index is absent, else from the Index element itself; e.g. <X><Index type="T"/></X>
        // reads them from Index.
        if (a_configXml.Element("SpecialConfig") != null)
          element = a_configXml.Element("SpecialConfig");
        else if (element == null)
          element = a_configXml;
        item = element.Element("ClassVersion");
        if (item != null)
          ClassVersion = new Version(item.Value);

        NotesConfig = NotesPrivConfig.CreateFromXml(element);
        NotesConfig.UseFilter = false;
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_ERROR("NotesPrivConfiguration.SetConfiguration",
          new ATFormatString("Exception: {0}\r\nStackTrace: {1}\r\nElement: {2}",
            new object[] { e.ToString(), e.StackTrace, ((element != null) ? element.Name.ToString() : string.Empty) }));
      }
    }

    internal XElement CreateConfigXml()
    {
      // Produces the SpecialConfig shape that SetConfiguration prefers, holding the class version
      // and a copy of the Notes settings XML.
      XElement xml = new XElement("SpecialConfig");
      xml.Add(new XElement("ClassVersion", ClassVersion));
      xml.Add(new XElement(NotesConfig.CreateConfigXml()));
      return xml;
    }
  }
}
