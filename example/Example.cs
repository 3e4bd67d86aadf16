// Does a COM client's part: Example.exe <host> <port> <user> <password>
using System;
using System.Runtime.InteropServices;
using AppServerBridge;

class Example
{
	static void Main(string[] args)
	{
		AppServerComWrapper server = new AppServerComWrapper();
		try
		{
			// The host and port are passed as strings, exactly as given on the command line.
			server.Set_Appserver(args[0], args[1]);
			object dataOut;
			string error;
			// The login pair goes as an object array, user first; 0 means success, and any other
			// value comes with the error text.
			int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
			Console.WriteLine("ProgramLogin: " + login + " " + error);
			// Every later call needs a logged-in session, so the program stops here on a refusal;
			// the finally block still disposes the wrapper.
			if (login != 0)
				return;
			Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
			server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (CODIGO INTEGER, NOMBRE TEXT)" }, out dataOut, out error);
			int errorCount;
			object ownerData = null;
			// Each inner array is one row, with its values in the table's column order.
			server.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out errorCount, ref ownerData);
			int recsOut;
			object parameters = DBNull.Value;
			foreach (object[] row in (object[])server.AS_GetRecords("CLIENTES", -1, out recsOut, 0, null, ref parameters, ref ownerData))
				Console.WriteLine(string.Join(" ", row));
		}
		catch (COMException ex)
		{
			// The tests expect server faults and wrapper failures to arrive as COMException.
			Console.WriteLine(ex.Message);
		}
		finally
		{
			server.Dispose();
		}
	}
}
