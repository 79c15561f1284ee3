// Stand-in for the host's external process framework: the adapter bases and the search worker. The
// worker process is loaded by its file name into this process (no WCF hosting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.ExternalProcess.Shared;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.ExternalProcess.Shared
{
    public interface IVDirProcessService
    {
    }

    public interface IVDAdapterAdminConfigProcess
    {
        void SetConfiguration(VDAdapterSerial a_configuration);
        bool InitializeSourceDataConnection(string a_mappingKey);
    }

    /// <summary>
    /// The searches a worker process runs for the engine.
    /// </summary>
    public interface IVDSearchProcess
    {
        List<RfcSearchResultEntry> Search(RfcSearchRequest a_request);
    }
}

namespace CALBEREL.Atlas.VDir.ExternalProcess.Server
{
    public class VDirProcessService : IVDirProcessService
    {
    }

    public class VDTransferStrategySettings : IVDTransferStrategySettings
    {
        public VDTransferStrategySettings(string a_strategyType, XElement a_config)
        {
            StrategyType = a_strategyType;
            Config = a_config;
        }

        public string StrategyType { get; private set; }
        public XElement Config { get; private set; }
    }

    internal static class VDProcessLoader
    {
        /// <summary>
        /// Loads the worker process from the application's folder and creates its service.
        /// </summary>
        public static object Start(string a_processFile)
        {
            Assembly process = Assembly.Load(Path.GetFileNameWithoutExtension(a_processFile));
            return Activator.CreateInstance(process.GetTypes().First(a_type => !a_type.IsAbstract && typeof(IVDAdapterAdminConfigProcess).IsAssignableFrom(a_type)));
        }
    }

    /// <summary>
    /// Runs its requests through the worker process, synchronously.
    /// </summary>
    public class VDSearchWorkerSingleProcess : IVDSearchWorkerSingleProcess
    {
        private readonly IVDSearchProcess m_process;

        public VDSearchWorkerSingleProcess(IVDSearchProcess a_process)
        {
            m_process = a_process;
        }

        public event Action<IVDSearchWorker, RfcSearchResultEntry> OnNewResult;
        public event Action<IVDSearchWorker, VDSearchWorker_State> OnStateChange;

        public VDSearchWorker_State State { get; private set; }
        public object UserInfo { get; set; }

        public void Reset()
        {
            State = VDSearchWorker_State.Idle;
        }

        private void SetState(VDSearchWorker_State a_state)
        {
            State = a_state;
            OnStateChange?.Invoke(this, a_state);
        }

        public void Execute(List<RfcSearchRequest> a_requests)
        {
            SetState(VDSearchWorker_State.Processing);
            List<RfcSearchResultEntry> entries;
            try
            {
                entries = a_requests.SelectMany(m_process.Search).ToList();
            }
            catch (Exception)
            {
                SetState(VDSearchWorker_State.Failed);
                return;
            }
            foreach (RfcSearchResultEntry entry in entries)
                OnNewResult?.Invoke(this, entry);
            SetState(VDSearchWorker_State.Finished);
        }
    }

    public abstract class VDServerSingleProcessSingleSessionEngineAdapterBase
    {
        private readonly string m_processFile;
        private VDAdapterSerial m_configuration;
        private object m_process;

        protected VDServerSingleProcessSingleSessionEngineAdapterBase(IVDVirtualDirectory a_vd, IATLoggingEx a_logger, string a_processFile)
        {
            VirtualDirectory = a_vd;
            Logger = a_logger;
            m_processFile = a_processFile;
        }

        public IVDVirtualDirectory VirtualDirectory { get; private set; }
        public IATLoggingEx Logger { get; private set; }
        public IATLoggingEx ProcessLogging { get; set; }
        public VDAdapterState State { get; protected set; }
        public string LastError { get; private set; } = string.Empty;

        public abstract string GetProxyType();
        public abstract string GetAdapterType();
        public abstract ATGuid Guid { get; }
        public abstract string Name { get; }
        public abstract string DisplayName { get; }
        public abstract VDAccessControlList Acl { get; }
        public abstract ATGuid DialParamGuid { get; }
        public abstract bool Autostart { get; }
        public abstract VDAdapterCache Cache { get; }
        public abstract string Classification { get; }
        public abstract int Priority { get; }
        public abstract bool UseFuzzySearch { get; }
        public abstract int IconIndex { get; }
        public abstract string CreateNewData { get; }
        public abstract Dictionary<string, VDMapping> Mapping { get; }
        public abstract IVDIndexStrategy IndexStrategy { get; }
        public abstract VDPrincipal CreateNewPrincipalForSearch(VDPrincipal a_principalBase);
        public abstract List<IVDSearchWorker> GetRunningIndexScanSearchWorkers();
        public abstract IVDAdapterAdminConfig GetAdapterConfig();

        protected void SetLastError(string a_error)
        {
            LastError = a_error;
        }

        protected void ResetLastError()
        {
            LastError = string.Empty;
        }

        public virtual void SetConfiguration(VDAdapterSerial a_configuration)
        {
            m_configuration = a_configuration;
        }

        public VDAdapterSerial GetConfiguration()
        {
            return m_configuration;
        }

        public virtual void BeginInitialize()
        {
        }

        public virtual void BeginDeinitialize()
        {
        }

        /// <summary>
        /// The host activates the adapter.
        /// </summary>
        public void ActivateAdapter()
        {
            Activate();
        }

        /// <summary>
        /// The host deactivates the adapter.
        /// </summary>
        public void DeactivateAdapter()
        {
            Deactivate();
        }

        /// <summary>
        /// Starts the worker process and sends it the configuration.
        /// </summary>
        protected virtual void Activate()
        {
            m_process = VDProcessLoader.Start(m_processFile);
            ((IVDAdapterAdminConfigProcess)m_process).SetConfiguration(m_configuration);
            State = VDAdapterState.Activated;
        }

        protected virtual void Deactivate()
        {
            m_process = null;
            State = VDAdapterState.Inactivated;
        }

        public virtual void CleanUp()
        {
            m_process = null;
        }

        protected IVDSearchWorker CreateSearchWorker()
        {
            return new VDSearchWorkerSingleProcess((IVDSearchProcess)m_process);
        }

        protected RfcSearchRequest CreateSearchRequestForIndex()
        {
            return new RfcSearchRequest();
        }

        public virtual XElement CreateConfigXml()
        {
            return new XElement("Adapter", new XAttribute("type", GetAdapterType()), new XAttribute("name", Name));
        }
    }

    public abstract class VDServerConfigAutoConnectionAdapterBase2<T> : IVDAdapterAdminConfig where T : class
    {
        private readonly string m_processFile;
        private T m_connection;

        protected VDServerConfigAutoConnectionAdapterBase2(IVDVirtualDirectory a_vd, VDAdapterSerial a_adapterSerial, string a_processFile, object a_callbackObject, IATLoggingEx a_logger)
        {
            m_processFile = a_processFile;
            ProcessLogging = a_logger;
        }

        public IATLoggingEx ProcessLogging { get; set; }
        public bool IsProxyMonitoringActive { get; set; }

        public abstract string GetProxyType();
        public abstract VDAdapterSerial GetConfiguration();
        public abstract ATGuid Guid { get; }
        public abstract string AdapterType { get; }
        public abstract string Name { get; set; }
        public abstract string DisplayName { get; set; }
        public abstract string Description { get; set; }
        public abstract VDAccessControlList Acl { get; set; }
        public abstract ATGuid DialParamGuid { get; set; }
        public abstract bool Autostart { get; set; }
        public abstract VDAdapterCache Cache { get; set; }
        public abstract string Classification { get; set; }
        public abstract int Priority { get; set; }
        public abstract bool UseFuzzySearch { get; set; }
        public abstract string DbApplicaton { get; set; }
        public abstract void SetConfigValue(string a_paramName, string a_paramValue);
        public abstract string[] GetMappingKeys();
        public abstract VDMapping GetCurrentMapping(string a_mappingKey);
        public abstract void SetCurrentMapping(string a_mappingKey, VDMapping a_mapping);
        public abstract void VerifyMapping(string a_mappingKey, VDMapping a_mapping);
        public abstract VDMapping GetDefaultMapping(string a_mappingKey);
        public abstract IVDColumn[] GetSourceColumns(string a_mappingKey, string a_sid);
        public abstract VDRecord GetNextSourceData(string a_mappingKey, string a_sid);
        public abstract bool SendActualConfigurationIfNeeded();
        public abstract bool InitializeSourceDataConnection(string a_mappingKey);
        public abstract bool Initialize(bool a_callByConfigProxy);
        public abstract void Deinitialize(bool a_callConfigProxy);
        protected abstract bool SendConfiguration(VDAdapterSerial a_adapterSerial);
        protected abstract bool SendConfiguration();

        public virtual void SetConfiguration(XElement a_configXml)
        {
        }

        /// <summary>
        /// The host's generic settings for a strategy type.
        /// </summary>
        public virtual IVDTransferStrategySettings CreateTSSFromXml(string a_strategyType, XElement a_config)
        {
            return new VDTransferStrategySettings(a_strategyType, a_config);
        }

        public void BeginInitialize()
        {
            m_connection = (T)VDProcessLoader.Start(m_processFile);
        }

        public void BeginDeinitialize()
        {
            m_connection = null;
        }

        public T Connection()
        {
            if (m_connection == null)
                throw new InvalidOperationException(m_processFile + " is not started.");
            return m_connection;
        }

        protected bool SendConfiguration(VDAdapterSerial a_adapterSerial, bool a_force)
        {
            ((IVDAdapterAdminConfigProcess)Connection()).SetConfiguration(a_adapterSerial);
            return true;
        }
    }
}
