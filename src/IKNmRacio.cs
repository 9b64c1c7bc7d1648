/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmRacio implements. Its
 * methods take loosely typed object and string arguments and return results through out parameters
 * and int codes. It includes Set_Appserver, which sets up the server connection.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmRacioBD
{
    [Guid("045EBCD3-0D7E-4C3E-A953-240C7F8108C4"), ComVisible(true)]
    public interface IKNmRacio
    {
        void Set_Appserver(string valueA, string valueB);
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
