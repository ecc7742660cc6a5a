using System.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    /// <summary>
    /// Anmeldeformular; das Login-Steuerelement ist Controls[0].
    /// </summary>
    public class LoginForm : Form
    {
        public LoginForm()
        {
            Login login = new Login();
            Controls.Add(login);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = login.OkButton;
            CancelButton = login.CancelButton;
            ClientSize = login.Size;
            login.SizeChanged += (s, e) => ClientSize = login.Size;
        }
    }
}
