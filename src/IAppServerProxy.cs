using System;
using System.Runtime.InteropServices;



namespace AppServerBridge
{
    /// <summary>
    /// The COM interface that clients use for session setup and business calls; its Guid and member
    /// order are part of the COM contract.
    /// </summary>
    [Guid("23B308CB-940E-4C6B-ABF6-59E9EF6E24A0")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called before any other member, because it creates the service channel that the
        /// others use.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// Returns 0 when the connection fails, with the reason in p_txtError; a result of 0 or 1 is
        /// treated as a failed login during reconnection.
        /// </summary>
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
