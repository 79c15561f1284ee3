/*
 * Declares the WCF contract between a configuration client and the external adapter process:
 * password check, browsing of servers, databases, views and columns, previews, and reading source
 * columns and records. Sessions are required, so the binding must support them, and the process
 * can call the client back through IVDirProcessService.
 */
using System;
using System.Data;
using System.ServiceModel;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.ExternalProcess.Shared;
using CALBEREL.Atlas.VDir.ExternalProcess.Shared;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Adapter.Notes {
	[ServiceContract(SessionMode = SessionMode.Required,
	  CallbackContract = typeof(IVDirProcessService))]
	public interface IVDAdapterNotesPrivAdminConfigProcess : IVDAdapterAdminConfigProcess, IATIsAlive, IATReportLogDataChanged
	{
		/// <summary>
		/// Every operation reports errors to the client as a typed VDFaultContract fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		void CheckPassword(string a_password);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		string[] GetDatabaseNames(string a_password, string a_serverName);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		string[] GetViewNames(string a_password, string a_serverName, string a_databaseName);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		string GetDefaultServername(string a_password);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		void InitPreview(NotesPrivConfig a_notesConfig, string a_mail);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		DataTable GetPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		string[] GetColumnNames(string a_password, string a_serverName, string a_databaseName, string a_view);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		string[] GetUserViewNames(NotesPrivConfig a_notesConfig);

		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		DataTable GetLookupPreview(NotesPrivConfig a_notesConfig, int a_startNumber, out bool a_moreAvailable);

		/// <summary>
		/// The concrete column classes behind IVDColumn are listed as known types so the serializer
		/// can send them through the interface-typed array.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		[ATWcfDataContractFormat(AdditionalKnownTypes = new Type[] { typeof(VDColumn), typeof(VDConstColumnAdapter), typeof(VDConstColumnDistinguishedName), typeof(VDConstColumnVDir), typeof(VDConstColumnObjectClass), typeof(VDConstColumnDocRef), typeof(VDConstColumnDocRef), typeof(VDConstColumnEditInfo), typeof(VDConstColumnRecordInfo) })]
		IVDColumn[] GetSourceColumns(string a_mappingKey, string a_id);

		/// <summary>
		/// DBNull is registered so that empty database values inside a record can be serialized.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(VDFaultContract))]
		[ATWcfDataContractFormat(AdditionalKnownTypes = new Type[] { typeof(DBNull) })]
		VDRecord GetNextSourceData(string a_mappingKey, string a_id);
	}
}
