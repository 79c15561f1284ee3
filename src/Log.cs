using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Sammlung der LogHilfen zur Einstellung der lokalen LogWerte.
	/// </summary>
	internal sealed class Log
	{
		static private ATLoggingEx m_logging = null;

		/// <summary>
		/// Exemplar des Loggings zum Protokollieren nutzen
		/// </summary>
		static public IATLoggingEx NotesPriv
		{
			get
			{
				// Double-checked creation. The outer test skips the lock once the logger exists,
				// and the inner test stops two threads that both passed the outer test from
				// creating it twice.
				if (m_logging == null)
				{
					lock (m_lock)
					{
						if (m_logging == null)
						{
							m_logging = new ATLoggingEx("VDir", NotesPrivDefines.LogCategory);
						}
					}
				}
				return m_logging;
			}
		}

		/// <summary>
		/// Declared after the property but initialized with the class statics, so it exists before
		/// any call to NotesPriv.
		/// </summary>
		static private object m_lock = new object();
	}
}
