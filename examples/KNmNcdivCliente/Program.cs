// Hace la parte del cliente COM (Delphi): crea la pasarela, inicia sesión y usa sus trabajos.
// Uso: mono KNmNcdivCliente.exe HOST PUERTO USUARIO [ITEM...]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KNmNcdivBD;

namespace KNmNcdivCliente
{
    /// <summary>
    /// Drives the gateway from the command line the way the COM client does. It points the gateway
    /// at the host and port given, logs in with the user, and sends the remaining arguments through
    /// Generic. It then saves those arguments to the "Items" provider and reads them back, printing
    /// each answer. It returns 1 when the login is refused or a call raises a COMException, and 0
    /// otherwise.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var pasarela = new KNmNcdiv();
            try
            {
                // The first three arguments are host, port and user; every argument after them
                // becomes an item.
                pasarela.Set_Appserver(args[0], args[1]);
                object datosLogin;
                string error;
                // A nonzero result means the login was refused, and the reason comes back in the
                // error string.
                if (pasarela.ProgramLogin(new object[] { args[2] }, out datosLogin, out error) != 0)
                {
                    Console.WriteLine("Ingreso rechazado: " + error);
                    return 1;
                }
                Console.WriteLine("Sesión iniciada: " + Texto(datosLogin));
                Console.WriteLine("Fecha del servidor: " + pasarela.BuscarFechaServidor());

                // For example, "h 8000 ana x y" gives the items ["x","y"], and with no extra
                // arguments the array is empty.
                object[] items = args.Skip(3).ToArray<object>();
                object salida;
                int cantidad = pasarela.Generic(items, out salida);
                Console.WriteLine("Generic: " + cantidad + " -> " + Texto(salida));

                // The items are packed as one UTF-8 text, so "x" and "y" become "x,y".
                var paquete = Encoding.UTF8.GetBytes(string.Join(",", items));
                object ownerData = null;
                int errores, registros;
                // The same ownerData is passed by reference to both provider calls, so anything
                // the first call writes into it reaches the second.
                pasarela.AS_ApplyUpdates("Items", paquete, 0, out errores, ref ownerData);
                object parametros = DBNull.Value;
                // A Count of -1 and an empty CommandText ask for the provider's records without a
                // filter.
                var leido = (byte[])pasarela.AS_GetRecords("Items", -1, out registros, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("Paquete leído (" + registros + " guardados, " + errores + " errores): " + Encoding.UTF8.GetString(leido));
                return 0;
            }
            catch (COMException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // Runs on every exit, including the early return after a refused login.
                pasarela.Dispose();
            }
        }

        private static string Texto(object valor)
        {
            // A null answer prints as "[]".
            return "[" + string.Join(",", (object[])valor ?? new object[0]) + "]";
        }
    }
}
