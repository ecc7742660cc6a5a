/*
 * Holds the password policy and login limits that LoginBase reads: minimum length,
 * Auslaufzeitraum, history, complexity and case sensitivity, history length, last logged-on user,
 * invalid-login limit and account locking. The constructor sets a limit of 3 invalid logins, turns
 * locking off and makes passwords case-sensitive only in the EAModul setup. Create runs that
 * constructor first, so its five values are set while the limit stays 3 and locking stays off.
 */
using System;
using Daltetec.Pelriro.Utils;

namespace Daltetec.Pelriro.Sys.Login.Common
{
    public class LoginSettings
    {
        private int _MinimumPasswordLength;

        public int MinimumPasswordLength
        {
            get { return _MinimumPasswordLength; }
            set { _MinimumPasswordLength = value; }
        }

        /// <summary>
        /// Number of days a saved password stays valid; 0 or less means no expiry.
        /// </summary>
        private int _Auslaufzeitraum;
        public int Auslaufzeitraum
        {
            get { return _Auslaufzeitraum; }
            set { _Auslaufzeitraum = value; }
        }

        private bool _IsHistoryActive;
        public bool IsHistoryActive
        {
            get { return _IsHistoryActive; }
            set { _IsHistoryActive = value; }
        }

        private bool _IsComplexityActive;
        public bool IsComplexityActive
        {
            get { return _IsComplexityActive; }
            set { _IsComplexityActive = value; }
        }

        private bool _IsCaseSensitive;
        public bool IsCaseSensitive
        {
            get { return _IsCaseSensitive; }
            set { _IsCaseSensitive = value; }
        }

        private int _PasswordHistoryLength;
        public int PasswordHistoryLength
        {
            get { return _PasswordHistoryLength; }
            set { _PasswordHistoryLength = value; }
        }

        /// <summary>
        /// Name the dialogs fall back to when called with an empty user name.
        /// </summary>
        private String _LastLoggedOnUser;
        public String LastLoggedOnUser
        {
            get { return _LastLoggedOnUser; }
            set { _LastLoggedOnUser = value; }
        }

        /// <summary>
        /// A value of 0 or below disables both blocking and automatic disabling of accounts.
        /// </summary>
        private int _MaxInvalidLogins;
        public int MaxInvalidLogins
        {
            get { return _MaxInvalidLogins; }
            set { _MaxInvalidLogins = value; }
        }

        /// <summary>
        /// When false, the invalid-login counter is read only in the EAModul setup.
        /// </summary>
        private bool _lockUserAccount;

        public bool LockUserAccount
        {
            get { return _lockUserAccount; }
            set { _lockUserAccount = value; }
        }
        

        public LoginSettings()
        {
            _MaxInvalidLogins = 3; // default
            _IsCaseSensitive = PelriroApplicationSettings.GetSetupType() == SetupType.EAModul ? true : false;
            _lockUserAccount = false;
        }

        public static LoginSettings Create(int minimumPasswordLength, int auslaufzeitraum, bool isHistoryActive, 
            bool isComplexityActive, bool isCaseSensitive)
        {
            return new LoginSettings
            {
                _Auslaufzeitraum = auslaufzeitraum,
                _IsComplexityActive = isComplexityActive,
                _IsHistoryActive = isHistoryActive,
                _MinimumPasswordLength = minimumPasswordLength,
                _IsCaseSensitive = isCaseSensitive
            };
        }
    }
}
