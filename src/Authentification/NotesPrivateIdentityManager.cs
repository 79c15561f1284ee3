/*
 * Produces a private identity, keyed by mail address, for an existing principal by way of a cached
 * mail lookup. CreateNotesIdentity returns nothing until Start has run, and a flag makes repeated
 * Start or Stop calls do nothing. An identity of this type already on the principal is returned as
 * is; otherwise the looked-up mail seeds a new one.
 */
using System;
using System.Security.Principal;
using CALBEREL.Atlas.VDir.Adapter;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Authentification
{
	public class NotesPrivateIdentityManager
	{
		private CachedMailIdenityManager m_cachedMailPrivateIdenityManager;
		private bool m_isStarted;

		public NotesPrivateIdentityManager()
		{
			m_cachedMailPrivateIdenityManager = new CachedMailIdenityManager();
			m_isStarted = false;
		}

		public void Start(NotesPrivConfig a_config)
		{
			if (m_isStarted)
			{
				return;
			}

			// The configuration is applied only here, so a later Start with other settings is
			// ignored until Stop runs.
			m_cachedMailPrivateIdenityManager.Start(a_config.IdentifyByAD, a_config.IdentifyByXphone, a_config.LookupCacheEnabled, a_config.LookupCacheTimeoutInMin);

			m_isStarted = true;
		}

		public void Stop()
		{
			if (!m_isStarted)
			{
				return;
			}

			m_cachedMailPrivateIdenityManager.Stop();

			m_isStarted = false;
		}

		public Security.IVDIdentity CreateNotesIdentity(Security.VDPrincipal a_principalBase, string a_nameForLog)
		{
			if (!m_isStarted)
			{
				return null;
			}

			if (a_principalBase == null)
			{
				return null;
			}

			try
			{
				if (a_principalBase.ContainsIdentity(NotesPrivateIdentity.IdentityType))
				{
					return a_principalBase.GetIdentity(NotesPrivateIdentity.IdentityType);
				}

				var mail = m_cachedMailPrivateIdenityManager.GetMailIdentity(a_principalBase);

				// A null, empty or whitespace mail falls through to the null result.
				if (!String.IsNullOrWhiteSpace(mail))
				{
					return CreateNewIdentityWithMail(mail);
				}
			}
			catch (Exception ex)
			{
				// Failures are logged with the caller's name as a prefix and turned into null, so
				// callers must treat null as no identity.
				Log.NotesPriv.LOG_WARNING(Atlas.Log.ATLogEventType.Warning, "(Engine)NotesPrivateIdentity.CreateNotesIdentity()", VDFormatStringWithPrefix.GetStringWithPrefix(a_nameForLog, ex.ToString()));
				return null;
			}

			return null;
		}

		private Security.IVDIdentity CreateNewIdentityWithMail(string a_mailAdress)
		{
			return new NotesPrivateIdentity(a_mailAdress);
		}
	}
}
