/*
 * Exposes a remote service to COM clients. KCoCofli implements the provider interface and
 * IKCoCofli by forwarding each call to a WCF channel, appInst. On the way it turns COM variants
 * such as DBNull and scalars into the object[] shapes the contract needs, and turns WCF errors
 * into COMException. Callers must call Set_Appserver first and then ProgramLogin, because these
 * store the endpoint and login data in fields that CrearInstancia replays to rebuild the channel.
 * Some methods react to a CommunicationException by rebuilding the channel and retrying once,
 * while others only report it. Dispose closes the channel, or aborts it when it is faulted.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace KCoCofliBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind early or late. The Guid
    /// and ProgId are what COM registration records, so clients registered against them would not
    /// find the class if they changed.
    /// </summary>
    [ComVisible(true), Guid("5F54F1FE-AACE-4390-9F65-8709B648116A"), ProgId("KCoCofliBD.KCoCofli"), ClassInterface(ClassInterfaceType.AutoDual)]

    public class KCoCofli : Midas.IAppServer, IKCoCofli, IDisposable
    {
        #region Metodos Appserver

        /// <summary>
        /// Session-based channel used by every forwarding method. Set_Appserver replaces it, and so
        /// does CrearInstancia through Set_Appserver.
        /// </summary>
        private KCoCofliBD.ServiceReference.IKCoCofliWCF appInst;
        /// <summary>
        /// Text appended to the exception type name for timeouts and, in the user methods, for lost
        /// connections. It tells the user that the inactivity time was exceeded and asks them to
        /// log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel from the saved endpoint and logs in again with the saved login
        /// input. Set_Appserver and ProgramLogin must therefore have run before any path that
        /// reaches here.
        /// </summary>
        private void CrearInstancia()
        {
            Set_Appserver(g_servidor, g_servicio);
            // A return code of 1 counts as a failed relogin and is raised with the server's error
            // text. ProgramLogin turns communication and timeout failures into 0, so those do not
            // raise here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string servidor, string servicio)
        {
            // Kept so that CrearInstancia can reconnect to the same endpoint after a connection
            // failure.
            g_servidor = servidor;
            g_servicio = servicio;
            appInst = new KactusDiscovery.ServiceWrapper<KCoCofliBD.ServiceReference.IKCoCofliWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (appInst != null)
            {
                // The contract proxy is also an IClientChannel, which exposes its state and its
                // lifetime control.
                var canalCliente = (System.ServiceModel.IClientChannel)appInst;
                if (canalCliente.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    // Close throws on a faulted channel, so a faulted channel is aborted instead.
                    // A healthy channel is closed normally, which ends the session.
                    canalCliente.Abort();
                    return;
                }
                canalCliente.Close();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRetorno;
            try
            {
                objRetorno = appInst.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a database
                // null rather than an empty variant.
                if (objRetorno == null)
                {
                    return DBNull.Value;
                }
                return objRetorno;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the next one. Server faults are reported with their message and are never
                // retried.
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Lost connection: rebuild the channel, log in again and retry once. An exception
                // from the retry is thrown inside the catch block and reaches the caller
                // unwrapped.
                CrearInstancia();
                objRetorno = appInst.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRetorno == null)
                {
                    return DBNull.Value;
                }
                return objRetorno;
            }
            catch (TimeoutException e)
            {
                // A timeout rebuilds the channel for later calls but still fails this call. The
                // message is the type name followed directly by the inactivity text, for example
                // "System.TimeoutException" plus Message.
                CrearInstancia();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null){ CommandText = ""; }

            // A DBNull Params becomes "", which the next step wraps, so the service receives new
            // object[] { "" }.
            if (Params is System.DBNull) {
                Params = "";
            }

            object[] arrParams;
            // The contract takes object[]. An array is passed as it is and any other value is
            // wrapped, so Params = 5 gives arrParams = { 5 }.
            if (Params is System.Object[] && (!(Params is System.DBNull)))
            {
                arrParams = (object[])Params;
            }
            else { 
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object objRetorno;
            try
            {
                objRetorno = appInst.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to "" rather than to the array the service wrote back, so values
                // returned in arrParams do not reach the COM caller.
                Params = "";
                return objRetorno;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                CrearInstancia();
                objRetorno = appInst.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objRetorno;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and retries the read once
                // instead of failing.
                CrearInstancia();
                objRetorno = appInst.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objRetorno;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr_Data;

            // Data must be DBNull or an object[]. The cast runs before the try, so an
            // InvalidCastException from any other type reaches the caller unwrapped. DBNull is
            // sent as { "" }.
            if (!(Data is System.DBNull))
            {
                arr_Data = (object[])Data;
            }
            else
            {
                arr_Data = new object[1];
                arr_Data[0] = "";
            }

            try
            {
                return appInst.AS_DataRequest(ProviderName, arr_Data);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                CrearInstancia();
                // Retried once after reconnecting. A timeout, by contrast, is reported without
                // reconnecting.
                return appInst.AS_DataRequest(ProviderName, arr_Data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return appInst.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                CrearInstancia();
                // Same pattern as the other provider calls: reconnect and retry once on a lost
                // connection, with no retry on timeout.
                return appInst.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so any value the service writes back reaches
                // the COM caller.
                return appInst.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                CrearInstancia();
                return appInst.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row goes to the service as given; only the result and OwnerData come back.
                return appInst.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                CrearInstancia();
                return appInst.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                appInst.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect here: a lost connection is reported with the exception's own
                // message, and Params and OwnerData are left as they were.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
#endregion

        #region Metodos User

        /// <summary>
        /// Login input saved by ProgramLogin. CrearInstancia sends it again after reconnecting.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the automatic relogin in CrearInstancia.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the automatic relogin. It becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver and reused for reconnects.
        /// </summary>
        string g_servidor;
        string g_servicio;

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so a later reconnect replays this input even
                // if this call fails.
                g_data_in = p_data_in;
                object[] arrParams = (object[])(p_data_in);
                object[] arrParamsOut;
                // The service's return code passes through unchanged; CrearInstancia treats 1 as a
                // failed login.
                int res = appInst.ProgramLogin(arrParams, out arrParamsOut, out p_txtError);
                p_data_out = arrParamsOut;
                return res;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Connection failures do not throw here. They return 0, set p_data_out to 0 and
                // put the exception message in p_txtError, so a 0 result alone does not show that
                // the server was reached.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                // Timeouts are handled the same way as lost connections: return 0 with the message
                // text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.Exception e)
            {
                // Other failures are wrapped with the message only, without the type name. This
                // includes an InvalidCastException when p_data_in is not an object[].
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] valorIn;

            // DBNull input is sent as { "" }. Any other value must be an object[], and this cast
            // also sits before the try.
            if ((pDataIN is System.DBNull))
            {
                valorIn = new object[1];
                valorIn[0] = "";
            }
            else
            {
                valorIn = (object[])pDataIN;
            }

            try
            {
                object[] arrParamsOut;
                int res = appInst.Generic(valorIn, out arrParamsOut);
                pDataOUT = arrParamsOut;
                return res;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // No reconnect: a lost connection gets the same inactivity message as a timeout.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return appInst.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // These user methods separate the type name and the text with two spaces. None of
                // them reconnect before reporting.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // pStCodProg is passed through as it is. The call returns nothing, so success
                // shows only as the absence of a COMException.
                appInst.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]. The array the service returns is handed back
                // through pDataOUT as an object variant.
                object[] arrProg = (object[])(pArrPrograma);
                object[] arrRespOUT;
                appInst.BuscarPathProgramaArreglo(arrProg, pStParams, pStTipUsua, pStCodUsua, out arrRespOUT);
                pDataOUT = arrRespOUT;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input reaches the caller as a
                // COMException whose text starts with System.InvalidCastException.
                object[] arrProg = (object[])(pDataIN);
                return appInst.GenerarRMT(arrProg);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrProg = (object[])(pDataIN);
                // The operation returns nothing, so the caller learns of success only by the
                // absence of an exception.
                appInst.AsignaEmpresa(arrProg);
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrProg = (object[])(pDataIN);
                object[] arrRespOUT;
                // The service's return code and its error text in pStError both pass through
                // unchanged.
                int res = appInst.EjecutarSQL(arrProg, out arrRespOUT, out pStError);
                pDataOUT = arrRespOUT;
                return res;
            }
            catch (System.ServiceModel.FaultException fault_simple)
            {
                throw new COMException(fault_simple.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect and repeat the whole call once, recasting pDataIN. The out values then
                // come from this second call, and any exception it throws leaves unwrapped.
                CrearInstancia();
                object[] arrProg = (object[])(pDataIN);
                object[] arrRespOUT;
                int res = appInst.EjecutarSQL(arrProg, out arrRespOUT, out pStError);
                pDataOUT = arrRespOUT;
                return res;
            }
            catch (TimeoutException e)
            {
                // As in AS_ApplyUpdates, a timeout rebuilds the channel for the next call but
                // still fails this one.
                CrearInstancia();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
#endregion
    }
}
