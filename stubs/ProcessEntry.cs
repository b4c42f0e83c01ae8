// Stand-in for OpenNETCF.ToolHelp.ProcessEntry, the Pocket PC's process list, which no
// registry serves. It is backed by System.Diagnostics.Process; ExeFile is given as the
// device gives it, the process name with ".exe".
using System.Diagnostics;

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
            get { return process.ProcessName + ".exe"; }
        }

        public void Kill()
        {
            process.Kill();
        }
    }
}
