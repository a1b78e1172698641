using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmNcdivBD;
using KNmNcdivWCF;
using Xunit;

namespace KNmNcdivBD.Tests
{
    // Cada prueba usa la pasarela como el cliente COM, contra el stand-in abierto en un puerto libre.
    public class KNmNcdivTests : IDisposable
    {
        /// <summary>
        /// The port is fixed for the life of the test, so a reopened host sits at the address the
        /// gateway already uses.
        /// </summary>
        private readonly int puerto;
        /// <summary>
        /// Not readonly because Reiniciar replaces it.
        /// </summary>
        private ServiceHost host;

        public KNmNcdivTests()
        {
            // Port 0 lets the system pick a free port; the listener is stopped before the host
            // binds to that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            this.puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            this.host = ServidorKNmNcdiv.Abrir(this.puerto);
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open sessions to close.
            this.host.Abort();
        }

        private KNmNcdiv Conectar()
        {
            var pasarela = new KNmNcdiv();
            pasarela.Set_Appserver("localhost", this.puerto.ToString());
            return pasarela;
        }

        private KNmNcdiv Ingresar()
        {
            var pasarela = this.Conectar();
            object datos;
            string error;
            // The login result must be 0, otherwise the test fails here rather than at a later
            // call.
            Assert.Equal(0, pasarela.ProgramLogin(new object[] { "ana" }, out datos, out error));
            return pasarela;
        }

        private void Reiniciar()
        {
            this.host.Close();
            this.host = ServidorKNmNcdiv.Abrir(this.puerto);
        }

        [Fact]
        public void ProgramLogin_acepta_al_usuario_y_rechaza_el_vacio()
        {
            object datos;
            string error;
            Assert.Equal(0, this.Conectar().ProgramLogin(new object[] { "ana", 1 }, out datos, out error));
            Assert.Equal(new object[] { "ana", 1 }, (object[])datos);

            Assert.Equal(1, this.Conectar().ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Contains("usuario", error);
        }

        [Fact]
        public void Generic_devuelve_los_datos_y_un_DBNull_llega_como_vacio()
        {
            var pasarela = this.Ingresar();
            object salida;
            Assert.Equal(2, pasarela.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "a", 7 }, (object[])salida);

            // The test expects a DBNull input to arrive as a single empty string, so the count is
            // 1.
            Assert.Equal(1, pasarela.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            var fecha = this.Ingresar().BuscarFechaServidor();
            Assert.True(Math.Abs((fecha - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_llegan_al_servidor()
        {
            var pasarela = this.Ingresar();
            var salida = new StringWriter();
            var anterior = Console.Out;
            Console.SetOut(salida);
            try
            {
                pasarela.ActualizarSalidas("P001");
                pasarela.AsignaEmpresa(new object[] { 42 });
            }
            finally
            {
                Console.SetOut(anterior);
            }
            Assert.Contains("ActualizarSalidas P001", salida.ToString());
            Assert.Contains("AsignaEmpresa [42]", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_y_GenerarRMT_responden_por_cada_item()
        {
            var pasarela = this.Ingresar();
            object rutas;
            pasarela.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "kactus", "A", "ana", out rutas);
            Assert.Equal(new object[] { "kactus/A/ana/NM01.exe", "kactus/A/ana/NM02.exe" }, (object[])rutas);
            Assert.Equal(3, pasarela.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_acepta_la_sentencia_y_rechaza_la_vacia()
        {
            var pasarela = this.Ingresar();
            object salida;
            string error;
            Assert.Equal(0, pasarela.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);

            Assert.Equal(1, pasarela.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.NotEmpty(error);

            // Tras un TimeoutException la sentencia no se ejecuta otra vez (el servidor pudo haberla ejecutado).
            this.Reiniciar();
            var falla = Assert.Throws<COMException>(() => pasarela.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
        }

        [Fact]
        public void Proveedores_guardan_y_devuelven_el_paquete()
        {
            var pasarela = this.Ingresar();
            var paquete = Encoding.UTF8.GetBytes("paquete");
            object ownerData = null;
            int errores, registros;
            Assert.Equal(DBNull.Value, pasarela.AS_ApplyUpdates("Empleados", paquete, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            Assert.Equal(paquete, (byte[])pasarela.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            Assert.Contains("Empleados", (string)pasarela.AS_GetProviderNames());

            Assert.Equal("Empleados", pasarela.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal("fila", pasarela.AS_RowRequest("Empleados", "fila", 1, ref ownerData));
            Assert.Equal(2, pasarela.AS_DataRequest("Empleados", new object[] { 1, 2 }));
            pasarela.AS_Execute("Empleados", "DELETE", ref parametros, ref ownerData);
            Assert.Equal("DELETE", ownerData);

            // Tras un TimeoutException el lote no se reenvía (el servidor pudo haberlo aplicado).
            this.Reiniciar();
            var falla = Assert.Throws<COMException>(() => pasarela.AS_ApplyUpdates("Empleados", paquete, 0, out errores, ref ownerData));
            Assert.Contains("El tiempo de inactividad ha sido superado", falla.Message);
        }

        [Fact]
        public void Una_llamada_sin_ingreso_lleva_la_falla_del_servidor()
        {
            var error = Assert.Throws<COMException>(() => this.Conectar().BuscarFechaServidor());
            Assert.Contains("No hay una sesión iniciada", error.Message);
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_se_reconecta_o_avisa_la_inactividad()
        {
            var pasarela = this.Ingresar();
            var paquete = new byte[] { 1, 2, 3 };
            object ownerData = null, parametros = DBNull.Value;
            int errores, registros;
            pasarela.AS_ApplyUpdates("Reinicio", paquete, 0, out errores, ref ownerData);

            this.Reiniciar();
            // The packet saved before the restart is still in the static dictionary, and the test
            // expects the call to succeed after one restart.
            Assert.Equal(paquete, (byte[])pasarela.AS_GetRecords("Reinicio", -1, out registros, 0, "", ref parametros, ref ownerData));

            this.Reiniciar();
            object salida;
            // A second restart is expected to end in the inactivity COMException instead.
            var error = Assert.Throws<COMException>(() => pasarela.Generic(new object[] { 1 }, out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", error.Message);
        }

        [Fact]
        public void Tras_Dispose_una_llamada_falla()
        {
            var pasarela = this.Ingresar();
            pasarela.Dispose();
            object salida;
            // After Dispose any call is expected to raise a COMException.
            Assert.Throws<COMException>(() => pasarela.Generic(new object[] { 1 }, out salida));
        }
    }
}
