// Stand-in for OpenNETCF.ToolHelp.ProcessEntry, the Pocket PC's process list, which no
// registry serves. It is backed by System.Diagnostics.Process; ExeFile is given as the
// device gives it, the name the process was started as with ".exe". Mono's ProcessName is the
// path of the running image (/usr/bin/python3.11 for the Python core), so the name is the file
// name of the process's argv[0].
using System.Diagnostics;
using System.IO;

namespace OpenNETCF.ToolHelp
{
    public class ProcessEntry
    {
        private readonly Process process;

        private ProcessEntry(Process process)
        {
            this.process = process;
        }

        public static ProcessEntry[] GetProcesses()
        {
            Process[] processes = Process.GetProcesses();
            ProcessEntry[] entries = new ProcessEntry[processes.Length];
            for (int i = 0; i < processes.Length; i++)
                entries[i] = new ProcessEntry(processes[i]);
            return entries;
        }

        public string ExeFile
        {
            get
            {
                // a process that has ended since the list was taken has no command line left
                try { return Path.GetFileName(File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0')[0]) + ".exe"; }
                catch (IOException) { return ".exe"; }
            }
        }

        public void Kill()
        {
            process.Kill();
        }
    }
}
