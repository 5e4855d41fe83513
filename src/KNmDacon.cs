/*
 * Exposes a remote WCF service to COM clients, with each public method forwarding its call to the
 * same-named operation on one client channel held in `com`. `Set_Appserver` must run first, since
 * it creates that channel and records the host and port. `ProgramLogin` should follow, because it
 * stores the login input that `InicializaServer` replays later. The service contract requires a
 * session, so every new channel from `Set_Appserver` starts a fresh session. In the methods that
 * retry, a communication or timeout error leads to one call to `InicializaServer` and a single
 * retry. Every other failure leaves as a `COMException` whose text comes from the caught
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmDaconBD.ServiceReference;

namespace KNmDaconBD
{
    /// <summary>
    /// The COM attributes publish the class under a fixed ProgId and CLSID with an AutoDual class
    /// interface, so both late-bound and early-bound COM callers can reach every public member. The
    /// public parameterless constructor is what lets COM create it by ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmDaconBD.KNmDacon")]
    [Guid("D7A16F72-E878-46D8-838B-90A37045A070")]
    public class KNmDacon : IKNmDacon, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel stays null until `Set_Appserver` runs. A call made before then
        /// raises a `NullReferenceException` inside the try, which leaves as a `COMException`
        /// through the general catch.
        /// </summary>
        IKNmDaconWCF com;
        /// <summary>
        /// This holds the input of the most recent `ProgramLogin`, which `InicializaServer` sends
        /// again on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This receives the output of the replayed login in `InicializaServer`. Nothing else in
        /// the class reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// This receives the error text of the replayed login and becomes the `COMException`
        /// message when that login returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// The host and port passed to `Set_Appserver` are kept so that `InicializaServer` can
        /// reopen the same endpoint.
        /// </summary>
        private String g_host;
        private String g_port;

        /// <summary>
        /// A null result from the service is turned into `DBNull.Value`, so the COM caller receives
        /// a Null variant rather than an empty one.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName,Object Delta,int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if ( pData == null)
                    return DBNull.Value;
                else
                    return pData;
                    
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                // `FaultException` derives from `CommunicationException`, so this catch must come
                // before the next one. Without that order, a fault reported by the service would
                // trigger a reconnect and retry instead of being passed back as text.
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a reconnect the call is retried once, outside any try. A second
                // communication or timeout failure therefore reaches the caller as the original
                // WCF exception type, and a failed replayed login reaches it as
                // `InicializaServer`'s `COMException`.
                InicializaServer();
                Object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pData == null)
                    return DBNull.Value;
                else
                    return pData;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object pData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pData == null)
                    return DBNull.Value;
                else
                    return pData;
            }
            catch (Exception ex)
            {
                // The message is the exception's full type name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `Params` is normalized into the array the contract needs. A `DBNull` becomes `""` and
        /// then `{ "" }`, a scalar such as 5 becomes `{ 5 }`, and an existing `object[]` is passed
        /// through as it is.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] pParams;

            if (Params is object[] && !(Params is DBNull))
                pParams = (object[])Params;
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }

            try
            {
                object result =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // The ref `Params` handed back to the COM caller is always `""`, so whatever the
                // service wrote into `pParams` is dropped.
                Params = "";
                return result;

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();                
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `AS_DataRequest` retries after a communication error, but a timeout is reported without
        /// a retry.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] pData;

            // Any value that is not `DBNull` is cast to `object[]`. That cast sits before the try,
            // so a non-array value raises `InvalidCastException` without being converted to a
            // `COMException` here.
            if (!(Data is DBNull))
                pData = (object[])Data;
            else
            {
                pData = new object[1];
                pData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pData);

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);                
            }
            catch (System.TimeoutException timeoutProblem)
            {
                // The text is the exception's type name followed by the fixed `Message` text, not
                // by the timeout's own message.
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `AS_GetProviderNames` retries once after a communication error, while a timeout ends the
        /// call with the fixed `Message` text.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();                
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `AS_GetParams` passes the ref `OwnerData` through to the service. On a retry, the value
        /// left by the failed attempt is what gets sent again.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);                
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `AS_RowRequest` follows the same pattern as `AS_GetParams`: a reconnect and one retry on
        /// communication errors, and no retry on timeouts.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);                
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// `AS_Execute` never reconnects. A communication error is rethrown with that exception's
        /// own message, without the type name.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This is the fixed user-facing text that several methods append after the exception type
        /// name when a communication error or timeout ends a call.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The constructor leaves `com` null, so COM clients must call `Set_Appserver` before
        /// anything else.
        /// </summary>
        public KNmDacon()
        {
        }

        /// <summary>
        /// `InicializaServer` rebuilds the channel from the stored host and port and then replays
        /// the last login input on it. It therefore relies on `Set_Appserver` and `ProgramLogin`
        /// having run before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A result of 1 is a failed login, which ProgramLogin also returns on communication
            // or timeout errors.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) // Si la validación entrega 1 significa que hubo un error
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The two values are kept so InicializaServer can reopen the same endpoint after a
        /// failure. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_host = valueA;
            g_port = valueB;

            // The old channel is aborted rather than closed, which tears it down right away even
            // when it is faulted.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // `com` is later cast to `IClientChannel`, so the object returned by
            // `ServiceWrapper.Channel` must implement that interface.
            com = new ServiceWrapper<IKNmDaconWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead and any
        /// other channel is closed gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
              var channel = (System.ServiceModel.IClientChannel)com;
              if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
              else
               channel.Close();
            }
        }

        /// <summary>
        /// The input is stored before the call, so later reconnects replay it even when this login
        /// fails. Unlike the other methods, an unexpected exception here is reported by its message
        /// alone, without the type name.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT;
                // `p_data_in` must be an `object[]` or null. Any other type raises
                // `InvalidCastException`, which the final catch turns into a `COMException`.
                int result = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;
                 
                return result;                
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                // Communication and timeout errors during login are reported through the return
                // value and p_txtError instead of an exception, with 1 as the return value and 0 as
                // p_data_out.
                p_data_out = 0;
                p_txtError = commProblem.Message;
                return 1;
            }
            catch (System.TimeoutException timeoutProblem)
            {
                // A timeout is reported the same way as the communication failure above.
                p_data_out = 0;
                p_txtError = timeoutProblem.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// A `DBNull` input is sent as `{ "" }`. Any other value is cast to `object[]` before the
        /// try, so a non-array value raises an unconverted `InvalidCastException`.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] pData;

            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";

            }
            else
                pData = (object[])pDataIN;

            try
            {
                object[] pDataOUT1;

                int result = com.Generic(pData, out pDataOUT1);

                pDataOUT = pDataOUT1;
                return result;


            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                // `Generic` does not reconnect. Both communication errors and timeouts end with
                // the type name followed by the fixed `Message` text.
                throw new COMException(commProblem.GetType().FullName + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        /// <summary>
        /// From here through `AsignaEmpresa`, none of the methods retry, and the messages put two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// `pDataOUT` is assigned only when the call succeeds. When it fails, the caller receives
        /// the exception and no output.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast to `object[]` is inside the try, so a wrong argument type becomes a
        /// `COMException` that starts with `System.InvalidCastException`.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + "  " + Message);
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
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException commProblem)
            {
                throw new COMException(commProblem.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException timeoutProblem)
            {
                throw new COMException(timeoutProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// `EjecutarSQL` is the only method after `AS_RowRequest` that reconnects and retries once
        /// on communication errors and timeouts. On the retry path the cast and the call run
        /// outside any try.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {

            object[] pDataIN1;
            object[] pDataOUT1;
            int result;
            try
            {
                // A non-array input fails here and leaves through the general catch, not through
                // the retry paths.
                pDataIN1 = (object[])pDataIN;
                result = com.EjecutarSQL(pDataIN1, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;
            }
            catch (System.ServiceModel.FaultException myFaultException)
            {
                throw new COMException(myFaultException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                pDataIN1 = (object[])pDataIN;
                result = com.EjecutarSQL(pDataIN1, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;

            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                pDataIN1 = (object[])pDataIN;
                result = com.EjecutarSQL(pDataIN1, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return result;

            }
            catch (Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
    }

    /// <summary>
    /// The custom COM interface covers only the members outside the AS_ group, which `KNmDacon`
    /// implements alongside `Midas.IAppServer`.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B124142-E83B-4443-BCF8-FD2AA393034D")]
    public interface IKNmDacon
    {
        void Set_Appserver(String valueA, String valueB);
        /// <summary>
        /// `ProgramLogin` returns 1 for a failed login, and the class also returns 1 when the
        /// service cannot be reached or times out.
        /// </summary>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// `EjecutarSQL` returns the service's result code, and `pStError` carries the service's
        /// error text.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
