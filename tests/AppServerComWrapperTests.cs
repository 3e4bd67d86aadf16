using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using AppServerBridge;
using Xunit;

namespace AppServerBridge.Tests
{
	/// <summary>Hosts the stand-in server in-process on a free localhost port.</summary>
	public class ServerFixture : IDisposable
	{
		public readonly int Port;
		private ServiceHost host;

		public ServerFixture()
		{
			// Binding to port 0 lets the system pick a free port; the listener is stopped at once
			// so the service host can bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			host = AppServerService.Start(Port);
		}

		/// <summary>Closes the host and opens it again, so that every session is lost.</summary>
		public void Restart()
		{
			// Abort drops connections without a graceful close, so wrappers lose their sessions;
			// the static database survives, so tables made earlier remain.
			host.Abort();
			host = AppServerService.Start(Port);
		}

		public void Dispose()
		{
			host.Abort();
		}
	}

	public class AppServerComWrapperTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture server;

		public AppServerComWrapperTests(ServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// The login result is ignored, so Connect("") gives a wrapper whose login was refused;
		/// LostSession_WithARefusedLogin relies on that.
		/// </summary>
		private AppServerComWrapper Connect(string password = "clave")
		{
			AppServerComWrapper wrapper = new AppServerComWrapper();
			wrapper.Set_Appserver("localhost", server.Port.ToString());
			object dataOut;
			string error;
			wrapper.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
			return wrapper;
		}

		private static object[] Sql(AppServerComWrapper wrapper, params object[] dataIn)
		{
			object dataOut;
			string error;
			// Asserting status 0 here makes any SQL error fail the test at this call rather than
			// later.
			Assert.Equal(0, wrapper.EjecutarSQL(dataIn, out dataOut, out error));
			return (object[])dataOut;
		}

		[Fact]
		public void ProgramLogin_AcceptsAPairAndRefusesAnEmptyPassword()
		{
			AppServerComWrapper wrapper = new AppServerComWrapper();
			wrapper.Set_Appserver("localhost", server.Port.ToString());
			object dataOut;
			string error;
			Assert.Equal(0, wrapper.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
			Assert.Equal(new object[] { "ana" }, dataOut);
			Assert.Equal(1, wrapper.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
			Assert.Equal("Usuario o clave no válidos", error);
		}

		[Fact]
		public void ProviderReads_AnswerFromTheTable()
		{
			AppServerComWrapper wrapper = Connect();
			Sql(wrapper, "CREATE TABLE LECTURA (CODIGO INTEGER, NOMBRE TEXT)");
			Sql(wrapper, "INSERT INTO LECTURA VALUES (1, 'Ana'), (2, 'Luis')");
			object ownerData = null;
			Assert.Contains("LECTURA", ((string)wrapper.AS_GetProviderNames()).Split(','));
			Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, wrapper.AS_GetParams("LECTURA", ref ownerData));
			int recsOut;
			object parameters = new object[0];
			// Count 1 caps the read at one row though the table holds two; an empty CommandText
			// makes the server select the whole table.
			object rows = wrapper.AS_GetRecords("LECTURA", 1, out recsOut, 0, "", ref parameters, ref ownerData);
			Assert.Equal(1, recsOut);
			// Integers come back as long because SQLite hands them out as 64-bit values.
			Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, rows);
			// Rowid 2 is the second row inserted into the fresh table, so it is Luis.
			Assert.Equal(new object[] { 2L, "Luis" }, wrapper.AS_RowRequest("LECTURA", 2, 0, ref ownerData));
			Assert.Equal(new object[] { 7, "x" }, wrapper.AS_DataRequest("LECTURA", new object[] { 7, "x" }));
		}

		[Fact]
		public void ProviderWrites_ReachTheTable()
		{
			AppServerComWrapper wrapper = Connect();
			Sql(wrapper, "CREATE TABLE ESCRITURA (CODIGO INTEGER, NOMBRE TEXT)");
			int errorCount;
			object ownerData = new object[] { "dueño" };
			object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
			// The server returns null when no row failed; the wrapper is expected to pass that to
			// COM as DBNull.Value.
			Assert.Equal(DBNull.Value, wrapper.AS_ApplyUpdates("ESCRITURA", delta, -1, out errorCount, ref ownerData));
			Assert.Equal(0, errorCount);
			object parameters = new object[] { "Eva", 2 };
			// The array binds positionally: "Eva" to NOMBRE, then 2 to CODIGO.
			wrapper.AS_Execute("ESCRITURA", "UPDATE ESCRITURA SET NOMBRE = ? WHERE CODIGO = ?", ref parameters, ref ownerData);
			Assert.Equal(new object[] { new object[] { "Ana" }, new object[] { "Eva" } }, Sql(wrapper, "SELECT NOMBRE FROM ESCRITURA ORDER BY CODIGO"));
		}

		[Fact]
		public void EjecutarSQL_ReturnsRowsOrTheError()
		{
			AppServerComWrapper wrapper = Connect();
			// 3 binds to the placeholder and 3 + 2 gives 5, returned as one row with one long
			// column.
			Assert.Equal(new object[] { new object[] { 5L } }, Sql(wrapper, "SELECT ? + 2", 3));
			object dataOut;
			string error;
			// EjecutarSQL reports the SQLite error through status 1 and the error text rather than
			// by throwing.
			Assert.Equal(1, wrapper.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out dataOut, out error));
			Assert.Contains("NINGUNA", error);
		}

		[Fact]
		public void Generic_ReturnsTheSessionAndTheInput()
		{
			object dataOut;
			// Generic returns the input's length (2) and prefixes the output with the session's
			// user and company, which stays "" until AsignaEmpresa sets it.
			Assert.Equal(2, Connect().Generic(new object[] { "a", 1 }, out dataOut));
			Assert.Equal(new object[] { "ana", "", "a", 1 }, dataOut);
		}

		[Fact]
		public void AsignaEmpresa_SetsTheSessionsCompany()
		{
			AppServerComWrapper wrapper = Connect();
			wrapper.AsignaEmpresa(new object[] { "E01" });
			object dataOut;
			// DBNull input is sent as an empty string, so Generic sees the one element "" and the
			// output ends with it.
			wrapper.Generic(DBNull.Value, out dataOut);
			Assert.Equal(new object[] { "ana", "E01", "" }, dataOut);
		}

		[Fact]
		public void BuscarFechaServidor_ReturnsTheServersDate()
		{
			// A minute either way is allowed, because client and server share this machine's
			// clock.
			Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas_RecordsTheExit()
		{
			AppServerComWrapper wrapper = Connect();
			wrapper.ActualizarSalidas("PRG-SALIDA");
			Assert.Equal(new object[] { new object[] { "ana" } }, Sql(wrapper, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "PRG-SALIDA"));
		}

		[Fact]
		public void BuscarPathProgramaArreglo_ReturnsEachProgramsPath()
		{
			AppServerComWrapper wrapper = Connect();
			// PROGRAMAS exists from the moment the server's database opens, so rows can be
			// inserted without a CREATE.
			Sql(wrapper, "INSERT INTO PROGRAMAS VALUES (?, ?)", "PRG-RUTA", "/programas/nomina");
			object dataOut;
			wrapper.BuscarPathProgramaArreglo(new object[] { "PRG-RUTA", "OTRO" }, "", "A", "ana", out dataOut);
			// A code with no row gives null in its position, so the output keeps the input's order
			// and length.
			Assert.Equal(new object[] { "/programas/nomina", null }, dataOut);
		}

		[Fact]
		public void GenerarRMT_StoresTheDataAndReturnsItsRow()
		{
			AppServerComWrapper wrapper = Connect();
			int row = wrapper.GenerarRMT(new object[] { "rmt", 9 });
			// GenerarRMT joins the data with commas ("rmt,9") and returns the new row's rowid.
			Assert.Equal(new object[] { new object[] { "ana", "rmt,9" } }, Sql(wrapper, "SELECT USUARIO, DATOS FROM RMT WHERE rowid = ?", row));
		}

		[Fact]
		public void Dispose_ClosesTheChannel()
		{
			AppServerComWrapper wrapper = Connect();
			wrapper.Dispose();
			// After Dispose, a call is expected to throw COMException rather than reopen the
			// channel.
			Assert.Throws<COMException>(() => wrapper.BuscarFechaServidor());
		}

		[Fact]
		public void DBNullArguments_AreSentAsAnEmptyString()
		{
			AppServerComWrapper wrapper = Connect();
			int recsOut;
			object parameters = DBNull.Value;
			object ownerData = null;
			// Count 0 reads no rows; the check is only that a DBNull Params comes back as "".
			wrapper.AS_GetRecords("RMT", 0, out recsOut, 0, null, ref parameters, ref ownerData);
			Assert.Equal("", parameters);
			Assert.Equal(new object[] { "" }, wrapper.AS_DataRequest("RMT", DBNull.Value));
		}

		[Fact]
		public void Failures_ReachTheCallerAsCOMException()
		{
			object parameters = null, ownerData = null;
			// A missing table makes SQLite fail inside the server, and that error must reach the
			// caller as a COMException carrying its message.
			COMException fault = Assert.Throws<COMException>(() => Connect().AS_Execute("RMT", "DELETE FROM NINGUNA", ref parameters, ref ownerData));
			Assert.Contains("NINGUNA", fault.Message);
			// A wrapper without Set_Appserver has no server to reach and must also throw
			// COMException.
			Assert.Throws<COMException>(() => new AppServerComWrapper().AS_GetProviderNames());
		}

		[Fact]
		public void LostSession_IsReconnectedAndRetried()
		{
			AppServerComWrapper wrapper = Connect();
			// Each restart loses the session, so the next call must log in again with the saved
			// pair and retry. The second restart checks that this happens more than once and also
			// for a call with ref arguments.
			server.Restart();
			Assert.Equal(new object[] { new object[] { 1L } }, Sql(wrapper, "SELECT 1"));
			server.Restart();
			int recsOut;
			object parameters = DBNull.Value, ownerData = null;
			Assert.Equal(new object[0], wrapper.AS_GetRecords("RMT", 0, out recsOut, 0, null, ref parameters, ref ownerData));
		}

		[Fact]
		public void LostSession_WithARefusedLogin_ReportsTheRefusal()
		{
			AppServerComWrapper wrapper = Connect("");
			server.Restart();
			// The new login after the restart uses the empty password again, so the caller sees
			// ProgramLogin's refusal text instead of a result.
			COMException refusal = Assert.Throws<COMException>(() => Sql(wrapper, "SELECT 1"));
			Assert.Equal("Usuario o clave no válidos", refusal.Message);
		}
	}
}
