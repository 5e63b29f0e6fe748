// Stand-in for the remote data service that KNmWellatra reaches over WCF (the real one is not part of
// this project): it hosts IRemoteDataService at net.tcp://localhost:PORT/, one instance per session,
// over one in-memory SQLite database made from seed.sql, in which a table is a provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmWellatraBD.ServiceReference;
using Mono.Data.Sqlite;

namespace RemoteDataService {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioDatos : IRemoteDataService {
        static SqliteConnection Db;
        string Usuario, Empresa;
        Dictionary<string, object[]> Parametros = new Dictionary<string, object[]>();

        static void Main(string[] args) {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8001;
            Abrir(puerto);
            Console.WriteLine("RemoteDataService escuchando en net.tcp://localhost:" + puerto + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service's host on the port; the database is made on the first call and kept for the
        /// life of the process.
        /// </summary>
        public static ServiceHost Abrir(int puerto) {
            lock (typeof(ServicioDatos)) {
                if (Db == null) {
                    Db = new SqliteConnection("Data Source=:memory:");
                    Db.Open();
                    using (var seed = new StreamReader(typeof(ServicioDatos).Assembly.GetManifestResourceStream("seed.sql")))
                        Ejecutar(seed.ReadToEnd(), null);
                }
            }
            var host = new ServiceHost(typeof(ServicioDatos));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IRemoteDataService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            foreach (OperationDescription op in endpoint.Contract.Operations)
                op.Behaviors.Add(new KnownTypesFormatter(op));
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with the values bound to its ? placeholders; returns the rows read, at most max when
        /// max >= 0, and in cambiadas the rows changed. An SQL error becomes a FaultException.
        /// </summary>
        static object[] Ejecutar(string sql, IEnumerable<object> valores, int max, out int cambiadas) {
            lock (Db) {
                try {
                    using (SqliteCommand cmd = Db.CreateCommand()) {
                        cmd.CommandText = sql;
                        foreach (object v in valores ?? new object[0])
                            cmd.Parameters.Add(new SqliteParameter { Value = v });
                        using (SqliteDataReader r = cmd.ExecuteReader()) {
                            var filas = new List<object>();
                            while ((max < 0 || filas.Count < max) && r.Read()) {
                                var fila = new object[r.FieldCount];
                                r.GetValues(fila);
                                filas.Add(fila.Select(c => c is DBNull ? null : c).ToArray());
                            }
                            cambiadas = r.RecordsAffected;
                            return filas.ToArray();
                        }
                    }
                }
                catch (SqliteException ex) {
                    throw new FaultException(ex.Message);
                }
            }
        }

        static object[] Ejecutar(string sql, IEnumerable<object> valores, int max = -1) {
            int cambiadas;
            return Ejecutar(sql, valores, max, out cambiadas);
        }

        static bool Igual(object a, object b) {
            return Convert.ToString(a) == Convert.ToString(b);
        }

        void Verificar() {
            if (Usuario == null)
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            string usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = new object[0];
            pStError = usuario == "" ? "Falta el usuario" : clave == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 0;
            Usuario = usuario;
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 1;
        }

        public object AS_GetProviderNames() {
            Verificar();
            return Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            Verificar();
            Parametros[ProviderName] = Params;
            object[] filas = Ejecutar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            Verificar();
            ErrorCount = 0;
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta) {
                try {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select(c => "?")) + ")", fila);
                }
                catch (FaultException ex) {
                    ErrorCount++;
                    errores.Add(ex.Message);
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Verificar();
            // A single value is one value to bind, and null none.
            Parametros[ProviderName] = Params as object[] ?? (Params == null ? new object[0] : new[] { Params });
            Ejecutar(CommandText, Parametros[ProviderName]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Verificar();
            object[] valores;
            return Parametros.TryGetValue(ProviderName, out valores) ? valores : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Verificar();
            return Ejecutar("SELECT * FROM " + ProviderName, null).FirstOrDefault(f => Igual(((object[])f)[0], Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Verificar();
            return Ejecutar("SELECT * FROM " + ProviderName, null).Where(f => Data.Any(d => Igual(((object[])f)[0], d))).ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Verificar();
            pDataOUT = new object[0];
            pStError = "";
            try {
                int cambiadas;
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1), -1, out cambiadas);
                return Math.Max(pDataOUT.Length, cambiadas);
            }
            catch (FaultException ex) {
                pStError = ex.Message;
                return -1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            Verificar();
            pDataOUT = new object[] { Usuario, Empresa }.Concat(pDataIN ?? new object[0]).ToArray();
            return pDataOUT.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Verificar();
            Empresa = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN) {
            Verificar();
            object[] fila = (object[])Ejecutar("INSERT INTO RMT VALUES (?, ?, ?); SELECT last_insert_rowid()", new object[] { Empresa, Usuario, string.Join("|", pDataIN) })[0];
            return Convert.ToInt32(fila[0]);
        }

        public void ActualizarSalidas(string pStCodProg) {
            Verificar();
            Ejecutar("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { pStCodProg, Usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            Verificar();
            pDataOUT = pArrPrograma.Select(p => Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new[] { p }).Select(f => ((object[])f)[0]).FirstOrDefault()).ToArray();
        }

        public DateTime BuscarFechaServidor() {
            return DateTime.Now;
        }
    }
}
