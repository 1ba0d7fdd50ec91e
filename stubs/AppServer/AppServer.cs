// Stand-in for the app server, which can't be had here: it hosts IAppServerService on this machine
// and answers from what it receives and from one SQLite database that lives as long as it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AppServerBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerService
    {
        private static SqliteConnection db;
        private static string user, password;
        private string login, company;

        /// <summary>
        /// Arguments: port, user name, password.
        /// </summary>
        public static void Main(string[] args)
        {
            user = args[1];
            password = args[2];
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Run("CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, PATH TEXT)");
            Run("CREATE TABLE SALIDAS (CODIGO TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA TEXT)");

            ServiceHost host = new ServiceHost(typeof(AppServer));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + args[0] + "/");
            KnownTypesSerializerBehavior.Apply(endpoint.Contract);
            host.Open();
            Console.WriteLine("Listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs one statement with the values as its parameters, adds at most count rows (-1: all)
        /// to rows, and returns the number of rows read or changed.
        /// </summary>
        private static int Run(string sql, IEnumerable<object> values = null, List<object> rows = null, int count = -1)
        {
            lock (db)
            using (SqliteCommand command = new SqliteCommand(sql, db))
            {
                foreach (object value in values ?? new object[0])
                    command.Parameters.Add(new SqliteParameter { Value = value });
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        return reader.RecordsAffected;
                    int read = 0;
                    for (; (count < 0 || read < count) && reader.Read(); read++)
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        if (rows != null)
                            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
                    }
                    return read;
                }
            }
        }

        /// <summary>
        /// The first value of each row that the statement reads.
        /// </summary>
        private static object[] FirstColumn(string sql, params object[] values)
        {
            List<object> rows = new List<object>();
            Run(sql, values, rows);
            return rows.Select(row => ((object[])row)[0]).ToArray();
        }

        private static string Quote(string table)
        {
            return "\"" + table.Replace("\"", "\"\"") + "\"";
        }

        private void CheckLogin()
        {
            if (login == null)
                throw new FaultException("This session has no accepted login");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || !pDataIN.SequenceEqual(new object[] { user, password }))
            {
                pStError = "Wrong user name or password";
                return 1;
            }
            login = user;
            pDataOUT = new object[] { user };
            return 2;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Convert.ToString(pDataIN[0]);
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            List<object> rows = new List<object>();
            pStError = "";
            try
            {
                return Run((string)pDataIN[0], pDataIN.Skip(1), rows);
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return -1;
            }
            finally
            {
                pDataOUT = rows.ToArray();
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            List<object> rows = new List<object>();
            RecsOut = Run(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params, rows, Count);
            return rows.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<object> failed = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && failed.Count > MaxErrors)
                    break;
                try
                {
                    Run("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    failed.Add(row);
                }
            }
            ErrorCount = failed.Count;
            return failed.Count == 0 ? null : failed.ToArray();
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", FirstColumn("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return FirstColumn("SELECT name FROM pragma_table_info(?)", ProviderName);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Run("INSERT INTO SALIDAS (CODIGO, USUARIO, EMPRESA, FECHA) VALUES (?, ?, ?, ?)", new object[] { pStCodProg, login, company, DateTime.Now.ToString("s") });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code =>
            {
                object[] paths = FirstColumn("SELECT PATH FROM PROGRAMAS WHERE CODIGO = ?", code);
                return paths.Length == 0 ? "" : paths[0];
            }).ToArray();
        }
    }
}
