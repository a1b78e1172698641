/*
 * Exposes a WCF service to COM clients. Each public method unpacks COM variant arguments into the
 * object arrays the IKNmNcdivWCF contract expects, calls the channel held in com, and copies
 * out-parameters back into variants. Set_Appserver must run first, because com stays null until it
 * does. ProgramLogin saves its input so that InicializaServer can rebuild the channel from the
 * saved host and port and replay the login. Several methods use this to reconnect and retry once
 * after a CommunicationException. Other failures reach the caller as COMException, and Dispose
 * closes or aborts whichever channel is current.
 */
using System;
using System.Runtime.InteropServices;
using KNmNcdivBD.ServiceReference;
using System.ServiceModel;
using Midas;

namespace KNmNcdivBD
{
    #region Interface
    /// <summary>
    /// COM-visible contract for the program-specific operations; the class also implements
    /// IAppServer for the provider calls, and AutoDual exposes both to late- and early-bound COM
    /// callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("D201D629-16F0-4F8B-B407-B9B137BE3B70")]
    public interface IProgramGateway
    {
        void Set_Appserver(string host, string puerto);
        /// <summary>
        /// Returns the server's status code; InicializaServer treats 1 as a failed login, and the
        /// local catch blocks return 0 on connection or timeout errors.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);       
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion

    /// <summary>
    /// One instance holds one channel plus the saved connection and login data; calls on it share
    /// that state, so reconnecting from one method replaces the channel for every method.
    /// </summary>
    [ComVisible(true),
    ProgId("KNmNcdivBD.KNmNcdiv"),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("2E6AC0A3-4995-4E78-9211-3A5843A56E59")]
    public class KNmNcdiv : IProgramGateway, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; InicializaServer assigns a new channel here on each
        /// reconnection.
        /// </summary>
        private IKNmNcdivWCF com;
        /// <summary>
        /// User-facing session-expiry text appended after the exception type name when a call times
        /// out or, in some methods, loses its connection.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in holds the last ProgramLogin input so it can be replayed; g_data_out only
        /// receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror, g_host, g_puerto;


        public KNmNcdiv() { }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then repeats the last login. If the
        /// server returns status 1, the server's error text is raised as a COMException.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_puerto);
            // When this login itself hits a connection or timeout error, ProgramLogin returns 0,
            // so no exception is raised here and the caller's retry runs against the new channel
            // anyway.
            var status = this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
            if (status == 1)
                throw new COMException(this.g_Txterror);
        }

        public void Set_Appserver(string host, string puerto)
        {
            this.g_host = host;
            this.g_puerto = puerto;
            // Stores host and port before building the channel so that InicializaServer can
            // recreate it later with the same endpoint.
            this.com = new KactusDiscovery.ServiceWrapper<IKNmNcdivWCF>(host, puerto).Channel;
        }

        #region Metodos de IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must stay first.
            // Otherwise service faults would be handled as lost connections and trigger a
            // reconnect and retry.
            try
            {
                // A null result is swapped for DBNull so the COM caller receives a Null variant
                // rather than an Empty one.
                return this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. If the retry throws, that exception reaches the COM
                // caller unconverted, because sibling catch clauses do not cover code inside a
                // catch block.
                this.InicializaServer();
                return this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried here; the caller gets the exception type name followed
                // by the session-expiry text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM inputs before the call: a null CommandText becomes "", and a DBNull
            // Params becomes "" and is then wrapped as a one-element array.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] res;
            // The contract needs object[]. An array argument is passed as is, and any scalar is
            // wrapped. For example, Params = 5 gives {5}, and DBNull gives {""}.
            if (Params is object[])
                res = (object[])Params;
            else
            {
                res = new object[1];
                res[0] = Params;
            }

            try
            {
                object r = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref res, ref OwnerData);
                // The caller's Params is reset to "" after the call, so any array the server
                // returns in res is not copied back.
                Params = "";
                return r;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object r = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref res, ref OwnerData);
                Params = "";
                return r;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and retries once,
                // in the same way as a connection loss.
                this.InicializaServer();
                object r = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref res, ref OwnerData);
                Params = "";
                return r;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] res;
            // Data must be DBNull or an object array. This cast runs before the try, so any other
            // value raises InvalidCastException without conversion to COMException.
            if (!(Data is DBNull))
                res = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding "", matching the placeholder used
                // in Generic.
                res = new object[1];
                res[0] = "";
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, res);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, res);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, AS_Execute never reconnects. A connection loss becomes a
        /// COMException carrying the exception's own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Metodos del Programa

        /// <summary>
        /// Stores the input before calling the server so that a later reconnection can replay this
        /// login even when this call fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] p_data_out2;
                // p_data_in must be an object array; any other value fails the cast and surfaces
                // as a COMException through the last catch.
                var res = this.com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);

                // The typed object[] out value is copied into the variant out-parameter, because
                // the COM signature uses plain object.
                p_data_out = p_data_out2;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout errors are not raised here: the caller gets status 0, a
                // boxed 0 as data and the exception message as error text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Passes an argument array to the server's generic entry point and returns its integer
        /// result; this method never reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] res;
            // A DBNull input becomes {""}; any other non-array value fails the cast outside the
            // try.
            if (pDataIN is DBNull)
            {
                res = new object[1];
                res[0] = "";
            }
            else
                res = (object[])pDataIN;
            try
            {
                object[] p_data_out;
                var res2 = this.com.Generic(res, out p_data_out);

                pDataOUT = p_data_out;
                return res2;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // A connection loss is reported as session expiry instead of being retried, unlike
                // the AS_ calls above.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime. Connection and timeout errors both become the type name,
        /// two spaces and the session-expiry text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The server fills the out array, which is copied
        /// into the variant out-parameter.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No reconnection here. A cast failure on pDataIN is reported through the last catch with
        /// the exception type name.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return this.com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same error mapping as GenerarRMT; the call returns nothing, so only the absence of an
        /// exception shows success.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's status with result data and error text. The only program-specific
        /// method besides ProgramLogin that recovers from a lost connection.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                var res = this.com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);

                pDataOUT = pDataOUT2;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and runs the statement a second time. Whether repeating it is
                // harmless depends on what the first attempt did on the server.
                this.InicializaServer();
                object[] pDataOUT2;
                var res = this.com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);

                pDataOUT = pDataOUT2;
                return res;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region Metodos del WCF

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the current channel is released. A faulted channel is aborted because Close on a
        /// faulted WCF channel throws, and any other state is closed gracefully.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }
        }

        #endregion
    }
}
