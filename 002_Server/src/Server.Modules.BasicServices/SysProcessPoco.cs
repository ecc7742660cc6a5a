/*
 * Carries one session row read by AdminSvcDataLayer; HostProcessId is 0 when the server reports
 * none, and LoginName is null from the filtered query.
 */
using System;

namespace Daltetec.Framework.Server.Modules.BasicServices
{
    internal class SysProcessPoco
    {
        public Int32 HostProcessId { get; set; }
        public String HostName { get; set; }
        public string ProgramName { get; set; }
        public string LoginName { get; set; }
        public string DatabaseName { get; set; }
    }
}
