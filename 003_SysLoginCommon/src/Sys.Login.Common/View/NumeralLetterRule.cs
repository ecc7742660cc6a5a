/*
 * Passes when the value holds at least one ASCII digit anywhere: "abc7" passes, "abcdef" fails.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class NumeralLetterRule : RegexValidationRule
	{
		public override string Description
		{
			get { return "´Dieses Feld sollte Ziffern enthalten."; }
		}

		public override string Name
		{
			get { return "NumeralLetterRule"; }
		}

		public NumeralLetterRule()
		{
			RegexPattern = "[0-9]";
		}
	}
}
