using System;
using System.IO;
using System.Threading;

namespace PocketCoder.LogFile
{
    /// <summary>
    /// Ein Dateilogger implementiert die FileLogFileWriter-Schnittstelle.
    /// Logs werden in die angegebene Datei geschrieben.
    /// </summary>
    class FileLogFileWriter : LogFileWriter, CallBackProvider
    {
        StreamWriter logFile;
        FileStream file;
        Mutex monitor;

        private FileLogFileWriter() { }
        /// <summary>
        /// Konstruktor. Erzeugt einen FileReader mit der gegebenen Datei.
        /// ÜBergibt eine leere Zeichenkette als Dateinamen, wird eine Exception ausgelöst,
        /// da kein nutzbares File erzeugt werden kann.
        /// 
        /// </summary>
        /// <param name="filename">Pfad- und Dateiname für die Ausgabe des Logs (LOekal UND!!! remote)</param>

        public FileLogFileWriter(String filename)
        {
            CallBack = this; //Muss an erster Stelle stehen!

            this.monitor = new Mutex();

            // A null or empty name is rejected before any file is touched.
            if (filename == null || filename.Equals(""))
            {
                throw new ArgumentException();
            }

            try
            {
                //Alte Logfile umbenennen
                if (File.Exists(filename))
                {
                    FileInfo f = new FileInfo(filename);
                    // The previous log is kept next to the new one under an "OLD" prefix, e.g.
                    // pc.log becomes OLDpc.log. An existing OLD file is deleted first because
                    // File.Move fails when the target exists. Any failure here is ignored, and
                    // FileMode.Create below then truncates the old log.
                    String alterName = Path.Combine(f.DirectoryName, "OLD" + f.Name);
                    if (File.Exists(alterName))
                    {
                        File.Delete(alterName);
                    }
                    File.Move(filename, alterName);
                }
            }
            catch (Exception)
            {
                //Umbenennen sollte nach Möglichkeit versucht werden
                //Falsl es nicht klappt ist es aber auch nicht so schlimm
                //Irgendwas geht bei jedem nicht. 
            }

            try
            {
                this.file = new FileStream(filename, FileMode.Create, FileAccess.Write);
                this.logFile = new StreamWriter(this.file);

            }
            catch (Exception e)
            {
                // The stream is closed and the writer unregistered before rethrowing, so the file
                // handle is not left open.
                if (this.file != null)
                {
                    this.file.Close();
                }

                Unregister();
                throw e;
            }
        }

        /// <summary>
        /// Beendet den Logger (schließt die Datei).
        /// </summary>
        public override void close()
        {
            // Close and writes share the mutex, so no line is written while the file is being
            // closed. A second call finds logFile null and does nothing.
            monitor.WaitOne();
            if (this.logFile != null && this.file != null)
            {
                this.logFile.Close();
                this.logFile = null;
                this.file.Close();
                Unregister();
            }
            monitor.ReleaseMutex();
        }


        #region CallBackProvider Members
        public void callme(object o)
        {
            /* IMPLEMENTED VERSION WHERE LONG ONGOING LOGS ARE SAVED PERMANENTLY
             * IN ONE OPENED FILE. THIS VERSION SHOULD BE USED IN ORDER TO DE-
             * CREASE THE WORK FOR THE GC.
             */
            monitor.WaitOne();
            try
            {
                // After close(), logFile is null and entries are dropped without error.
                if (logFile != null)
                {
                    this.logFile.WriteLine(DateTime.Now + ":" + o.ToString());
                }
                monitor.ReleaseMutex();
            }
            catch (Exception e)
            {
                // The mutex is released before close(), which takes it again. If the error entries
                // logged below reach this writer, they find logFile null and are skipped.
                monitor.ReleaseMutex();
                this.close();
                if (LFW_Manager.Instance != null)
                {
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE,Thread.CurrentThread.Name + ": - " + Resources.getStr("Error writing to file. Logfile is closed."));
                    LFW_Manager.Instance.log(LFW_Manager.LogLevel.ERROR_MESSAGE,Thread.CurrentThread.Name + ": - " + e);
                }
            }
        }
        #endregion

    }
}
