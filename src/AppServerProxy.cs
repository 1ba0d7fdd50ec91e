/*
 * Exposes a WCF session to COM clients: a COM-visible class forwards each call to a service
 * channel, turns COM values such as DBNull into the arrays the contract expects, and wraps most
 * .NET exceptions in a COMException. Set_Appserver must run before any call, because it creates
 * the channel and records the host and port. ProgramLogin records the login input.
 * InicializaServer uses those stored values to rebuild the channel and log in again after a
 * communication failure or timeout. Some read calls then retry once on the new channel, while
 * calls that may change server data only reconnect and report the error.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerBridge.ServiceReference;

using Midas;
using KactusDiscovery;

namespace AppServerBridge
{
    /// <summary>
    /// Registered for COM under a fixed GUID and ProgId. AutoDual builds the class interface from
    /// the public members, so reordering them or changing their signatures changes the interface
    /// that early-bound COM clients were compiled against.
    /// </summary>
    [Guid("2C403C7F-3BD9-4394-B924-93D887151DD7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmDfadoBD.KNmDfado")]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {

        /// <summary>
        /// The WCF channel stays null until Set_Appserver runs. Any call made before then fails
        /// with a NullReferenceException, which the general catch of that method wraps in a
        /// COMException.
        /// </summary>
        private IAppServerService com = null;
        /// <summary>
        /// Holds the last input given to ProgramLogin, so InicializaServer can replay that login on
        /// a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login. Nothing in this class reads it afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login and becomes the message of the COMException
        /// when that login fails.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Host and port as passed to Set_Appserver, reused unchanged on every reconnect.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text appended to the exception type name in the COMException raised after a
        /// communication failure or timeout.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public AppServerProxy()
        {
        }

        /// <summary>
        /// Builds a fresh channel and then replays the stored login, in that order, because the new
        /// session has no login state. A refused login (1) and one that could not reach the server
        /// (0, from ProgramLogin's communication and timeout handling) both raise here.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before building the new one, so a faulted
            // channel is dropped without throwing.
            Set_Appserver(g_host, g_port);
            // Any result of 1 or less raises, including negative values, so only 2 or more counts
            // as a working login. The out fields are overwritten on every replay.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) <= 1) 
            {
                // This runs inside the caller's catch block, so it replaces the exception that the
                // caller would have raised, and the COM client sees the login error text instead.
                throw new COMException(g_Txterror);
            }

        }

        #region codigo genrado por KNmGenAsm
        /// <summary>
        /// On a communication failure or a timeout this method reconnects but does not send the
        /// delta again, since the server may already have applied it before the reply was lost.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object MyApplyUpdates;
            // FaultException derives from CommunicationException, so its catch must stay first. A
            // fault sent by the server arrives over a working channel and must not trigger a
            // reconnect.
            try
            {
                MyApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop passes as a null
                // variant rather than an empty one.
                if (MyApplyUpdates == null)
                { return DBNull.Value; }
                else
                { return MyApplyUpdates; }
            }
            catch (FaultException fe)
            {
                // Only the server's message is passed on, without the type name used in the other
                // branches.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                // Reached only when the reconnect succeeded, since a failed one throws its own
                // COMException from InicializaServer.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] arrParams;

            //Ajustes para Delphi
            if (CommandText == null)
                CommandText = "";
            // Worked cases: DBNull becomes "" and then the one-item array [""]; an object[] such
            // as {1, 2} is sent unchanged; a single value such as 5 becomes [5]. The contract
            // types Params as object[], so a single value has to be wrapped.
            if (Params is DBNull)
                Params = "";
            if ((Params is object[]) && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object MyGetRecords;
            try
            {
                MyGetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params comes back as an empty string, not as the array the server
                // may have changed through ref.
                Params = "";
                return MyGetRecords;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The call is repeated once on the new channel and session. This retry sits
                // outside the try, so a second failure reaches the COM caller as the raw .NET
                // exception rather than a COMException.
                MyGetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return MyGetRecords;
            }
            catch (TimeoutException)
            {
                // A timeout here also reconnects and retries, unlike the read methods below, which
                // only report a timeout.
                InicializaServer();
                MyGetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return MyGetRecords;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes [""]. Any other value must already be an object[]; the cast runs
            // before the try, so a value of the wrong type throws an InvalidCastException that is
            // not wrapped.
            object[] arrData;

            //Ajuste para Delphi
            if (!(Data is DBNull))
                arrData = (object[])Data;
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Retries once on the new channel. A failure of the retry is not caught here and
                // leaves unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException tex)
            {
                // No reconnect on timeout here, so the channel is left as it is.
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a communication failure as AS_DataRequest, with the
                // retry's own exceptions left unwrapped.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once; OwnerData passes to the retry with
                // whatever value it holds at that point.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Single retry on the new channel after a communication failure; a timeout below
                // is only reported.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
                // Neither a communication failure nor a timeout reconnects here. After either one,
                // the channel stays as it is until Set_Appserver or another method's reconnect
                // replaces it.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                // Only the exception message is passed on, not its type name.
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion //codigo genrado por KNmGenAsm



        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even a login that fails or
                // throws becomes the one InicializaServer replays.
                g_data_in = p_data_in;
                // A value that is not an object[] throws an InvalidCastException, which the last
                // catch wraps.
                object[] MyIN = (object[])p_data_in;
                object[] MyOUT;

                int iReturn = com.ProgramLogin(MyIN, out MyOUT, out p_txtError);
                p_data_out = MyOUT;

                return iReturn;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException x)
            {
                // A connection failure returns 0 with the exception message instead of throwing.
                // In that case p_data_out is the boxed integer 0, not an array.
                p_data_out = 0;
                p_txtError = x.Message;
                return 0;
            }

            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;
            }

            catch (Exception ex) 
            {
                // Only the message is kept here, without the type name.
                throw new COMException( ex.Message);   
            }
        }
       
       
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] MyIn;

            //Ajustes para Delphi
            if (pDataIN is DBNull)
            {
                // DBNull becomes [""]. Any other non-array value fails the cast before the try and
                // is not wrapped.
                MyIn = new object[1];
                MyIn[0] = "";
            }
            else
                MyIn = (object[])pDataIN;

            try
            {
                object[] MyOut;
                int iResult;

                iResult = com.Generic(MyIn, out MyOut);
                pDataOUT = MyOut;
                return iResult;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                // No reconnect here: the caller gets the COMException and the channel is left as
                // it is.
                throw new COMException(cex.GetType().FullName  + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// This method and the ones after it put two spaces between the type name and the text, and
        /// none of them reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] MyOUT;
                // The cast is inside the try, so a value that is not an object[] reaches the
                // caller as a COMException from the general catch.
                object[] MyIN = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(MyIN, pStParams, pStTipUsua, pStCodUsua, out MyOUT);
                pDataOUT = MyOUT;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                // Same cast inside the try as in BuscarPathProgramaArreglo, so a non-array input
                // is reported as a COMException.
                object[] MyIN = (object[])pDataIN;
                return com.GenerarRMT(MyIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] MyIN = (object[])pDataIN;
                com.AsignaEmpresa(MyIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Reconnects on a communication failure or a timeout, but does not send the SQL again: the
        /// statement may already have run on the server before the reply was lost.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] MyIN = (object[])pDataIN;
                object[] MyOut;
                int iResult = com.EjecutarSQL(MyIN, out MyOut, out pStError);
                pDataOUT = MyOut;
                return iResult;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                // Thrown after the reconnect, so the caller receives neither pDataOUT nor
                // pStError. If the reconnect itself fails, its login error is raised instead.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IAppServerProxy Members

        /// <summary>
        /// Aborts the previous channel and replaces it, and records the values for later
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so they are kept even if building it throws.
            g_host = valueA;
            g_port = valueB;
            // Abort rather than Close, because the old channel may be faulted and Close on a
            // faulted channel throws.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
            ((IClientChannel)com).Faulted += OnChannelFaulted;
        }

        #endregion
        /* Esto es para el faulted del canal*/
        void OnChannelFaulted(object sender, EventArgs e) { }

        /* Esto es para cerrar el channel */
        public void Dispose()
        {
            // Dispose leaves com set, so a second Dispose calls Close or Abort again on the same
            // channel.
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted one is aborted instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
