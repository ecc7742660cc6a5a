using Daltetec.Pelriro.Utils.Database;

namespace Daltetec.Pelriro.Sys.Login.Common.Database
{
	/// <summary>
	/// Queries für die Logins, die für den SQL Server spezifisch sind (Person_V4, SYS_Passwort).
	/// </summary>
	public class SqlServerLoginQueries : LoginQueriesBase
	{
		public SqlServerLoginQueries(IDatabase db)
			: base(db)
		{
		}

		/// <summary>
		/// Prüft ein Kennwort im Format vor 8.7 (nur das Kennwort verschlüsselt, info = verschlüsselter Benutzername).
		/// </summary>
		/// <returns>Die UserId, wenn das Kennwort stimmt, sonst -1.</returns>
		public override int VergleichePasswortVor87(string userName, string password)
		{
			// The old format encodes only the password with StringCrossFoot and key 5, without the
			// user name, and compares it together with the short name. Returns -1 when no row
			// matches.
			string query = @"SELECT SYS_Passwort.Ps_Id FROM SYS_Passwort INNER JOIN Person_V4 ON Person_V4.ps_id = SYS_Passwort.Ps_Id
                        WHERE Person_V4.Ps_Kurzname = @UserName AND SYS_Passwort.Passwort = @Passwort";
			object id = _Database.ExecuteScalar<object>(query, _Database.GetParameter("@UserName", userName), _Database.GetParameter("@Passwort", LoginBase.StringCrossFoot(5, password)));
			// ExecuteScalar gives null when no row matches; -1 is the "not found" value that
			// callers test with "> -1".
			return id == null ? -1 : System.Convert.ToInt32(id);
		}

		public override int GetUserIdByName(string userName)
		{
			// Same null-to--1 rule as above; an unknown short name yields -1.
			object id = _Database.ExecuteScalar<object>("SELECT ps_id FROM Person_V4 WHERE Ps_Kurzname = @UserName", _Database.GetParameter("@UserName", userName));
			return id == null ? -1 : System.Convert.ToInt32(id);
		}

		public override string GetUserNameByEmployeeId(int employeeId)
		{
			return _Database.ExecuteScalar<string>("SELECT Ps_Kurzname FROM Person_V4 WHERE Ps_MitarbeiterId = @MitarbeiterId", _Database.GetParameter("@MitarbeiterId", employeeId));
		}

		public override string GetUserNameByUserId(int userId)
		{
			return _Database.ExecuteScalar<string>("SELECT Ps_Kurzname FROM Person_V4 WHERE ps_id = @UserId", _Database.GetParameter("@UserId", userId));
		}

		/// <summary>
		/// Leert das Kennwortfeld nach der Übernahme eines Kennworts im alten Format.
		/// </summary>
		public override void ClearPasswordField(int userId)
		{
			// CheckPassword calls this only after the password has been saved again in the new
			// format.
			_Database.ExecuteNonQuery("UPDATE SYS_Passwort SET Passwort = '' WHERE Ps_Id = @UserId", _Database.GetParameter("@UserId", userId));
		}

		/// <summary>
		/// Gibt die bisherigen Fehlversuche frei, damit sie nicht mehr zur Sperre zählen.
		/// </summary>
		public override void SetActivation(int userId)
		{
			// Only failed attempts are marked. Successful entries are left unchanged.
			string query = "UPDATE SYS_LoginProtokoll SET IstFreigeschaltet = @IstFreigeschaltet WHERE Ps_Id = @UserId AND WarErfolgreich = @WarErfolgreich";
			_Database.ExecuteNonQuery(query, _Database.GetParameter("@IstFreigeschaltet", true), _Database.GetParameter("@UserId", userId), _Database.GetParameter("@WarErfolgreich", false));
		}
	}
}
