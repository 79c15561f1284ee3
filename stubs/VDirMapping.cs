// Stand-in for the host's VDir mapping types: only the members the adapter calls, plain.
using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Mapping
{
    /// <summary>
    /// Directory attributes and the source columns they are taken from.
    /// </summary>
    [Serializable]
    public class VDMapping
    {
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public void Add(string a_attribute, string a_sourceColumn)
        {
            Attributes[a_attribute] = a_sourceColumn;
        }
    }

    public interface IVDColumn
    {
        string Name { get; }
    }

    public class VDColumn : IVDColumn
    {
        public VDColumn(string a_name)
        {
            Name = a_name;
        }

        public string Name { get; private set; }
    }

    public class VDConstColumnAdapter : VDColumn { public VDConstColumnAdapter() : base("Adapter") { } }
    public class VDConstColumnDistinguishedName : VDColumn { public VDConstColumnDistinguishedName() : base("DistinguishedName") { } }
    public class VDConstColumnVDir : VDColumn { public VDConstColumnVDir() : base("VDir") { } }
    public class VDConstColumnObjectClass : VDColumn { public VDConstColumnObjectClass() : base("ObjectClass") { } }
    public class VDConstColumnDocRef : VDColumn { public VDConstColumnDocRef() : base("DocRef") { } }
    public class VDConstColumnEditInfo : VDColumn { public VDConstColumnEditInfo() : base("EditInfo") { } }
    public class VDConstColumnRecordInfo : VDColumn { public VDConstColumnRecordInfo() : base("RecordInfo") { } }

    public class VDRecord
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    /// <summary>
    /// Keeps the dashboard application id per adapter.
    /// </summary>
    public static class VDMappingDashboardHelper
    {
        private static readonly Dictionary<object, string> m_applicationIds = new Dictionary<object, string>();

        public static string GetApplicationId(object a_adapter, IATLoggingEx a_log)
        {
            lock (m_applicationIds)
            {
                string result;
                return m_applicationIds.TryGetValue(a_adapter, out result) ? result : string.Empty;
            }
        }

        public static void SetApplicationId(object a_adapter, string a_applicationId, IATLoggingEx a_log, bool a_save)
        {
            lock (m_applicationIds)
                m_applicationIds[a_adapter] = a_applicationId;
        }
    }
}
