/*
 * Drives the KCoCofli client against a live in-process ServidorKactus host with xUnit, checking
 * each call's results, how server faults reach the client and how the client behaves after the
 * host restarts. One Servidor fixture is shared by every test in the class. Because the server's
 * SQLite connection is static, tables and rows written by one test stay visible to the others, so
 * queries filter or limit their rows. Reiniciar closes the host and opens a new one on the same
 * address, which drops the sessions while the data stays. Conectar logs in with the fixture's
 * pair, and Sql wraps EjecutarSQL and asserts that it succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KCoCofliBD;
using KCoCofliWCF;
using Xunit;

namespace Pruebas
{
    public class Servidor : IDisposable
    {
        public const string Direccion = "127.0.0.1:8095";
        /// <summary>
        /// The host starts when the fixture is built, with admin and secreto as the pair that
        /// Conectar logs in with.
        /// </summary>
        public ServiceHost Host = ServidorKactus.Iniciar(Direccion, "Kactus", "admin", "secreto");

        /// <summary>
        /// Passing a clave other than secreto makes later logins with secreto fail;
        /// Sesion_perdida_reconecta_ingresa_y_repite relies on this and restores secreto
        /// afterwards.
        /// </summary>
        public void Reiniciar(string clave)
        {
            Host.Close();
            Host = ServidorKactus.Iniciar(Direccion, "Kactus", "admin", clave);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KCoCofliPruebas : IClassFixture<Servidor>
    {
        readonly Servidor servidor;
        /// <summary>
        /// Passed by ref to the AS_* calls and never set by the tests.
        /// </summary>
        object ownerData;

        public KCoCofliPruebas(Servidor servidor)
        {
            this.servidor = servidor;
        }

        KCoCofli Conectar()
        {
            var cliente = new KCoCofli();
            cliente.Set_Appserver(Servidor.Direccion, "Kactus");
            object datosOut;
            string txtError;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "secreto" }, out datosOut, out txtError));
            return cliente;
        }

        object[] Sql(KCoCofli cliente, string sql)
        {
            object filas;
            string txtError;
            // The SQL error text becomes the assertion message, so a failed query shows why it
            // failed.
            Assert.True(0 == cliente.EjecutarSQL(new object[] { sql }, out filas, out txtError), txtError);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_con_el_par_correcto_y_con_otra_clave()
        {
            var cliente = Conectar();
            object datosOut;
            string txtError;
            // A wrong password gives 1 with the server's text, and logging in again on the same
            // client with the right pair still works and returns the user name.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "admin", "mala" }, out datosOut, out txtError));
            Assert.Equal("Usuario o clave incorrectos", txtError);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "admin", "secreto" }, out datosOut, out txtError));
            Assert.Equal(new object[] { "admin" }, datosOut);
        }

        [Fact]
        public void BuscarFechaServidor_da_el_reloj_del_servidor()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Proveedores_guardan_leen_y_ejecutan()
        {
            var cliente = Conectar();
            Sql(cliente, "CREATE TABLE CLIENTES (CODIGO, NOMBRE)");
            int errores;
            // Three lines insert three rows, and the server returns null when there are no errors;
            // the test expects that null to arrive as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("CLIENTES", "1|Ana\n2|Luis\n3|Eva", 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // Three fields for a two-column table make the insert fail, so the count is 1 and the
            // error text comes back.
            Assert.NotEqual(DBNull.Value, cliente.AS_ApplyUpdates("CLIENTES", "4|Rosa|de mas", 0, out errores, ref ownerData));
            Assert.Equal(1, errores);
            Assert.Contains("CLIENTES", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal("CODIGO,NOMBRE", cliente.AS_GetParams("CLIENTES", ref ownerData));
            // Row "2" is converted to rowid 2, the second row inserted, since the failed insert
            // added no row.
            Assert.Equal("2|Luis", cliente.AS_RowRequest("CLIENTES", "2", 0, ref ownerData));
            // DataRequest matches the first column, CODIGO, against "3".
            Assert.Equal("3|Eva", cliente.AS_DataRequest("CLIENTES", new object[] { "3" }));
            object parametros = "";
            cliente.AS_Execute("CLIENTES", "DELETE FROM CLIENTES WHERE CODIGO = '1'", ref parametros, ref ownerData);
            int recsOut;
            parametros = DBNull.Value;
            // With CommandText null the whole table is expected back; after the delete only rows 2
            // and 3 remain, and parametros is expected to return as an empty string.
            Assert.Equal("2|Luis\n3|Eva", cliente.AS_GetRecords("CLIENTES", -1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            parametros = "un valor";
            // Count 1 keeps only the first row, so the result is "2|Luis".
            Assert.Equal("2|Luis", cliente.AS_GetRecords("CLIENTES", 1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);
            parametros = new object[] { "a", "b" };
            Assert.Equal("3|Eva", cliente.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "SELECT * FROM CLIENTES WHERE CODIGO = '3'", ref parametros, ref ownerData));
            // A DBNull Data argument is expected to give an empty result rather than a fault.
            Assert.Equal("", cliente.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void Generic_devuelve_lo_que_recibe_y_repara_DBNull()
        {
            var cliente = Conectar();
            object datosOut;
            Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out datosOut));
            Assert.Equal(new object[] { "a", "b" }, datosOut);
            // DBNull input is expected to become a single empty string, so the count is 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datosOut));
            Assert.Equal(new object[] { "" }, datosOut);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_un_path_por_programa()
        {
            object datosOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOMINA", "RH" }, "/p", "A", "1", out datosOut);
            Assert.Equal(new object[] { "NOMINA.exe /p", "RH.exe /p" }, datosOut);
        }

        [Fact]
        public void EjecutarSQL_da_filas_y_el_error_de_SQL()
        {
            var cliente = Conectar();
            // 1 + 2 evaluates to 3, and the server joins the two fields with '|'.
            Assert.Equal(new object[] { "3|x" }, Sql(cliente, "SELECT 1 + 2, 'x'"));
            object filas;
            string txtError;
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out filas, out txtError));
            // The misspelled keyword makes SQLite raise an error, whose message comes back with
            // result 1 instead of a fault.
            Assert.Contains("syntax error", txtError);
        }

        [Fact]
        public void AsignaEmpresa_y_ActualizarSalidas_registran_la_salida()
        {
            var cliente = Conectar();
            cliente.AsignaEmpresa(new object[] { "EMP1" });
            cliente.ActualizarSalidas("NOMINA");
            // The query filters by program because SALIDAS is shared with the other tests.
            Assert.Equal(new object[] { "admin|EMP1|NOMINA" }, Sql(cliente, "SELECT * FROM SALIDAS WHERE PROGRAMA = 'NOMINA'"));
        }

        [Fact]
        public void GenerarRMT_guarda_los_datos_y_da_su_numero()
        {
            var cliente = Conectar();
            int rmt = cliente.GenerarRMT(new object[] { "a", "b" });
            // RMT stores the user and the data joined with '|', so the row reads as three fields,
            // and the number GenerarRMT returns is the rowid from last_insert_rowid.
            Assert.Equal(new object[] { "admin|a|b" }, Sql(cliente, "SELECT * FROM RMT WHERE rowid = " + rmt));
        }

        [Fact]
        public void Los_errores_del_servidor_llegan_como_COMException()
        {
            var cliente = Conectar();
            object parametros = "";
            // The server's SqliteException leaves as a fault, which the client is expected to
            // raise as COMException carrying the SQL message.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => cliente.AS_Execute("X", "DELET X", ref parametros, ref ownerData)).Message);
            var sinIngreso = new KCoCofli();
            sinIngreso.Set_Appserver(Servidor.Direccion, "Kactus");
            // A client that never logged in hits the server's session check.
            Assert.Equal("La sesion no ha ingresado", Assert.Throws<COMException>(() => sinIngreso.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Sesion_perdida_reconecta_ingresa_y_repite()
        {
            var cliente = Conectar();
            servidor.Reiniciar("secreto");
            int recsOut;
            object parametros = DBNull.Value;
            // After the restart the old session is gone, and AS_GetRecords is expected to
            // reconnect, log in and repeat without error; Count 0 keeps no rows, so the result is
            // empty whatever RMT holds.
            Assert.Equal("", cliente.AS_GetRecords("RMT", 0, out recsOut, 0, null, ref parametros, ref ownerData));
            servidor.Reiniciar("secreto");
            // EjecutarSQL instead reports the lost session once, and the next call works again.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => Sql(cliente, "SELECT 1")).Message);
            Assert.Equal(new object[] { "1" }, Sql(cliente, "SELECT 1"));
            servidor.Reiniciar("secreto");
            int errores;
            // AS_ApplyUpdates also reports the lost session instead of repeating.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("RMT", "admin|x", 0, out errores, ref ownerData)).Message);
            // With a new password the client's stored login fails, and that error is expected in
            // place of the inactivity one; finally restores secreto so the other tests that share
            // the fixture can still log in.
            servidor.Reiniciar("otra");
            try
            {
                object filas;
                string txtError;
                Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out filas, out txtError)).Message);
            }
            finally
            {
                servidor.Reiniciar("secreto");
            }
            cliente.Dispose();
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            var cliente = Conectar();
            cliente.BuscarFechaServidor();
            cliente.Dispose();
            // After Dispose, any call is expected to fail.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            cliente = Conectar();
            servidor.Reiniciar("secreto");
            // BuscarFechaServidor reports the lost session like EjecutarSQL, unlike AS_GetRecords.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
            cliente.Dispose();
        }
    }
}
