/*
 * Constant names shared by the engine and its external process: resource and satellite assembly
 * names, log category and executable file name.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes {
	public static class NotesPrivDefines {
		public const string ResourceIdentifier = "VDirAdapterNotesPrivEngine";
		public const string SatelliteAssemblyBaseName = "VDirAdapterNotesPrivEngine";
		/// <summary>
		/// Built from ResourceIdentifier at compile time, so changing the identifier changes this
		/// name too.
		/// </summary>
		public const string ResourceBaseName = "CALBEREL.Atlas.VDir.Adapter.Notes." + ResourceIdentifier;

		public const string LogCategory = "NotesPriv";

		public const string ExternalProcessFile = "VDirAdapterNotesPrivProcess.exe";
	}
}
