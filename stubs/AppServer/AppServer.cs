// Stand-in for the application server behind IAppServerWcf, which can't be had here: it hosts the
// contract on net.tcp://localhost:{port}/ and answers each operation from an in-memory SQLite
// database. Sign-in is not rebuilt: any non-empty user and password log in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using AppServerBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class AppServerService : IAppServerWcf
	{
		private static readonly SqliteConnection db = OpenDatabase();
		private string user;
		private string company = "";

		public static void Main(string[] args)
		{
			ServiceHost host = Start(args.Length > 0 ? int.Parse(args[0]) : 8523);
			Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
			Thread.Sleep(Timeout.Infinite);
		}

		public static ServiceHost Start(int port)
		{
			ServiceHost host = new ServiceHost(typeof(AppServerService));
			KnownTypesOperationBehavior.Apply(host.AddServiceEndpoint(typeof(IAppServerWcf),
				new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/").Contract);
			host.Open();
			return host;
		}

		private static SqliteConnection OpenDatabase()
		{
			SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
			connection.Open();
			using (SqliteCommand command = new SqliteCommand("CREATE TABLE SALIDAS (USUARIO TEXT, PROGRAMA TEXT, FECHA DATETIME);" +
				"CREATE TABLE PROGRAMAS (CODIGO TEXT, RUTA TEXT); CREATE TABLE RMT (USUARIO TEXT, EMPRESA TEXT, DATOS TEXT);", connection))
				command.ExecuteNonQuery();
			return connection;
		}

		/// <summary>
		/// Runs sql with args as positional parameters. A statement that returns columns gives its
		/// rows (at most count, all when count is -1) as object[]; any other gives null.
		/// </summary>
		private static object[] Run(string sql, IEnumerable<object> args, int count, out int affected)
		{
			lock (db)
				using (SqliteCommand command = new SqliteCommand(sql, db))
				{
					foreach (object arg in args)
						command.Parameters.Add(new SqliteParameter { Value = arg });
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						affected = reader.RecordsAffected;
						if (reader.FieldCount == 0)
							return null;
						List<object> rows = new List<object>();
						while ((count < 0 || rows.Count < count) && reader.Read())
						{
							object[] row = new object[reader.FieldCount];
							reader.GetValues(row);
							rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
						}
						return rows.ToArray();
					}
				}
		}

		private static object[] Run(string sql, params object[] args)
		{
			int affected;
			return Run(sql, args, -1, out affected);
		}

		private static string Table(string provider)
		{
			return "\"" + provider.Replace("\"", "\"\"") + "\"";
		}

		private void CheckSession()
		{
			if (user == null)
				throw new FaultException("Sesión no iniciada");
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			CheckSession();
			ErrorCount = 0;
			List<object> errors = new List<object>();
			foreach (object[] row in (object[])Delta)
			{
				try
				{
					Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(",", row.Select(value => "?")) + ")", row);
				}
				catch (SqliteException ex)
				{
					errors.Add(ex.Message);
					if (++ErrorCount > MaxErrors && MaxErrors != -1)
						break;
				}
			}
			return errors.Count == 0 ? null : errors.ToArray();
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			CheckSession();
			int affected;
			object[] rows = Run(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, new object[0], Count, out affected);
			RecsOut = rows.Length;
			return rows;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			CheckSession();
			return Data;
		}

		public object AS_GetProviderNames()
		{
			CheckSession();
			return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => ((object[])row)[0]));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			CheckSession();
			return Run("PRAGMA table_info(" + Table(ProviderName) + ")").Select(row => ((object[])row)[1]).ToArray();
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			CheckSession();
			return Run("SELECT * FROM " + Table(ProviderName) + " WHERE rowid = ?", Row).FirstOrDefault();
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			CheckSession();
			Run(CommandText, Params is object[] ? (object[])Params : Params == null || Params is DBNull ? new object[0] : new[] { Params });
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			string usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
			string clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
			if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(clave))
			{
				pDataOUT = null;
				pStError = "Usuario o clave no válidos";
				return 1;
			}
			user = usuario;
			pDataOUT = new object[] { usuario };
			pStError = "";
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			CheckSession();
			pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			CheckSession();
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			CheckSession();
			Run("INSERT INTO SALIDAS VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			CheckSession();
			pDataOUT = pArrPrograma.Select(code => Run("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", code)
				.Select(row => ((object[])row)[0]).FirstOrDefault()).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			CheckSession();
			lock (db)
			{
				Run("INSERT INTO RMT VALUES (?, ?, ?)", user, company, string.Join(",", pDataIN));
				return Convert.ToInt32(((object[])Run("SELECT last_insert_rowid()")[0])[0]);
			}
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			CheckSession();
			company = Convert.ToString(pDataIN[0]);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			CheckSession();
			try
			{
				int affected;
				pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1), -1, out affected) ?? new object[] { affected };
				pStError = "";
				return 0;
			}
			catch (SqliteException ex)
			{
				pDataOUT = null;
				pStError = ex.Message;
				return 1;
			}
		}
	}
}
