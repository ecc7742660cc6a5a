/*
 * Validation rule that fails for every value, carrying the description of a time-limited license.
 * Its weight comes from the caller through Create.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    #region Using-Directives
    using System.Windows.Forms;

    using Basis.Windows.Forms;
    using Basis.Windows.Forms.Validation;
    #endregion
    
    class WarningRule : DaltetecValidationRuleBase
    {
        #region Konstruktoren

        public WarningRule()
        {
        }
        #endregion

        #region Öffentliche Eigenschaften
        
        /// <summary>
        /// Gibt die Beschreibung dieser Regel zurück.
        /// </summary>
        public override string Description
        {
            get { return "befristete Lizenz"; }
        }

        /// <summary>
        /// Gibt den Namen dieser Regel zurück
        /// </summary>
        public override string Name
        {
            get { return "WarningRule"; }
        }

        #endregion

        public override bool Validate(object value)
        {
            // Because it returns false unconditionally, the rule is violated every time it is
            // evaluated.
            return false;
        }

        public static WarningRule Create(ErrorWeightTypes weight)
        {
            // Sets the _Weight field inherited from DaltetecValidationRuleBase, so each instance
            // reports the weight passed in.
            return new WarningRule() { _Weight = weight };
        }

    }
}
