/*
 * Passes when the value differs from the current value of the control linked to
 * LabelForExtendeeToCompare. Description names that label's text.
 */
using System;
using Basis.Windows.Forms;
using Basis.Windows.Forms.Validation;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class ValidationRuleNotEqual : DaltetecValidationRuleBase
	{
		Label _LabelForExtendeeToCompare;
		public Label LabelForExtendeeToCompare
		{
			get { return _LabelForExtendeeToCompare; }
			set { _LabelForExtendeeToCompare = value; }
		}
		public override bool Validate(object value)
		{
			// The label must be set, and its Extendee must implement ISupportsValidation.
			// Otherwise control is null and GetValue throws.
			ISupportsValidation control = _LabelForExtendeeToCompare.Extendee as ISupportsValidation;
			object controlValue = control.GetValue();
			return !(controlValue.Equals(value));
		}


		
		
		public override string Description
		{
			get { return string.Format("Hat selben Wert wie {0}", _LabelForExtendeeToCompare.Text); }
		}

		public override string Name
		{
			get { return "ValidationRuleNotEqual"; }
		}

	}
}
