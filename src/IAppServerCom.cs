/*
 * Declares the COM interface, with a fixed IID, for the bridge's own operations. Clients choose a
 * server with Set_Appserver and log in with ProgramLogin before the rest, and arrays are typed
 * object so they travel as VARIANTs.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
	[ComVisible(true), Guid("AACF453A-FA14-4A30-B6C9-ED98CD4BA5D9")]
	public interface IAppServerCom
	{
		#region AppServerComWrapper
		void Set_Appserver(string host, string port);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

		int Generic(object pDataIN, out object pDataOUT);

		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);

		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
		#endregion
	}
}
