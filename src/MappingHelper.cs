/*
 * Builds the default mapping, which pairs eight directory attribute names such as givenName with
 * Notes contact fields such as FirstName. Each call returns a new mapping, so a caller can change
 * its copy without affecting others.
 */
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class MappingHelper
    {
        /// <summary>
        /// The fields of a Notes contact and the directory attributes they give.
        /// </summary>
        public static VDMapping CreateDefaultMappingForNotesPrivate()
        {
            VDMapping mapping = new VDMapping();
            mapping.Add("givenName", "FirstName");
            mapping.Add("sn", "LastName");
            mapping.Add("company", "CompanyName");
            mapping.Add("title", "JobTitle");
            mapping.Add("mail", "MailAddress");
            mapping.Add("telephoneNumber", "OfficePhoneNumber");
            mapping.Add("mobile", "CellPhoneNumber");
            mapping.Add("homePhone", "PhoneNumber");
            return mapping;
        }
    }
}
