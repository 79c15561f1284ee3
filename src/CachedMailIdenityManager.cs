/*
 * Resolves a principal's mail address. It asks the host user manager first, when that source is
 * switched on and the principal has a user identity, and then the directory by Windows SID, when
 * that source is on and nothing was found yet. Results are cached under a key built from the user
 * id and the SID until the timeout runs out. Start sets the switches and empties the cache; before
 * Start every switch is off, so each lookup returns an empty string. Empty results are never
 * cached, so a failed lookup is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.VDir.Adapter.Notes.Authentification;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir.Adapter
{
    /// <summary>
    /// Finds a principal's mail through the host's user manager and/or the directory, and keeps
    /// what it found for the cache timeout.
    /// </summary>
    public class CachedMailIdenityManager
    {
        /// <summary>
        /// Each value is the mail and the UTC time it was stored. The lock on this dictionary also
        /// guards the four settings below.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, DateTime>> m_cache = new Dictionary<string, Tuple<string, DateTime>>();
        private bool m_byAD;
        private bool m_byUserManager;
        private bool m_cacheEnabled;
        private TimeSpan m_cacheTimeout;

        public void Start(bool a_byAD, bool a_byUserManager, bool a_cacheEnabled, int a_cacheTimeoutInMin)
        {
            lock (m_cache)
            {
                m_byAD = a_byAD;
                m_byUserManager = a_byUserManager;
                m_cacheEnabled = a_cacheEnabled;
                m_cacheTimeout = TimeSpan.FromMinutes(a_cacheTimeoutInMin);
                m_cache.Clear();
            }
        }

        public void Stop()
        {
            lock (m_cache)
                m_cache.Clear();
        }

        public string GetMailIdentity(VDPrincipal a_principal)
        {
            IVDIdentity user = a_principal.GetIdentity(VDHostIdentity.TypeUser);
            IVDIdentity windows = a_principal.GetIdentity(VDHostIdentity.TypeWindowsSid);
            // For example, user id "u1" with no SID gives the key "u1|", so principals with the
            // same ids share one entry.
            string key = (user != null ? user.Id : string.Empty) + "|" + (windows != null ? windows.Id : string.Empty);

            Tuple<string, DateTime> cached;
            lock (m_cache)
            {
                // An entry expires once its age reaches the timeout. Expired entries stay until
                // they are overwritten or Start or Stop clears them.
                if (m_cacheEnabled && m_cache.TryGetValue(key, out cached) && DateTime.UtcNow - cached.Item2 < m_cacheTimeout)
                    return cached.Item1;
            }

            string mail = string.Empty;
            if (m_byUserManager && user != null)
                mail = GetMailFromUserManager(new ATGuid(new Guid(user.Id)));
            if (m_byAD && string.IsNullOrEmpty(mail) && windows != null)
                mail = ADAccessHelper.GetMailFromSid(windows.Id);

            lock (m_cache)
            {
                if (m_cacheEnabled && !string.IsNullOrEmpty(mail))
                    m_cache[key] = Tuple.Create(mail, DateTime.UtcNow);
            }
            return mail;
        }

        /// <summary>
        /// Any exception, including a null Email, is logged as a warning and turns into an empty
        /// string, so the directory lookup can still run.
        /// </summary>
        private static string GetMailFromUserManager(ATGuid a_userGuid)
        {
            try
            {
                IATUserManager userManager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager) as IATUserManager;
                if (userManager != null)
                    return userManager.UserGet(a_userGuid, ATUserIncludeFlag.Basic, false, ATUserIncludeFlag.None).Email.Trim();
            }
            catch (Exception ex)
            {
                Notes.Log.NotesPriv.LOG_WARNING("CachedMailIdenityManager.GetMailFromUserManager", ex);
            }
            return string.Empty;
        }
    }
}
