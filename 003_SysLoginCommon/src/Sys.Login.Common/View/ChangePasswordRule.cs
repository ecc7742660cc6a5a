/*
 * Validation rule that checks an entered value against the text of the new-password box on the
 * given ChangePassword form, so it passes only when both entries match. It keeps a reference to
 * that form and reads the box on each validation, always reporting with weight Weight4.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    #region Using-Directives
    using System.Windows.Forms;

    using Basis.Windows.Forms;
    using Basis.Windows.Forms.Validation;
    #endregion

    class ChangePasswordRule : ValidationRuleBase
    {
        #region Privates Feld
        private ChangePassword _ChangePassword;
        #endregion

        #region Konstruktoren
        public ChangePasswordRule(ChangePassword changePassword)
        {
            _ChangePassword = changePassword;
        }
        #endregion
        #region Öffentliche Eigenschaften
        
        public override string Description
        {
            get { return "Die eingegebenen Passwörter sind unterschiedlich"; }
        }

        public override string Name
        {
            get { return "ChangePasswordRule"; }
        }

        public override ErrorWeightTypes Weight
        {
            get
            {
                return ErrorWeightTypes.Weight4;
            }
            // The setter ignores any assigned value, so the weight stays Weight4.
            set { }
        }

        #endregion

        public override bool Validate(object value)
        {
            // The comparison is exact and case-sensitive: a new password "abc" with the value
            // "ABC" returns false.
            return _ChangePassword._NewPassword.Text == value.ToString();
        }
    }
}
