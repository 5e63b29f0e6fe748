/*
 * KNmWellatra is a COM-visible adapter that forwards each call from a COM client to a
 * session-based WCF service through the channel proxy held in com. Arguments arrive as
 * COM-friendly object values and are cast or wrapped into the object[] shapes the service contract
 * expects; WCF errors leave as COMException. Set_Appserver must run first to build the channel,
 * and ProgramLogin records its input so InicializaServer can rebuild the channel and replay the
 * login after the session drops. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and
 * retry once on communication or timeout errors, and AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest do so only on communication errors. Dispose closes or aborts the
 * channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmWellatraBD.ServiceReference;

namespace KNmWellatraBD {
    /// <summary>
    /// COM contract with a fixed GUID; it takes and returns object where the service uses object[],
    /// so COM variant arrays can pass through and be cast on the way in.
    /// </summary>
    [Guid("B92E51C4-1B95-4E4B-A1E2-CB102C62F865"), ComVisible(true)]
    public interface IKNmWellatra {
         /// <summary>
         /// Other members call through the channel this creates; until it runs com is null, and
         /// their calls end in a COMException built from the NullReferenceException.
         /// </summary>
         void Set_Appserver(string host, string port);
         /// <summary>
         /// A return of 0 means a failed login; InicializaServer relies on this to decide whether
         /// to raise an error after reconnecting.
         /// </summary>
         int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError);
         int Generic(Object pDataIN,out Object pDataOUT);
         DateTime BuscarFechaServidor();
         void ActualizarSalidas(string pStCodProg);
         void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
         int GenerarRMT(Object pDataIN);
         void AsignaEmpresa(Object pDataIN);
         int EjecutarSQL(Object pDataIN, out Object pDataOUT,out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class's own members, including the IAppServer ones, to both early- and
    /// late-bound COM callers under this ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("2E6818C8-5A4B-42AD-BE65-1A9A97097D53"),
    ProgId("KNmWellatraBD.KNmWellatra"), ComVisible(true)]
    public class KNmWellatra :  IKNmWellatra, IAppServer, IDisposable  {
        /// <summary>
        /// Channel proxy shared by every member; it is null until Set_Appserver runs and is
        /// replaced on each reconnect.
        /// </summary>
        IRemoteDataService com;
        /// <summary>
        /// Text reported after the exception type name when a communication or timeout error is not
        /// retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation needs a public parameterless constructor; nothing is set up here, so the
        /// channel exists only after Set_Appserver.
        /// </summary>
        public KNmWellatra() {}

        private void InicializaServer() {
            Set_Appserver(g_host, g_port);
            // A login result of 0 is a failed login: it is raised with the server's error text,
            // so the retried call never runs on a session that was not logged in again.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 0)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }
        /// <summary>
        /// g_data_in is the last login input, replayed by InicializaServer; g_data_out receives the
        /// replayed login's output.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_host and g_port come from Set_Appserver and g_Txterror holds the error text of a
        /// replayed login.
        /// </summary>
        string g_Txterror, g_host, g_port;
    #region IAppServer Members
        /// <summary>
        /// A null result is replaced by DBNull.Value so the COM caller receives a Null variant
        /// rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return ret == null ? DBNull.Value : ret;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                // Reconnects and retries once; an exception from the retry is thrown from inside
                // this catch block, so the handlers below do not see it and it reaches the caller
                // as the original WCF exception.
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret == null ? DBNull.Value : ret;
            }
            //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException) {
                InicializaServer();
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret == null ? DBNull.Value : ret;

            }
            catch (Exception ex) {
               // The type's full name is joined directly to the message with no separator.
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) 
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes "" and is wrapped below, so the service gets {""}; a scalar
            // such as 5 becomes {5}, and an object[] is passed as it is.
            if (Params is DBNull) Params = "";
            object[] Ins;
            if (Params is object[]) Ins = (object[])Params;
            else {
                Ins = new object[1];
                Ins[0] = Params;
            }

            try {
                // Ins goes by ref, but Params is set to "" right after the call, so values the
                // service returns in Ins are not handed back to the caller.
                object ret = com.AS_GetRecords(ProviderName,Count,out RecsOut,Options,CommandText,ref Ins, ref OwnerData);
                Params = "";

                return ret;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName,Count,out RecsOut,Options,CommandText,ref Ins, ref OwnerData);
                Params = "";
                return ret;
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException) {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName,Count,out RecsOut,Options,CommandText,ref Ins, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data) {

            object[] Ins;
            // DBNull is sent as the one-element array {""}; any other value is cast to object[].
            if (!(Data is DBNull)) Ins = (object[])Data;
            else {
                Ins = new object[1];
                Ins[0] = "";
            }

            try {
                return com.AS_DataRequest(ProviderName,Ins);
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                // A dropped session is rebuilt and the request sent once more; the timeout case
                // below is not retried and reports the inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName,Ins);
            }
            //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: retry once on a communication error, report
        /// timeouts with the inactivity message.
        /// </summary>
        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes by ref to the service, so values it returns flow back to the COM caller.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No retry here: a communication error is raised with its own message, and a timeout with
        /// the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
    #endregion

    #region Utilitarios
        private void OnChannelFaulted(object sender, EventArgs e) {
        }

        /// <summary>
        /// The input is stored before the call, so InicializaServer later replays whatever login
        /// was last attempted, even one that failed.
        /// </summary>
        public int ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError) {
            try {
                g_data_in = p_data_in;
                // The COM caller must pass an array; any other value fails this cast and is raised
                // as a COMException by the last handler.
                object[] Datos = (object[])p_data_in;
                object[] Datos1;
                int ret = com.ProgramLogin(Datos, out Datos1, out p_txtError);

                p_data_out = Datos1;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                // Communication errors and timeouts are reported as a failed login rather than
                // thrown: the output becomes a boxed 0, the error text is the exception message,
                // and the return is 0, which InicializaServer turns into a COMException with that
                // text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Generic does not retry; communication errors and timeouts are both raised with the
        /// inactivity message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT) {
            object[] Datos;
            // DBNull input is sent as {""}; any other value is cast to object[] outside the try,
            // so a failed cast reaches the caller without conversion to COMException.
            if (pDataIN is DBNull) {
                Datos = new object[1];
                Datos[0] = "";
            }
            else Datos = (object[])pDataIN;

            try {
                object[] Datos1;
                int ret = com.Generic(Datos, out Datos1);
                pDataOUT = Datos1;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Here and in the methods below, the type name and message are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();

            } catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +"  "+ ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);

            } catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
            try {
                // The cast sits inside the try, so a value that is not an array is raised as a
                // COMException naming InvalidCastException.
                object[] Progs = (object[])pArrPrograma;
                object[] Datos1;
                com.BuscarPathProgramaArreglo(Progs, pStParams, pStTipUsua, pStCodUsua, out Datos1);
                pDataOUT = Datos1;

            } catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            } catch (System.TimeoutException ex) {
               throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; no reconnect is attempted on any error.
        /// </summary>
        public int GenerarRMT(Object pDataIN) {
            try {
                object[] Datos = (object[])pDataIN;
                return com.GenerarRMT(Datos);

            } catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  "+Message);
            }  catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +"  "+ ex.Message);
            }
        }

        /// <summary>
        /// No retry: after a dropped session the caller must reconnect or log in again itself.
        /// </summary>
        public void AsignaEmpresa(object pDataIN) {
            try {
                object[] Datos = (object[])pDataIN;
                com.AsignaEmpresa(Datos);

            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +"  "+ ex.Message);
            }
        }

        
        
        /// <summary>
        /// Retries once after reconnecting for both communication errors and timeouts; pStError
        /// carries the service's error text alongside the return value.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT,out string pStError) {
            try {
                object[] Datos = (object[])pDataIN;
                object[] Datos1;
                int ret = com.EjecutarSQL(Datos, out Datos1, out pStError);

                pDataOUT = Datos1;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex) {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
                //Caso que se caiga la sesion
            catch (System.ServiceModel.CommunicationException) {
                InicializaServer();
                // Datos and Datos1 are declared inside the try block and are not visible here, so
                // the input is cast again for the retry.
                object[] Datos = (object[])pDataIN;
                object[] Datos1;
                int ret = com.EjecutarSQL(Datos, out Datos1, out pStError);

                pDataOUT = Datos1;

                return ret;
            }
                //Caso que supere el tiempo maximo de espera
            catch (System.TimeoutException ) {
                InicializaServer();
                object[] Datos = (object[])pDataIN;
                object[] Datos1;
                int ret = com.EjecutarSQL(Datos, out Datos1, out pStError);

                pDataOUT = Datos1;

                return ret;
            }
            catch (Exception ex) {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +"  "+ ex.Message);
            }
        }
        
        /// <summary>
        /// The host and port are kept so that InicializaServer can rebuild the channel later. Calling
        /// this again aborts the earlier channel before com is replaced, since after a dropped
        /// session it can no longer be closed in the normal way.
        /// </summary>
        public void Set_Appserver(string host, string port) {
            g_host = host;
            g_port = port;
            if (null != com) ((IClientChannel)com).Abort();
            com = (new ServiceWrapper<IRemoteDataService>(host, port)).Channel;
        }

        /// <summary>
        /// Ends the session when the COM caller releases the object; a channel left null by a
        /// missing Set_Appserver is skipped.
        /// </summary>
        public void Dispose() {
            if (null != com) {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel cannot be closed normally because Close would throw, so it is
                // aborted; an open channel is closed gracefully so the server session ends
                // cleanly.
                if (channel.State == CommunicationState.Faulted) {
                    channel.Abort();

                }
                else {
                    channel.Close();
                }
            }
        }            
    #endregion
  }
}
