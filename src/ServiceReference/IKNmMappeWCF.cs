using System;
using System.ServiceModel;

namespace KNmMappeBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ServiceReference.IKNmMappeWCF", Namespace = "http://kactus", SessionMode = SessionMode.Required)]
    public interface IKNmMappeWCF
    {
        #region IDSAppServer Members

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMappeWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMappeWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMappeWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMappeWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMappeWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMappeWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMappeWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMappeWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        #endregion

        #region IKNmMappeWCF Members
        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/Generic", ReplyAction = "http://kactus/IKNmMappeWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        #endregion

        #region IKNmMappeWCF Members

        [OperationContract(Action = "http://kactus/IKNmMappeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMappeWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        #endregion

        #region IKNmMappeWCF Members

        [OperationContract(Action = "http://kactus/IKNmMappeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMappeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        #endregion

        #region IKNmMappeWCF Members

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMappeWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        #endregion

        #region IKNmMappeWCF Members

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMappeWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        #endregion

        #region IKNmMappeWCF Members

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMappeWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        #endregion

        #region IKNmMappeWCF Members

        [ServiceKnownType(typeof(Object[]))]
        [OperationContract(Action = "http://kactus/IKNmMappeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMappeWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion
    }
}
