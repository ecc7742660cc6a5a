namespace Daltetec.Pelriro.Sys.Login.Common.Database
{
	/// <summary>
	/// Hinweis: Die Abfrage des Kennwortes (LNR) wurde absichtlich nicht Teil des Software-Projektes, 
	/// da ansonsten diese Bibliothek sogar von extern genutzt und diese Funktion somit umgangen 
	/// werden könnte.
	/// </summary>
	public interface ILoginQueries
	{
		/// <summary>
		/// Vergleicht das übergebene Passwort mit dem Passwortwert des Benutzers, der zuvor 
		/// anhand des Benutzernamen bestimmt wird.
		/// </summary>
		/// <param name="userId">ID des Benutzers, für den das Passwort verglichen werden soll</param>
		/// <param name="encryptedPassword">Verschlüsseltes Passwort, gegen das verglichen werden soll</param>
		/// <returns>1 wenn übereinstimmend (OK), -1 wenn nicht übereinstimmend (Wrong Password), davon abweichend andere Werte (Unbekannte Fehler)</returns>
		int VergleichePasswortVor87(int userId, string encryptedPassword);

		/// <summary>
		/// Vergleicht das übergebene Passwort mit dem verschlüsselten Passwortwert des Benutzers, 
		/// der zuvor anhand des Benutzernamen bestimmt wird.
		/// </summary>
		/// <param name="userId">ID des Benutzers, für den das Passwort verglichen werden soll</param>
		/// <param name="encryptedPassword">Verschlüsseltes Passwort, gegen das verglichen werden soll</param>
		/// <returns>True wenn übereinstimmend, False wenn ungültig</returns>
		bool VergleichePasswortNach87(int userId, string encryptedPassword);

		/// <summary>
		/// Ermittelt die Benutzer-ID eines per Namen spezifizierten Benutzers
		/// </summary>
		/// <param name="userName">Name des Benutzers, dessen ID ermittelt werden soll</param>
		/// <returns>ID des Benutzers, oder -1 falls unbekannt</returns>
		int GetUserIdByName(string userName);
	}
}
