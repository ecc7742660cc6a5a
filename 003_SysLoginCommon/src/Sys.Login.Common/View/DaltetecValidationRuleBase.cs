/*
 * Adds a stored error weight to ValidationRuleBase. Weight exposes a protected field that subclass
 * factories can set directly, and Validate stays abstract for each rule.
 */
using Basis.Windows.Forms;
using Basis.Windows.Forms.Validation;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
    public abstract class DaltetecValidationRuleBase : ValidationRuleBase
    {
        protected ErrorWeightTypes _Weight;

        public override abstract bool Validate(object value);
        
        public override ErrorWeightTypes Weight
        {
			get
			{
				return _Weight;
			}
			set
			{
				_Weight = value;
			}
		}
        
    }
}
