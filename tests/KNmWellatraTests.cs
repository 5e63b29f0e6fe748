/*
 * Calls KNmWellatra's methods against a ServicioDatos host opened in this process, checking the
 * return codes, out values and exceptions each call is expected to give. xUnit builds a new
 * instance for every test, so each test gets its own port, host and client, and Dispose aborts
 * that host. ServicioDatos keeps its database in a static field, so rows that one test writes stay
 * for later tests. The service keeps the user per session, so each test calls Login before any
 * data call.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using RemoteDataService;
using Xunit;

namespace KNmWellatraBD.Tests {
    // Drives KNmWellatra as the desktop client does, against the stand-in service hosted in this process.
    public class KNmWellatraTests : IDisposable {
        int puerto;
        ServiceHost host;
        KNmWellatra servidor = new KNmWellatra();
        object owner, datos;
        string error;
        int n;

        public KNmWellatraTests() {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // that the host can bind that same port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServicioDatos.Abrir(puerto);
            servidor.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose() {
            host.Abort();
        }

        void Login() {
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ADMIN", "CLAVE" }, out datos, out error));
        }

        object[] Sql(string sql, params object[] valores) {
            // EjecutarSQL takes the SQL first and then the values for its ? placeholders. Its
            // count and error are ignored here, and the rows come back in datos.
            servidor.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out datos, out error);
            return (object[])datos;
        }

        void Reiniciar() {
            // Reopening the host drops the session and the logged-in user with it, while the
            // static database keeps its rows.
            host.Close();
            host = ServicioDatos.Abrir(puerto);
        }

        [Fact]
        public void ProgramLogin_RechazaLaClaveVaciaYDevuelveUno() {
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ADMIN", "" }, out datos, out error));
            Assert.Equal("Falta la clave", error);
            Login();
            Assert.Equal("ADMIN", ((object[])datos)[0]);
        }

        [Fact]
        public void LlamadaSinLogin_LlegaComoCOMExceptionConElMensajeDelServicio() {
            var ex = Assert.Throws<COMException>(() => servidor.AS_GetProviderNames());
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_ListaLasTablas() {
            Login();
            Assert.Contains("EMPLEADOS", (object[])servidor.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_ConCountYConCommandTextDeUnSoloParam() {
            Login();
            object prms = DBNull.Value;
            Assert.Equal(2, ((object[])servidor.AS_GetRecords("EMPLEADOS", 2, out n, 0, null, ref prms, ref owner)).Length);
            Assert.Equal(2, n);
            // A single value, not an array, is expected to bind to the one placeholder, and row ID
            // 3 is expected to be Marta Ruiz.
            prms = 3;
            object[] filas = (object[])servidor.AS_GetRecords("EMPLEADOS", -1, out n, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE ID = ?", ref prms, ref owner);
            Assert.Equal("Marta Ruiz", ((object[])filas.Single())[0]);
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveDBNullOLosErrores() {
            Login();
            object[] fila = { 10, "Rosa Diaz", "Auxiliar" };
            // The service returns null when no row fails, and the test expects the client to give
            // DBNull.Value. MaxErrors -1 puts no cap on failures.
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("EMPLEADOS", new object[] { fila }, -1, out n, ref owner));
            Assert.Equal(0, n);
            // Row 10 already exists from the call above, so inserting it again fails on
            // EMPLEADOS.ID and counts one error, while row 11 goes in.
            object ret = servidor.AS_ApplyUpdates("EMPLEADOS", new object[] { fila, new object[] { 11, "Juan Mora", "Auxiliar" } }, -1, out n, ref owner);
            Assert.Equal(1, n);
            Assert.Contains("EMPLEADOS.ID", (string)((object[])ret).Single());
        }

        [Fact]
        public void AS_Execute_CambiaLaFilaYAS_GetParamsDevuelveSusParams() {
            Login();
            object prms = new object[] { "Gerente General", 3 };
            servidor.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET CARGO = ? WHERE ID = ?", ref prms, ref owner);
            // The service stores the params last sent for each provider in this session, and
            // AS_GetParams gives them back.
            Assert.Equal(new object[] { "Gerente General", 3 }, (object[])servidor.AS_GetParams("EMPLEADOS", ref owner));
            // AS_RowRequest matches the first column against 3 as text. Index 2 holds the CARGO
            // value that the UPDATE set.
            Assert.Equal("Gerente General", ((object[])servidor.AS_RowRequest("EMPLEADOS", 3, 0, ref owner))[2]);
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest_BuscanPorLaPrimeraColumna() {
            Login();
            Assert.Equal("Luis Gomez", ((object[])servidor.AS_RowRequest("EMPLEADOS", 2, 0, ref owner))[1]);
            Assert.Equal(2, ((object[])servidor.AS_DataRequest("EMPLEADOS", new object[] { 1, 2 })).Length);
            Assert.Empty((object[])servidor.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOMenosUnoConElError() {
            Login();
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE ID = ?", 1 }, out datos, out error));
            Assert.Equal("Ana Perez", ((object[])((object[])datos)[0])[0]);
            Assert.Equal(-1, servidor.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out datos, out error));
            Assert.Contains("NO_EXISTE", error);
        }

        [Fact]
        public void Generic_ConDBNullDevuelveElUsuarioYLaEmpresaAsignada() {
            Login();
            servidor.AsignaEmpresa(new object[] { "EMP01" });
            // DBNull is expected to reach the service as one empty string. The output is then
            // user, company and "", so the count is 3.
            Assert.Equal(3, servidor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "ADMIN", "EMP01", "" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMTYActualizarSalidas_GuardanSusFilas() {
            Login();
            // The id is the rowid of the new RMT row, and that row's DATOS is the input joined
            // with |, so "A" and 1 give "A|1".
            int id = servidor.GenerarRMT(new object[] { "A", 1 });
            Assert.Equal(new object[] { "ADMIN", "A|1" }, (object[])Sql("SELECT USUARIO, DATOS FROM RMT WHERE rowid = ?", id).Single());
            servidor.ActualizarSalidas("CONTAB");
            // Last is used because SALIDAS rows for CONTAB written earlier in the process are
            // still there.
            Assert.Equal("ADMIN", ((object[])Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "CONTAB").Last())[0]);
        }

        [Fact]
        public void BuscarPathProgramaArregloYBuscarFechaServidor() {
            Login();
            servidor.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "", "ADMIN", out datos);
            Assert.Equal(new object[] { @"C:\Kactus\Nomina.exe" }, (object[])datos);
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SesionCaida_LasLlamadasDeDatosVuelvenAIngresarYLasDemasAvisan() {
            Login();
            object prms = DBNull.Value;
            // After each restart, the data calls below are expected to log in again and succeed,
            // while Generic is expected to fail with the inactivity message.
            Reiniciar();
            Assert.Single((object[])servidor.AS_GetRecords("EMPLEADOS", 1, out n, 0, null, ref prms, ref owner));
            Reiniciar();
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Reiniciar();
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("RMT", new object[] { new object[] { "EMP01", "ADMIN", "x" } }, -1, out n, ref owner));
            Reiniciar();
            var ex = Assert.Throws<COMException>(() => servidor.Generic(DBNull.Value, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal() {
            Login();
            servidor.Dispose();
            Assert.Throws<COMException>(() => servidor.AS_GetProviderNames());
        }
    }
}
