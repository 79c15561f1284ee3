using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class NotesLinkBuilder
    {
        /// <summary>
        /// The common name of a Notes server name: "CN=Mail01/O=Acme" and "Mail01/Acme" give "Mail01".
        /// </summary>
        public static string ExtractServername(string a_servername)
        {
            if (string.IsNullOrEmpty(a_servername))
                return string.Empty;

            string commonName = a_servername.Split('/')[0].Trim();
            return commonName.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ? commonName.Substring(3) : commonName;
        }
    }
}
