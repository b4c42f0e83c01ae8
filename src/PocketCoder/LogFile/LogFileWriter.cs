/*
 * Forwards log messages from the shared LFW_Manager to a callback. Each writer subscribes to the
 * manager's log and closing events when it is constructed. It filters every message by its own
 * level flags and passes the messages that match to its CallBackProvider. MessageBoxLogFileWriter
 * serves as its own callback and shows each message in a message box.
 */
using System;
using System.IO;


namespace PocketCoder.LogFile
{
	/// <summary>
	/// Basisklasse aller FileWriter...
	/// </summary>
	internal class LogFileWriter
	{
        CallBackProvider            myCallBack    = null;
        /// <summary>
        /// Bit flags; by default only user and error messages get through the filter in log.
        /// </summary>
        LFW_Manager.LogLevel        myLevel       = LFW_Manager.LogLevel.USER_MESSAGE | LFW_Manager.LogLevel.ERROR_MESSAGE;
		
		/// <summary>
		/// Erstellt ein Log-File-Writer- Objekt
		/// </summary>
		public LogFileWriter()
		{
            // The manager is created on first use, so the first writer constructed also creates
            // the singleton.
            if (LFW_Manager.Instance == null)
                LFW_Manager.createInstance();

            LFW_Manager.Instance.newLog     += new LFW_Manager.LFW_ManagerLogEventHandler(log);
            LFW_Manager.Instance.closing    += new LFW_Manager.LFW_ManagerClosingEventHandler(close);
		}

        /// <summary>
        /// Wird aufgerufen, wenn ein Logeintrag vorgenommen werden soll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void log(Object sender, LFW_Manager.LFWLogEventObj e)
        {
            // A message passes when it shares at least one flag with myLevel; a message carrying
            // only ERROR_MESSAGE passes the default level, and one with no bit in common is
            // dropped.
            if ( ( e.logLevel & myLevel ) == 0 )
                return;

            // benutzt Callback...
            if (myCallBack != null)
                myCallBack.callme(  e.logme );
        }

        public virtual void close()
        {
        }

        public void Unregister()
        {
            UnregisterLog();
            UnregisterClose();
        }


        public void UnregisterLog()
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method, so this detaches the handler added in the constructor.
            LFW_Manager.Instance.newLog     -= new LFW_Manager.LFW_ManagerLogEventHandler(log);
        }

        public void UnregisterClose()
        {

            LFW_Manager.Instance.closing    -= new LFW_Manager.LFW_ManagerClosingEventHandler(close);

        }

        public bool logsLevel(LFW_Manager.LogLevel me)
        {
            return !((me & myLevel) == 0);
        }

        public LFW_Manager.LogLevel Level
        {
            get { return myLevel; }
            set { myLevel = value; }
        }

        public CallBackProvider CallBack
        {
            get { return myCallBack; }
            set { myCallBack = value; }
        }
	}

    /// <summary>
    /// Loggt alle Meldungen in ein MsgBox zum Debuggen
    /// </summary>
    internal class MessageBoxLogFileWriter : LogFileWriter, CallBackProvider
    {
        public MessageBoxLogFileWriter() : base() 
        {
            CallBack = this;
        }

        #region CallBackProvider Member

        public void callme(object e)
        {
            System.Windows.Forms.MessageBox.Show(e.ToString());
        }

        #endregion
    }
}
