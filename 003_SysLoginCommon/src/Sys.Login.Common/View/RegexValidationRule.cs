/*
 * Base for rules that pass when RegexPattern matches anywhere in the value's string form.
 * Subclasses set the pattern in their constructors, and the value must not be null.
 */
using System.Text.RegularExpressions;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public abstract class RegexValidationRule : DaltetecValidationRuleBase
	{

		string _RegexPattern;
		public string RegexPattern
		{
			get
			{
				return _RegexPattern;
			}
			set
			{
				_RegexPattern = value;
			}
		}
		public override bool Validate(object value)
		{
			return Regex.IsMatch(value.ToString(), _RegexPattern);
		}
	}
}
