using System.Xml.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Transfer
{
    public static class NotesTransferStrategyFactory
    {
        /// <summary>
        /// The adapter has no Notes strategy type of its own: null lets the base decide.
        /// </summary>
        public static IVDTransferStrategySettings CreateTSSFromXml(string a_strategyType, XElement a_columnConfig)
        {
            return null;
        }
    }
}
