/*
 * Exposes a WCF session service to COM callers by forwarding each call to an IKNmRacioWCF channel
 * proxy and turning exceptions into COMException. Set_Appserver must run first: it stores the host
 * and port and creates the channel. ProgramLogin stores its input so InicializaServer can rebuild
 * the channel and log in again with the same data. Several methods catch CommunicationException or
 * TimeoutException, reconnect that way and retry the call once; others report the inactivity text
 * instead. At this boundary, COM variants are converted to and from object[], with DBNull standing
 * for an absent value.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmRacioBD.ServiceReference;
using Midas;

namespace KNmRacioBD
{
    /// <summary>
    /// The ProgId and fixed Guid let COM clients create the class by name, and AutoDual exposes its
    /// members to both early- and late-bound callers.
    /// </summary>
    [ProgId("KNmRacioBD.KNmRacio")]
    [Guid("CD8EBAF3-CE3A-4327-A5C9-E6BE5336A33D")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRacio : IKNmRacio, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy to the session service; it is null until Set_Appserver runs and is
        /// replaced on each reconnect.
        /// </summary>
        private IKNmRacioWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, which InicializaServer replays to log in again on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out target for the login that InicializaServer replays.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept by Set_Appserver, together with the port, so InicializaServer can reconnect to the
        /// same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name when a transport failure or timeout is reported
        /// instead of retried; it tells the user the inactivity limit was exceeded and to log in
        /// again.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM needs a public parameterless constructor to create the class through its ProgId; no
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KNmRacio()
        {
        }

        /// <summary>
        /// Permite realizar la nueva autenticacion en caso de que hubiese superado el tiempo maximo de inactividad
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the old channel and builds a new one, since a session channel that has failed
            // cannot carry further calls.
            Set_Appserver(this.g_host, this.g_port);
            // Only a return of 1 counts as a failed login here. ProgramLogin returns 0 when the
            // transport fails, so that case does not throw and the caller goes on to its retry.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Forwards the update delta. A null result is sent back as DBNull.Value, which COM interop
        /// marshals as a VT_NULL variant rather than an empty one. Transport failures and timeouts
        /// reconnect and retry once.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The catch order matters: FaultException derives from CommunicationException, so its
            // handler must stay first or service faults would trigger a reconnect instead of being
            // reported.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // The retry runs outside the try, so if it fails its exception leaves the method
                // as it is, not wrapped in a COMException.
                InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM variants before forwarding: a null CommandText becomes "", a DBNull
        /// Params becomes "", and a non-array Params is wrapped in a one-element array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            // Example: a Params of DBNull becomes "" and then { "" }; a Params of 5 becomes { 5 };
            // an object[] is passed on as the same array.
            object[] arrParams;
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[] { Params };
            }
            try
            {
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Anything the service returned through arrParams is not copied back; Params is
                // reset instead.
                Params = "";
                return records;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // The retry reuses arrParams as already built, so the reconnected call sends the
                // same parameters.
                InicializaServer();
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return records;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object records = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return records;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is either DBNull, which is sent as { "" }, or must already be an object[]. The cast
        /// sits before the try, so any other type raises InvalidCastException directly instead of a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // Only transport failures reconnect and retry; a timeout is reported with the
                // inactivity text.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException te)
            {
                // Message example: "System.TimeoutException" followed directly by the inactivity
                // text, with no space between them.
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after reconnecting on a transport
        /// failure, and the inactivity message on a timeout.
        /// </summary>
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
            catch (CommunicationException ce)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData passes by reference to the service, so the value the service sets reaches the
        /// COM caller, including on the retry.
        /// </summary>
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
            catch (CommunicationException ce)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed through unchanged; error handling matches AS_GetParams.
        /// </summary>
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
            catch (CommunicationException ce)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The only AS_ method that never reconnects: a transport failure is reported with its own
        /// message and a timeout with the inactivity text.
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
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The input is stored before anything else, so even a failed login leaves it in place for
        /// InicializaServer to replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                // The cast is inside the try, so a p_data_in that is not an object[] ends in a
                // COMException carrying only the cast message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT = new object[] { };
                int valor = this.com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On a transport failure or timeout the login does not throw. It returns 0, sets
                // p_data_out to a boxed 0 rather than an array, and passes the exception text back
                // as the error.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as { "" }; any other value must be an object[]. Neither transport
        /// failures nor timeouts are retried; both are reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            if (pDataIN is DBNull)
            {
                arrData = new object[] { "" };
            }
            else
            {
                // This cast runs before the try, so a value of the wrong type escapes as
                // InvalidCastException rather than a COMException.
                arrData = (object[])pDataIN;
            }
            try
            {
                object[] dataInOut = new object[] { };
                int valor = this.com.Generic(arrData, out dataInOut);
                pDataOUT = dataInOut;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime as the service sends it, with no reconnect on any failure.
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
                // This method and the ones after it put two spaces between the type name and the
                // text, e.g. "System.TimeoutException" then two spaces then the inactivity text.
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the code string unchanged; failures are reported and never retried.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; any other type ends in a COMException naming
        /// InvalidCastException. pDataOUT is assigned only on success, because every failure path
        /// throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pArr = (object[])pArrPrograma;
                object[] dataInOut = new object[] { };
                this.com.BuscarPathProgramaArreglo(pArr, pStParams, pStTipUsua, pStCodUsua, out dataInOut);
                pDataOUT = dataInOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's int unchanged; the input must be an object[], and failures are not
        /// retried.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pRecords = (object[])pDataIN;
                return this.com.GenerarRMT(pRecords);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns no result; the input array is sent as is, and failures are not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] ArrData = (object[])pDataIN;
                this.com.AsignaEmpresa(ArrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Unlike the methods just before it, this one reconnects and retries once on a transport
        /// failure or timeout. The retry casts pDataIN again and, as in AS_ApplyUpdates, runs
        /// outside the try.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                object[] dataOut = new object[] { };
                int valor = this.com.EjecutarSQL(arrData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                object[] dataOut = new object[] { };
                int valor = this.com.EjecutarSQL(arrData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return valor;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                object[] dataOut = new object[] { };
                int valor = this.com.EjecutarSQL(arrData, out dataOut, out pStError);
                pDataOUT = dataOut;
                return valor;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Must run before any other call, since until then com is null and every call ends in a
        /// COMException. valueA is the server's host and valueB its port; they are kept so
        /// InicializaServer can build a fresh channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_host = valueA;
            this.g_port = valueB;
            // A reconnect comes here with the failed channel, which must be released.
            if (this.com != null)
                ((IClientChannel)this.com).Abort();
            // The new proxy replaces com, and every later call, including the retries in the catch
            // handlers, goes through it.
            ServiceWrapper<IKNmRacioWCF> wrapper = new ServiceWrapper<IKNmRacioWCF>(valueA, valueB);
            this.com = wrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead; otherwise
        /// Close ends the session in an orderly way.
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
    }
}
