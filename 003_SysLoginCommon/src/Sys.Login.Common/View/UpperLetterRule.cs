/*
 * Sets the regex pattern [A-Z], one ASCII upper-case letter, for the inherited
 * RegexValidationRule, with fixed Description and Name texts.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class UpperLetterRule : RegexValidationRule
	{
		public override string Description
		{
			get { return "´Dieses Feld sollte Großbuchstaben enthalten."; }
		}

		public override string Name
		{
			get { return "UpperLetterRule"; }
		}

		public UpperLetterRule()
		{
			RegexPattern = "[A-Z]";
		}
	}
}
