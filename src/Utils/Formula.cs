/*
 * Turns a text formula in x into a number. GetDoubleValue parses Expression once into nested
 * delegates and caches them beside the text they came from. Parser is a recursive-descent reader
 * whose methods call down from sums to products, signs, powers and single terms, so the depth of
 * the calls sets precedence. Accept and SkipSpaces move one shared position through the text, and
 * every error is a FormatException that names the text and the position.
 */
using System;
using System.Globalization;

namespace Utils
{
    /// <summary>
    /// A value that depends on x, written as an expression such as "20*x^0.75" or "2*x+1":
    /// numbers, x, + - * /, ^ (power, right-associative), unary minus and parentheses.
    /// </summary>
    [Serializable]
    public class Formula
    {
        public string Expression;

        /// <summary>
        /// Parsed on first use, because deserialization fills Expression without the constructor.
        /// A changed Expression is parsed again.
        /// </summary>
        [NonSerialized] private Func<double, double> _compiled;
        /// <summary>
        /// This is compared by value with Expression, so assigning an equal string does not cause a
        /// new parse.
        /// </summary>
        [NonSerialized] private string _compiledExpression;

        public Formula(string expression)
        {
            Expression = expression;
        }

        public double GetDoubleValue(double x)
        {
            // If parsing throws, neither field changes. A bad Expression therefore throws again on
            // every call, and the old delegate is never used for the new text.
            if (_compiled == null || !string.Equals(_compiledExpression, Expression))
            {
                _compiled = new Parser(Expression).Parse();
                _compiledExpression = Expression;
            }

            return _compiled(x);
        }

        /// <summary>
        /// The value rounded to the nearest whole number, so 6.9999999 from rounding errors gives 7.
        /// </summary>
        public int GetIntValue(int x)
        {
            // Example: "20*x^0.75" at x=16 gives 16^0.75 = 8, times 20 = 160. A midpoint such as
            // 2.5 becomes 3, and -2.5 becomes -3.
            return (int) Math.Round(GetDoubleValue(x), MidpointRounding.AwayFromZero);
        }

        private class Parser
        {
            private readonly string _text;
            private int _pos;

            public Parser(string text)
            {
                // Null or blank text is rejected here with its own message; otherwise ParsePrimary
                // would report an unexpected end.
                if (string.IsNullOrWhiteSpace(text))
                {
                    throw new FormatException("Formula expression is empty");
                }

                _text = text;
            }

            public Func<double, double> Parse()
            {
                var result = ParseSum();
                SkipSpaces();
                // Anything left after a full sum is an error. "2x" reads 2, stops at the x and
                // throws "unexpected 'x' at 1", because implied multiplication is not in the
                // grammar.
                if (_pos < _text.Length)
                {
                    throw Error("unexpected '" + _text[_pos] + "'");
                }

                return result;
            }

            private Func<double, double> ParseSum()
            {
                var left = ParseProduct();
                while (true)
                {
                    if (Accept('+'))
                    {
                        // left is copied into a before it is reassigned, because a lambda captures
                        // the variable and not its value; capturing left itself would make the new
                        // delegate call itself without end. The loop makes operators
                        // left-associative, so "8-3-2" gives (8-3)-2 = 3.
                        var a = left;
                        var b = ParseProduct();
                        left = x => a(x) + b(x);
                    }
                    else if (Accept('-'))
                    {
                        var a = left;
                        var b = ParseProduct();
                        left = x => a(x) - b(x);
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            private Func<double, double> ParseProduct()
            {
                var left = ParseUnary();
                while (true)
                {
                    if (Accept('*'))
                    {
                        var a = left;
                        var b = ParseUnary();
                        left = x => a(x) * b(x);
                    }
                    else if (Accept('/'))
                    {
                        var a = left;
                        var b = ParseUnary();
                        // Division follows IEEE doubles and never throws: "1/x" at x=0 gives
                        // infinity, and "0/x" at x=0 gives NaN.
                        left = x => a(x) / b(x);
                    }
                    else
                    {
                        return left;
                    }
                }
            }

            /// <summary>
            /// A minus applies to the whole power, so "-x^2" is -(x^2).
            /// </summary>
            private Func<double, double> ParseUnary()
            {
                if (Accept('-'))
                {
                    var operand = ParseUnary();
                    return x => -operand(x);
                }

                if (Accept('+'))
                {
                    return ParseUnary();
                }

                return ParsePower();
            }

            private Func<double, double> ParsePower()
            {
                var powerBase = ParsePrimary();
                if (Accept('^'))
                {
                    // The exponent is read through ParseUnary, so it may carry a sign and may
                    // itself be a power: "2^-1" is 0.5 and "2^3^2" is 2^9 = 512. "(-8)^(1/3)"
                    // gives NaN from Math.Pow, while "-8^(1/3)" gives -2.
                    var exponent = ParseUnary();
                    return x => Math.Pow(powerBase(x), exponent(x));
                }

                return powerBase;
            }

            private Func<double, double> ParsePrimary()
            {
                // Spaces are skipped here as well, since this method reads the next character
                // directly rather than through Accept.
                SkipSpaces();
                if (_pos >= _text.Length)
                {
                    throw Error("unexpected end");
                }

                var c = _text[_pos];
                if (c == '(')
                {
                    _pos++;
                    var inner = ParseSum();
                    if (!Accept(')'))
                    {
                        throw Error("')' expected");
                    }

                    return inner;
                }

                if (c == 'x' || c == 'X')
                {
                    _pos++;
                    return x => x;
                }

                if (char.IsDigit(c) || c == '.')
                {
                    var start = _pos;
                    // The scan takes every digit and dot in a row, so "1.2.3" becomes one token
                    // and fails below, and ".5" is read as 0.5.
                    while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                    {
                        _pos++;
                    }

                    double number;
                    var token = _text.Substring(start, _pos - start);
                    // The styles allow no sign or exponent, so "1e3" stops at the e and then fails
                    // as unexpected; a sign comes only from ParseUnary.
                    if (!double.TryParse(token, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                    {
                        throw Error("bad number '" + token + "'");
                    }

                    return x => number;
                }

                throw Error("unexpected '" + c + "'");
            }

            private bool Accept(char c)
            {
                SkipSpaces();
                if (_pos < _text.Length && _text[_pos] == c)
                {
                    _pos++;
                    return true;
                }

                return false;
            }

            private void SkipSpaces()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            private FormatException Error(string message)
            {
                return new FormatException(string.Format("Formula \"{0}\": {1} at {2}", _text, message, _pos));
            }
        }
    }
}
