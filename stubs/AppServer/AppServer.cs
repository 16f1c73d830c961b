// Stand-in for the application server, which can't be had here: it serves IKNmMappeWCF over
// NetTcp on localhost, with one login from its start arguments and one in-memory SQLite database
// for the whole process. Data packets and the object results of the AS_ operations are text:
// one row a line, its values separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmMappeBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmMappeWCF
    {
        private static SqliteConnection db;
        private static string usuarioValido;
        private static string claveValida;
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine(host.Description.Endpoints[0].Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto, string usuario, string clave)
        {
            usuarioValido = usuario;
            claveValida = clave;
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
            }
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmMappeWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmMappeWCF");
            host.Open();
            return host;
        }

        private void Registrar(string operacion, params object[] recibido)
        {
            Console.WriteLine("{0} {1} {2}", operacion, usuario, Linea(recibido).Replace("\n", "\\n"));
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
        }

        private static string Linea(IEnumerable<object> valores)
        {
            return valores == null ? "" : string.Join("\t", valores.Select(v => v is object[] ? Linea((object[])v) : Convert.ToString(v)));
        }

        private static string Texto(IEnumerable<object[]> filas)
        {
            return string.Join("\n", filas.Select(f => Linea(f)));
        }

        private static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Runs sql with valores bound in order to its ? placeholders; returns its rows.</summary>
        private static List<object[]> Ejecutar(string sql, IEnumerable<object> valores, out int cambios)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object v in valores ?? new object[0])
                        cmd.Parameters.Add(new SqliteParameter { Value = v });
                    List<object[]> filas = new List<object[]>();
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        cambios = lector.RecordsAffected;
                    }
                    return filas;
                }
            }
        }

        private static List<object[]> Ejecutar(string sql, IEnumerable<object> valores)
        {
            int cambios;
            return Ejecutar(sql, valores, out cambios);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            if (pDataIN == null || pDataIN.Length < 2 || !Equals(pDataIN[0], usuarioValido) || !Equals(pDataIN[1], claveValida))
                return 1;
            usuario = usuarioValido;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg, "empresa", empresa);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(Directory.GetCurrentDirectory(), p + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return Texto(Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            return Texto(Ejecutar("SELECT name FROM pragma_table_info(?)", new object[] { ProviderName }));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            List<object[]> filas = CommandText == "" ? Ejecutar("SELECT * FROM " + Tabla(ProviderName), null) : Ejecutar(CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Texto(filas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            return Texto(Ejecutar("SELECT * FROM " + Tabla(ProviderName), null).Where(f => Convert.ToString(f[0]) == Convert.ToString(Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Linea(Data);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            List<string> errores = new List<string>();
            foreach (string linea in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] valores = linea.Split('\t');
                try
                {
                    Ejecutar("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(", ", valores.Select(v => "?")) + ")", valores);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
            int cambios;
            Ejecutar(CommandText, Params as object[] ?? new[] { Params }, out cambios);
            Params = cambios;
        }
    }
}
