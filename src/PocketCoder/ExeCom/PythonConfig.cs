namespace PocketCoder.ExeCom
{
    class PythonConfig
    {
        /// <summary>
        /// Values are chars so that an opcode can be compared with the first char of a message.
        /// </summary>
        public enum OPCODE
        {
            LOAD = '1',
            RUN = '2',
            STOP = '3',
            DATA = '4',     // (programm eigene Daten)
            STDIN = '5',   // (Raw_Input Antwort)
            STDINREQ = '6', // (Raw_Input Anfrage)
            LOG = '7',      // LOG Datei
            STDOUT = '8',   // (Konsole)
            PICKLE = '9',   // Objekt picklen
            UNPICKLE = 'A'  // Un-pickeln
        };
        public PythonConfig() { }

    }
}
