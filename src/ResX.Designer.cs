namespace CALBEREL.Atlas.VDir.Adapter.Notes {
  
  
	/// <summary>
	///   <see cref="global::CALBEREL.Atlas.Resource.IATResourceService.Format(string,string,object[])"/> bietet
	///   Zugriff auf die Ressourcen.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Atlas_ResX.exe", "2.8.1.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal sealed class ResX {

		/// <summary>
		///   Gets a localized string similar to das Besondere an mir!.
		/// </summary>
		public static string Ids_DescrLogCategory {
			get {
				return global::CALBEREL.Atlas.Resource.ATResourceServices.GetString("VDirAdapterNotesPrivEngine", "ids_descrLogCategory");
			}
		}

		/// <summary>
		///   Gets a localized ATResourceString (which can be cast implicitly to a string) similar to das Besondere an mir!.
		/// </summary>
		public static global::CALBEREL.Atlas.Resource.ATResourceString Ids_DescrLogCategoryObj {
			get {
				return new global::CALBEREL.Atlas.Resource.ATResourceString("VDirAdapterNotesPrivEngine", "ids_descrLogCategory");
			}
		}

		/// <summary>
		///   Looks up a localized string similar to Deinitalizing Bexause of Error: {0}
		///StackTrace: {1}.
		/// </summary>
		public static string Ids_ExcDeinitalizingBecauseOfError(object arg0, object arg1) {
			return global::CALBEREL.Atlas.Resource.ATResourceServices.Format("VDirAdapterNotesPrivEngine", "ids_excDeinitalizingBecauseOfError", new object[] {
                            arg0,
                            arg1});
		}

		/// <summary>
		///   Gets a localized ATResourceString (which can be cast implicitly to a string) similar to Deinitalizing Bexause of Error: {0}
		///StackTrace: {1}.
		/// </summary>
		public static global::CALBEREL.Atlas.Resource.ATResourceString Ids_ExcDeinitalizingBecauseOfErrorObj(object arg0, object arg1) {
			return new global::CALBEREL.Atlas.Resource.ATResourceString("VDirAdapterNotesPrivEngine", "ids_excDeinitalizingBecauseOfError", new object[] {
                            arg0,
                            arg1});
		}

		/// <summary>
		///   Looks up a localized string similar to Error deserializing Configuration!
		/// Exception: {0}.
		/// </summary>
		public static string Ids_Log_Ex_DeserializingConfiguration(object arg0) {
			return global::CALBEREL.Atlas.Resource.ATResourceServices.Format("VDirAdapterNotesPrivEngine", "ids_Log_Ex_DeserializingConfiguration", new object[] {
                            arg0});
		}

		/// <summary>
		///   Gets a localized ATResourceString (which can be cast implicitly to a string) similar to Error deserializing Configuration!
		/// Exception: {0}.
		/// </summary>
		public static global::CALBEREL.Atlas.Resource.ATResourceString Ids_Log_Ex_DeserializingConfigurationObj(object arg0) {
			return new global::CALBEREL.Atlas.Resource.ATResourceString("VDirAdapterNotesPrivEngine", "ids_Log_Ex_DeserializingConfiguration", new object[] {
                            arg0});
		}
	}
}
