/*
 * Checks a password against a complexity policy. The password must reach the minimum length (6
 * unless MinimumLength is changed) and must not contain any three consecutive characters of
 * UserName, compared case-sensitively. It must also meet at least three of four character classes:
 * lower case, upper case, digit and non-alphanumeric. Each Validate call first recomputes
 * SecurityValue and ValidationText, so read them after Validate. UserName must be set before any
 * value of three or more characters is validated.
 */
using Basis.Windows.Forms;
using System;
using System.Text;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class PasswordComplexityValidationRule : DaltetecValidationRuleBase
	{
		LowerLetterRule _LowerLetterRule;
		UpperLetterRule _UpperLetterRule;
		NonAlphaNumericalLetterRule _NonAlphaRule;
		StringLengthRangeRule _StringLengthValidationRule;
		NumeralLetterRule _NumeralValidationRule;
		string _UserName = null;
		
		private int _SecurityValue;
		private StringBuilder _ValidationText;

		#region Public Types


		public string ValidationText
		{
			get
			{
				return _ValidationText.ToString();
			}
		}

		public int SecurityValue
		{
			get { return _SecurityValue; }
		}
		public int MinimumLength
		{
			get
			{
				return _StringLengthValidationRule.MinimumLength;
			}
			set
			{
				_StringLengthValidationRule.MinimumLength = value;
			}
		}

		public string UserName
		{
			get { return _UserName; }
			set { _UserName = value; }
		}
		#endregion

		public PasswordComplexityValidationRule()
		{
			_ValidationText = new StringBuilder();

			_LowerLetterRule = new LowerLetterRule();
			_NonAlphaRule = new NonAlphaNumericalLetterRule();
			_NumeralValidationRule = new NumeralLetterRule();
			_StringLengthValidationRule = new StringLengthRangeRule();
			_UpperLetterRule = new UpperLetterRule();
			// Set through the property so that the value ends up on the length rule.
			MinimumLength = 6;
		}

		public override bool Validate(object value)
		{
			CalcSecurityValue(value);

			bool isValid = _StringLengthValidationRule.Validate(value);
			if (isValid)
			{
				// The name check runs only when the length passes, and the class check only when
				// both earlier checks pass.
				isValid = CheckUserName(value.ToString());
			}
			if (isValid)
			{
				int validCount = 0;
				if (_LowerLetterRule.Validate(value))	{	validCount++;}
				if (_NonAlphaRule.Validate(value))		{	validCount++;}
				if (_NumeralValidationRule.Validate(value)) { validCount++; }
				if (_UpperLetterRule.Validate(value))	{	validCount++;}

				// At least three of the four classes are required; e.g. "abcDEF12" has lower,
				// upper and digit, so it passes.
				isValid = validCount > 2;
			}
			return isValid;
		}

		public override string Description
		{
	        get { return "Die Kennwortkomplexitätskriterien sind nicht erfüllt"; }
		}

		public override string Name
		{
			get { return "PasswordComplexityValidationRule"; }
		}

		private bool CheckUserName(string value)
		{
            // Values shorter than three characters pass. A user name shorter than three characters
            // gives no loop passes, so any value is accepted. Example: UserName "abcdef" rejects
            // any value containing "bcd".
            if (value.Length < 3) return true;
			
			bool result = true;
            string piece = null;
			for (int i = 0; i < _UserName.Length - 2; i++)
			{
                piece = _UserName.Substring(i, 3);
				if (value.Contains(piece))
				{
					result = false; 
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// SecurityValue ranges from 0 to 6: one point for length, one per character class and one
		/// for the user-name check. Each failed requirement adds one message to ValidationText.
		/// </summary>
		private void CalcSecurityValue(object value)
		{
			_SecurityValue = 0;

			int validCount = 0;
			_ValidationText = new StringBuilder();

			if (_StringLengthValidationRule.Validate(value))
			{
				_SecurityValue++;
			}
			else
			{
				AddValidationText(string.Format("- Ein sicheres Kennwort umfasst mindestens {0} Zeichen.", _StringLengthValidationRule.MinimumLength));
			}

			if (_LowerLetterRule.Validate(value))       { _SecurityValue++; validCount++; }
			if (_NonAlphaRule.Validate(value))          { _SecurityValue++; validCount++; }
			if (_NumeralValidationRule.Validate(value)) { _SecurityValue++; validCount++; }
			if (_UpperLetterRule.Validate(value))       { _SecurityValue++; validCount++; }
			
			if (validCount < 3)
			{
				AddValidationText("- Das sicheres Kennwort umfasst mindestens drei der folgenden Kriterien:" + Environment.NewLine +
								  "  - Es muss Großbuchstaben enthalten." + Environment.NewLine +
								  "  - Es muss Kleinbuchstaben enthalten." + Environment.NewLine +
								  "  - Es muss Ziffern enthalten." + Environment.NewLine +
								  "  - Es muss nicht alphanumerische Zeichen enthalten."
								   );
			}

			if (!CheckUserName(value.ToString()))
			{
				AddValidationText("- Es dürfen nicht mehr als zwei zusammenhängende Zeichen des Mitarbeiternamens im Kennwort enthalten sein.");
				return;
			}
			else
			{
				_SecurityValue++;
			}
		}

		private void AddValidationText(string text)
		{
			// Messages are separated by line breaks, with none before the first message.
			if (_ValidationText.Length > 0)
			{
				_ValidationText.Append(Environment.NewLine);
			}
			_ValidationText.Append(text);
		}

	}
}
