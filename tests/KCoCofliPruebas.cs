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
        public ServiceHost Host = ServidorKactus.Iniciar(Direccion, "Kactus", "admin", "secreto");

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
            Assert.True(0 == cliente.EjecutarSQL(new object[] { sql }, out filas, out txtError), txtError);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_con_el_par_correcto_y_con_otra_clave()
        {
            var cliente = Conectar();
            object datosOut;
            string txtError;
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
    }
}
