/*
 * Exposes a remote application service to COM clients by forwarding each call over the WCF channel
 * held in com, converting VARIANT arguments into object arrays along the way. Set_Appserver must
 * run first to build the channel and store host and port, and ProgramLogin stores the login data.
 * InicializaServer uses those three stored values to rebuild the channel and log in again. Several
 * methods call it after a CommunicationException or TimeoutException and then retry once. Most
 * other failures become a COMException with the service fault text or the exception type name, and
 * Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KNmMappeBD.ServiceReference;
using KactusDiscovery;


namespace KNmMappeBD
{
    /// <summary>
    /// AutoDual generates a class interface that holds every public member, so COM clients can
    /// reach the methods here and not only those of IKNmMappe.
    /// </summary>
    [Guid("6F71E90A-0A6A-422C-8EBF-B872C3FAD88C")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmMappeBD.KNmMappe")]
    [ComVisible(true)]
    public class KNmMappe : IKNmMappe, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a timeout or communication error is reported
        /// without a retry; it asks the user to log in again after inactivity.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Every forwarded call goes through this channel; it stays null until Set_Appserver runs
        /// and is replaced on each later Set_Appserver call.
        /// </summary>
        private IKNmMappeWCF com;
        /// <summary>
        /// Login arguments saved by ProgramLogin so that InicializaServer can replay the same
        /// login; g_data_out and g_Txterror below only receive that replayed login's output.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// COM activation needs this parameterless constructor, and it creates no channel, so
        /// Set_Appserver has to be called before any other member.
        /// </summary>
        public KNmMappe () {
        }
        /// <summary>
        /// Rebuilds the channel from the saved host and port, then replays the saved login on it;
        /// callers run this inside their failure handlers and then repeat their own call once.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Only a result of 1 aborts, using the server's error text. If the replayed login hits
            // a communication error or timeout, ProgramLogin returns 0 instead, so nothing is
            // thrown here and the caller's retry goes ahead on the new channel.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The channel being replaced is aborted, as it may be broken.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmMappeWCF>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IKNmMappeWCF Members

        /// <summary>
        /// On a communication error or timeout this rebuilds the session and tries once more. If
        /// that second attempt fails, the exception escapes as it is, because C# does not pass an
        /// exception thrown inside one catch block to the sibling handlers.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM interop marshals DBNull.Value as a Null VARIANT, where a plain null would
                // arrive as Empty.
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return resultado;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // the compiler rejects the reverse order.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                    return System.DBNull.Value;
                else
                    return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes the arguments before forwarding, so that a null CommandText becomes an empty
        /// string and Params always reaches the service as an object array. It retries once, like
        /// AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A DBNull Params therefore goes out as the one-element array {""}.
            if (Params is DBNull) Params = "";

            object[] vParams;

            // An object array passes through unchanged; anything else is wrapped, so Params = 5 is
            // sent as {5}, and a null Params, which is not an array, is sent as {null}.
            if (Params is Object[] && !(Params is DBNull))
                vParams = (Object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // Params is reset after the call, so the caller never sees any values the service
                // wrote back into vParams through the ref argument.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retries once after a communication error, but a timeout is reported at once with the
        /// inactivity message and no new login.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vParams;

            // Data must be DBNull or an object array. This cast runs before the try, so any other
            // type throws InvalidCastException straight to the caller instead of a COMException. A
            // null Data is cast to a null array and forwarded as null.
            if (!(Data is DBNull))
                vParams = (Object[])Data;
            else
            {
                vParams = new object[1];
                vParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, vParams);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vParams);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Handled like AS_DataRequest: a communication error gets one retry, and a timeout gets
        /// none.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// OwnerData is passed through by reference, with one retry on communication errors only.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded exactly as received, without the DBNull or array conversion that the
        /// other request methods apply; failures are handled as in AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This is the only AS_ method with no retry: a communication error becomes a COMException
        /// with its own message, and a timeout uses the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A communication error or timeout is not thrown. Instead it returns 0, sets p_data_out to
        /// the boxed integer 0 and puts the exception message in p_txtError; service faults and
        /// other errors are still thrown as COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // This is saved before the cast and the call, so even a rejected or failed login
                // leaves these arguments as the data InicializaServer will replay.
                g_data_in = p_data_in;
                // A value that is not an object array throws InvalidCastException here, and the
                // last handler turns it into a COMException carrying only the message.
                object[] pDataIN = (Object[])p_data_in;
                object[] pDataOUT;
                int resultado = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members


        /// <summary>
        /// Forwards an opaque argument array and nothing is retried; communication errors and
        /// timeouts both surface as the type name followed by the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDataIN;

            // A DBNull input is sent as {""}. Anything else must be an object array, and because
            // this cast comes before the try, a wrong type throws InvalidCastException rather than
            // a COMException.
            if (pDataIN is DBNull)
            {
                vDataIN = new object[1];
                vDataIN[0] = "";
            }
            else
                vDataIN = (Object[])pDataIN;

            try
            {
                object[] vDataOUT;
                int resultado = com.Generic(vDataIN, out vDataOUT);
                pDataOUT = vDataOUT;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members


        /// <summary>
        /// Returns the server's date and time without retrying; from here on, the messages put two
        /// spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members

        /// <summary>
        /// Failures are reported exactly as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members


        /// <summary>
        /// The cast here sits inside the try, so a wrong argument type becomes a COMException,
        /// unlike Generic; the service's returned array is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vArrPrograma = (Object[])pArrPrograma;
                object[] vDataOUT;
                com.BuscarPathProgramaArreglo(vArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vDataOUT);
                pDataOUT = vDataOUT;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members


        /// <summary>
        /// A non-array input, including DBNull, fails the cast and is reported as a COMException
        /// whose text starts with the InvalidCastException type name.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {            
            try
            {
                object[] vDataIN = (Object[])pDataIN;
                return com.GenerarRMT(vDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members

        /// <summary>
        /// Same casting and error handling as GenerarRMT, with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] vDataIN = (Object[])pDataIN;
                com.AsignaEmpresa(vDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmMappeWCF Members


        /// <summary>
        /// pStError carries the service's error text alongside the integer result. A communication
        /// error or timeout rebuilds the session and then repeats both the cast and the call once,
        /// since locals of the try block are out of scope in its catch blocks.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {            
            try
            {
                object[] pDataINlocal = (Object[])pDataIN;
                object[] _pDataOUT;
                int resultado = com.EjecutarSQL(pDataINlocal, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;               
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataINlocal = (Object[])pDataIN;
                object[] _pDataOUT;
                int resultado = com.EjecutarSQL(pDataINlocal, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;                
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataINlocal = (Object[])pDataIN;
                object[] _pDataOUT;
                int resultado = com.EjecutarSQL(pDataINlocal, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT; 
                return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Close throws on a faulted WCF channel, so a faulted channel is aborted instead; if
        /// Set_Appserver was never called, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

            #endregion
        }
}
