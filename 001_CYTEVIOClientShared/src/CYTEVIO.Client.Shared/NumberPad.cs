/*
 * Builds a number as text one key at a time: Execute applies each Operator to the digit string
 * held in _value, while the sign is kept apart in _negative and only joined on in Value. Digits
 * and the dot are refused once the string reaches the maximum length, a lone "0" is replaced by
 * the next nonzero digit, and only one dot is allowed. For example, keys 1, 2, OprSign, OprDot, 5
 * leave _value as "12.5" and Value as "-12.5".
 */
using System;

namespace CYTEVIO.Client.Shared
{
    public class NumberPad
    {
        #region Constructors

        /// <summary>
        /// maxLength counts digits and the dot but not the minus sign; with 0, no digit or dot can
        /// ever be entered.
        /// </summary>
        public NumberPad(int maxLength = 15)
        {
            _maxLenght = maxLength;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Stores the given text as the new digit string as is and clears the sign; OprClr calls it
        /// with an empty string.
        /// </summary>
        public void Reset(string value = "")
        {
            _value = value;
            _negative = false;
        }

        public void Execute(Operator opr)
        {
            // The range test relies on Opr0 to Opr9 having the values 0 to 9 in order. Sign,
            // backspace and clear skip the length check, so they still work on a full string.
            if (((opr >= Operator.Opr0) && (opr <= Operator.Opr9)) || (opr == Operator.OprDot))
            {
                if (_value.Length == _maxLenght)
                {
                    return;
                }
            }
            switch (opr)
            {
                case Operator.Opr0:
                    // A lone "0" stays as it is, so repeated zeros cannot build "00"; on an empty
                    // string this appends the first zero.
                    if (_value == "0")
                    {
                        break;
                    }
                    _value = _value + "0";
                    return;

                case Operator.Opr1:
                    // Replaces a lone leading zero, so "0" then 1 gives "1", not "01"; every digit
                    // case from 1 to 9 does the same.
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "1";
                    return;

                case Operator.Opr2:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "2";
                    return;

                case Operator.Opr3:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "3";
                    return;

                case Operator.Opr4:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "4";
                    return;

                case Operator.Opr5:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "5";
                    return;

                case Operator.Opr6:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "6";
                    return;

                case Operator.Opr7:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "7";
                    return;

                case Operator.Opr8:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "8";
                    return;

                case Operator.Opr9:
                    if (_value == "0")
                    {
                        _value = string.Empty;
                    }
                    _value = _value + "9";
                    return;
                case Operator.OprSign:
                    // The toggle works even on an empty string; Value shows the minus only after a
                    // digit arrives, so OprSign then 7 gives "-7".
                    _negative = !_negative;
                    break;

                case Operator.OprDot:
                    // A second dot is ignored; a dot on an empty string gives "." with no leading
                    // zero.
                    if (!_value.Contains("."))
                    {
                        _value = _value + ".";
                    }
                    break;

                case Operator.OprBsp:
                    // Removes the last character and keeps the sign; only a backspace on an
                    // already empty string clears the sign.
                    if (_value.Length > 0)
                    {
                        _value = _value.Substring(0, _value.Length - 1);
                        return;
                    }
                    _negative = false;
                    break;

                case Operator.OprClr:
                    Reset("");
                    return;

                // Any value outside the defined members does nothing.
                default:
                        return;
            }
        }
        #endregion Methods

        #region Fields
        private bool _negative;
        private int _maxLenght;
        private string _value = string.Empty;
        #endregion Fields

        #region Properties
        public string Value
        {
            get
            {
                // The minus is added only when there are characters, so a pending sign on an empty
                // entry reads as "".
                if (_negative && _value.Length > 0)
                {
                    return ("-" + _value);
                }
                return _value;
            }
        }
        #endregion Properties

        #region Nested Types
        public enum Operator
        {
            Opr0 = 0,
            Opr1 = 1,
            Opr2 = 2,
            Opr3 = 3,
            Opr4 = 4,
            Opr5 = 5,
            Opr6 = 6,
            Opr7 = 7,
            Opr8 = 8,
            Opr9 = 9,
            OprSign = 10,
            OprDot = 11,
            OprBsp = 12,
            OprClr = 13,

        }
        #endregion Nested Types
    }
}
