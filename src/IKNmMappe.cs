/*
 * Declares the COM-visible contract that KNmMappe implements. Parameters are typed as object so
 * VARIANT values and arrays can cross from COM callers, and the fixed GUID pins the interface
 * identity that registered clients bind to.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmMappeBD
{
    [ComVisible(true)]
    [Guid("5F0767FB-9FB9-459B-B72F-1BFAC96F5AA3")]
    public interface IKNmMappe
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
