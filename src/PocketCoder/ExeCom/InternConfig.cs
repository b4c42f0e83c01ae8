namespace PocketCoder.ExeCom
{
    /// <summary>
    /// Enthält die ausführbaren Operationen auf den internen Informationen (Delegates auf Methoden sind dort definiert)
    /// </summary>
    class InternConfig
    {    
        /// <summary>
        /// Zum zwischenspeichern des Datenaustauschoperats
        /// </summary>
        private Operation Data;
        /// <summary>
        /// Zum zwischenspeichern des Abbrucheingabeoperats
        /// </summary>
        private Operation StdInReq;
        /// <summary>
        /// Zum zwischenspeichern des Standartausgabeoperats
        /// </summary>
        private Operation StdOut;
        /// <summary>
        /// Zum zwischenspeichern des Loggingausgabeoperats
        /// </summary>
        private Operation Log;
        /// <summary>
        /// Zum zwischenspeichern des Objekteinpackoperats
        /// </summary>
        private Operation Pickle;
        /// <summary>
        /// Zum zwischenspeichern des Objektauspackosoperats
        /// </summary>
        private Operation Unpickle;

        /// <summary>
        /// Zum zwischenspeichern des Datenaustauschoperats
        /// </summary>
        public Operation DATA
        {
            // Each slot starts out null and only gets a value through its setter. Invoking a
            // delegate that was never assigned throws a NullReferenceException, so the code that
            // fills this config has to run before any operation is called.
            get { return this.Data; }
            set { this.Data = value; }
        }
        /// <summary>
        /// Zum zwischenspeichern des Abbrucheingabeoperats
        /// </summary>
        public Operation STDINREQ
        {
            get { return this.StdInReq; }
            set { this.StdInReq = value; }
        }
        /// <summary>
        /// Zum zwischenspeichern des Standartausgabeoperats
        /// </summary>
        public Operation STDOUT
        {
            get { return this.StdOut; }
            set { this.StdOut = value; }
        }
        /// <summary>
        /// Zum zwischenspeichern des Loggingausgabeoperats
        /// </summary>
        public Operation LOG
        {
            get { return this.Log; }
            set { this.Log = value; }
        }
        /// <summary>
        /// Zum zwischenspeichern des Objekteinpackoperats
        /// </summary>
        public Operation PICKLE
        {
            get { return this.Pickle; }
            set { this.Pickle = value; }
        }
        /// <summary>
        /// Zum zwischenspeichern des Objektauspackosoperats
        /// </summary>
        public Operation UNPICKLE
        {
            get { return this.Unpickle; }
            set { this.Unpickle = value; }
        }

        /// <summary>
        /// leerer Konstruktor
        /// </summary>
        private InternConfig()
        {

        }

        //Singleton: Instanz der internen Konfig
        private static InternConfig _instance;
        /// <summary>
        /// Singletonservice
        /// </summary>
        public static InternConfig Instance
        {
            // The constructor is private, so this getter is the only way to get an instance. The
            // first call creates it and every later call returns the same object, so the
            // operations stored on it are shared by all callers.
            get
            {
                if (_instance == null)
                {
                    _instance = new InternConfig();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Das ausführbare Objekt
        /// </summary>
        public delegate void Operation(params string[] parameters);

    }
}
