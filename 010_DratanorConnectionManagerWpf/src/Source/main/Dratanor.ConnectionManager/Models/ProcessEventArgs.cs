/*
 * Value type describing one process; the path and session ID can be set only from within this
 * assembly.
 */
namespace Dratanor.ConnectionManager.Wpf.Models
{
    public struct ProcessEventArgs
    {
        public int ProcessId;
        public int ParentProcessId;
        public string ProcessName;
        public string ExecutablePath { get; internal set; }
        public int SessionId { get; internal set; }
    }
}
