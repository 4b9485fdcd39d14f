using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmCoradBD
{
    [Guid("2CFD3D8F-BCD5-4D54-BE45-10EBEA9BF9FB"), ComVisible(true)]
    public interface IKNmCorad
    {
        /// <summary>
        /// Must be called before any other member, because it creates the server channel.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// The input must be an object[]. Lost connections return 1 with the error text instead of
        /// throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
