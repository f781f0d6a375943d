namespace KCoCofliBD.ServiceReference
{
    using System;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKCoCofliWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKCoCofliWCF
    {
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKCoCofliWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_GetRecords", ReplyAction="http://kactus/IKCoCofliWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_DataRequest", ReplyAction="http://kactus/IKCoCofliWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKCoCofliWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_GetParams", ReplyAction="http://kactus/IKCoCofliWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_RowRequest", ReplyAction="http://kactus/IKCoCofliWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/AS_Execute", ReplyAction="http://kactus/IKCoCofliWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/ProgramLogin", ReplyAction="http://kactus/IKCoCofliWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/Generic", ReplyAction="http://kactus/IKCoCofliWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKCoCofliWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/ActualizarSalidas", ReplyAction="http://kactus/IKCoCofliWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKCoCofliWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContract(Action="http://kactus/IKCoCofliWCF/GenerarRMT", ReplyAction="http://kactus/IKCoCofliWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKCoCofliWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKCoCofliWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKCoCofliWCF/EjecutarSQL", ReplyAction = "http://kactus/IKCoCofliWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
