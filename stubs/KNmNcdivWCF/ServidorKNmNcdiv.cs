// Stand-in del servidor de aplicaciones: atiende el servicio IKNmNcdivWCF por net.tcp para que
// la pasarela KNmNcdiv corra en esta máquina. No es el servidor real: sus respuestas salen de
// la propia llamada o de lo que guardaron llamadas anteriores (proveedores en memoria).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmNcdivBD.ServiceReference;

namespace KNmNcdivWCF
{
    // Mono solo manda el texto de una FaultException simple al cliente con IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmNcdiv : IKNmNcdivWCF
    {
        private static readonly Dictionary<string, List<object>> proveedores = new Dictionary<string, List<object>>();
        private bool sesionIniciada;

        public static void Main(string[] args)
        {
            var host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(ServidorKNmNcdiv));
            host.AddServiceEndpoint(typeof(IKNmNcdivWCF), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://localhost:{0}/IKNmNcdivWCF", puerto));
            host.Open();
            return host;
        }

        #region Utilidades

        private void Registrar(string operacion, params object[] datos)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", datos.Select(Texto)));
            if (!this.sesionIniciada)
                throw new FaultException("No hay una sesión iniciada para " + operacion + ", por favor ingrese nuevamente");
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            if (arreglo != null)
                return "[" + string.Join(",", arreglo.Select(Texto)) + "]";
            var bytes = valor as byte[];
            return bytes != null ? "byte[" + bytes.Length + "]" : Convert.ToString(valor);
        }

        private static bool PrimerItemVacio(object[] datos)
        {
            return datos == null || datos.Length == 0 || string.IsNullOrEmpty(Convert.ToString(datos[0]));
        }

        private static List<object> Paquetes(string ProviderName)
        {
            List<object> paquetes;
            if (!proveedores.TryGetValue(ProviderName, out paquetes))
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            return paquetes;
        }

        #endregion

        #region Metodos de IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (proveedores)
            {
                if (!proveedores.ContainsKey(ProviderName))
                    proveedores[ProviderName] = new List<object>();
                proveedores[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Registrar("AS_GetRecords", ProviderName, Count, CommandText, Params);
            lock (proveedores)
            {
                var paquetes = Paquetes(ProviderName);
                RecsOut = paquetes.Count;
                return paquetes[paquetes.Count - 1];
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Registrar("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            this.Registrar("AS_GetProviderNames");
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Registrar("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Registrar("AS_Execute", ProviderName, CommandText, Params);
            OwnerData = CommandText;
        }

        #endregion

        #region Metodos del Programa

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            pDataOUT = null;
            if (PrimerItemVacio(pDataIN))
            {
                pStError = "Usuario no válido: debe indicar el usuario";
                return 1;
            }
            this.sesionIniciada = true;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma
                .Select(p => (object)string.Format("{0}/{1}/{2}/{3}.exe", pStParams, pStTipUsua, pStCodUsua, p))
                .ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Registrar("EjecutarSQL", (object)pDataIN);
            pDataOUT = null;
            if (PrimerItemVacio(pDataIN))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        #endregion
    }
}
