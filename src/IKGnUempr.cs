/*
 * Declares the COM interface, with a fixed GUID, through which COM clients reach the non-Midas
 * members of KGnUempr. Its object parameters carry variant arrays, which the implementation casts
 * to object[].
 */
using System;
using System.Runtime.InteropServices;
using KGnUemprBD.ServiceReference;


namespace KGnUemprBD
{
    [Guid("B705001C-2BD3-4486-AA8E-D89141EA9F31")]
    [ComVisible(true)]
    public interface IKGnUempr
    {

        /// <summary>
        /// Must be called before any other member, since it creates the channel they all call
        /// through.
        /// </summary>
        void Set_Appserver(string baseAddress, string serviceName);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);




        
        DateTime BuscarFechaServidor();

        
        void ActualizarSalidas(string pStCodProg);


        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT
        );

        
        int GenerarRMT(object pDataIN);

        
        void AsignaEmpresa(object pDataIN);

        
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

}
