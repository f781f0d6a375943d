/*
 * Declares the COM-visible contract, under a fixed interface GUID, for the user-level calls that
 * KCoCofli forwards to its remote service: choosing the endpoint, login, generic and SQL requests,
 * the server date and program lookups.
 */
using System;
using System.Runtime.InteropServices;

namespace KCoCofliBD
{
    [ComVisible(true)]
    [GuidAttribute("756F7A04-1E4A-4730-9FEE-BAE11A8D780E")]
    public interface IKCoCofli
    {
        //Usuario        
        void Set_Appserver(string servidor, string servicio);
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
