using System;
using System.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common
{
	/// <summary>
	/// Interface für Login.<br />
	/// Enthält alle Operationen, die zum Anmelden notwendig sind.
	/// </summary>
	public interface ILogin
	{
		/// <overloads>
		/// Setzt das Passwort.
		/// </overloads>
		/// <summary>
		/// ChangePassword.
		/// </summary>
		/// <param name="userId">Mitarbeiter ID</param>
		/// <param name="passwort">Passwort</param>
		void ChangePassword(int userId, string passwort);
		/// <summary>
		/// ChangePassword.<br />
		/// Ruft ChangePassword(int userId, string passwort) auf.
		/// </summary>
		/// <param name="userName">Mitarbeiter Kürzel</param>
		/// <param name="password">Passwort</param>
		void ChangePassword(string userName, string password);

		/// <overloads>
		/// Öffenet den Login-Dialog.
		/// </overloads>
		/// <summary>
		/// Öffnet dden Login-Dialog zum übergebenen userName.
		/// </summary>
		/// <param name="parentWindow"></param>
		/// <param name="userName"></param>
		/// <returns></returns>
		LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, string userName);

		/// <summary>
		/// Öffnet den Login-Dialog mit dem Datum befristetBis zum übergebenen userName.
		/// </summary>
		/// <param name="parentWindow"></param>
		/// <param name="userName"></param>
		/// <param name="befristetBis"></param>
		/// <returns></returns>
		LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, string userName, DateTime befristetBis);

		/// <summary>
		/// Öffnet dden Login-Dialog mit dem Datum befristetBis zur übergebenen userId.
		/// </summary>
		/// <param name="parentWindow"></param>
		/// <param name="befristetBis"></param>
		/// <returns></returns>
		LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, int userId, DateTime befristetBis);

		/// <summary>
		/// Öffnet dden Login-Dialog zur übergebenen userId.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		LoginDialogResult ShowLoginDialog(IWin32Window parentWindow, int userId);

		/// <summary>
		/// Öffnet dden Login-Dialog zur übergebenen userId.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		LoginDialogResult ShowLoginDialog(int userId);

		/// <summary>
		/// Öffnet dden Dialog, um das Passwort zu ändern.
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		DialogResult ShowChangePasswordDialog(IWin32Window parentWindow, string userName);

		/// <summary>
		/// Öffnet dden Dialog, um das Passwort zu ändern.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		DialogResult ShowChangePasswordDialog(IWin32Window parentWindow, int userId, bool idIsUserId);

		/// <summary>
		/// Testet, ob der Anmeldename und das dazugehörige Password in der Tabelle Passwort stehen.	
		/// </summary>
		/// <param name="userName">Benutzername (ohne Berechtigung für PELRIRO)</param>
		/// <param name="password">verschlüsseltes Password</param>
		/// <returns>Anmeldeergebnis</returns>
		LoginDialogResult SilentLogin(string userName, string password);

		/// <summary>
		/// Testet, ob der Anmeldename und das dazugehörige Password in der Tabelle Passwort stehen.	
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		LoginDialogResult SilentLogin(int userId, string password);

		/// <summary>
		/// Testet, ob der Anmeldename und das dazugehörige Password in der Tabelle Passwort stehen.
		/// Wird von außerhalb des Logins verwendet, um anzuzeigen ob das Passwort plausibel ist.
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		bool CheckUserPassword(int userId, string password);

		/// <summary>
		/// Liefert Meldung wenn Password nicht korrekt ist. (Wird im Controller in der Immediate angezeigt)
		/// </summary>
		string CheckUserPasswordMeldung { get; }
	}
}
