/*
 * Checks that the length of the value's string form lies between a minimum and a maximum, both
 * inclusive. The property setters keep minimum ≤ maximum by moving the other bound along. Create
 * writes the fields directly and skips that adjustment.
 */
using System;
using Basis.Windows.Forms;

namespace Daltetec.Pelriro.Sys.Login.Common.View
{
	public class StringLengthRangeRule : DaltetecValidationRuleBase
	{
		int _MinimumLength;
		int _MaximumLength;

		public int MinimumLength
		{
			get
			{
				return _MinimumLength;
			}
			set
			{
				// Raising the minimum above the maximum raises the maximum as well: with a maximum
				// of 128, setting 200 makes both bounds 200.
				if (value > _MaximumLength)
				{
					_MaximumLength = value;
				}
				_MinimumLength = value;
			}
		}
		public int MaximumLength
		{
			get
			{
				return _MaximumLength;
			}
			set
			{
				if (_MinimumLength > value)
				{
					_MinimumLength = value;
				}
				_MaximumLength = value;
			}
		}

		public StringLengthRangeRule()
		{
			// Default upper bound. The minimum starts at 0.
			_MaximumLength = 128;
		}

		public override string Description
		{
			get { return String.Format("Das Kennwort muss mindestens {0} Zeichen lang sein", _MinimumLength); }
		}

		public override string Name
		{
			get { return "StringLengthRangeRule"; }
		}

		public override bool Validate(object value)
		{
			int valueLength = value.ToString().Length;
			return (valueLength >= _MinimumLength && valueLength <= _MaximumLength);
		}

		public static StringLengthRangeRule Create(ErrorWeightTypes weight, int minLength, int maxLenght)
		{
			StringLengthRangeRule rule = new StringLengthRangeRule();
			rule._Weight = weight;
			rule._MaximumLength = maxLenght;
			rule._MinimumLength = minLength;
			return rule;
		}
	}
}
