// Stand-in for the host's Atlas framework: only the members the adapter calls, plain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using CALBEREL.Atlas.User;

namespace CALBEREL.Atlas
{
    [Serializable]
    public class ATGuid
    {
        private readonly Guid m_value;

        public ATGuid(Guid a_value)
        {
            m_value = a_value;
        }

        public static ATGuid NewGuid()
        {
            return new ATGuid(Guid.NewGuid());
        }

        public override bool Equals(object a_obj)
        {
            ATGuid other = a_obj as ATGuid;
            return other != null && other.m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }

    /// <summary>
    /// Only its started flag: nothing is queued on it.
    /// </summary>
    public class ATThreadPool
    {
        public ATThreadPool(int a_minThreads, int a_maxThreads, string a_name)
        {
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void StopAndWait(int a_timeoutInMs)
        {
            IsStarted = false;
        }
    }
}

namespace CALBEREL.Atlas.Log
{
    public enum ATLogEventType
    {
        Warning,
        Exception
    }

    public enum ATLogLevel
    {
        Error
    }

    public interface IATLoggingEx
    {
        bool IsDebugEnabled { get; }
        void LOG_DEBUG(string a_source, string a_text);
        void LOG_DEBUGHIGH(string a_source, string a_text);
        void TRACE(string a_text);
        void WARNING(string a_text);
        void LOG_WARNING(string a_source, Exception a_ex);
        void LOG_WARNING(ATLogEventType a_type, string a_source, string a_text);
        void LOG_ERROR(string a_source, Exception a_ex);
        void LOG_ERROR(string a_source, Resource.ATFormatString a_text);
        void LOG_ERROR(ATLogEventType a_type, string a_source, string a_text);
        void ERROR(Exception a_ex, string a_text, ATLogLevel a_level);
    }

    /// <summary>
    /// Writes its lines to the error stream; debug lines only when IsDebugEnabled.
    /// </summary>
    public class ATLoggingEx : IATLoggingEx
    {
        private readonly string m_name;

        public ATLoggingEx(string a_module, string a_category)
        {
            m_name = a_module + "." + a_category;
        }

        public bool IsDebugEnabled { get; set; }

        private void Write(string a_level, string a_source, object a_text)
        {
            Console.Error.WriteLine("{0} [{1}] {2}: {3}", m_name, a_level, a_source, a_text);
        }

        public void LOG_DEBUG(string a_source, string a_text)
        {
            if (IsDebugEnabled)
                Write("DEBUG", a_source, a_text);
        }

        public void LOG_DEBUGHIGH(string a_source, string a_text)
        {
            LOG_DEBUG(a_source, a_text);
        }

        public void TRACE(string a_text)
        {
            LOG_DEBUG("TRACE", a_text);
        }

        public void WARNING(string a_text)
        {
            Write("WARNING", string.Empty, a_text);
        }

        public void LOG_WARNING(string a_source, Exception a_ex)
        {
            Write("WARNING", a_source, a_ex.Message);
        }

        public void LOG_WARNING(ATLogEventType a_type, string a_source, string a_text)
        {
            Write("WARNING", a_source, a_text);
        }

        public void LOG_ERROR(string a_source, Exception a_ex)
        {
            Write("ERROR", a_source, a_ex.Message);
        }

        public void LOG_ERROR(string a_source, Resource.ATFormatString a_text)
        {
            Write("ERROR", a_source, a_text);
        }

        public void LOG_ERROR(ATLogEventType a_type, string a_source, string a_text)
        {
            Write("ERROR", a_source, a_text);
        }

        public void ERROR(Exception a_ex, string a_text, ATLogLevel a_level)
        {
            Write("ERROR", a_text, a_ex.Message);
        }
    }
}

namespace CALBEREL.Atlas.Resource
{
    public class ATFormatString
    {
        private readonly string m_format;
        private readonly object[] m_args;

        public ATFormatString(string a_format, object[] a_args)
        {
            m_format = a_format;
            m_args = a_args;
        }

        public override string ToString()
        {
            return string.Format(m_format, m_args);
        }
    }

    /// <summary>
    /// Finds the resources of a resource identifier in the loaded assembly of that name.
    /// </summary>
    public static class ATResourceServices
    {
        public static string GetString(string a_resourceId, string a_name)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a_assembly => a_assembly.GetName().Name == a_resourceId);
            string resources = assembly.GetManifestResourceNames().First(a_resource => a_resource.EndsWith("." + a_resourceId + ".resources"));
            return new ResourceManager(resources.Substring(0, resources.Length - ".resources".Length), assembly).GetString(a_name);
        }

        public static string Format(string a_resourceId, string a_name, object[] a_args)
        {
            return string.Format(GetString(a_resourceId, a_name), a_args);
        }
    }

    public class ATResourceString
    {
        public ATResourceString(string a_resourceId, string a_name, object[] a_args = null)
        {
        }
    }
}

namespace CALBEREL.Atlas.Security
{
    public class ATClientIdentity
    {
        public ATGuid UserGuid { get; set; }
    }

    public static class ATAuthenticationServices
    {
        /// <summary>
        /// The admin side's current user.
        /// </summary>
        public static ATClientIdentity ClientIdentity { get; set; } = new ATClientIdentity();
    }
}

namespace CALBEREL.Atlas.Loader
{
    public static class ATLoaderServices
    {
        public const string ModuleIdAtlas = "Atlas";
        public const string ObjectNameUserManager = "UserManager";

        public static object GetObject(string a_moduleId, string a_objectName)
        {
            return a_moduleId == ModuleIdAtlas && a_objectName == ObjectNameUserManager ? ATUserManager.Instance : null;
        }
    }
}

namespace CALBEREL.Atlas.User
{
    public enum ATUserIncludeFlag
    {
        None,
        Basic
    }

    public class ATUser
    {
        public string Email { get; set; } = string.Empty;
    }

    public interface IATUserManager
    {
        ATUser UserGet(ATGuid a_userGuid, ATUserIncludeFlag a_include, bool a_withDeleted, ATUserIncludeFlag a_exclude);
    }

    /// <summary>
    /// Answers from the users the host registered with SetUser.
    /// </summary>
    public class ATUserManager : IATUserManager
    {
        public static readonly ATUserManager Instance = new ATUserManager();
        private readonly Dictionary<ATGuid, ATUser> m_users = new Dictionary<ATGuid, ATUser>();

        public void SetUser(ATGuid a_userGuid, string a_email)
        {
            lock (m_users)
                m_users[a_userGuid] = new ATUser { Email = a_email ?? string.Empty };
        }

        public ATUser UserGet(ATGuid a_userGuid, ATUserIncludeFlag a_include, bool a_withDeleted, ATUserIncludeFlag a_exclude)
        {
            lock (m_users)
            {
                ATUser user;
                if (a_userGuid == null || !m_users.TryGetValue(a_userGuid, out user))
                    throw new ArgumentException("Unknown user " + a_userGuid);
                return user;
            }
        }
    }
}

namespace CALBEREL.Atlas.Connection
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ATWcfDataContractFormatAttribute : Attribute
    {
        public Type[] AdditionalKnownTypes { get; set; }
    }
}

namespace CALBEREL.Atlas.ExternalProcess.Shared
{
    public interface IATIsAlive
    {
    }

    public interface IATReportLogDataChanged
    {
    }
}
