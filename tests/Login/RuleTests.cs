/*
 * Checks the login rules and the two login helpers by calling them directly and asserting on their
 * results. Only the NotEqual test needs a control, and the nested ValueBox supplies it.
 */
using System;
using System.Windows.Forms;
using Basis.Windows.Forms.Validation;
using Daltetec.Pelriro.Sys.Login.Common;
using Daltetec.Pelriro.Sys.Login.Common.View;
using Xunit;

namespace Backend.Tests.Login
{
    /// <summary>
    /// The password rules, the MD5 hash and the legacy cipher (no database, no dialog).
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void PasswordComplexity_NeedsLengthThreeKindsOfCharactersAndNoPartOfTheUserName()
        {
            // "Pelriro#1" passes with a score of 6 and an empty ValidationText. "kurz" breaks two
            // rules, which are listed one per line, and scores 2. "Xadmin#2026" contains "admin",
            // so only the name rule fails even though it scores 5; the score alone does not decide
            // validity.
            PasswordComplexityValidationRule rule = new PasswordComplexityValidationRule { MinimumLength = 8, UserName = "admin" };
            Assert.True(rule.Validate("Pelriro#1"));
            Assert.Equal(6, rule.SecurityValue);
            Assert.Equal("", rule.ValidationText);

            Assert.False(rule.Validate("kurz"));
            Assert.Equal(2, rule.SecurityValue);
            Assert.StartsWith("- Ein sicheres Kennwort umfasst mindestens 8 Zeichen." + Environment.NewLine + "- Das sicheres Kennwort umfasst mindestens drei", rule.ValidationText);

            Assert.False(rule.Validate("Xadmin#2026"));
            Assert.Equal(5, rule.SecurityValue);
            Assert.Equal("- Es dürfen nicht mehr als zwei zusammenhängende Zeichen des Mitarbeiternamens im Kennwort enthalten sein.", rule.ValidationText);
        }

        [Fact]
        public void StringLengthRange_KeepsMinimumAndMaximumInOrder()
        {
            // Each bound drags the other along. A MinimumLength of 200 lifts MaximumLength to 200,
            // and lowering MaximumLength to 3 pulls MinimumLength down to 3, so only
            // three-character strings pass.
            StringLengthRangeRule rule = new StringLengthRangeRule { MinimumLength = 200 };
            Assert.Equal(200, rule.MaximumLength);
            rule.MaximumLength = 3;
            Assert.Equal(3, rule.MinimumLength);
            Assert.True(rule.Validate("abc"));
            Assert.False(rule.Validate("ab"));
            Assert.False(rule.Validate("abcd"));
        }

        [Theory]
        [InlineData(typeof(LowerLetterRule), "abc", "ABC")]
        [InlineData(typeof(UpperLetterRule), "ABC", "abc")]
        [InlineData(typeof(NumeralLetterRule), "a1", "ab")]
        [InlineData(typeof(NonAlphaNumericalLetterRule), "a§", "a.")]
        public void LetterRules_NeedOneCharacterOfTheirKind(Type ruleType, string valid, string invalid)
        {
            // Each listed type must derive from RegexValidationRule and have a parameterless
            // constructor. The period in "a." does not count for NonAlphaNumericalLetterRule,
            // while '§' does.
            RegexValidationRule rule = (RegexValidationRule)Activator.CreateInstance(ruleType);
            Assert.True(rule.Validate(valid));
            Assert.False(rule.Validate(invalid));
        }

        [Fact]
        public void NotEqual_ComparesWithTheLabelledControl()
        {
            // The rule compares against what the labelled control returns from GetValue, here
            // "alt", and builds its Description from the label's Text.
            Basis.Windows.Forms.Label label = new Basis.Windows.Forms.Label { Text = "Altes Kennwort", Extendee = new ValueBox { Text = "alt" } };
            ValidationRuleNotEqual rule = new ValidationRuleNotEqual { LabelForExtendeeToCompare = label };
            Assert.False(rule.Validate("alt"));
            Assert.True(rule.Validate("neu"));
            Assert.Equal("Hat selben Wert wie Altes Kennwort", rule.Description);
        }

        /// <summary>
        /// A minimal control that hands its Text to the rule as the value to compare.
        /// </summary>
        class ValueBox : TextBox, ISupportsValidation
        {
            public object GetValue() { return Text; }
        }

        [Fact]
        public void EncryptMD5Password_HashesThePrincipalIdAndTheUtf16Password()
        {
            // The expected hex fixes the exact bytes fed to MD5, so changing how the id or the
            // password is encoded or ordered breaks this test.
            Assert.Equal("d40dfba0df1b8d633ef605a44ab1bd8f", LoginHelper.EncryptMD5Password(new Guid("00112233-4455-6677-8899-aabbccddeeff"), "Kennwort"));
        }

        [Fact]
        public void StringCrossFoot_IsAKeyedReversibleHexScramblingOfWindows1252Characters()
        {
            // Eight characters become sixteen hex digits, two per character. The output is stable
            // for the same key, differs for another key, and StringCrossFootRD with the same key
            // restores the input.
            string cipher = LoginBase.StringCrossFoot(5, "ANNA§äß1");
            Assert.Matches("^[0-9A-F]{16}$", cipher);
            Assert.Equal(cipher, LoginBase.StringCrossFoot(5, "ANNA§äß1"));
            Assert.NotEqual(cipher, LoginBase.StringCrossFoot(3, "ANNA§äß1"));
            Assert.Equal("ADMINPelriro#1", LoginBase.StringCrossFootRD(5, LoginBase.StringCrossFoot(5, "ADMINPelriro#1")));
        }
    }
}
