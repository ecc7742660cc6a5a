// Stand-in for the COM coclass srvBS.BSGlobal (interop assembly Interop.srvBS), which cannot be activated on Mono/Linux.
// Like the VB6 global object it stands for, its state is shared by every instance in the process.
namespace Interop.srvBS
{
    public class BSGlobalClass
    {
        static int _MitIdLogin;

        /// <summary>
        /// Id des angemeldeten Mitarbeiters für die COM-Welt.
        /// </summary>
        public int BS_plMitIdLogin
        {
            get { return _MitIdLogin; }
            set { _MitIdLogin = value; }
        }
    }
}
