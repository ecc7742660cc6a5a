/*
 * Carries the outcome of a login or password change back to the caller: dialog result, user id and
 * name, the entered password and two extra values. DialogResult, UserId and UserName can only be
 * set inside this assembly, while IsAspMandant, MitarbeiterTyp and Password have public setters.
 * Create fills the first three, and Canceled is one shared instance with an empty name, Cancel and
 * id -1.
 */
using System.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common
{
    public class LoginDialogResult
    {
        /// <summary>
        /// DialogResult
        /// </summary>
        public DialogResult DialogResult
        {
            get { return _DialogResult; }
            internal set { _DialogResult = value; }
        }
        private DialogResult _DialogResult;

        /// <summary>
        /// Die UserId welche der Datenbank bekannt ist.
        /// </summary>
        public int UserId
        {
            get { return _UserId; }
            internal set { _UserId = value; }
        }
        private int _UserId;

        /// <summary>
        /// Der Username welcher der Datenbank bekannt ist.
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            internal set { _UserName = value; }
        }
        private string _UserName;

        public bool IsAspMandant
        { get { return _IsAspMandant; } set { _IsAspMandant = value; } }
        private bool _IsAspMandant;

        public int MitarbeiterTyp
        { get { return _MitarbeiterTyp; } set { _MitarbeiterTyp = value; } }
        private int _MitarbeiterTyp;

        public string Password
        { get { return _Password; } set { _Password = value; } }
        private string _Password;

        /// <summary>
        /// A new instance has DialogResult.None and UserId 0, the enum and int defaults.
        /// </summary>
        public LoginDialogResult() { }

        public static LoginDialogResult Create(string userName, DialogResult dialogResult, int userId)
        {
            return new LoginDialogResult { _DialogResult = dialogResult, _UserId = userId, _UserName = userName };
        }

        public static LoginDialogResult Canceled = Create(string.Empty, DialogResult.Cancel, -1);
    }
}
