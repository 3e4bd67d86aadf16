/*
 * Exposes a COM-creatable object that forwards provider-style data calls and a set of named
 * operations to a session-based WCF service. It translates between COM VARIANT arguments and the
 * service's object arrays. Set_Appserver must run first to open the channel, and then
 * ProgramLogin. ProgramLogin's input is kept so that InicializaServer can rebuild the channel from
 * the stored host and port and log in again. On a lost connection, some methods call
 * InicializaServer and repeat the call once, while the others turn every error into a
 * COMException; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace AppServerBridge
{
	/// <summary>
	/// AutoDual lets clients call the public methods through early-bound vtables or by name from
	/// late-bound clients, and registered clients create the class through this Guid and ProgId.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual),
		 Guid("E7B12D91-5DB9-45A1-A724-DEC4D4356F3C"), ProgId("KNmFacGeBD.KNmFacGe")]
	public class AppServerComWrapper : IAppServerCom, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs. Every forwarding call dereferences it inside its try, so
		/// a call made earlier ends in the generic catch as a COMException.
		/// </summary>
		private ServiceReference.IAppServerWcf com;
		/// <summary>
		/// Fixed inactivity text sent to COM clients in place of the exception's own message when a
		/// timeout, or in some methods a communication failure, is not retried.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// Login input saved by ProgramLogin and replayed by InicializaServer.
		/// </summary>
		private object g_data_in;
		/// <summary>
		/// g_data_out and g_Txterror only receive the results of the replayed login.
		/// </summary>
		private object g_data_out;
		private string g_Txterror;

		/// <summary>
		/// Kept by Set_Appserver so that the channel can be rebuilt without the caller.
		/// </summary>
		private string g_host;
		private string g_port;

		/// <summary>
		/// COM activation needs a public parameterless constructor; the object cannot reach the
		/// service until Set_Appserver is called.
		/// </summary>
		public AppServerComWrapper()
		{
		}

		/// <summary>
		/// Rebuilds the channel, which aborts the old one, and replays the saved login. Only a
		/// login result of 1 raises a COMException carrying the server's error text.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_host, g_port);
			if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new COMException(g_Txterror);
		}

		#region IAppServer Members
		public void Set_Appserver(string host, string port)
		{
			// Stored before the channel is replaced, so a later reconnect uses the same endpoint.
			g_host = host;
			g_port = port;
			// Aborts the old channel, whose session may already be lost, and the server session
			// starts over, so a login is needed before further calls.
			if (this.com != null)
				((IClientChannel)this.com).Abort();
			this.com = new ServiceWrapper<ServiceReference.IAppServerWcf>(host, port).Channel;
		}

		private void OnChannelFaulted(Object sender, EventArgs e)
		{
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object obj;
			try
			{
				// A null result is replaced by DBNull.Value, which COM interop passes as a null
				// VARIANT rather than an empty one.
				object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (result == null)
					return DBNull.Value;
				else
					return result;
			}
			catch (FaultException ex)
			{
				// FaultException derives from CommunicationException, so this clause must stay
				// first: a fault the service itself raised is reported instead of being treated as
				// a broken connection.
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// The retry runs outside the try, so a second failure reaches the COM client as
				// the raw WCF exception, not a COMException. ErrorCount and OwnerData come from
				// the retried call.
				InicializaServer();
				obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
					return DBNull.Value;
				else
					return obj;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (obj == null)
					return DBNull.Value;
				else
					return obj;
			}
			catch(Exception ex)
			{
				// Any other error keeps its type name, joined to the message with no separator.
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}


		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			object obj;
			object[] ParamsArray;
			// A COM client may pass null text; the service receives an empty string instead.
			if (CommandText == null)
				CommandText = "";
			// Params is turned into an array. DBNull becomes {""}, an existing object[] is passed
			// as is, and a single value such as 5 is wrapped as {5}.
			if (Params is DBNull)
				Params = "";
			if (Params is object[])
				ParamsArray = (object[])Params;
			else
			{
				ParamsArray = new object[1];
				ParamsArray[0] = Params;
			}
			try
			{
				obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
				// After success the caller's Params is reset to an empty string, and whatever the
				// service wrote back into ParamsArray is not returned.
				Params = "";
				return obj;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Both lost connections and timeouts trigger one reconnect and retry here, as in
				// AS_ApplyUpdates and EjecutarSQL.
				InicializaServer();
				obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
				Params = "";
				return obj;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] DataArray;
			// The cast is outside the try, so data that is neither an array nor DBNull escapes as
			// an InvalidCastException. DBNull becomes a one-element array holding an empty string.
			if (!(Data is DBNull))
				DataArray = (object[])Data;
			else
			{
				DataArray = new object[1];
				DataArray[0] = "";
			}

			try
			{
				return com.AS_DataRequest(ProviderName, DataArray);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Only lost connections are retried here, as in AS_GetProviderNames, AS_GetParams
				// and AS_RowRequest; a timeout is reported with the fixed inactivity text.
				InicializaServer();
				return com.AS_DataRequest(ProviderName, DataArray);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				// No reconnect is attempted, and a communication failure surfaces with its own
				// message.
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		#endregion

		#region IAppServerCom Members
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Saved before the call, so InicializaServer can replay this login even if this
				// attempt fails.
				g_data_in = p_data_in;
				object[] p_data_out2;
				// The cast sits inside the try, so a non-array input becomes a COMException
				// through the last catch.
				int result = com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
				p_data_out = p_data_out2;
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Connection and timeout failures are not thrown. p_data_out is set to a boxed 0,
				// the text goes to p_txtError, and the method returns 0.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message);
			}
		}

    public int Generic(object pDataIN, out object pDataOUT)
    {
      object[] DataIN;
      object[] DataOUT;
      // DBNull becomes {""}. Any other non-array input throws InvalidCastException before the try
      // and is not wrapped.
      if (pDataIN is DBNull)
      {
        DataIN = new object[1];
        DataIN[0] = "";
      }
      else
        DataIN = (object[])pDataIN;

      try
      {
        int result = com.Generic(DataIN, out DataOUT);
        pDataOUT = DataOUT;
        return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // Generic never reconnects, and it reports both lost connections and timeouts with the
        // fixed inactivity text.
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public DateTime BuscarFechaServidor()
    {
      try
      {
        return com.BuscarFechaServidor();
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        // This method and the ones after it separate the type name from the text with two spaces.
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
        object[] pRutaOUT;
        // The service's array is handed back through the object-typed out parameter, so COM
        // receives it as a VARIANT.
        com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pRutaOUT);
        pDataOUT = pRutaOUT;
      }
      catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

    public int GenerarRMT(object pDataIN)
    {
      try
      {
        return com.GenerarRMT((object[])pDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public void AsignaEmpresa(object pDataIN)
    {
      try
      {
        com.AsignaEmpresa((object[])pDataIN);
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (TimeoutException ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + Message);
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {
      object[] DataOUT;
      try
      {
        // The cast is inside the try, so a wrong input type ends in the last catch.
        int result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
        pDataOUT = DataOUT;
        return result;
      }
      catch (FaultException ex)
      {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException)
      {
        // After reconnecting, the same request is sent once more, and its result, out values and
        // any exception go straight to the caller.
        InicializaServer();
        int result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
        pDataOUT = DataOUT;
        return result;
      }
      catch (TimeoutException)
      {
        InicializaServer();
        int result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
        pDataOUT = DataOUT;
        return result;
      }
      catch (Exception ex)
      {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// A faulted channel must be aborted, since Close on it throws. A healthy channel is closed
    /// normally so the server session ends, and aborted if the close fails.
    /// </summary>
    public void Dispose()
		{
			// There is nothing to release if Set_Appserver was never called.
			if (com != null)
			{
				if (((IClientChannel)com).State == CommunicationState.Faulted)
					((IClientChannel)com).Abort();
				else
					try
					{
						((IClientChannel)com).Close();
					}
					catch (CommunicationException)
					{
						((IClientChannel)com).Abort();
					}
					catch (TimeoutException)
					{
						((IClientChannel)com).Abort();
					}
			}
		}
		#endregion

	}
}
