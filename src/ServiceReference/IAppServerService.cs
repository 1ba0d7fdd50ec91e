/*
 * Declares the WCF service contract that the proxy calls through its channel, with one operation
 * per method, each bound to a SOAP action under the service namespace. The contract requires a
 * session, so every channel the proxy builds is a separate server session, and state such as a
 * login belongs to that session alone. Parameters typed object carry arrays at run time, which is
 * why most operations list object[] as a known type.
 */
namespace AppServerBridge.ServiceReference {
    
    
    /// <summary>
    /// ConfigurationName is the name looked up in the client endpoint configuration, so it must
    /// match the configured contract even though it differs from this interface name.
    /// SessionMode.Required means a binding without session support is rejected for this contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmDfadoWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAppServerService {
        
        /// <summary>
        /// Action and ReplyAction must equal the server's values, or the message cannot be routed
        /// to this operation.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmDfadoWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here but object on the COM side, which is why AS_GetRecords wraps a
        /// single value into a one-item array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmDfadoWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[] here, so AS_DataRequest turns DBNull into [""] before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmDfadoWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmDfadoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_GetParams", ReplyAction="http://kactus/IKNmDfadoWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmDfadoWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Although this operation returns void, it has a reply action, so the call waits for the
        /// server's reply and the ref values come back in it.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AS_Execute", ReplyAction="http://kactus/IKNmDfadoWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The session's login. Its integer result is what InicializaServer checks after
        /// reconnecting, where 1 or less counts as failure.
        /// </summary>
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/ProgramLogin", ReplyAction="http://kactus/IKNmDfadoWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/Generic", ReplyAction="http://kactus/IKNmDfadoWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns a DateTime directly, so no known type is listed for it.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmDfadoWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmDfadoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmDfadoWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/GenerarRMT", ReplyAction="http://kactus/IKNmDfadoWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmDfadoWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns a status and fills both out values; the proxy passes them on only when the call
        /// succeeds.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmDfadoWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmDfadoWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
