/*
 * Holds the outcome of a login lookup: the user id, the date the password expires, and flags for
 * whether the user exists, the password is valid and the login is disabled. Create fills all five
 * values in one call. Every property also has a public setter, so callers can change a result
 * after it is built.
 */
using System;

namespace Daltetec.Pelriro.Sys.Login.Common.Database
{
	/// <summary>
	/// Speichert das Ergebnis einer BS-Abfrage.<br />
	/// Enthält: <br />
	/// Die MitarbeiterId<br />
	/// Das Ablaufdatum des Passworts<br />
	/// GibtEsMitarbeiter<br />
	/// PasswortGueltig<br />
	/// LoginGesperrt<br />
	/// </summary>
	public class LoginQueryResult
	{
		private int _UserId;
		private DateTime _ExpireDate;
		private bool _UserExists;	
		private bool _PasswordValid;
		private bool _LoginDisabled;

		public int UserId
		{
			get { return _UserId; }
			set { _UserId = value; }
		}

		public DateTime ExpireDate
		{
			get { return _ExpireDate; }
			set { _ExpireDate = value; }
		}

		public bool UserExists
		{
			get { return _UserExists; }
			set { _UserExists = value; }
		}

		public bool PasswordValid
		{
			get { return _PasswordValid; }
			set { _PasswordValid = value; }
		}

		public bool LoginDisabled
		{
			get { return _LoginDisabled; }
			set { _LoginDisabled = value; }
		}

		/// <summary>
		/// Writes the backing fields directly, so any logic later added to a property setter is not
		/// applied here.
		/// </summary>
		public static LoginQueryResult Create(int userId, DateTime expireDate, bool userExists, bool passwordValid, bool loginDisabled)
		{
			LoginQueryResult result = new LoginQueryResult();
			result._UserId = userId;
			result._ExpireDate = expireDate;
			result._UserExists = userExists;
			result._PasswordValid = passwordValid;
			result._LoginDisabled = loginDisabled;
			return result;
		}
	}
}
