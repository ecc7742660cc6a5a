/*
 * Passes when the value contains at least one character from the fixed set in the pattern. A dot
 * or a space does not count.
 */
namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class NonAlphaNumericalLetterRule : RegexValidationRule
	{
		public override string Description
		{
			get { return "´Dieses Feld sollte nicht alphanumerische Zeichen (z.B. !, $ usw.) enthalten."; }
		}

		public override string Name
		{
			get { return "NonAlphaNumericalLetterRule"; }
		}

		public NonAlphaNumericalLetterRule()
		{
			// The hyphen stands last in the class, so it is read as a literal and not as a range.
			RegexPattern = "[!@!\"§$%&/()=?*+'#_-]";
		}
	}
}
