/*
 * Exposes a WCF session service to COM clients, turning variant arguments into the object[] shapes
 * the contract needs and WCF exceptions into COMException. Set_Appserver must run first because it
 * builds the channel every other member calls through. ProgramLogin should follow, since it
 * records the login input that reconnects replay. A reconnect runs Set_Appserver with the stored
 * address and then ProgramLogin with the stored input, so the g_ fields are state shared by all
 * methods. FaultException text is passed through as is in every method, and most other failures
 * put the exception's type name in front of the message.
 */
using System;
using System.Runtime.InteropServices;
using KGnUemprBD.ServiceReference;

namespace KGnUemprBD
{
    /// <summary>
    /// COM-visible adapter that forwards every call to the session-based channel in service.
    /// Communication and timeout failures on some methods rebuild the channel and log in again
    /// before one retry; others turn them into a COMException with InactivityMessage.
    /// AS_ApplyUpdates and EjecutarSQL rebuild the channel and log in again but send nothing twice.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("42586C7A-5801-47A0-A883-5913A1623BA7")]
    [ProgId("KGnUemprBD.KGnUempr")]
    public class KGnUempr : IKGnUempr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The session channel proxy. It is null until Set_Appserver runs, so any earlier call
        /// fails with a NullReferenceException inside the try, and the general catch blocks wrap
        /// that as a COMException.
        /// </summary>
        private IKGnUemprWCF service;

        /// <summary>
        /// Appended to the exception type name when a communication or timeout error ends a call.
        /// Some methods join the two with two spaces and others with none, e.g.
        /// "System.TimeoutException" directly followed by this text.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente"; 

        /// <summary>
        /// On a communication or timeout error this reconnects and logs in again, but does not
        /// resend: the first call may have reached the server, so the caller gets a COMException
        /// with the inactivity text.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null reply is turned into DBNull.Value so the COM caller receives a Null
                // variant rather than an empty one.
                return service.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;

            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // InicializaServer can itself throw a COMException with the server's login error
                // text, which then replaces the inactivity message below.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Kept so InicializaServer can rebuild the channel with the same endpoint; both stay null
        /// until Set_Appserver is first called.
        /// </summary>
        private string g_baseAddress, g_serviceName;
        /// <summary>
        /// Creates a new channel each time it is called. The earlier channel is aborted, as it is
        /// usually faulted or broken when a reconnect replaces it.
        /// </summary>
        public void Set_Appserver(string baseAddress, string serviceName)
        {
            // Stored before the channel is built, so a failing wrapper constructor still leaves
            // these values for the next reconnect.
            g_baseAddress = baseAddress;
            g_serviceName = serviceName;
            // The cast to IClientChannel throws InvalidCastException if the proxy does not
            // implement it. Abort tears the channel down without the close handshake, so it does
            // not throw on a faulted channel as Close would.
            if (service != null)
            {
                ((System.ServiceModel.IClientChannel)service).Abort();
            }

            // A new wrapper is built on each call and only its Channel is kept; the wrapper object
            // itself is not held by this class.
            KactusDiscovery.ServiceWrapper<IKGnUemprWCF> remote = new KactusDiscovery.ServiceWrapper<IKGnUemprWCF>(baseAddress, serviceName);
            service = remote.Channel;
        }

        /// <summary>
        /// Login input from the last ProgramLogin call, which InicializaServer replays; it is null
        /// if ProgramLogin never ran.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the reconnect login; of these, only g_Txterror is read, for the
        /// error text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Reconnects by rebuilding the channel and logging in again with the stored input, so
        /// callers can retry on the fresh session. Only a login result of 1 raises a COMException
        /// with the server's error text. A communication or timeout failure inside ProgramLogin
        /// returns 0, so the caller goes on to use the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_baseAddress, g_serviceName);
            int iResultado = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (iResultado == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before forwarding: a null CommandText becomes an empty
        /// string, and Params becomes the object[] the contract requires. For example, DBNull gives
        /// {""}, an object[] {1, 2} is sent as is, and a single value 5 is wrapped as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }

            object[] parameters;
            if (Params is object[] && !(Params is DBNull))
            {
                parameters = (object[])Params;
            }
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }

            object resultado;
            try
            {

                resultado = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // On success the caller's Params is overwritten with an empty string, so any
                // values the server put back into parameters are not returned through it.
                Params = "";
                return resultado;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry after a reconnect runs inside the catch block, so a second failure
                // leaves this method as the raw exception rather than a COMException.
                InicializaServer();
                resultado = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also reconnects and sends the
                // request once more.
                InicializaServer();
                resultado = service.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parameter;
            // Any non-DBNull Data must be an object[]. Other values throw InvalidCastException
            // here, outside the try, so the exception is not wrapped as a COMException. A null
            // Data passes through as a null array.
            if (!(Data is DBNull)) { parameter = (object[])Data; }
            else
            {
                parameter = new object[1];
                parameter[0] = "";
            }
            try
            {
                return service.AS_DataRequest(ProviderName, parameter);

            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors reconnect and resend once; the timeout case below does not,
                // and reports the inactivity text instead.
                InicializaServer();
                return service.AS_DataRequest(ProviderName, parameter);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {

            try
            {
                return service.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single retry after a reconnect as AS_DataRequest; an exception from the
                // retry escapes unwrapped.
                InicializaServer();
                return service.AS_GetProviderNames();
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference to the channel, so on success the server's
                // value replaces the caller's.
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return service.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and OwnerData are forwarded as given. Row is not converted to an array,
                // unlike the arguments of AS_DataRequest and AS_GetRecords.
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return service.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                service.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // AS_Execute neither reconnects nor retries. A communication error is reported
                // with its own message only, without the type name or the inactivity text.
                throw new System.Runtime.InteropServices.COMException(cEx.Message);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so a reconnect can replay this exact input; it is kept
                // even if the cast or the call below fails.
                g_data_in = p_data_in;
                // The input must be an object[]. DBNull or any other type throws
                // InvalidCastException, which the last catch turns into a COMException carrying
                // only the message.
                object[] arrPrms = (object[])p_data_in;
                object[] pDataOUT;
                int resultado = service.ProgramLogin(arrPrms, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;


                return resultado;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // Communication and timeout failures do not throw here. The caller gets result 0,
                // p_data_out set to a boxed 0 and the exception message as the error text.
                // InicializaServer treats only 1 as a failure, so it does not raise on these.
                p_data_out = 0;
                p_txtError = cEx.Message;
                return 0;
            }
            catch (System.TimeoutException tEx)
            {
                p_data_out = 0;
                p_txtError = tEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrPrms;
            // DBNull becomes the one-element array {""}. Any other value must be an object[], and
            // the cast sits outside the try, so a wrong type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                arrPrms = new object[1];
                arrPrms[0] = "";
            }
            else
            {
                arrPrms = (object[])pDataIN;
            }           
            try
            {
                object[] pDataOut;
                int resultado = service.Generic(arrPrms, out pDataOut);
                pDataOUT = pDataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // Generic does not reconnect on any error; the channel is left as it is.
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // This method and the ones after it up to EjecutarSQL neither reconnect nor retry.
                // Their messages put two spaces between the type name and the text.
                return service.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                service.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try here, so a non-array pArrPrograma reaches the last
                // catch and comes back as a COMException naming InvalidCastException.
                object[] arrPrms = (object[])pArrPrograma;

                object[] pDataOut;
                service.BuscarPathProgramaArreglo(arrPrms, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A null pDataIN casts to a null array and is sent as such. Unlike in Generic,
                // DBNull is not mapped to {""} here, so it fails the cast and returns as a
                // COMException.
                object[] arrPrms = (object[])pDataIN;
                return service.GenerarRMT(arrPrms);
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrPrms = (object[])pDataIN;
                service.AsignaEmpresa(arrPrms);

            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataOut;
            int resultado;
            try
            {
                object[] arrPrms = (object[])pDataIN;
                resultado = service.EjecutarSQL(arrPrms, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return resultado;
            }
            catch (System.ServiceModel.FaultException fEx)
            {
                throw new System.Runtime.InteropServices.COMException(fEx.Message);
            }
            catch (System.ServiceModel.CommunicationException cEx)
            {
                // Not sent again: the statement may have run before the error.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(cEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException tEx)
            {
                // If the reconnect login returns 1, InicializaServer throws its own COMException
                // with the server error text instead of this one.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tEx.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Faulted channels are aborted because Close on a faulted WCF channel throws; otherwise
        /// Close ends the session in order. Dispose leaves service set, so any later call goes to
        /// the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (service != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)service;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }


    }
}
