// Stand-in for the host's VDir server types: only the members the adapter calls, plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using CALBEREL.Atlas.VDir.Security;

namespace CALBEREL.Atlas.VDir
{
    public interface IVDVirtualDirectory
    {
    }

    public interface IVDIndexStrategy
    {
    }

    public interface IVDAdapterAdminConfig
    {
    }

    public interface IVDTransferStrategySettings
    {
    }

    public enum VDAdapterState
    {
        Uninitialized,
        Idle,
        Activated,
        Inactivated,
        Deinitialized,
        Error,
        ConfigurationError
    }

    [Serializable]
    public class VDAdapterCache
    {
    }

    /// <summary>
    /// The base settings of an adapter, with the adapter's own part as bytes.
    /// </summary>
    [Serializable]
    public class VDAdapterSerial
    {
        public ATGuid Guid = ATGuid.NewGuid();
        public string AdapterType;
        public string Name = string.Empty;
        public string DisplayName = string.Empty;
        public string Description = string.Empty;
        public VDAccessControlList Acl = new VDAccessControlList();
        public ATGuid DialParamGuid;
        public bool Autostart;
        public VDAdapterCache Cache = new VDAdapterCache();
        public string Classification;
        public int Priority;
        public bool UseFuzzySearch;
        public Dictionary<string, VDMapping> Mapping;
        public byte[] AdapterData;

        internal VDAdapterSerial Copy()
        {
            return (VDAdapterSerial)VDBinary.FromBytes(VDBinary.ToBytes(this));
        }
    }

    internal static class VDBinary
    {
        public static byte[] ToBytes(object a_value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, a_value);
                return stream.ToArray();
            }
        }

        public static object FromBytes(byte[] a_bytes)
        {
            using (MemoryStream stream = new MemoryStream(a_bytes))
                return new BinaryFormatter().Deserialize(stream);
        }
    }

    [Serializable]
    public abstract class VDAdapterConfiguration<T> where T : VDAdapterConfiguration<T>
    {
        protected VDAdapterSerial m_baseData;

        public ATGuid Guid { get { return m_baseData.Guid; } }
        public string AdapterType { get { return m_baseData.AdapterType; } }
        public string Name { get { return m_baseData.Name; } set { m_baseData.Name = value; } }
        public string DisplayName { get { return m_baseData.DisplayName; } set { m_baseData.DisplayName = value; } }
        public string Description { get { return m_baseData.Description; } set { m_baseData.Description = value; } }
        public VDAccessControlList Acl { get { return m_baseData.Acl; } set { m_baseData.Acl = value; } }
        public ATGuid DialParamGuid { get { return m_baseData.DialParamGuid; } set { m_baseData.DialParamGuid = value; } }
        public bool Autostart { get { return m_baseData.Autostart; } set { m_baseData.Autostart = value; } }
        public VDAdapterCache Cache { get { return m_baseData.Cache; } set { m_baseData.Cache = value; } }
        public string Classification { get { return m_baseData.Classification; } set { m_baseData.Classification = value; } }
        public int Priority { get { return m_baseData.Priority; } set { m_baseData.Priority = value; } }
        public bool UseFuzzySearch { get { return m_baseData.UseFuzzySearch; } set { m_baseData.UseFuzzySearch = value; } }

        /// <summary>
        /// A copy of the base settings carrying the adapter's own part (its ISerializable members).
        /// </summary>
        public VDAdapterSerial Serialize()
        {
            VDAdapterSerial result = m_baseData.Copy();
            result.AdapterData = VDBinary.ToBytes(this);
            return result;
        }

        public static T Deserialize(VDAdapterSerial a_serial)
        {
            T result = (T)VDBinary.FromBytes(a_serial.AdapterData);
            result.m_baseData = a_serial.Copy();
            return result;
        }

        public void SetConfigValue(string a_name, string a_value)
        {
            var property = GetType().GetProperty(a_name);
            property.SetValue(this, Convert.ChangeType(a_value, property.PropertyType));
        }

        public string GetNameForLog()
        {
            return "[" + Name + "]";
        }
    }

    [DataContract]
    public class VDFaultContract
    {
        public VDFaultContract(string a_message)
        {
            Message = a_message;
        }

        [DataMember]
        public string Message { get; set; }

        public Exception CreateException()
        {
            return new Exception(Message);
        }
    }

    public static class VDFormatStringWithPrefix
    {
        public static string GetStringWithPrefix(string a_prefix, string a_text)
        {
            return a_prefix + " " + a_text;
        }
    }

    public static class VDTelephonyServices
    {
        private static readonly ATGuid m_defaultDialParamGuid = ATGuid.NewGuid();

        public static ATGuid GetDefaultDialParamGuid()
        {
            return m_defaultDialParamGuid;
        }
    }

    public class DelayedStartSync
    {
        public static readonly DelayedStartSync Instance = new DelayedStartSync();

        /// <summary>
        /// No other adapter delays its start here.
        /// </summary>
        public void WaitUntilOtherAdapterFinishedDelay(IATLoggingEx a_log, string a_nameForLog)
        {
        }
    }

    public enum VDSearchWorker_State
    {
        Idle,
        Processing,
        Finished,
        Failed
    }

    public interface IVDSearchWorker
    {
        VDSearchWorker_State State { get; }
        event Action<IVDSearchWorker, RfcSearchResultEntry> OnNewResult;
        event Action<IVDSearchWorker, VDSearchWorker_State> OnStateChange;
    }

    public interface IVDSearchWorkerSingleProcess : IVDSearchWorker
    {
        object UserInfo { get; set; }
        void Reset();
        void Execute(List<RfcSearchRequest> a_requests);
    }
}

namespace CALBEREL.Atlas.VDir.Extensions
{
    public static class VDSearchWorkerStateExtensions
    {
        public static bool IsScanFinished(this VDSearchWorker_State a_state)
        {
            return a_state == VDSearchWorker_State.Finished;
        }

        public static bool IsScanFailed(this VDSearchWorker_State a_state)
        {
            return a_state == VDSearchWorker_State.Failed;
        }
    }
}

namespace CALBEREL.Atlas.VDir.LDAP.Rfc2251
{
    public class RfcSearchRequest
    {
        public VDPrincipal Principal { get; set; }
    }

    public class RfcSearchResultEntry
    {
        public RfcSearchResultEntry(string a_dn, Dictionary<string, string> a_attributes)
        {
            DistinguishedName = a_dn;
            Attributes = a_attributes;
        }

        public string DistinguishedName { get; private set; }
        public Dictionary<string, string> Attributes { get; private set; }

        public override string ToString()
        {
            return DistinguishedName + ": " + string.Join(", ", Attributes);
        }
    }
}
