/*
 * Exposes a remote WCF service to COM clients. Each public method turns COM-style arguments, such
 * as DBNull or untyped arrays, into the typed arrays IKNmCoradWCF expects, forwards the call over
 * the channel in com, and rethrows failures as COMException. Set_Appserver must run first to build
 * the channel, and ProgramLogin next, because its input is kept for reconnecting. When the
 * connection is lost, several methods call InicializaServer, which builds a new channel, repeats
 * the stored login and then retries the call once. Dispose closes the channel, or aborts it if it
 * has faulted.
 */
using KNmCoradBD.ServiceReference;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmCoradBD
{
    /// <summary>
    /// The GUID, ProgId and AutoDual class interface let COM clients create this object by ProgId
    /// and call both the IKNmCorad methods and the AS_ methods of Midas.IAppServer.
    /// </summary>
    [Guid("F63EFFBB-5CD4-4A03-BF58-8047B01CDAF9"), ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmCoradBD.KNmCorad")]
    public class KNmCorad : IKNmCorad, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the remote service, replaced on each Set_Appserver call and cast to
        /// IClientChannel for Abort, Close and State; every forwarding method dereferences it, so
        /// Set_Appserver must have run before any of them.
        /// </summary>
        IKNmCoradWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after a new channel is built.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of logins repeated by InicializaServer; it is written there but not
        /// read anywhere in this class.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from a login repeated by InicializaServer, used as the COMException message
        /// when that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, passed back to it by InicializaServer
        /// to build a new channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Text added after the exception type name for communication and timeout errors. The AS_
        /// methods and Generic join the two with no separator; the later methods put two spaces
        /// between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmCorad()
        {
        }

        /// <summary>
        /// Makes a new session in two ordered steps: build a fresh channel from the stored server
        /// and port, then repeat the last login on it. A result of 1 stops the caller's retry by
        /// throwing; this happens whether the server returned 1 or ProgramLogin caught a connection
        /// failure or a timeout.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Each call replaces the channel reference. The previous channel, often faulted, is
            // aborted.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmCoradWCF>(servidor, puerto).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object res_data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than an empty one.
                return res_data == null ? DBNull.Value : res_data;
            }
            catch (FaultException faultex)
            {
                // This handler comes before the CommunicationException handler because
                // FaultException derives from it; in the other order, a fault raised by the server
                // would be treated as a lost connection and the delta applied again.
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. If InicializaServer or the second call throws, that
                // exception leaves the method unwrapped, because the sibling catch clauses do not
                // handle exceptions raised inside another catch.
                InicializaServer();
                object res_data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res_data == null ? DBNull.Value : res_data;
            }
            catch (TimeoutException exTimeout)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception, for example an InvalidCastException, is reported as its
                // full type name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
                    int Options, string CommandText, ref object Params, ref object OwnerData)
        {


            // Normalizes the inputs before wrapping: a null CommandText becomes "", and a DBNull
            // Params becomes "", so the check below never sees DBNull.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            object[] lParam;

            // An object[] passes through unchanged. Any other value is wrapped in a one-element
            // array: Params = 5 gives lParam = [5], and a DBNull, already turned into "", gives
            // [""].
            if (Params is object[] && !(Params is DBNull))
                lParam = (object[])Params;
            else
            {
                lParam = new object[1];
                lParam[0] = Params;
            }

            try
            {
                // The service may replace lParam through its ref parameter, but that array is not
                // copied back into Params.
                object get_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref lParam, ref OwnerData);
                // Params is reset to "" after the call, so the caller gets an empty string back
                // instead of its original parameters or the server's array.
                Params = "";
                return get_data;
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and reads again once, reusing lParam as it stands after the failed
                // call.
                InicializaServer();
                object get_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref lParam, ref OwnerData);
                Params = "";
                return get_data;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here is treated like a lost connection: the
                // login is repeated and the read is sent once more.
                InicializaServer();
                object get_data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options,
                    CommandText, ref lParam, ref OwnerData);
                Params = "";
                return get_data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lParam;
            // Any Data other than DBNull is cast straight to object[]. This cast runs before the
            // try, so a value that is not an array reaches the caller as a raw
            // InvalidCastException. DBNull becomes [""].
            if (!(Data is DBNull))
                lParam = (object[])Data;
            else
            {
                lParam = new object[1];
                lParam[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lParam);
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry-once path as AS_ApplyUpdates; a timeout, by contrast,
                // is reported without resending.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lParam);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest all share this pattern: one
                // retry after InicializaServer when the connection is lost, no retry on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never reconnects. A lost connection is reported with the channel's
                // own message, and the command is not sent again.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultex)
            {
                throw new COMException(faultex.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so a later reconnect repeats this input even if this
                // login fails. A value that is not an object[] fails the cast, which the generic
                // handler rethrows as a COMException.
                g_data_in = p_data_in;
                object[] dataIn = (object[])(p_data_in);
                object[] dataOut = null;
                // InicializaServer treats only a result of 1 as failure, so any other value from
                // the service counts as success there.
                int res = com.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return res;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // Connection problems during login are returned as result 1 with the exception
                // text, not thrown, so InicializaServer reports a failed reconnect login.
                p_data_out = 0;
                p_txtError = commEx.Message;
                return 1;
            }
            catch (TimeoutException exTimeout)
            {
                // A timeout takes the same return-1 path as a lost connection, with p_data_out set
                // to a boxed 0 rather than an array.
                p_data_out = 0;
                p_txtError = exTimeout.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Here the message is passed on alone, without the exception type name that the
                // other methods prepend.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;

            // DBNull input becomes the one-element array [""]. Any other value that is not an
            // array fails the cast before the try and reaches the caller as an
            // InvalidCastException.
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;

            try
            {
                object[] dataOut = null;
                int res = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return res;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                // Generic does not reconnect. A lost connection is reported with the inactivity
                // text, which asks the user to log in again.
                throw new COMException(commEx.GetType().FullName + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
 
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From here on the specific methods share one pattern: no reconnect, and
                // communication or timeout errors become the exception type name, two spaces and
                // the inactivity text.
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so an argument that is not an array is reported as a
                // COMException reading "System.InvalidCastException", two spaces, then the cast's
                // message.
                object[] dataIn = (object[])pArrPrograma;
                object[] dataOut;
                com.BuscarPathProgramaArreglo(dataIn, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same in-try cast as BuscarPathProgramaArreglo; the service's integer result is
                // returned unchanged.
                object[] dataIn = (object[])pDataIN;
                return com.GenerarRMT(dataIn);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same in-try cast; nothing comes back from the service, so only exceptions signal
                // failure.
                object[] dataIn = (object[])pDataIN;
                com.AsignaEmpresa(dataIn);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exTimeout)
            {
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIn = (object[])(pDataIN);
                object[] dataOut;
                // pStError and the output array come from the service. When any handler other than
                // the reconnect path throws, the caller sees only the COMException, not these out
                // values.
                int res = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return res;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The input is cast again because the variables from the try block are out of
                // scope here. The retry sends the same payload after logging in again.
                InicializaServer();
                object[] dataIn = (object[])(pDataIN);
                object[] dataOut;
                int res = com.EjecutarSQL(dataIn, out dataOut, out pStError);
                pDataOUT = dataOut;
                return res;
            }
            catch (TimeoutException exTimeout)
            {
                // The server may have run the statement before the timeout, so it is not run again.
                throw new COMException(exTimeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Nothing is done if Set_Appserver never ran. A faulted channel is aborted rather than
            // closed, because closing a channel in the Faulted state throws.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
