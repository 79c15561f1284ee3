/*
 * Connects a private, per-user Notes data source to the virtual directory and keeps a per-user
 * index of its entries through a VDIndexStrategyCSPA. When the strategy schedules a user,
 * IndexStrategyOnScheduleProc creates a single-process search worker and tracks it in
 * m_indexScanSearchWorkers under m_lockWorkerList. It hooks the worker's events and runs an index
 * search whose principal carries that user's NotesPrivateIdentity. Each result entry goes to the
 * strategy through AddContact. A finished or failed state removes the worker, reports ScanFinished
 * or ScanAborted, and unhooks its handlers. SetConfiguration must succeed before the lifecycle
 * calls, because those calls and most properties read Configuration and m_indexStrategy; Activate
 * starts the identity manager and worker pool, and Deactivate and CleanUp stop them through
 * CleanUpNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.ExternalProcess.Server;
using CALBEREL.Atlas.VDir.Extensions;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// A single-process, single-session engine adapter that also implements the admin interface
    /// IVDAdapterAdminNotesPriv; identity and configuration details come from the Notes-specific
    /// helpers referenced below.
    /// </summary>
    public class VDAdapterNotesPriv : VDServerSingleProcessSingleSessionEngineAdapterBase, IVDAdapterAdminNotesPriv
    {
        #region Members & Constructor
        /// <summary>
        /// Passed to ATThreadPool together with 1 as the two worker-count arguments of the index
        /// worker pool.
        /// </summary>
        private const int MaxConcurrentIndexWorker = 2;
        /// <summary>
        /// Stays null until the first SetConfiguration reaches InitIndexStrategy; later
        /// configurations reuse the same instance.
        /// </summary>
        private VDIndexStrategyCSPA m_indexStrategy;
        /// <summary>
        /// Set when a configuration is applied to an existing strategy; Activate consumes it by
        /// rescanning the index once and clearing it.
        /// </summary>
        private bool m_isIndexRebuildRequired = false;
        /// <summary>
        /// Started by StartIndexWorkerPool during Activate and stopped by CleanUpNotes with a
        /// bounded wait.
        /// </summary>
        private readonly ATThreadPool m_indexWorkerPool = new ATThreadPool(1, MaxConcurrentIndexWorker, "VDAdapterNotesPriv_IndexWorkerPool");
        private readonly object m_lockWorkerList = new object();
        /// <summary>
        /// Workers are added when a user scan starts, removed when a worker reports finished or
        /// failed, and dropped wholesale on each Activate; every access takes m_lockWorkerList.
        /// </summary>
        private readonly List<IVDSearchWorker> m_indexScanSearchWorkers = new List<IVDSearchWorker>();
        /// <summary>
        /// Started with the Notes settings in Activate, stopped in CleanUpNotes, and asked for an
        /// identity whenever a principal lacks one of UserIdentityType.
        /// </summary>
        private readonly NotesPrivateIdentityManager m_identityManager;
        /// <summary>
        /// Empty until a configuration supplies the name, so earlier log lines carry an empty
        /// prefix.
        /// </summary>
        private string m_nameForLog;
        /// <summary>
        /// Null until SetConfiguration deserializes one; the overriding properties below read it
        /// without a null check.
        /// </summary>
        public NotesPrivConfiguration Configuration { get; private set; }

        public VDAdapterNotesPriv(IVDVirtualDirectory a_vd) :
            base(a_vd, Log.NotesPriv, NotesPrivDefines.ExternalProcessFile)
        {
            m_identityManager = new NotesPrivateIdentityManager();
            m_nameForLog = string.Empty;
        }
        #endregion

        #region identity type
        /// <summary>
        /// The key used both to look up identities on principals and to tell the index strategy
        /// which identity type it works with.
        /// </summary>
        private string UserIdentityType { get { return NotesPrivateIdentity.IdentityType; } }
        #endregion      

        #region IVDAdapterEngine Implementierung
        public override string GetProxyType()
        {
            // Same literal as GetAdapterType, so proxy and adapter type always match.
            return "NOTES_PRIVATE";
        }

        public override ATGuid Guid
        {
            get { return Configuration.Guid; }
        }

        public override string GetAdapterType()
        {
            return "NOTES_PRIVATE";
        }
      

        public override string Name
        {
            get { return Configuration.Name; }
        }

        public override string DisplayName
        {
            get { return Configuration.DisplayName; }
        }

        public override VDAccessControlList Acl
        {
            get { return Configuration.Acl; }
        }

        public override ATGuid DialParamGuid
        {
            get { return Configuration.DialParamGuid; }
        }

        public override bool Autostart
        {
            get { return Configuration.Autostart; }
        }

        public override VDAdapterCache Cache
        {
            get { return Configuration.Cache; }
        }

        public override string Classification
        {
            get { return Configuration.Classification; }
        }

        public override int Priority
        {
            get { return Configuration.Priority; }
        }

        public override bool UseFuzzySearch
        {
            get { return Configuration.UseFuzzySearch; }
        }

        public override int IconIndex
        {
            // Fixed icon slot for this adapter type, independent of the configuration.
            get { return 2; }
        }

        public override string CreateNewData
        {
            // Joins four fields with "|": database filename, the server name as reduced by
            // NotesLinkBuilder.ExtractServername, the type literal with its underscores removed,
            // and the form name, giving a value of the form "db|server|NOTESPRIVATE|form".
            get { return Configuration.NotesConfig.DatabaseFilename + "|" + NotesLinkBuilder.ExtractServername(Configuration.NotesConfig.Servername) + "|" + "NOTES_PRIVATE".Replace("_", "") + "|" + Configuration.NotesConfig.FormularName; }
        }

        public override void SetConfiguration(VDAdapterSerial a_configuration)
        {
            // The base runs first and the last error is cleared, so an error left over from an
            // earlier configuration does not survive a successful one.
            base.SetConfiguration(a_configuration);
            SetLastError(String.Empty);
            try
            {
                // Configuration is assigned before CheckValidation runs, so a configuration that
                // fails validation still remains in this property.
                Configuration = VDAdapterConfiguration<NotesPrivConfiguration>.Deserialize(a_configuration);
                Configuration.NotesConfig.CheckValidation();
                m_nameForLog = Configuration.GetNameForLog();

                // Runs after m_nameForLog is set so strategy setup logs with the adapter's name.
                InitIndexStrategy();
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR("VDAdapterNotesPrivEngine." + nameof(SetConfiguration), ex);
                SetLastError(ResX.Ids_Log_Ex_DeserializingConfiguration(ex.Message));
                State = VDAdapterState.ConfigurationError;
            }
        }
       
        /// <summary>
        /// The first call creates the strategy and subscribes its two events exactly once; any
        /// later call only flags a rebuild for the next Activate. Both paths then push the current
        /// index configuration and identity type into the strategy.
        /// </summary>
        private void InitIndexStrategy()
        {
            if (m_indexStrategy == null)
            {
                m_indexStrategy = new VDIndexStrategyCSPA();
                m_indexStrategy.OnUserSchedule += m_indexStrategy_OnUserSchedule;
                m_indexStrategy.OnPopulatePrincipal += m_indexStrategy_OnPopulatePrincipal;
            }
            else
            {
                m_isIndexRebuildRequired = true;
            }

            m_indexStrategy.SetConfiguration(this, Configuration.IndexConfig, UserIdentityType);

        }

        /// <summary>
        /// Ignores a missing user or UserId; otherwise it starts the scan synchronously on the
        /// strategy's calling thread, stamped with the current time.
        /// </summary>
        private void m_indexStrategy_OnUserSchedule(VDIndexUserInfoCSPA a_userInfo)
        {
            if (a_userInfo == null || a_userInfo.UserId == null)
            {
                return;
            }

            if(Log.NotesPriv.IsDebugEnabled)
                Log.NotesPriv.LOG_DEBUG("VDAdapterNotesPrivEngine." + nameof(m_indexStrategy_OnUserSchedule), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Der Indexabgleich für " + a_userInfo.UserId + " wurde gestartet."));
            IndexStrategyOnScheduleProc(a_userInfo, DateTime.Now);
        }

        /// <summary>
        /// Wraps the identity manager so that any exception is logged and turned into null, which
        /// callers treat the same as having no user information.
        /// </summary>
        private IVDIdentity createNotesIdentity(VDPrincipal a_principal)
        {
            IVDIdentity identity = null;
            try
            {
                identity = m_identityManager.CreateNotesIdentity(a_principal, m_nameForLog);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, "VDAdapterNotesPrivEngine." + nameof(createNotesIdentity) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
                identity = null;
            }
            return identity;
        }

        /// <summary>
        /// Leaves a principal untouched if it already holds an identity of UserIdentityType;
        /// otherwise it tries to attach a newly created one. A failed creation is only logged, and
        /// only when debug logging is on.
        /// </summary>
        private void m_indexStrategy_OnPopulatePrincipal(VDPrincipal a_principal)
        {
            bool isDebugEnabled = Log.NotesPriv.IsDebugEnabled;
            if (isDebugEnabled)
            {
                Log.NotesPriv.LOG_DEBUGHIGH("Engine." + nameof(m_indexStrategy_OnPopulatePrincipal), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "try to get notes identity..."));
            }

            IVDIdentity identityNotes = a_principal.GetIdentity(UserIdentityType);
            if (identityNotes != null)
            {
                return;
            }

            //Wenn keine Identity vorhanden, dann das richtige Notes User-Datenfile zuordnen
            identityNotes = createNotesIdentity(a_principal);
            if (identityNotes != null)
            {
                a_principal.AddIdentity(identityNotes);
                if (isDebugEnabled)
                {
                    string text = "private notes identity created (" + (identityNotes.Id ?? "null") + ").";
                    Log.NotesPriv.LOG_DEBUGHIGH("Engine." + nameof(m_indexStrategy_OnPopulatePrincipal), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, text));
                }
            }
            else if (isDebugEnabled)
            { 
                Log.NotesPriv.WARNING(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Engine." + nameof(m_indexStrategy_OnPopulatePrincipal) + ": No user information!"));
            }
        }

        /// <summary>
        /// Returns a fresh principal that carries only the Notes identity: the base principal's own
        /// identity if it has one, otherwise a newly created one. The base principal is never
        /// modified, and if no identity can be found or created the returned principal is empty.
        /// </summary>
        public override VDPrincipal CreateNewPrincipalForSearch(VDPrincipal a_principalBase)
        {
            VDPrincipal principal = new VDPrincipal();

            bool isDebugEnabled = Log.NotesPriv.IsDebugEnabled;
            if (isDebugEnabled)
            {
                Log.NotesPriv.LOG_DEBUGHIGH("Engine." + nameof(CreateNewPrincipalForSearch), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "try to get notes identity..."));
            }

            IVDIdentity identityNotes = a_principalBase.GetIdentity(UserIdentityType);
            if (identityNotes == null)
            {
                //Wenn keine Identity vorhanden, dann das richtige Notes User-Datenfile zuordnen
                identityNotes = createNotesIdentity(a_principalBase);
            }

            if (identityNotes != null)
            {
                principal.AddIdentity(identityNotes);
                if (isDebugEnabled)
                {
                    string text = "private notes identity created (" + (identityNotes.Id ?? "null") + ").";
                    Log.NotesPriv.LOG_DEBUGHIGH("Engine." + nameof(CreateNewPrincipalForSearch), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, text));
                }
            }
            else if (isDebugEnabled)
            {
                Log.NotesPriv.WARNING(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Engine." + nameof(CreateNewPrincipalForSearch) + ": No user information!"));
            }

            return principal;
        }

        /// <summary>
        /// Copies the workers in the Processing state while holding the lock, so callers can
        /// iterate the result without racing additions and removals.
        /// </summary>
        public override List<IVDSearchWorker> GetRunningIndexScanSearchWorkers()
        {
            List<IVDSearchWorker> result = new List<IVDSearchWorker>();
            lock (m_lockWorkerList)
            {
                result.AddRange(m_indexScanSearchWorkers.Where(a_indexScanSearchWorker => a_indexScanSearchWorker != null && a_indexScanSearchWorker.State == VDSearchWorker_State.Processing));
            }
            return result;
        }

        /// <summary>
        /// Serializes the whole configuration on each access and returns only its Mapping
        /// dictionary.
        /// </summary>
        public override Dictionary<string, VDMapping> Mapping { get { return Configuration.Serialize().Mapping; } }


        public override IVDAdapterAdminConfig GetAdapterConfig()
        {
            // Builds the admin view from the currently serialized configuration and a new process
            // service, and starts its initialization before handing it out.
            VDAdapterConfigNotesPriv result = new VDAdapterConfigNotesPriv(VirtualDirectory, GetConfiguration(), new VDirProcessService());
            result.BeginInitialize();
            return result; 
        }
        #endregion

        #region internal Methods & Properties

        /// <summary>
        /// On success the state becomes Idle; any exception from the base or from the index
        /// strategy is logged, kept as the last error, and sets the state to Error instead of
        /// propagating.
        /// </summary>
        public override void BeginInitialize()
        {
            try
            {
                ResetLastError();
                base.BeginInitialize();
                m_indexStrategy.Initialize();
                State = VDAdapterState.Idle;
            }
            catch (Exception ex)
            {
                logError(ex);
                SetLastError( ex.Message);
                State = VDAdapterState.Error;
            }
        }

        public override void BeginDeinitialize()
        {
            // The state ends as Deinitialized whatever happens, but the last error is reset only
            // when both the base and the strategy deinitialize without throwing.
            try
            {
                base.BeginDeinitialize();
                m_indexStrategy.Deinitialize();
                ResetLastError();
            }
            catch (Exception ex)
            {
                logError(ex);
            }
            finally
            {
                State = VDAdapterState.Deinitialized;
            }
        }

        /// <summary>
        /// Order matters: logging is bound first, then the call waits for other adapters' delayed
        /// start, then the base activates. Leftover workers are dropped next, and only then are the
        /// identity manager and worker pool started, so index scans scheduled by a rescan find both
        /// running.
        /// </summary>
        protected override void Activate()
        {
            try
            {
                ProcessLogging = Log.NotesPriv;

                // #43954: check DelayedStart
                DelayedStartSync.Instance.WaitUntilOtherAdapterFinishedDelay(Log.NotesPriv, m_nameForLog);

                base.Activate();

                lock (m_lockWorkerList)
                {
                    // Handlers are detached before the list is cleared, so workers from an earlier
                    // activation can no longer call back into this adapter.
                    m_indexScanSearchWorkers.ForEach(unregisterSearchWorkerEvents);
                    m_indexScanSearchWorkers.Clear();
                }

                m_identityManager.Start(Configuration.NotesConfig);
                StartIndexWorkerPool();

                // The flag is cleared only after RescanIndex returns; if the rescan throws, the
                // flag stays set and the next Activate tries again.
                if (m_isIndexRebuildRequired && m_indexStrategy != null)
                {
                    m_indexStrategy.RescanIndex();
                    m_isIndexRebuildRequired = false;
                }

            }
            catch (Exception ex)
            {
                // A failed activation stops the identity manager and worker pool, logs the
                // exception and leaves the adapter in Error without rethrowing.
                State = VDAdapterState.Inactivated;
                SetLastError(ex.Message);
                CleanUpNotes();
                Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, "VDAdapterNotesPrivEngine." + nameof(Activate) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
                State = VDAdapterState.Error;
            }
        }

        protected override void Deactivate()
        {
            try
            {
                // The base deactivates before the Notes resources are released; exceptions from
                // either are logged and swallowed.
                base.Deactivate();
                CleanUpNotes();
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, nameof(VDAdapterNotesPriv) + "." + nameof(Deactivate) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        public override void CleanUp()
        {
            try
            {
                // Same order as Deactivate: base cleanup first, then the Notes resources, with any
                // exception logged rather than thrown.
                base.CleanUp();
                CleanUpNotes();
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, nameof(VDAdapterNotesPriv) + "." + nameof(CleanUp) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        /// <summary>
        /// Only warns on failure, so it can run from Activate's error path and from shutdown
        /// without raising a second exception.
        /// </summary>
        private void CleanUpNotes()
        {
            try
            {
                m_identityManager.Stop();
                // The pool is stopped only if it was started, waiting at most 10 seconds, which is
                // 10000 milliseconds.
                if (m_indexWorkerPool.IsStarted)
                    m_indexWorkerPool.StopAndWait((int)TimeSpan.FromSeconds(10).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_WARNING(ATLogEventType.Warning, nameof(VDAdapterNotesPriv) + "." + nameof(CleanUpNotes) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        private void logError(Exception a_ex)
        {
            Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, nameof(VDAdapterNotesPriv), VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, a_ex.ToString()));
        }

        /// <summary>
        /// Starts the pool only once across activations and rethrows any start failure so that
        /// Activate moves the adapter into Error.
        /// </summary>
        private void StartIndexWorkerPool()
        {
            try
            {
                if (!m_indexWorkerPool.IsStarted)
                    m_indexWorkerPool.Start();
            }
            catch (Exception ex)
            {
                Log.NotesPriv.LOG_ERROR(ATLogEventType.Exception, nameof(VDAdapterNotesPriv) + "." + nameof(StartIndexWorkerPool) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Null until a configuration has been applied.
        /// </summary>
        public override IVDIndexStrategy IndexStrategy
        {
            get { return m_indexStrategy; }
        }

        /// <summary>
        /// Create a xml artefact with an identifying mark for the adapter.
        /// </summary>
        /// <returns>A xml artefact which contains the configuration.</returns>
        public override XElement CreateConfigXml()
        {
            // The adapter's own configuration element is appended as a child of the base element.
            XElement result = base.CreateConfigXml();
            result.Add(Configuration.CreateConfigXml());
            return result;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The state must be a VDIndexUserInfoCSPA, and any other object is ignored. If the adapter
        /// is not Activated, the strategy is told at once that the scan was aborted, so it does not
        /// wait for a result.
        /// </summary>
        private void IndexStrategyOnScheduleProc(object a_state, DateTime a_requestEnqueueTime)
        {
            VDIndexUserInfoCSPA scanUserInfo = a_state as VDIndexUserInfoCSPA;

            if (scanUserInfo == null) return;

            if (State != VDAdapterState.Activated)
            {
                m_indexStrategy.ScanAborted(scanUserInfo);
                return;
            }

            IVDSearchWorkerSingleProcess searchWorker = null;

            // Creating, resetting, listing and hooking the worker happen under the same lock that
            // the state-change handler uses to remove it.
            lock (m_lockWorkerList)
            {
                // If the base does not supply a single-process worker, no search is run for this
                // user.
                searchWorker = CreateSearchWorker() as IVDSearchWorkerSingleProcess;
                if (searchWorker != null)
                {
                    searchWorker.Reset();
                    m_indexScanSearchWorkers.Add(searchWorker);
                    RegisterSearchWorkerEvents(searchWorker);
                    // The user info is stored on the worker so that the result and state handlers
                    // can tell which user's scan an event belongs to.
                    searchWorker.UserInfo = scanUserInfo;
                    Log.NotesPriv.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "CreateSearchRequestForIndex UserInfo: " + scanUserInfo.UserId));
                }
            }

            // Execute runs after the lock is released, so the worker list is not held for the
            // duration of the search.
            if (searchWorker != null)
                searchWorker.Execute(new List<RfcSearchRequest>() { CreateSearchRequestForIndex(scanUserInfo) });
        }

        /// <summary>
        /// Builds the base index request and replaces its principal with one holding only this
        /// user's NotesPrivateIdentity. A missing user yields an empty principal plus a warning.
        /// Exceptions are logged and rethrown to the scheduler path.
        /// </summary>
        private RfcSearchRequest CreateSearchRequestForIndex(VDIndexUserInfoCSPA a_userInfo)
        {
            try
            {
                VDPrincipal principal = new VDPrincipal();
                if (a_userInfo != null)
                {
                    Log.NotesPriv.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "CreateSearchRequestForIndex: " + a_userInfo.UserId));
                    NotesPrivateIdentity identity = new NotesPrivateIdentity(a_userInfo.UserId, true);
                    principal.AddIdentity(identity);
                }
                else
                {
                    Log.NotesPriv.WARNING(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "CreateSearchRequestForIndex: No user information!"));
                }

                RfcSearchRequest searchRequestForIndex = base.CreateSearchRequestForIndex();
                searchRequestForIndex.Principal = principal;
                return searchRequestForIndex;
            }
            catch (Exception ex)
            {
                Logger.ERROR(ex, null, ATLogLevel.Error);
                throw;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Gives a log-friendly text for a user info and distinguishes a null object from a null
        /// UserId.
        /// </summary>
        private static string debugToString(VDIndexUserInfoCSPA uinfo)
        {
            if (uinfo == null)
                return "IndexUserInfo null";
            if (uinfo.UserId == null)
                return "IndexUserInfo.UserId null";

            return string.Format("IndexUserInfo.UserId({0})", uinfo.UserId);
        }

        private static string debugToString(RfcSearchResultEntry entry)
        {
            if (entry == null)
                return "null";

            string s = entry != null ? entry.ToString() : "";
            // Keeps at most the first 50 characters: a 120-character entry text logs as its first
            // 50, and an empty text logs as "null".
            string d = string.IsNullOrEmpty(s) ? "null" : s.Substring(0, s.Length < 50 ? s.Length : 50); // wg. der Geschwindigkeit nicht entry.ToString(false) sondern kurz entry.ToString()             

            return d;
        }

        /// <summary>
        /// The user is taken from the worker that raised the event; failures in the debug logging
        /// are caught, so every entry still reaches AddContact.
        /// </summary>
        private void indexScanSearchWorker_OnNewResult(IVDSearchWorker a_worker, RfcSearchResultEntry a_resultEntry)
        {
            VDIndexUserInfoCSPA userInfo = ((IVDSearchWorkerSingleProcess)a_worker).UserInfo as VDIndexUserInfoCSPA;
            try
            {
                if (Log.NotesPriv.IsDebugEnabled)
                {
                    string text = "User=" + debugToString(userInfo) + " Result=" + debugToString(a_resultEntry);
                    Log.NotesPriv.LOG_DEBUGHIGH(nameof(indexScanSearchWorker_OnNewResult) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, text));
                }
            }
            catch (Exception ex)
            {
                Log.NotesPriv.ERROR(ex, null, ATLogLevel.Error);
            }

            m_indexStrategy.AddContact(a_resultEntry, userInfo);
        }

        /// <summary>
        /// Anything other than a VDIndexUserInfoCSPA is ignored; otherwise the strategy is told the
        /// user's scan completed.
        /// </summary>
        private void onScanFinished(object objIndexUserInfo)
        {
            VDIndexUserInfoCSPA userInfo = objIndexUserInfo as VDIndexUserInfoCSPA;
            if (userInfo == null) return;

            m_indexStrategy.ScanFinished(userInfo);
        }

        /// <summary>
        /// Anything other than a VDIndexUserInfoCSPA is ignored; otherwise the strategy is told the
        /// user's scan was aborted.
        /// </summary>
        private void onScanFailed(object objIndexUserInfo)
        {
            VDIndexUserInfoCSPA userInfo = objIndexUserInfo as VDIndexUserInfoCSPA;
            if (userInfo == null) return;

            m_indexStrategy.ScanAborted(userInfo);
        }

        /// <summary>
        /// Bundles the adapter, user and worker into one object so the static completion handlers
        /// can take a single object argument.
        /// </summary>
        internal class OnScanArgs
        {
            public VDAdapterNotesPriv Instance;
            public VDIndexUserInfoCSPA UserInfo;
            public IVDSearchWorker Worker;

            internal OnScanArgs(VDAdapterNotesPriv instance, VDIndexUserInfoCSPA userInfo, IVDSearchWorker worker)
            {
                Instance = instance;
                UserInfo = userInfo;
                Worker   = worker;
            }

            /// <summary>
            /// Only the adapter reference is checked; a null user or worker is passed on, and the
            /// called methods ignore it.
            /// </summary>
            public bool IsValid()
            {
                if( Instance == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Strategy errors are logged rather than thrown, so the worker's handlers are detached
        /// even when ScanFinished fails.
        /// </summary>
        private static void onScanFinishedEx(object objArgs)
        {
            OnScanArgs args = objArgs as OnScanArgs;
            if (args == null) 
                return;

            if (!args.IsValid())
                return;

            VDAdapterNotesPriv t = args.Instance;
            try
            {
                t.onScanFinished(args.UserInfo);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.ERROR(ex, null, ATLogLevel.Error);
            }
            t.unregisterSearchWorkerEvents(args.Worker);
        }

        /// <summary>
        /// Mirrors onScanFinishedEx for failed scans: the abort is reported, its errors are logged,
        /// and the worker is unhooked afterwards in every case.
        /// </summary>
        private static void onScanFailedEx(object objArgs)
        {
            OnScanArgs args = objArgs as OnScanArgs;
            if (args == null) 
                return;

            if (!args.IsValid())
                return;

            VDAdapterNotesPriv t = args.Instance;
            try
            {
                t.onScanFailed(args.UserInfo);
            }
            catch (Exception ex)
            {
                Log.NotesPriv.ERROR(ex, null, ATLogLevel.Error);
            }
            t.unregisterSearchWorkerEvents(args.Worker);
        }

        /// <summary>
        /// Every state change is logged; only a finished or a failed state acts. Such a state
        /// removes the worker from the tracked list under the lock and then reports to the strategy
        /// and unhooks the worker outside it.
        /// </summary>
        private void indexScanSearchWorker_OnStateChange(IVDSearchWorker a_worker, VDSearchWorker_State a_state)
        {
            String text = "SearchWorker new state(" + a_state.ToString() + ")";
            Log.NotesPriv.LOG_DEBUGHIGH("VDAdapterNotesPrivEngine." + nameof(indexScanSearchWorker_OnStateChange) + "()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, text));
            if (a_worker == null) return;

            IVDSearchWorkerSingleProcess searchWorkerHelper = a_worker as IVDSearchWorkerSingleProcess;
            if (searchWorkerHelper == null) return;

            VDIndexUserInfoCSPA userInfo = searchWorkerHelper.UserInfo as VDIndexUserInfoCSPA;
            // A finished state is checked before a failed one, so a state that satisfies both is
            // reported as finished.
            if (a_state.IsScanFinished())
            {
                lock (m_lockWorkerList)
                {
                    m_indexScanSearchWorkers.Remove(a_worker);
                }

                // Mt. #40622 wir verlassen uns jetzt auf die (ab Notes7) jetzt von isScanFinished() garantierte
                //            Thread-Unabhaengigkeit der Notes-API

                onScanFinishedEx(new OnScanArgs(this, userInfo, a_worker));
            }
            else if (a_state.IsScanFailed())
            {
                lock (m_lockWorkerList)
                {
                    m_indexScanSearchWorkers.Remove(a_worker);
                }

                onScanFailedEx(new OnScanArgs(this, userInfo, a_worker));
            }
        }

        /// <summary>
        /// Ignores null; hooks both the result and the state-change handlers so that each scan
        /// worker feeds the index strategy.
        /// </summary>
        private void RegisterSearchWorkerEvents(IVDSearchWorker a_searchWorker)
        {
            if (a_searchWorker == null) return;
            a_searchWorker.OnNewResult += indexScanSearchWorker_OnNewResult;
            a_searchWorker.OnStateChange += indexScanSearchWorker_OnStateChange;
        }

        /// <summary>
        /// Ignores null and detaches the same two handlers that RegisterSearchWorkerEvents
        /// attached.
        /// </summary>
        private void unregisterSearchWorkerEvents(IVDSearchWorker a_searchWorker)
        {
            if (a_searchWorker == null) return;
            a_searchWorker.OnNewResult -= indexScanSearchWorker_OnNewResult;
            a_searchWorker.OnStateChange -= indexScanSearchWorker_OnStateChange;
        }
        #endregion
    }
}
