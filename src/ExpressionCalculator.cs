using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Evaluates infix expressions with + - * /, &amp; and | and parentheses; all results are floats,
/// booleans are nonzero or zero.
/// </summary>
public class ExpressionCalculator
{
	public class Lexem
	{
		public ELexemType type;

		public float value;

		public bool IsValue
		{
			get
			{
				if (type != ELexemType.BoolValue && type != ELexemType.IntValue)
				{
					return type == ELexemType.FloatValue;
				}
				return true;
			}
		}

		/// <summary>
		/// Any nonzero value counts as true.
		/// </summary>
		public bool BinaryValue => value.IsNotZero();

		public Lexem()
		{
			type = ELexemType.Invalid;
		}

		public Lexem Add(Lexem other)
		{
			return new Lexem
			{
				type = ELexemType.FloatValue,
				value = value + other.value
			};
		}

		public Lexem Minus()
		{
			return new Lexem
			{
				type = ELexemType.FloatValue,
				value = 0f - value
			};
		}

		public Lexem Multiply(Lexem other)
		{
			return new Lexem
			{
				type = ELexemType.FloatValue,
				value = value * other.value
			};
		}

		public Lexem Divide(Lexem other)
		{
			return new Lexem
			{
				type = ELexemType.FloatValue,
				value = value / other.value
			};
		}

		public Lexem And(Lexem other)
		{
			return new Lexem
			{
				type = ELexemType.BoolValue,
				value = ((BinaryValue && other.BinaryValue) ? 1 : 0)
			};
		}

		public Lexem Or(Lexem other)
		{
			return new Lexem
			{
				type = ELexemType.BoolValue,
				value = ((BinaryValue || other.BinaryValue) ? 1 : 0)
			};
		}
	}

	public enum ELexemType
	{
		Invalid,
		Open,
		Close,
		And,
		Or,
		Addition,
		Subtraction,
		Multiplication,
		Division,
		BoolValue,
		IntValue,
		FloatValue,
		Func
	}

	private string _expression;

	public ExpressionCalculator(string text)
	{
		_expression = text;
	}

	/// <summary>
	/// First pass gives every lexem a nesting priority: values and "(" raise it by one over the
	/// previous entry, operators lower it, so deeper operands get higher numbers and are reduced
	/// first.
	/// </summary>
	public Lexem Calculate()
	{
		List<Lexem> list = new List<Lexem>();
		List<int> list2 = new List<int>();
		int num = 0;
		string inp = _expression;
		while (true)
		{
			inp = NextLexem(inp, out var op);
			list.Add(op);
			if (num == 0)
			{
				if (op.IsValue || op.type == ELexemType.Open)
				{
					list2.Add(1);
				}
				else
				{
					list2.Add(0);
				}
			}
			else
			{
				int num2 = list2[num - 1];
				if (op.IsValue || op.type == ELexemType.Open)
				{
					num2++;
				}
				else if (op.type == ELexemType.Multiplication || op.type == ELexemType.Division)
				{
					Lexem lexem = list[num - 1];
					list2[num - 1] = num2 + 1;
					if (lexem.type == ELexemType.Close)
					{
						int num3 = 0;
						for (int num4 = num - 2; num4 >= 0; num4--)
						{
							Lexem lexem2 = list[num4];
							list2[num4]++;
							if (lexem2.type == ELexemType.Open)
							{
								if (num3 == 0)
								{
									break;
								}
								num3--;
							}
							else if (lexem2.type == ELexemType.Close)
							{
								num3++;
							}
						}
					}
				}
				else if (op.type == ELexemType.Close)
				{
					int num5 = 0;
					int num6;
					for (num6 = num - 1; num6 >= 0; num6--)
					{
						Lexem lexem3 = list[num6];
						if (lexem3.type == ELexemType.Open)
						{
							if (num5 == 0)
							{
								break;
							}
							num5--;
						}
						else if (lexem3.type == ELexemType.Close)
						{
							num5++;
						}
					}
					if (num6 >= 0)
					{
						num2 = list2[num6];
					}
					else
					{
						Debug.LogError("Invalid expression: '" + _expression + "'");
					}
				}
				else
				{
					num2--;
				}
				// A negative priority means an operator with no left operand.
				if (num2 < 0)
				{
					Debug.LogError("Invalid expression: '" + _expression + "'");
					break;
				}
				list2.Add(num2);
			}
			// The empty lexem returned at end of input is still appended, so the list always ends
			// with an Invalid entry.
			if (inp.Length == 0)
			{
				break;
			}
			num++;
		}
		return Convolution(list, list2, _expression);
	}

	/// <summary>
	/// Repeatedly reduces around the highest-priority value: a binary operation with an
	/// equal-priority right operand, then a "( value )" pair, then a leading unary sign.
	/// </summary>
	private Lexem Convolution(List<Lexem> ops, List<int> pri, string expr)
	{
		Lexem lexem = new Lexem();
		while (true)
		{
			int num = 0;
			for (int i = 1; i < pri.Count; i++)
			{
				if (pri[i] > pri[num])
				{
					num = i;
				}
			}
			// The highest priority must land on a value; otherwise the input is malformed.
			if (!ops[num].IsValue)
			{
				Debug.LogError("Invalid expression: '" + expr + "'");
				return new Lexem();
			}
			ELexemType type = ((num > 0) ? ops[num - 1].type : ELexemType.Invalid);
			ELexemType eLexemType = ((num < ops.Count - 1) ? ops[num + 1].type : ELexemType.Invalid);
			ELexemType eLexemType2 = ((num < ops.Count - 2) ? ops[num + 2].type : ELexemType.Invalid);
			bool flag = false;
			// The right operand must share the left one's priority, so a tighter-binding right
			// side is reduced first.
			if ((eLexemType == ELexemType.Addition || eLexemType == ELexemType.Subtraction || eLexemType == ELexemType.Multiplication || eLexemType == ELexemType.Division || eLexemType == ELexemType.And || eLexemType == ELexemType.Or) && (eLexemType2 == ELexemType.BoolValue || eLexemType2 == ELexemType.IntValue || eLexemType2 == ELexemType.FloatValue) && pri[num + 2] == pri[num])
			{
				Lexem lexem2 = ops[num];
				Lexem other = ops[num + 2];
				Lexem item;
				switch (eLexemType)
				{
				case ELexemType.And:
					item = lexem2.And(other);
					break;
				case ELexemType.Or:
					item = lexem2.Or(other);
					break;
				case ELexemType.Addition:
					item = lexem2.Add(other);
					break;
				case ELexemType.Subtraction:
					item = lexem2.Add(other.Minus());
					break;
				case ELexemType.Multiplication:
					item = lexem2.Multiply(other);
					// Lowering the result's priority after * or / returns it to the level of the
					// surrounding + and - terms.
					pri[num]--;
					break;
				case ELexemType.Division:
					// Division is done as multiplication by the reciprocal; dividing by zero gives
					// infinity rather than an error.
					other.value = 1f / other.value;
					item = lexem2.Multiply(other);
					pri[num]--;
					break;
				default:
					item = new Lexem();
					break;
				}
				ops.RemoveRange(num + 1, 2);
				pri.RemoveRange(num + 1, 2);
				ops[num] = item;
				flag = true;
			}
			eLexemType = ((num < ops.Count - 1) ? ops[num + 1].type : ELexemType.Invalid);
			if (type == ELexemType.Open && eLexemType == ELexemType.Close)
			{
				ops[num - 1] = ops[num];
				ops.RemoveRange(num, 2);
				pri.RemoveRange(num, 2);
				num--;
				flag = true;
			}
			type = ((num > 0) ? ops[num - 1].type : ELexemType.Invalid);
			ELexemType type2 = ((num > 1) ? ops[num - 2].type : ELexemType.Invalid);
			// A sign counts as unary at the start or after "(", * or /; otherwise it is a binary
			// operator handled above.
			if ((type == ELexemType.Subtraction || type == ELexemType.Addition) && (type2 == ELexemType.Open || type2 == ELexemType.Multiplication || type2 == ELexemType.Division || type2 == ELexemType.Invalid))
			{
				if (type == ELexemType.Subtraction)
				{
					ops[num].value = 0f - ops[num].value;
				}
				ops[num - 1] = ops[num];
				pri[num - 1] = pri[num];
				ops.RemoveRange(num, 1);
				pri.RemoveRange(num, 1);
				num--;
				flag = true;
			}
			if (!flag)
			{
				if (ops.Count == 1)
				{
					lexem = ops[num];
					break;
				}
				// With nothing reducible, the current value's priority drops one step so it can
				// meet operands at a lower level.
				if (pri[num] > 0)
				{
					pri[num]--;
					continue;
				}
				Debug.LogError("Invalid expression: '" + expr + "'");
				break;
			}
		}
		return lexem;
	}

	private string NextLexem(string inp, out Lexem op)
	{
		// Only leading spaces are trimmed; other whitespace inside a run is kept as part of the
		// token.
		inp = inp.TrimStart(' ');
		if (inp.Length == 0)
		{
			op = new Lexem();
			return inp;
		}
		int i;
		// Letters, digits, '_', '.' and whitespace are gathered into one value token, so "1 2"
		// becomes a single token.
		for (i = 0; i < inp.Length && (char.IsLetterOrDigit(inp[i]) || char.IsWhiteSpace(inp[i]) || inp[i] == '_' || inp[i] == '.'); i++)
		{
		}
		string text = inp.Substring(0, i);
		if (text.Length != 0)
		{
			op = Value(text);
			return inp.Substring(i);
		}
		char c = inp[0];
		string result = inp.Substring(1);
		switch (c)
		{
		case '(':
			op = new Lexem
			{
				type = ELexemType.Open
			};
			break;
		case ')':
			op = new Lexem
			{
				type = ELexemType.Close
			};
			break;
		case '&':
			op = new Lexem
			{
				type = ELexemType.And
			};
			break;
		case '|':
			op = new Lexem
			{
				type = ELexemType.Or
			};
			break;
		case '+':
			op = new Lexem
			{
				type = ELexemType.Addition
			};
			break;
		case '-':
			op = new Lexem
			{
				type = ELexemType.Subtraction
			};
			break;
		case '*':
			op = new Lexem
			{
				type = ELexemType.Multiplication
			};
			break;
		case '/':
			op = new Lexem
			{
				type = ELexemType.Division
			};
			break;
		// Any other character yields an Invalid lexem, which later fails evaluation.
		default:
			op = new Lexem();
			break;
		}
		return result;
	}

	/// <summary>
	/// Integers are tried first, then invariant-culture floats; a name that is neither stays
	/// Invalid.
	/// </summary>
	private Lexem Value(string text)
	{
		Lexem lexem = new Lexem();
		try
		{
			lexem.value = int.Parse(text);
			lexem.type = ELexemType.IntValue;
			return lexem;
		}
		catch (Exception)
		{
			try
			{
				lexem.value = float.Parse(text, CultureInfo.InvariantCulture);
				lexem.type = ELexemType.FloatValue;
				return lexem;
			}
			catch (Exception)
			{
				return lexem;
			}
		}
	}
}
