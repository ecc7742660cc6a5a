/*
 * Runs the login-related SQL through the IDatabase passed to the constructor. It reads a user's
 * SYS_Passwort row and compares the stored password with the supplied encrypted one, logs each
 * attempt to SYS_LoginProtokoll and counts the failed ones, and stores new passwords, optionally
 * keeping history. It also sets the Gesperrt flag and reads and writes login settings in
 * tUserSettings. Lookups such as user id by name are abstract for derived classes, and
 * VergleichePasswortNach87 and ReadSettings depend on them. Flags are kept as "-1" for true and
 * "0" for false. Close and Dispose both dispose the database, so the object is unusable after
 * either.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Daltetec.Pelriro.Sys.Common.Resources;
using Daltetec.Pelriro.Utils;
using Daltetec.Pelriro.Utils.Database;
using System.Text;
using System.Configuration;
using srvBRRechte;


namespace Daltetec.Pelriro.Sys.Login.Common.Database
{
	/// <summary>
	/// Basis Queries für die Logins. <br />
	/// Enthält alle Queries, welche nicht Datenbankspezfisch sind.<br />
	/// Dafür gibt es Erweiterungen in Oracle, Sqlserver usw.
	/// </summary>
	public abstract class LoginQueriesBase : IDisposable
	{
		#region Konstanten

		/// <summary>
		/// Common prefix of every settings key below; the full string is the dcSubKey value looked
		/// up in tUserSettings.
		/// </summary>
		private const string _Namespace = "Daltetec.Pelriro.Sys.Login.";

		protected const string _UserSettingsKeyAuslaufzeitraum = _Namespace + "Auslaufzeitraum";
		protected const string _UserSettingsKeyPasswordLength = _Namespace + "PasswortLaenge";
		protected const string _UserSettingsKeyHistoryActive = _Namespace + "PasswortHistorieAktiv";
		protected const string _UserSettingsKeyComplexityActive = _Namespace + "PasswortKomplexAktiv";
		protected const string _UserSettingsKeyPasswordHistoryLength = _Namespace + "PwHistorienLaenge";
		/// <summary>
		/// The value under this key has two meanings: ReadSettings reads it as a count for
		/// DALTETEC2000 setups and as a -1/0 flag otherwise.
		/// </summary>
		protected const string _UserSettingsKeyMaxInvalidLogins = _Namespace + "MaxInvalidlogins";


        protected static string _UserSettingsLastLoggedOnUser;

		protected const string _UserSettingsIsCaseSensitive = _Namespace + "CaseSensitive";
		#endregion
		#region Felder

		protected Daltetec.Pelriro.Utils.Database.IDatabase _Database;
		#endregion

        /// <summary>
        /// If reading any Environment value throws, the key is rebuilt without the domain, e.g.
        /// "...LastLoggedOnUserPC1-user". That is a different key from the domain form, so a value
        /// saved under one form is not found under the other.
        /// </summary>
        static LoginQueriesBase()
        {
            try
            {
                _UserSettingsLastLoggedOnUser = String.Format("{0}{1}-{2}\\{3}", _Namespace + "LastLoggedOnUser", System.Environment.MachineName, System.Environment.UserDomainName, System.Environment.UserName);
            }
            catch (Exception)
            {
                _UserSettingsLastLoggedOnUser = String.Format("{0}{1}-{2}"    , _Namespace + "LastLoggedOnUser", System.Environment.MachineName, System.Environment.UserName);
            }
        }

        /// <summary>
        /// From here on this object owns the database: both Close and Dispose dispose it.
        /// </summary>
        public LoginQueriesBase(IDatabase db)
        {
            _Database = db;
        }

		public abstract int VergleichePasswortVor87(string userName, string password);
		public abstract int GetUserIdByName(string userName);
		public abstract string GetUserNameByEmployeeId(int employeeId);
		public abstract string GetUserNameByUserId(int userId);
		public abstract void ClearPasswordField(int userId);

        /// <summary>
        /// Liefert alle notwendigen Parameter für das Schreiben der Protokoll-Tabelle.
        /// </summary>
        protected virtual object GetDateTimeParameterForProtocoll
        {
            // Override point for the @Zeitstempel value written by SaveLoginResult; the base
            // returns the local time as a DateTime.
            get { return DateTime.Now; }
        }


		public virtual bool IsAspMandant(int userId)
		{
			return false;
		}

		public virtual bool IsUserExpired(int userId)
		{
			return false;
		}


		/// <summary>
		/// UserId comes from GetUserIdByName. UserExists is set only when the id is greater than -1
		/// and IsUserExpired is false, so an expired user is reported like an unknown one.
		/// PasswordValid ends false when no SYS_Passwort row is read, when the stored password is
		/// null or empty, or when the strings differ.
		/// </summary>
		public virtual LoginQueryResult VergleichePasswortNach87(string userName, string encryptedPassword, bool isCaseSensitive)
		{
			LoginQueryResult result = new LoginQueryResult();
			result.UserId = GetUserIdByName(userName);
			if (result.UserId > -1 && !IsUserExpired(result.UserId))
			{
				result.UserExists = true;
				string query = @"SELECT Auslaufdatum, Gesperrt, Passwort FROM SYS_Passwort WHERE Ps_Id = @UserId";
				DbParameter id = _Database.GetParameter("@UserId", result.UserId);
				using (DataReaderHelper drh = _Database.ExecuteReaderHelper(query, CommandBehavior.Default, id))
				{
					if (drh.DataReader.Read())
					{
						result.PasswordValid = true;
						// Expiry date and lock state are filled from any row that is read, before
						// the password is checked, so callers get them even after a wrong
						// password. Gesperrt counts as locked only when it holds -1.
						result.ExpireDate = (DateTime)drh.GetDateTime("Auslaufdatum");
						result.LoginDisabled = (Int16)drh.GetInt16("Gesperrt") == -1;
						string storedPasswordDb = drh.GetString("Passwort");
						if (storedPasswordDb == null || storedPasswordDb.Length == 0)
						{
							result.PasswordValid = false;
							return result;
						}

						// Without case sensitivity the stored value is rebuilt by
						// CryptedPasswordToLower, and encryptedPassword must have been built the
						// same way. The comparison that follows is an exact, ordinal string match.
						storedPasswordDb = (!isCaseSensitive) ? CryptedPasswordToLower(userName, storedPasswordDb) : storedPasswordDb;
						result.PasswordValid = (storedPasswordDb == encryptedPassword);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Liefert die Kundennummer.
		/// </summary>
		/// <returns></returns>
		public virtual string GetKundennummer()
		{
			// Creates a new license object on each call and returns its psKundennummer as is.
			_BRLizenzClass lic = new BRLizenzClassClass();
			return lic.psKundennummer;
		}

		/// <summary>
		/// Liest Mitarbeitertypen (Personaltypen) aus der Datenbank.<br />
		/// Muss von Zeiterfassung überschrieben werden.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public virtual int GetMitarbeiterTyp(int userId)
		{
			return -1;
		}

		/// <summary>
		/// The current password is copied into history before the new one is written. Reversing the
		/// order would put the new password into the history instead. History is skipped when no
		/// SYS_Passwort row exists yet.
		/// </summary>
		public virtual void SavePassword(int userId, string encryptedPassword, DateTime expirationDate, bool isHistoryEnabled, int historyLength)
		{
			if (isHistoryEnabled)
			{
				string oldPassword = GetPasswordFromSysPassword(userId);
				if (oldPassword != null)
				{
					SavePasswordInHistory(userId, oldPassword, historyLength);
				}
			}
			UpdateSysPasswordTable(userId, encryptedPassword, expirationDate);
		}

		private string GetPasswordFromSysPassword(int userId)
		{
			string result = null;
			string query = "SELECT Passwort FROM SYS_Passwort WHERE Ps_Id =@UserId";
			DbParameter[] param = CreateUserIdParameter(userId);
			using (IDataReader dr = _Database.ExecuteReader(query, CommandBehavior.Default, param))
			{
				if (dr.Read())
				{
					// Result stays null when the user has no SYS_Passwort row, which tells
					// SavePassword there is nothing to move into history.
					result = dr.GetString(0);
				}
			}
			return result; 
		}
		public virtual void SaveLoginResult(LoginQueryResult result, string userName, string windowsUserName, string machineName, string appName)
		{
			string query = @"INSERT INTO SYS_LoginProtokoll (Ps_Id, 
                    Zeitstempel, 
                    Mitarbeitername, 
                    WindowsBenutzer, 
                    pcName,
                    WarErfolgreich,
                    IstFreigeschaltet, 
                    AppName)
                VALUES
                    (@Ps_Id, 
                    @Zeitstempel, 
                    @Mitarbeitername, 
                    @WindowsBenutzer, 
                    @pcName,
                    @WarErfolgreich,
                    @IstFreigeschaltet,
                    @AppName)";

			// WarErfolgreich and IstFreigeschaltet receive the same value. It is true only for a
			// valid password on an account that is not locked, so every other attempt is later
			// counted by GetInvalidLoginCount.
			bool success = result.PasswordValid && !result.LoginDisabled;

            _Database.GetParameter("@Zeitstempel", DateTime.Now.ToString());

			DbParameter[] param = new DbParameter[]{
				_Database.GetParameter("@Ps_Id", result.UserId)
				,_Database.GetParameter("@Zeitstempel", this.GetDateTimeParameterForProtocoll)
				,_Database.GetParameter("@Mitarbeitername", userName) 
				,_Database.GetParameter("@WindowsBenutzer", windowsUserName)
				,_Database.GetParameter("@pcName", machineName)
				,_Database.GetParameter("@WarErfolgreich", success)
				,_Database.GetParameter("@IstFreigeschaltet", success)
				,_Database.GetParameter("@AppName", appName)
			};
			_Database.ExecuteNonQuery(query, param);
		}

		/// <summary>
		/// The value must have the same form as the stored one, because history rows are copied
		/// from SYS_Passwort by SavePassword. The loop returns on the first exact match; no rows,
		/// or no match, gives false.
		/// </summary>
		public virtual bool IsPasswordInHistory(int userId, string password)
		{
			List<string> historicPasswords = new List<string>();
			string query = @"SELECT Passwort FROM SYS_PasswortHistorie WHERE Ps_Id=@UserId";
			DbParameter[] param = CreateUserIdParameter(userId);
			using (IDataReader dr = _Database.ExecuteReader(query, CommandBehavior.Default, param))
			{
				while (dr.Read())
				{
					if (password == dr.GetString(0))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Base version leaves dt unchanged and reports false; derived classes can fill it.
		/// </summary>
		public virtual bool GetInvalidLoginInfo(ref DataTable dt, int userId)
		{
			return false;
		}

		/// <summary>
		/// Liefert die Anzahl der letzten fehlgeschlagenen Anmeldeversuche.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public virtual int GetInvalidLoginCount(int userId)
		{
			// Counts every protocol row for the user in which both flags are false, with no time
			// window in the query. Ps_Id <> -1 leaves out attempts logged under -1, the id that
			// VergleichePasswortNach87 treats as no user.
			string query = @"SELECT COUNT(Ps_Id) AS Anz FROM SYS_LoginProtokoll 
                        WHERE Ps_Id = @UserId AND Ps_Id <> -1 AND WarErfolgreich=@WarErfolgreich AND IstFreigeschaltet = @IstFreigeschaltet";
			DbParameter[] param = new DbParameter[]{
				_Database.GetParameter("@UserId", userId)
				,_Database.GetParameter("@WarErfolgreich", false)
				,_Database.GetParameter("@IstFreigeschaltet", false)
			};
			int anzahl = 0;
			using (IDataReader dr = _Database.ExecuteReader(query, CommandBehavior.Default, param))
			{
				if (dr.Read())
				{
					// COUNT yields one row even when nothing matches, which gives 0; anzahl also
					// stays 0 if no row is read.
					anzahl = dr.GetInt32(0);
				}
			}
			return anzahl;
		}

		/// <summary>
		/// Prüft die Version.
		/// </summary>
		/// <returns></returns>
		public virtual bool CheckVersion(string userName)
		{
			// DALTETEC2000 setups skip the query and always pass.
			if (PelriroApplicationSettings.GetSetupType() == SetupType.DALTETEC2000)
			{
				return true;
			}
			string query = @"SELECT info FROM Sys_Passwort INNER JOIN Person_V4 ON Person_V4.ps_id = Sys_Passwort.ps_id
                        WHERE Person_V4.Ps_Kurzname =@UserName";

			using (IDataReader dr = _Database.ExecuteReader(query, CommandBehavior.Default, _Database.GetParameter("@UserName", userName)))
			{
				if (dr.Read())
				{
					string info = dr.GetString(0);
					// The info column is passed through StringCrossFootRD(3, …) and compared with
					// the user name, ignoring case. The method returns false only when the two
					// match; it returns true when they differ or when the user has no row.
					info = LoginBase.StringCrossFootRD(3, info);
					string infoInLower = info.ToLower();
					userName = userName.ToLower();
					return infoInLower != userName;
				}
			}

			return true;
		}

		/// <summary>
		/// Aktiviert einen Benutzer
		/// </summary>
		/// <param name="userId"></param>
		public virtual void SetActivation(int userId)
		{
		}


		/// <summary>
		/// Deaktiviert einen Benutzer.
		/// </summary>
		/// <param name="userId"></param>
		public virtual void DisableUser(int userId)
		{
			// Disabling writes Gesperrt = -1; EnableUser writes 0 and then also calls
			// SetActivation.
			SetClearingFieldForUser(userId, false);
		}

		/// <summary>
		/// Aktiviert einen Benutzer.
		/// </summary>
		/// <param name="userId"></param>
		public virtual void EnableUser(int userId)
		{
			SetClearingFieldForUser(userId, true);
		}

		public virtual string DefaultUserName
		{
			get { return "Lizenznehmer"; }
		}

		#region Settings read and write

		/// <summary>
		/// Each stored value falls back to the matching field of defaultSetting, passed as text,
		/// when the key yields null. Convert.ToInt32 throws on non-numeric text. For flags,
		/// ConvertIntToBool treats only -1 as true, so a stored "1" reads as false.
		/// </summary>
		public virtual LoginSettings ReadSettings(LoginSettings defaultSetting)
		{
			LoginSettings settings = new LoginSettings();
			settings.Auslaufzeitraum = Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyAuslaufzeitraum, defaultSetting.Auslaufzeitraum.ToString()));
			settings.IsComplexityActive = ConvertIntToBool(Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyComplexityActive, ConvertBoolToString(defaultSetting.IsComplexityActive))));
			settings.IsHistoryActive = ConvertIntToBool(Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyHistoryActive, ConvertBoolToString(defaultSetting.IsHistoryActive))));
			settings.MinimumPasswordLength = Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyPasswordLength, defaultSetting.MinimumPasswordLength.ToString()));
			settings.PasswordHistoryLength = Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyPasswordHistoryLength, defaultSetting.PasswordHistoryLength.ToString()));
			settings.LastLoggedOnUser = ReadSettingFromUserSettings(_UserSettingsLastLoggedOnUser, defaultSetting.LastLoggedOnUser);

			// Only one of MaxInvalidLogins or LockUserAccount is filled, depending on the setup
			// type; the other keeps its default from new LoginSettings().
			if (PelriroApplicationSettings.GetSetupType() == SetupType.DALTETEC2000)
			{
				settings.MaxInvalidLogins = Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyMaxInvalidLogins, defaultSetting.MaxInvalidLogins.ToString()));
			}
			else
			{
				settings.LockUserAccount = ConvertIntToBool(Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsKeyMaxInvalidLogins, ConvertBoolToString(defaultSetting.LockUserAccount))));
			}
			settings.IsCaseSensitive = ConvertIntToBool(Convert.ToInt32(ReadSettingFromUserSettings(_UserSettingsIsCaseSensitive, ConvertBoolToString(defaultSetting.IsCaseSensitive))));
			// The stored value is a user id written by SetLastLoggedOnUser, and it is replaced by
			// that user's name. Example: "42" becomes whatever GetUserNameByUserId(42) returns. A
			// non-numeric value, a failed lookup or an empty name falls back to the default.
			if (settings.LastLoggedOnUser != defaultSetting.LastLoggedOnUser)
			{
				try
				{
					settings.LastLoggedOnUser = GetUserNameByUserId(Convert.ToInt32(settings.LastLoggedOnUser));
					if (String.IsNullOrEmpty(settings.LastLoggedOnUser))
					{
						settings.LastLoggedOnUser = defaultSetting.LastLoggedOnUser;
					}
				}
				catch (Exception)
				{
					settings.LastLoggedOnUser = defaultSetting.LastLoggedOnUser;
				}
			}

			return settings;
		}

		/// <summary>
		/// Encodes flags as "-1" for true and "0" for false, the same convention as the Gesperrt
		/// column.
		/// </summary>
		private string ConvertBoolToString(bool b)
		{
			if (b)
			{
				return "-1";
			}
			return "0";
		}

		/// <summary>
		/// Only -1 maps to true; 0, 1 and every other number map to false.
		/// </summary>
		private bool ConvertIntToBool(int i)
		{
			return i == -1;
		}

		private DbParameter[] CreateUserIdParameter(int userId)
		{
			DbParameter[] param = { _Database.GetParameter("@UserId", userId) };
			return param;
		}

		private void SavePasswordInHistory(int userId, string password, int historyLength)
		{
			historyLength--; //weil ein neuer Eintrag in die Datenbank geschrieben wird.
			// Example: a historyLength of 5 is passed as 4, and 0 or less is passed as 0.
			if (historyLength < 0)
			{
				historyLength = 0;
			}
			string query = @"EXEC dbo.SYS_PasswortHistorieAktualisieren @UserId, @Passwort, @PwHistorienLaenge";
			DbParameter[] param = new DbParameter[3];
			param[0] = _Database.GetParameter("@UserId", userId);
			param[1] = _Database.GetParameter("@Passwort", password);
			param[2] = _Database.GetParameter("@PwHistorienLaenge", historyLength);
			_Database.ExecuteNonQuery(query, param);
		}

		/// <summary>
		/// Writes the password, the expiry date and an info value built from today's date. An
		/// existing row is updated; otherwise a new row is inserted with Gesperrt and
		/// IStLeerePwAnzeigeAktiv set to 0, i.e. unlocked.
		/// </summary>
		protected internal virtual void UpdateSysPasswordTable(int userId, string password, DateTime expirationDate)
		{
			//Info lesen
			DateTime now = DateTime.Now;
			now = now.Date;
			// DateTime.ToString uses the current culture; Substring keeps the first ten
			// characters, which is exactly the date in a dd.MM.yyyy format.
			string info = now.ToString();
			info = info.Substring(0, 10);
			info = LoginBase.StringCrossFoot(3, info);

			string query = @"SELECT * FROM [dbo].[SYS_Passwort] WHERE Ps_Id = @UserId";
			DbParameter userId_ = _Database.GetParameter("@UserId", userId);
			bool rowExists = false;
			// SingleRow is enough, because only whether a row exists decides between UPDATE and
			// INSERT.
			using (IDataReader dr = _Database.ExecuteReader(query, CommandBehavior.SingleRow, userId_))
			{
				rowExists = dr.Read();
			}


			DbParameter id = _Database.GetParameter("@UserId", userId);
			DbParameter pwd = _Database.GetParameter("@Passwort", password);
			DbParameter auslaufDatum = _Database.GetParameter("@Auslaufdatum", expirationDate);
			DbParameter infoParameter = _Database.GetParameter("@info", info);


			if (rowExists)
			{
				query = @"UPDATE [dbo].[SYS_Passwort] SET Passwort=@Passwort, Auslaufdatum=@Auslaufdatum, info = @info WHERE Ps_Id=@UserId";
			}
			else
			{
				query = @"INSERT INTO [dbo].[SYS_Passwort] " +
					"(Ps_Id, Passwort, Auslaufdatum, Gesperrt, IStLeerePwAnzeigeAktiv, info)" +
					" VALUES (@UserId, @Passwort, @Auslaufdatum, 0, 0, @info)";
			}

			_Database.ExecuteNonQuery(query, id, pwd, auslaufDatum, infoParameter);
		}

		/// <summary>
		/// Setzt das GESPERR-Feld für den Benutzer mit der uebergebenen Id
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="clear"></param>
		private void SetClearingFieldForUser(int userId, bool clear)
		{
			// clear=true means unlock, so the inverted flag writes 0 to unlock and -1 to lock. The
			// flag is a fixed "-1"/"0" literal in the SQL text, and only the id is a parameter.
			string clrFlag = ConvertBoolToString(!clear);
			string query = @"UPDATE SYS_Passwort SET Gesperrt = " + clrFlag + " WHERE Ps_Id = @UserId";
			DbParameter id = _Database.GetParameter("@UserId", userId);
			_Database.ExecuteNonQuery(query, id);
			if (clear)
			{
				// SetActivation does nothing in this class; it runs only on unlock so that derived
				// classes can add steps.
				SetActivation(userId);
			}
		}

		/// <summary>
		/// Speichert den zuletzt angemeldeten Mitarbeiter als Nutzereinstellung.
		/// </summary>
		/// <param name="userId">Die MitarbeiterId sollte groesser null sein.</param>
		public void SetLastLoggedOnUser(int userId)
		{
			// Stores the numeric id, not the name; ReadSettings turns it back into a name.
			WriteSetting(_UserSettingsLastLoggedOnUser, userId.ToString());
		}

		/// <summary>
		/// Schreibt ein Setting in die Nutzereinstellungen.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		protected internal virtual void WriteSetting(string key, string value)
		{
			// Key and value go in as parameters; the other three arguments of the stored procedure
			// are fixed at 0.
			string query = @"EXEC [dbo].[S_WAC_TsenitNET_Set_UserSetting]	0,	@SubKey, 0, 0, @value";
			DbParameter[] param = new DbParameter[] { _Database.GetParameter("@SubKey", key), _Database.GetParameter("@value", value) };
			_Database.ExecuteNonQuery(query, param);
		}

		protected string ReadSettingFromUserSettings(string keyName, string defaultValue)
		{
			// The key is written into the SQL text rather than passed as a parameter, so any
			// single quotes in it are doubled first.
			string query = string.Format("SELECT dmValue FROM tUserSettings WHERE dcSubKey='{0}'", keyName.Replace("'", "''"));
			string retval = _Database.ExecuteScalar<string>(query);

			/**
			 * DALTETEC-870107 - NULL Werte kommen hier nicht vor, weil dort ein Leerstring den NULL Wert ersetzt,
			 * Boole'sche Werte HINGEGEN werden auf auf True / False abgebildet.
			 **/
			if (retval == null)
			{
				// A null result yields the caller's default text unchanged.
				return defaultValue;
			}

			// An empty value for the three numeric keys reads as "0". For other keys, "true" or
			// "false" in any letter case become "-1" or "0"; any other text is returned unchanged,
			// including an empty string.
			if (keyName == _UserSettingsKeyPasswordLength ||
				keyName == _UserSettingsKeyPasswordHistoryLength ||
				keyName == _UserSettingsKeyAuslaufzeitraum)
			{
				if (retval.Length == 0)
				{
					return "0";
				}
			}
			else if (retval.ToLower() == "true" || retval.ToLower() == "false")
			{
				return ConvertBoolToString(Convert.ToBoolean(retval));
			}

			return retval;			
		}

		private string GetByteStringForSql(byte[] by)
		{
			StringBuilder result = new StringBuilder();

			for (int i = 0; i < by.Length; i++)
			{
				result.Append(string.Format("CHAR({0}) +", by[i].ToString()));
			}
			result = result.Remove(result.Length - 2, 2);
			return result.ToString();
		}

		private bool CompareByte(byte[] arr1, byte[] arr2)
		{
			if (arr1.Length != arr2.Length)
				return false;

			for (int i = 0; i < arr2.Length; i++)
			{
				if (arr2[i] != arr1[i])
				{
					return false;
				}
			}
			return true;
		}

		private byte[] GetByteArrayFromColumn(IDataReader dr, int colNumber, int colLength)
		{

			byte[] buffer = new byte[colLength];
			long byteCount = dr.GetBytes(colNumber, 0, buffer, 0, colLength);
			byte[] oldHash = new byte[byteCount];
			for (long i = 0; i < byteCount; i++)
			{
				oldHash[i] = buffer[i];
			}

			return oldHash;
		}

		#endregion

		/// <summary>
		/// Same effect as Dispose: the injected database is disposed.
		/// </summary>
		public void Close()
		{
			_Database.Dispose();
		}

		/// <summary>
		/// Passes the stored value through StringCrossFootRD(5, …) and lowercases it. It then drops
		/// as many leading characters as the trimmed user name has and re-encodes the upper-case
		/// trimmed name plus the rest with StringCrossFoot(5, …). Example: name " ab " and an
		/// intermediate "ABSecret" give "secret", so "ABsecret" is encoded. A result shorter than
		/// the name is kept whole.
		/// </summary>
		private string CryptedPasswordToLower(string userName, string cryptedPwd)
		{
			if (cryptedPwd == null || cryptedPwd.Length == 0)
			{
				return "";
			}
			string pwd = LoginBase.StringCrossFootRD(5, cryptedPwd).ToLower();
			pwd = (pwd.Length >= userName.Trim().Length) ? pwd.Substring(userName.Trim().Length) : pwd;
			string toBeEncrypted = String.Format("{0}{1}", userName.ToUpper().Trim(), pwd);
			return LoginBase.StringCrossFoot(5, toBeEncrypted);
		}


		#region IDisposable Members

		public void Dispose()
		{
			_Database.Dispose();
		}

		#endregion
	}
}
