namespace AppServerBridge.ServiceReference {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmFacGeWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAppServerWcf {
        
        // CODEGEN: La operación AS_ApplyUpdates tiene varios valores de retorno, pero no se han marcado como mensajes con nombre en el contrato
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmFacGeWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        // CODEGEN: La operación AS_GetRecords tiene varios valores de retorno, pero no se han marcado como mensajes con nombre en el contrato
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmFacGeWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmFacGeWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmFacGeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_GetParams", ReplyAction="http://kactus/IKNmFacGeWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmFacGeWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AS_Execute", ReplyAction="http://kactus/IKNmFacGeWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/ProgramLogin", ReplyAction="http://kactus/IKNmFacGeWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/Generic", ReplyAction="http://kactus/IKNmFacGeWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmFacGeWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmFacGeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmFacGeWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/GenerarRMT", ReplyAction="http://kactus/IKNmFacGeWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmFacGeWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmFacGeWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmFacGeWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
