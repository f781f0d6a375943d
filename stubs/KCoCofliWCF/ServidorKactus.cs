// Stand-in for the Kactus application server, which cannot be had: it hosts IKCoCofliWCF on
// net.tcp over one in-memory SQLite database (Mono.Data.Sqlite) shared by all sessions; a provider
// is a table, and rows travel as text, a line per row, fields joined by '|'.
// mono KCoCofliWCF.exe <host:port> <service> <user> <password>
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KCoCofliBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KCoCofliWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKCoCofliWCF
    {
        static SqliteConnection conexion;
        static string usuario;
        static string clave;
        string usuarioSesion;
        string empresa = "";

        public static ServiceHost Iniciar(string pServidor, string pServicio, string pUsuario, string pClave)
        {
            usuario = pUsuario;
            clave = pClave;
            if (conexion == null)
            {
                conexion = new SqliteConnection("Data Source=:memory:");
                conexion.Open();
                Filas("CREATE TABLE SALIDAS (USUARIO, EMPRESA, PROGRAMA)");
                Filas("CREATE TABLE RMT (USUARIO, DATOS)");
            }
            var host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKCoCofliWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + pServidor + "/" + pServicio);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Iniciar(args[0], args[1], args[2], args[3]);
            Console.WriteLine("KCoCofliWCF escuchando en net.tcp://" + args[0] + "/" + args[1]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        static List<string> Filas(string sql, params object[] valores)
        {
            lock (conexion)
            {
                using (var comando = new SqliteCommand(sql, conexion))
                {
                    for (int i = 0; i < valores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, valores[i]);
                    }
                    var filas = new List<string>();
                    using (var lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            filas.Add(string.Join("|", Enumerable.Range(0, lector.FieldCount).Select(c => Convert.ToString(lector.GetValue(c)))));
                        }
                    }
                    return filas;
                }
            }
        }

        void Sesion()
        {
            if (usuarioSesion == null)
            {
                throw new FaultException("La sesion no ha ingresado");
            }
        }

        List<string> FilasSesion(string sql, params object[] valores)
        {
            Sesion();
            return Filas(sql, valores);
        }

        List<string> Columnas(string ProviderName)
        {
            return FilasSesion("PRAGMA table_info(" + ProviderName + ")").Select(f => f.Split('|')[1]).ToList();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if ((string)pDataIN[0] != usuario || (string)pDataIN[1] != clave)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuarioSesion = usuario;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = FilasSesion((string)pDataIN[0]).ToArray<object>();
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            FilasSesion(CommandText);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", FilasSesion("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var filas = FilasSesion(CommandText != "" ? CommandText : "SELECT * FROM " + ProviderName);
            // Count 0 gives no rows here, and Options is ignored; in Delphi's providers, Count 0
            // asks for metadata only.
            if (Count != -1)
            {
                filas = filas.Take(Count).ToList();
            }
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = new List<string>();
            // MaxErrors is ignored, so every line is tried; in Delphi's providers, MaxErrors stops
            // applying after that many errors, with -1 meaning no limit.
            foreach (string linea in ((string)Delta).Split('\n'))
            {
                string[] campos = linea.Split('|');
                try
                {
                    FilasSesion("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", campos.Select((c, i) => "@p" + i)) + ")", campos);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join("\n", FilasSesion("SELECT * FROM " + ProviderName + " WHERE rowid = @p0", Convert.ToInt64(Row)));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.Join("\n", FilasSesion("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = @p0", Data[0]));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            FilasSesion("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2)", usuarioSesion, empresa, pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(FilasSesion("INSERT INTO RMT VALUES (@p0, @p1); SELECT last_insert_rowid()", usuarioSesion, string.Join("|", pDataIN))[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }
    }
}
