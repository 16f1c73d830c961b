using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmMappeBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in application server in this process on a free port of
    /// localhost and uses KNmMappe as a COM client would.
    /// </summary>
    public class KNmMappeTests : IDisposable
    {
        private readonly string puerto;
        private ServiceHost host;
        private readonly KNmMappe mappe = new KNmMappe();

        public KNmMappeTests()
        {
            // Binding port 0 makes the operating system pick a free port; the listener is stopped
            // again so that Abrir can bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            // Abrir stores the login in static fields, so every host opened in this process
            // accepts the same user and password.
            host = AppServer.AppServer.Abrir(int.Parse(puerto), "admin", "secreto");
        }

        public void Dispose()
        {
            mappe.Dispose();
            // Abort drops the host at once without a graceful close.
            host.Abort();
        }

        /// <summary>
        /// Needed before most calls because the server faults any operation of a session that has
        /// not passed ProgramLogin.
        /// </summary>
        private void Ingresar()
        {
            mappe.Set_Appserver("localhost", puerto);
            object datos;
            string error;
            Assert.Equal(0, mappe.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
        }

        /// <summary>
        /// Reopens on the same port. The new host's per-session instances hold no login and the
        /// client's old channel is broken, but the static database survives, so earlier tables
        /// still exist.
        /// </summary>
        private void Reiniciar()
        {
            host.Close();
            host = AppServer.AppServer.Abrir(int.Parse(puerto), "admin", "secreto");
        }

        private object[] Sql(params object[] datosIn)
        {
            object datos;
            string error;
            Assert.Equal(0, mappe.EjecutarSQL(datosIn, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void Login_RightPasswordGivesUser_WrongOneIsRefused()
        {
            mappe.Set_Appserver("localhost", puerto);
            object datos;
            string error;
            Assert.Equal(1, mappe.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, mappe.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            Assert.Equal(new object[] { "admin" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void BuscarFechaServidor_GivesServerDate()
        {
            Ingresar();
            Assert.InRange(mappe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsWithValues_BadOneGivesError()
        {
            Ingresar();
            Sql("CREATE TABLE t_sql (id INTEGER, nombre TEXT)");
            Sql("INSERT INTO t_sql VALUES (?, ?), (?, ?)", 1, "uno", 2, "dos");
            object[] filas = Sql("SELECT * FROM t_sql ORDER BY id");
            // SQLite gives INTEGER columns back as long, hence 1L rather than 1.
            Assert.Equal(new object[] { 1L, "uno" }, filas[0]);
            Assert.Equal(new object[] { 2L, "dos" }, filas[1]);
            Assert.Equal(2, filas.Length);
            object datos;
            string error;
            Assert.Equal(1, mappe.EjecutarSQL(new object[] { "SELECT * FROM t_no_existe" }, out datos, out error));
            Assert.Contains("no such table", error);
        }

        [Fact]
        public void Generic_HandsValuesBack_DBNullAsEmptyString()
        {
            Ingresar();
            object datos;
            Assert.Equal(2, mappe.Generic(new object[] { 7, "siete" }, out datos));
            Assert.Equal(new object[] { 7, "siete" }, datos);
            // The test expects DBNull to be sent as a one-element array holding an empty string,
            // which the server echoes back with its length, 1.
            Assert.Equal(1, mappe.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void CompanyAndPrograms()
        {
            Ingresar();
            mappe.AsignaEmpresa(new object[] { "E01" });
            mappe.ActualizarSalidas("NOM001");
            object datos;
            mappe.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "-e E01", "A", "admin", out datos);
            object[] rutas = (object[])datos;
            Assert.Equal(2, rutas.Length);
            // The server prefixes each name with its current directory, so only the end of the
            // path is checked.
            Assert.EndsWith("NOM001.exe -e E01", (string)rutas[0]);
            Assert.EndsWith("NOM002.exe -e E01", (string)rutas[1]);
            // The server answers GenerarRMT with the element count: 3.
            Assert.Equal(3, mappe.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void MidasReads()
        {
            Ingresar();
            Sql("CREATE TABLE t_leer (id INTEGER, nombre TEXT)");
            Sql("INSERT INTO t_leer VALUES (?, ?), (?, ?), (?, ?)", 1, "uno", 2, "dos", 3, "tres");
            object dueno = null;
            // The shared database may also hold other tests' tables, so only membership is
            // checked.
            Assert.Contains("t_leer", ((string)mappe.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("id\nnombre", mappe.AS_GetParams("t_leer", ref dueno));
            int enviados;
            object parametros = DBNull.Value;
            // The test expects a null CommandText to reach the server as empty, which reads the
            // whole table, cut to Count = 2 rows, and the DBNull Params to come back as an empty
            // string.
            Assert.Equal("1\tuno\n2\tdos", mappe.AS_GetRecords("t_leer", 2, out enviados, 0, null, ref parametros, ref dueno));
            Assert.Equal(2, enviados);
            Assert.Equal("", parametros);
            parametros = 3;
            // Count -1 means no limit; the value 3 is bound to the ? placeholder, leaving the
            // single row "tres".
            Assert.Equal("tres", mappe.AS_GetRecords("t_leer", -1, out enviados, 0, "SELECT nombre FROM t_leer WHERE id = ?", ref parametros, ref dueno));
            Assert.Equal(1, enviados);
            // The server keeps rows whose first column, as text, equals Row: "2".
            Assert.Equal("2\tdos", mappe.AS_RowRequest("t_leer", 2, 0, ref dueno));
            Assert.Equal("a\t1", mappe.AS_DataRequest("t_leer", new object[] { "a", 1 }));
        }

        [Fact]
        public void MidasWrites()
        {
            Ingresar();
            Sql("CREATE TABLE t_escribir (id INTEGER, nombre TEXT)");
            object dueno = null;
            int errores;
            // The server returns null when no insert fails; the test expects the client to hand
            // that over as DBNull.
            Assert.Equal(DBNull.Value, mappe.AS_ApplyUpdates("t_escribir", "1\tuno\n2\tdos", 0, out errores, ref dueno));
            Assert.Equal(0, errores);
            Assert.Equal(2, Sql("SELECT * FROM t_escribir").Length);
            // The second line has three values for a two-column table, so only its insert fails:
            // the row with id 3 is stored and ErrorCount is 1.
            Assert.NotEqual(DBNull.Value, mappe.AS_ApplyUpdates("t_escribir", "3\ttres\n4\tcuatro\tde mas", 0, out errores, ref dueno));
            Assert.Equal(1, errores);
            object parametros = 1;
            mappe.AS_Execute("t_escribir", "DELETE FROM t_escribir WHERE id > ?", ref parametros, ref dueno);
            // Rows 1, 2 and 3 exist, so "id > 1" deletes 2 and 3, and the server writes that
            // count, 2, back into Params.
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void Reconnect_ReplaysLoginAndRetries_ExceptAS_Execute()
        {
            Ingresar();
            Sql("CREATE TABLE t_reconectar (id INTEGER)");
            Reiniciar();
            // Succeeds after the restart only if the client logs in again and retries;
            // Assert.Empty also shows the table survived the restart.
            Assert.Empty(Sql("SELECT * FROM t_reconectar"));
            Reiniciar();
            object dueno = null;
            object parametros = "";
            int enviados;
            Assert.Equal("", mappe.AS_GetRecords("t_reconectar", -1, out enviados, 0, null, ref parametros, ref dueno));
            Reiniciar();
            // Unlike the reads above, AS_Execute is expected to surface the broken channel as a
            // COMException.
            Assert.Throws<COMException>(() => mappe.AS_Execute("t_reconectar", "DELETE FROM t_reconectar", ref parametros, ref dueno));
        }

        [Fact]
        public void Dispose_LaterCallsFail()
        {
            Ingresar();
            mappe.Dispose();
            Assert.Throws<COMException>(() => mappe.BuscarFechaServidor());
        }

        [Fact]
        public void CallBeforeSet_Appserver_NamesNullReferenceException()
        {
            // No Set_Appserver call was made, and the failure is expected to reach the caller as a
            // COMException whose message names the .NET exception type.
            COMException e = Assert.Throws<COMException>(() => mappe.BuscarFechaServidor());
            Assert.Contains("System.NullReferenceException", e.Message);
        }

        [Fact]
        public void ServiceFault_ArrivesWithItsReason_WithoutReconnect()
        {
            mappe.Set_Appserver("localhost", puerto);
            object datos;
            string error;
            // The session is connected but not logged in, so the server's fault reason, which
            // names ProgramLogin, is expected in the exception message.
            COMException e = Assert.Throws<COMException>(() => mappe.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Contains("ProgramLogin", e.Message);
        }

        [Fact]
        public void ProgramLogin_OnBrokenChannel_ReturnsZeroWithError()
        {
            Ingresar();
            Reiniciar();
            object datos;
            string error;
            // After a restart, the test expects login over the broken channel to report 0 with
            // datos set to 0 and a non-empty error, rather than throwing.
            Assert.Equal(0, mappe.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }
    }
}
