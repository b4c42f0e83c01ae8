using System;

namespace PocketCoder.LogFile
{   
    /// <summary>
    /// Process-wide log hub. Callers must run createInstance before using Instance, which stays
    /// null until then. Messages go out to subscribers only and are not stored.
    /// </summary>
    public class LFW_Manager
    {
        /// <summary>
        /// Manager for log services
        /// </summary>
        private static LFW_Manager _instance;

        /// <summary>
        /// Closing Log
        /// </summary>
        public delegate void LFW_ManagerClosingEventHandler();

        /// <summary>
        /// New Log Event
        /// </summary>
        public delegate void LFW_ManagerLogEventHandler(object sender, LFWLogEventObj me);
        public event LFW_ManagerLogEventHandler newLog;
        public event LFW_ManagerClosingEventHandler closing;

        private LFW_Manager()
        {
        }

        /// <summary>
        /// A second call leaves the existing instance and its subscribers in place.
        /// </summary>
        public static void createInstance()
        {
            if (_instance == null)
            {
                _instance = new LFW_Manager();
            }
        }
        
        public static LFW_Manager Instance
        {
            get
            {
                return _instance;
            }
        }

        public class LFWLogEventObj : EventArgs
        {
            public object logme;
            public LogLevel logLevel;
            public LFWLogEventObj( object me, LogLevel lev)
            {
                logLevel = lev;
                logme = me;
            }
        }

        public class LFWClosingEventObj : EventArgs
        {
            public LFWClosingEventObj()
            {
            }
        }

        /// <summary>
        /// LOGLEVELS
        /// </summary>
        [Flags]
        public enum LogLevel
        {
            USER_MESSAGE = 1,
            ERROR_MESSAGE = 2,
            DEBUG_MESSAGE = 4,
            VERBOSE_DEBUG_MESSAGE = 8
        };

        /// <summary>
        /// With no subscribers a message is silently dropped.
        /// </summary>
        protected virtual void OnNewLog(LFWLogEventObj e)
        {
            if ( newLog != null )
            {
                newLog(this, e);
            }
        }

        protected virtual void OnClosing(LFWClosingEventObj e)
        {
            if (closing != null)
            {
                closing();
            }
        }

        /// <summary>
        /// This method is used to log a new messages. Use the LFW_Manager.Instance...<para/>
        /// It invokes an event that can be used to signal that a new message has arrived.
        /// </summary>
        /// <param name="level">The message's level </param>
        /// <param name="logMe">Must be an object that supplies a reasonable ToString() method</param>
        public void log(LogLevel level, object logMe)
        {
            LFWLogEventObj logEventObj = new LFWLogEventObj(logMe, level);
            OnNewLog(logEventObj);
        }

        public void logError(object logMe)
        {
            LFWLogEventObj logEventObj = new LFWLogEventObj(logMe, LogLevel.ERROR_MESSAGE);
            OnNewLog(logEventObj);
        }

        public void logUser(object logMe)
        {
            LFWLogEventObj logEventObj = new LFWLogEventObj(logMe, LogLevel.USER_MESSAGE);
            OnNewLog(logEventObj);
        }

        public void logDebug(object logMe)
        {
            LFWLogEventObj logEventObj = new LFWLogEventObj(logMe, LogLevel.DEBUG_MESSAGE);
            OnNewLog(logEventObj);
        }

        public void close()
        {
            OnClosing(new LFWClosingEventObj());
        }
    }
}
