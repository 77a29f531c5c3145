/*
 * Evaluates arithmetic and logical expressions written as text, such as "(2+3)*4". Calculate
 * splits the text into lexems with NextLexem and gives each a nesting priority. Convolution then
 * repeatedly takes the highest-priority value and folds it with its neighbours until one lexem
 * remains. When Convolution fails, it logs the error and returns an Invalid lexem with value 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ExpressionCalculator
{
	/// <summary>
	/// One token: an operator, a parenthesis or a numeric value. Arithmetic results are always
	/// FloatValue, and And/Or give BoolValue 1 or 0.
	/// </summary>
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
		/// Any non-zero value counts as true for And and Or.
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
	/// Each priority is relative to the previous lexem. Values and Open go one higher, Close takes
	/// its matching Open's priority, and other operators go one lower. * and / keep the previous
	/// priority but raise their left operand, or a whole parenthesised group, by one so they bind
	/// first. For example, "2+3*4" gives 1,0,2,1,2.
	/// </summary>
	public Lexem Calculate()
	{
		List<Lexem> lexems = new List<Lexem>();
		List<int> priorities = new List<int>();
		int index = 0;
		string inp = _expression;
		while (true)
		{
			inp = NextLexem(inp, out var op);
			lexems.Add(op);
			// An operand first gets 1 and anything else gets 0, so a leading sign sits below the
			// value it applies to.
			if (index == 0)
			{
				if (op.IsValue || op.type == ELexemType.Open)
				{
					priorities.Add(1);
				}
				else
				{
					priorities.Add(0);
				}
			}
			else
			{
				int priority = priorities[index - 1];
				if (op.IsValue || op.type == ELexemType.Open)
				{
					priority++;
				}
				else if (op.type == ELexemType.Multiplication || op.type == ELexemType.Division)
				{
					Lexem previous = lexems[index - 1];
					priorities[index - 1] = priority + 1;
					// When the left operand is a group, every lexem back to its matching Open is
					// raised, and depth skips nested pairs. For "(2+3)*4" the priorities become
					// 2,3,2,3,2,1,2.
					if (previous.type == ELexemType.Close)
					{
						int depth = 0;
						for (int j = index - 2; j >= 0; j--)
						{
							Lexem earlier = lexems[j];
							priorities[j]++;
							if (earlier.type == ELexemType.Open)
							{
								if (depth == 0)
								{
									break;
								}
								depth--;
							}
							else if (earlier.type == ELexemType.Close)
							{
								depth++;
							}
						}
					}
				}
				else if (op.type == ELexemType.Close)
				{
					int depth = 0;
					int openIndex;
					for (openIndex = index - 1; openIndex >= 0; openIndex--)
					{
						Lexem earlier = lexems[openIndex];
						if (earlier.type == ELexemType.Open)
						{
							if (depth == 0)
							{
								break;
							}
							depth--;
						}
						else if (earlier.type == ELexemType.Close)
						{
							depth++;
						}
					}
					// An unmatched Close is logged and keeps the previous priority.
					if (openIndex >= 0)
					{
						priority = priorities[openIndex];
					}
					else
					{
						Debug.LogError("Invalid expression: '" + _expression + "'");
					}
				}
				else
				{
					priority--;
				}
				// A negative priority means more operators than operands. Reading stops, and
				// whatever was read is still passed to Convolution.
				if (priority < 0)
				{
					Debug.LogError("Invalid expression: '" + _expression + "'");
					break;
				}
				priorities.Add(priority);
			}
			if (inp.Length == 0)
			{
				break;
			}
			index++;
		}
		return Convolution(lexems, priorities, _expression);
	}

	/// <summary>
	/// Each pass takes the first lexem of highest priority and tries three reductions: a binary
	/// operation with an operand of equal priority, removing parentheses around a lone value, and
	/// applying a leading sign. For "2+3*4" it folds 3*4 to 12, then 2+12 to 14.
	/// </summary>
	private Lexem Convolution(List<Lexem> ops, List<int> pri, string expr)
	{
		Lexem result = new Lexem();
		while (true)
		{
			int top = 0;
			for (int i = 1; i < pri.Count; i++)
			{
				if (pri[i] > pri[top])
				{
					top = i;
				}
			}
			// An operator at the top means the expression cannot be reduced.
			if (!ops[top].IsValue)
			{
				Debug.LogError("Invalid expression: '" + expr + "'");
				return new Lexem();
			}
			ELexemType prevType = ((top > 0) ? ops[top - 1].type : ELexemType.Invalid);
			ELexemType nextType = ((top < ops.Count - 1) ? ops[top + 1].type : ELexemType.Invalid);
			ELexemType afterNextType = ((top < ops.Count - 2) ? ops[top + 2].type : ELexemType.Invalid);
			bool reduced = false;
			if ((nextType == ELexemType.Addition || nextType == ELexemType.Subtraction || nextType == ELexemType.Multiplication || nextType == ELexemType.Division || nextType == ELexemType.And || nextType == ELexemType.Or) && (afterNextType == ELexemType.BoolValue || afterNextType == ELexemType.IntValue || afterNextType == ELexemType.FloatValue) && pri[top + 2] == pri[top])
			{
				Lexem left = ops[top];
				Lexem other = ops[top + 2];
				Lexem combined;
				switch (nextType)
				{
				case ELexemType.And:
					combined = left.And(other);
					break;
				case ELexemType.Or:
					combined = left.Or(other);
					break;
				case ELexemType.Addition:
					combined = left.Add(other);
					break;
				case ELexemType.Subtraction:
					combined = left.Add(other.Minus());
					break;
				case ELexemType.Multiplication:
					combined = left.Multiply(other);
					// The left operand was raised by one for * or /, so the result drops back to
					// its neighbours' level.
					pri[top]--;
					break;
				case ELexemType.Division:
					other.value = 1f / other.value;
					combined = left.Multiply(other);
					pri[top]--;
					break;
				default:
					combined = new Lexem();
					break;
				}
				ops.RemoveRange(top + 1, 2);
				pri.RemoveRange(top + 1, 2);
				ops[top] = combined;
				reduced = true;
			}
			nextType = ((top < ops.Count - 1) ? ops[top + 1].type : ELexemType.Invalid);
			// Parentheses around one value collapse into it, and the value keeps the Open's
			// priority.
			if (prevType == ELexemType.Open && nextType == ELexemType.Close)
			{
				ops[top - 1] = ops[top];
				ops.RemoveRange(top, 2);
				pri.RemoveRange(top, 2);
				top--;
				reduced = true;
			}
			prevType = ((top > 0) ? ops[top - 1].type : ELexemType.Invalid);
			ELexemType beforePrevType = ((top > 1) ? ops[top - 2].type : ELexemType.Invalid);
			// A + or - counts as a sign when nothing, an Open, * or / comes before it. For
			// example, "-3" ends as the single value -3.
			if ((prevType == ELexemType.Subtraction || prevType == ELexemType.Addition) && (beforePrevType == ELexemType.Open || beforePrevType == ELexemType.Multiplication || beforePrevType == ELexemType.Division || beforePrevType == ELexemType.Invalid))
			{
				if (prevType == ELexemType.Subtraction)
				{
					ops[top].value = 0f - ops[top].value;
				}
				ops[top - 1] = ops[top];
				pri[top - 1] = pri[top];
				ops.RemoveRange(top, 1);
				pri.RemoveRange(top, 1);
				top--;
				reduced = true;
			}
			// If nothing was reduced, a lone lexem is the answer. Otherwise the top's priority
			// drops so another lexem can lead. In "2*3+4", after 6 is formed the 4 still outranks
			// it, so it is lowered from 2 to 1 and then 6+4 folds.
			if (!reduced)
			{
				if (ops.Count == 1)
				{
					result = ops[top];
					break;
				}
				if (pri[top] > 0)
				{
					pri[top]--;
					continue;
				}
				Debug.LogError("Invalid expression: '" + expr + "'");
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Letters, digits, whitespace, '_' and '.' are read together as one value token. Any other
	/// character is a one-character operator, and unknown characters become Invalid. The unread
	/// remainder is returned.
	/// </summary>
	private string NextLexem(string inp, out Lexem op)
	{
		inp = inp.TrimStart(' ');
		if (inp.Length == 0)
		{
			op = new Lexem();
			return inp;
		}
		int i;
		for (i = 0; i < inp.Length && (char.IsLetterOrDigit(inp[i]) || char.IsWhiteSpace(inp[i]) || inp[i] == '_' || inp[i] == '.'); i++)
		{
		}
		string token = inp.Substring(0, i);
		if (token.Length != 0)
		{
			op = Value(token);
			return inp.Substring(i);
		}
		char c = inp[0];
		string rest = inp.Substring(1);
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
		default:
			op = new Lexem();
			break;
		}
		return rest;
	}

	/// <summary>
	/// Tries an int first, then an invariant-culture float, so "2.5" parses with a dot in any
	/// locale. Text that is neither stays Invalid with value 0.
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
