/*
 * Admin-side configuration of the private Notes adapter: it owns a NotesPrivConfiguration, exposes
 * its values through the admin interfaces, and forwards Notes queries such as database, view and
 * column lists or previews to an external process reached through Connection(). Each remote call
 * maps a FaultException<VDFaultContract> to the exception carried in its detail, and logs and
 * rethrows anything else. Before source data is read, the current settings are serialized and sent
 * to that process; a flag remembers whether this happened since the mapping last changed.
 * Initialize and Deinitialize start or stop the process only when not called by the config proxy.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using System.Data;

using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Adapter.Notes.Shared;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.Security;
using CALBEREL.Atlas.VDir.ExternalProcess.Server;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;

using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.User;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
  public class VDAdapterConfigNotesPriv : VDServerConfigAutoConnectionAdapterBase2<IVDAdapterNotesPrivAdminConfigProcess>, IVDAdapterAdminConfigNotesPriv, IVDAdapterAdminConfigNotesCommon
  {
    /// <summary>
    /// Single store of all settings; properties and SendConfiguration read or write it directly, so
    /// changes take effect with the next serialization.
    /// </summary>
    private readonly NotesPrivConfiguration m_configuration;
    /// <summary>
    /// False until SendActualConfigurationIfNeeded succeeds; only SetCurrentMapping resets it,
    /// through ConfigurationChanged.
    /// </summary>
    private bool m_configForMappingWasSended = false;

    /// <summary>
    /// Starts from a freshly defaulted NotesPrivConfiguration and a new VDirProcessService as
    /// callback object.
    /// </summary>
    public VDAdapterConfigNotesPriv(IVDVirtualDirectory a_vd)
      : this(a_vd, new NotesPrivConfiguration().Serialize(), new VDirProcessService())
    {
    }

    /// <summary>
    /// Hands the external process file name and logger to the base class; ProcessLogging uses the
    /// same logger.
    /// </summary>
    public VDAdapterConfigNotesPriv(IVDVirtualDirectory a_vd, VDAdapterSerial a_adapterSerial, object a_callbackObject)
      : base(a_vd, a_adapterSerial, NotesPrivDefines.ExternalProcessFile, a_callbackObject, Log.NotesPriv)
    {
      // The base class receives the same serial; this copy is the one all properties read from.
      m_configuration = VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(a_adapterSerial);
      ProcessLogging = Log.NotesPriv;
    }

    /// <summary>
    /// Same value as the adapter type set in the NotesPrivConfiguration defaults.
    /// </summary>
    public override string GetProxyType()
    {
      return "NOTES_PRIVATE";
    }

    public override VDAdapterSerial GetConfiguration()
    {
      return m_configuration.Serialize();
    }

    public override ATGuid Guid
    {
      get { return m_configuration.Guid; }
    }

    public override string AdapterType
    {
      get { return m_configuration.AdapterType; }
    }

    #region IATAdminConfig
    public override string Name
    {
      get
      {
        return m_configuration.Name;
      }
      set
      {
        m_configuration.Name = value;
      }
    }

    public override string DisplayName
    {
      get
      {
        return m_configuration.DisplayName;
      }
      set
      {
        m_configuration.DisplayName = value;
      }
    }

    public override string Description
    {
      get
      {
        return m_configuration.Description;
      }
      set
      {
        m_configuration.Description = value;
      }
    }

    public override VDAccessControlList Acl
    {
      get
      {
        return m_configuration.Acl;
      }
      set
      {
        m_configuration.Acl = value;
      }
    }
    #endregion

    #region IVDAdapterAdminConfig
    public override ATGuid DialParamGuid
    {
      get
      {
        return m_configuration.DialParamGuid;
      }
      set
      {
        m_configuration.DialParamGuid = value;
      }
    }

    public override bool Autostart
    {
      get
      {
        return m_configuration.Autostart;
      }
      set
      {
        m_configuration.Autostart = value;
      }
    }

    public override VDAdapterCache Cache
    {
      get
      {
        return m_configuration.Cache;
      }
      set
      {
        m_configuration.Cache = value;
      }
    }
    #endregion

    #region IVDAdapterAdminConfigCommon
    public override string Classification
    {
      get
      {
        return m_configuration.Classification;
      }
      set
      {
        m_configuration.Classification = value;
      }
    }

    public override Int32 Priority
    {
      get
      {
        return m_configuration.Priority;
      }
      set
      {
        m_configuration.Priority = value;
      }
    }

    public override Boolean UseFuzzySearch
    {
      get
      {
        return m_configuration.UseFuzzySearch;
      }
      set
      {
        m_configuration.UseFuzzySearch = value;
      }
    }

    /// <summary>
    /// The application id is not kept in the local configuration; the dashboard helper reads and
    /// writes it for this adapter.
    /// </summary>
    public override String DbApplicaton
    {
      get
      {
        return VDMappingDashboardHelper.GetApplicationId(this, Log.NotesPriv);
      }
      set
      {
        VDMappingDashboardHelper.SetApplicationId(this, value, Log.NotesPriv, false);
      }
    }
    #endregion

    #region IVDAdapterAdminConfig
    public override void SetConfiguration(XElement a_configXml)
    {
      // The base class processes the XML first, then the Notes-specific part is read from the same
      // element.
      base.SetConfiguration(a_configXml);
      m_configuration.SetConfiguration(a_configXml);
    }

    public override void SetConfigValue(string a_paramName, string a_paramValue)
    {
      m_configuration.SetConfigValue(a_paramName, a_paramValue);
    }

    /// <summary>
    /// Notes-specific transfer strategy settings win; the base factory is only asked when the Notes
    /// factory returns null.
    /// </summary>
    public override IVDTransferStrategySettings CreateTSSFromXml(string a_strategyType, XElement a_columnConfig)
    {
      IVDTransferStrategySettings columnConfig = NotesTransferStrategyFactory.CreateTSSFromXml(a_strategyType, a_columnConfig);
      if (columnConfig == null)
        columnConfig = base.CreateTSSFromXml(a_strategyType, a_columnConfig);
      return columnConfig;
    }
    #endregion

    #region IVDAdapterAdminMappingConfig
    /// <summary>
    /// Only one mapping key exists; GetCurrentMapping ignores its key argument and returns the
    /// single stored mapping.
    /// </summary>
    public override string[] GetMappingKeys()
    {
      return new string[] { "NotesMapping" };
    }

    public override VDMapping GetCurrentMapping(string a_mappingKey)
    {
      return m_configuration.Mapping;
    }

    public override void SetCurrentMapping(string a_mappingKey, VDMapping a_mapping)
    {
      // VerifyMapping accepts every mapping here; ConfigurationChanged afterwards makes the next
      // SendActualConfigurationIfNeeded push the new mapping.
      VerifyMapping(a_mappingKey, a_mapping);
      m_configuration.Mapping = a_mapping;
      ConfigurationChanged();
    }


    public override void VerifyMapping(string a_mappingKey, VDMapping a_mapping)
    {
      return;
    }

    public override VDMapping GetDefaultMapping(string a_mappingKey)
    {
      return MappingHelper.CreateDefaultMappingForNotesPrivate();
    }
    #endregion

    #region IVDMappingAdmin
    public override IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid)
    {
      try
      {
        // Settings are pushed on every call, regardless of the sent flag, so the process reads
        // columns with the current mapping.
        SendConfiguration();
        // The process receives a mail address rather than the SID; GetMailFromCurrentUser decides
        // how it is found.
        string mail = GetMailFromCurrentUser(a_sid);
        return Connection().GetSourceColumns(a_mappingKey, mail).Cast<IVDColumn>().ToArray();
      }
      catch (FaultException<VDFaultContract> ex)
      {
        // Turns the fault contract sent by the process back into the exception it describes, so
        // callers get that exception type rather than the WCF fault.
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetSourceColumns", e);
        throw;
      }
    }

    public override VDRecord GetNextSourceData(string a_mappingKey, string a_sid)
    {
      try
      {
        SendConfiguration();
        string mail = GetMailFromCurrentUser(a_sid);
        return Connection().GetNextSourceData(a_mappingKey, mail);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetNextSourceData", e);
        throw;
      }
    } 
    #endregion

    #region IVDAdapterAdminConfigNotesPriv
    /// <summary>
    /// Replacing the Notes settings does not reset the sent flag; the process sees them with the
    /// next explicit send.
    /// </summary>
    public NotesPrivConfig Config
    {
      get
      {
        return m_configuration.NotesConfig;
      }
      set
      {
        m_configuration.NotesConfig = value;
      }
    }

    public VDPrivateAddressbookIndexConfig IndexConfig
    {
      get
      {
        return m_configuration.IndexConfig;
      }
      set
      {
        m_configuration.IndexConfig = value;
      }
    }

    public void CheckPassword(string a_password)
    {
      try
      {
        Connection().CheckPassword(a_password);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.CheckPassword", e);
        throw;
      }
    }

    public string[] GetDatabaseNames(string a_password, string a_serverNames)
    {
      try
      {
        return Connection().GetDatabaseNames(a_password, a_serverNames);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetDatabaseNames", e);
        throw;
      }
    }

    public string[] GetViewNames(string a_password, string a_serverName, string a_databaseName)
    {
      try
      {
        return Connection().GetViewNames(a_password, a_serverName, a_databaseName);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetViewNames", e);
        throw;
      }
    }

    public string[] GetColumnNames(string a_password, string a_serverName, string a_databaseName, string a_view)
    {
      try
      {
        return Connection().GetColumnNames(a_password, a_serverName, a_databaseName, a_view);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetColumnNames", e);
        throw;
      }
    }

    public string[] GetUserViewNames(NotesPrivConfig a_notesConfig)
    {
      try
      {
        return Connection().GetUserViewNames(a_notesConfig);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetUserViewNames", e);
        throw;
      }
    }

    public string GetDefaultServername(string a_password)
    {
      try
      {
        return Connection().GetDefaultServername(a_password);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetDefaultServername", e);
        throw;
      }
    }

    public DataTable GetLookupPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable)
    {
      try
      {
        var table = Connection().GetLookupPreview(a_notesConfig, a_startNumber, out a_moreAvailable);
        // A result with an empty or null name is named Contacts; a name set by the process is
        // kept.
        if (string.IsNullOrEmpty(table.TableName))
          table.TableName = "Contacts";
        return table;
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetLookupPreview", e);
        throw;
      }
    }

    /// <summary>
    /// Unlike GetPreview and GetLookupPreview, this call passes the current user's mail address to
    /// the process.
    /// </summary>
    public void InitPreview(NotesPrivConfig a_notesConfig, string a_sid)
    {
      try
      {
        string mail = GetMailFromCurrentUser(a_sid);
        Connection().InitPreview(a_notesConfig, mail);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.InitPreview", e);
        throw;
      }
    }

    public DataTable GetPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable)
    {
      try
      {
        var table = Connection().GetPreview(a_notesConfig, a_startNumber, out a_moreAvailable);
        if (string.IsNullOrEmpty(table.TableName))
          table.TableName = "Contacts";
        return table;
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.GetPreview", e);
        throw;
      }
    }
    #endregion

    #region privates
    /// <summary>
    /// Resolves the mail address for per-user calls: first the trimmed e-mail of the authenticated
    /// client user from the user manager, and if that yields nothing, an address looked up from the
    /// SID through the directory helper.
    /// </summary>
    private string GetMailFromCurrentUser(string a_sid)
    {
      string mail = string.Empty;
      try
      {
        ATGuid userGuid = ATAuthenticationServices.ClientIdentity.UserGuid;
        IATUserManager userManager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager) as IATUserManager;
        if (userManager != null)
          mail = userManager.UserGet(userGuid, ATUserIncludeFlag.Basic, false, ATUserIncludeFlag.None).Email.Trim();
      }
      catch (Exception exp)
      {
        // Any exception in the user-manager lookup is logged and leads to the SID fallback instead
        // of failing the call.
        Log.NotesPriv.LOG_WARNING("VDAdapterConfigNotesPriv.GetAuthMail", exp);
      }

      // Also reached when no user manager object is available or the user's mail is empty.
      if (string.IsNullOrEmpty(mail))
        mail = ADAccessHelper.GetMailFromSid(a_sid);

      return mail;
    }

    #endregion privates

    #region send configuration to Proxy

    private void ConfigurationChanged()
    {
      m_configForMappingWasSended = false;
    }

    /// <summary>
    /// Sends at most once until the mapping changes; on failure the warning is logged and the flag
    /// stays false, so the next call tries again. The result is true in every case.
    /// </summary>
    public override bool SendActualConfigurationIfNeeded()
    {
      if (!m_configForMappingWasSended)
      {
        try
        {
          SendConfiguration();
          m_configForMappingWasSended = true;
        }
        catch (Exception e)
        {
          Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.SendActualConfigurationIfNeeded", e);
        }
      }
      return true;
    }

    /// <summary>
    /// Both overloads pass true as the extra argument to the base send; the parameterless one
    /// serializes the current settings on each call.
    /// </summary>
    protected override bool SendConfiguration(VDAdapterSerial a_adapterSerial)
    {
      return base.SendConfiguration(a_adapterSerial, true);
    }

    protected override bool SendConfiguration()
    {
      return base.SendConfiguration(m_configuration.Serialize(), true);
    } 
    #endregion

    #region Processing

    public override bool InitializeSourceDataConnection(string a_mappingKey)
    {
      try
      {
        VDAdapterSerial config = m_configuration.Serialize();
        // Serialized once and used twice: sent through the base send path and set on the
        // connection directly, both before the source connection is initialized for the mapping
        // key.
        SendConfiguration(config);
        Connection().SetConfiguration(config);
        return Connection().InitializeSourceDataConnection(a_mappingKey);
      }
      catch (FaultException<VDFaultContract> ex)
      {
        throw ex.Detail.CreateException();
      }
      catch (Exception e)
      {
        Log.NotesPriv.LOG_WARNING("VDAdpterConfigNotesPriv.InitializeSourceDataConnection", e);
        throw;
      }
    }
    #endregion Processing

    #region ProxyManagement

    /// <summary>
    /// Both branches switch proxy monitoring on and return true; only a call not made by the config
    /// proxy also starts BeginInitialize.
    /// </summary>
    public override bool Initialize(bool a_callByConfigProxy)
    {
      if (a_callByConfigProxy)
      {
        IsProxyMonitoringActive = true;
        return true;
      }
      else
      {
        IsProxyMonitoringActive = true;
        BeginInitialize();
        return true;
      }
    }

    /// <summary>
    /// Mirrors Initialize: monitoring is switched off either way, and BeginDeinitialize runs only
    /// when not called by the config proxy.
    /// </summary>
    public override void Deinitialize(bool a_callConfigProxy)
    {
      if (a_callConfigProxy)
      {
        IsProxyMonitoringActive = false;
      }
      else
      {
        IsProxyMonitoringActive = false;
        BeginDeinitialize();
      }
    }

    #endregion ProxyManagement
  }

}
