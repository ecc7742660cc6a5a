/*
 * Passes when the value holds at least one ASCII lowercase letter anywhere: "AB1c" passes, "ABÄ"
 * fails.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class LowerLetterRule : RegexValidationRule
	{
		public override string Description
		{
			get { return "´Dieses Feld sollte Kleinbuchstaben enthalten."; }
		}

		public override string Name
		{
			get { return "LowerLetterRule"; }
		}

		public LowerLetterRule()
		{
			RegexPattern = "[a-z]";
		}
	}
}
