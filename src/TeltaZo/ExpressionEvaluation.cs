/*
 * Evaluates arithmetic and logical infix expressions over doubles, given as text with numbers,
 * named fields, bracketed [field] names, operators and function calls. Setting Expression only
 * marks the text stale; the next ToString or Evaluate call runs Parse, which reads tokens with
 * NextToken and reorders them with AddToken into postfix order in the tokens list, using an
 * operator stack and operator priorities. Evaluate then walks that postfix list with a value
 * stack, taking field values from SetField entries or the OnField event and computing operators in
 * CallFunction, which passes names it does not know to the OnFunction event. Function arity is
 * fixed at parse time by GetFunctionParamCount or the OnFunctionParams event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelleLio;

namespace TeltaZo
{
	public class ExpressionEvaluation
	{
		#region Class Token

		internal abstract class Token
		{
			/// <summary>
			/// Binding strength used by AddToken, where higher binds tighter. NextToken sets &amp;
			/// and | to 8, &lt; = &gt; to 9, + and binary - to 10, * / and the implied operator to
			/// 11, unary minus to 12, ^ to 13, functions to 90 and ! to 200; operands and brackets
			/// use 0.
			/// </summary>
			public int priority;
		}
		internal class OperatorToken : Token
		{
			public string name;
			/// <summary>
			/// How many values Evaluate pops from its stack for this operator; the separator has 0.
			/// </summary>
			public int paramCount;
			public OperatorToken(string name, int priority, int paramCount)
				: base()
			{
				this.name = name;
				this.paramCount = paramCount;
				this.priority = priority;
			}
			public override string ToString()
			{
				return name;
			}
		}
		/// <summary>
		/// A separate type so AddToken can tell binary operators, which first pop operators of
		/// equal or higher priority, from unary operators and functions, which are pushed straight
		/// onto the stack.
		/// </summary>
		internal class BinaryOperatorToken : OperatorToken
		{
			public BinaryOperatorToken(string name, int priority, int paramCount)
				: base(name, priority, paramCount)
			{
			}
		}

		/// <summary>
		/// Comes from a comma or a trailing space. AddToken uses it to flush pending operators down
		/// to the nearest open bracket and never stores it in the postfix list; Evaluate skips
		/// operators with its name.
		/// </summary>
		internal class SeparatorToken : OperatorToken
		{
			internal SeparatorToken()
				: base(AssemblySite.RebuildVector(1866), 0, 0)
			{

			}
		}


		internal class NumberToken : Token
		{
			public double value;
			public NumberToken(double value)
			{
				this.value = value;
				this.priority = 0;
			}
			public override string ToString()
			{
				return value.ToString(CultureUti.ciUSA);
			}
		}
		internal class FieldToken : Token
		{
			public string name;
			public FieldToken(string name)
			{
				this.name = name;
				this.priority = 0;
			}
			public override string ToString()
			{
				return AssemblySite.RebuildVector(1863) + name + AssemblySite.RebuildVector(1869);
			}
		}
		internal class OpenBracketToken : Token
		{
			internal OpenBracketToken()
			{
				this.priority = 0;
			}
		}
		internal class CloseBracketToken : Token
		{
			internal CloseBracketToken()
			{
				this.priority = 0;
			}
		}
		#endregion
		public delegate void FieldEvent(object sender, FieldArgs e);
		public delegate void FunctionParamsEvent(object sender, FunctionParamsArgs e);
		public delegate void FunctionEvent(object sender, FunctionArgs e);
		/// <summary>
		/// Raised through OnField for a field missing from the SetField values; the handler writes
		/// Value, and leaving it at Defs.Null makes GetFieldValue throw.
		/// </summary>
		public class FieldArgs : EventArgs
		{
			public string FieldName;
			public double Value;
			public FieldArgs()
			{ }
		}
		/// <summary>
		/// The handler sets nParamters to the arity of FunctionName; leaving it at 0 makes
		/// NextToken reject the call.
		/// </summary>
		public class FunctionParamsArgs : EventArgs
		{
			public string FunctionName;
			public int nParamters;
			public FunctionParamsArgs()
			{ }
		}
		/// <summary>
		/// vParam holds the arguments left to right; the handler writes result, which Evaluate
		/// pushes as the call's value.
		/// </summary>
		public class FunctionArgs : EventArgs
		{
			public List<Double> vParam = new List<Double>();
			public string FunctionName;
			public double result;
			public FunctionArgs()
			{ }
		}

		/// <summary>
		/// Postfix form of the expression built by Parse; cleared whenever Expression is set.
		/// </summary>
		private List<Token> tokens = new List<Token>();
		/// <summary>
		/// Values from SetField, keyed by the name lower-cased when fieldsToLower is on, matching
		/// how NextToken names FieldTokens.
		/// </summary>
		private Dictionary<string, Double> fields = new Dictionary<string, double>();
		private string expression;
		/// <summary>
		/// True while tokens do not yet reflect expression; the Expression setter sets it and Parse
		/// clears it.
		/// </summary>
		private bool toParse;
		private bool fieldsToLower = true;
		public ExpressionEvaluation()
		{
		}
		public ExpressionEvaluation(string Expression, bool FieldsToLower = true)
		{
			// Only stores the text; parsing is deferred, so fieldsToLower, set on the next line,
			// is already in force when tokens are read.
			this.Expression = Expression;
			this.fieldsToLower = FieldsToLower;
		}
		public event FieldEvent OnField;
		public event FunctionParamsEvent OnFunctionParams;
		public event FunctionEvent OnFunction;
		
		public void SetField(string FieldName, Double Value)
		{
			fields[this.fieldsToLower ? FieldName.ToLower() : FieldName] = Value;
		}
		public string Expression
		{
			get
			{
				return expression;
			}
			set
			{
				expression = value;
				tokens.Clear();
				toParse = true;
			}
		}
		/// <summary>
		/// Parses if needed and lists the postfix tokens; for example 1+2*3 gives 1, 2, 3, *, +
		/// joined by a fixed string. Separators are skipped and an empty list gives a fixed text.
		/// </summary>
		public override string ToString()
		{
			Parse();
			if (tokens.Count == 0)
			{
				return AssemblySite.RebuildVector(9796);
			}
			string result = string.Empty;
			foreach (Token token in tokens)
			{
				if(token is SeparatorToken)
				{
					continue;
				}
				if (result.Length > 0)
				{
                    result += AssemblySite.RebuildVector(54);
				}
				result += token.ToString();
			}
			return result;
		}
		/// <summary>
		/// Lookup order is the SetField dictionary, then the OnField handler. Defs.Null is the
		/// not-found marker, so a handler that returns that value also causes the exception, and
		/// handler results are not stored in fields.
		/// </summary>
		private double GetFieldValue(string name)
		{
			if (fields.ContainsKey(name))
			{
				return fields[name];
			}
			Double value = Defs.Null;
			if (OnField != null)
			{
				FieldArgs field = new FieldArgs();
				field.FieldName = name;
				field.Value = Defs.Null;
				OnField(this, field);
				value = field.Value;
			}
			if (value == Defs.Null)
			{
				throw new Exception(AssemblySite.RebuildVector(9811) + name + AssemblySite.RebuildVector(2347));
			}
			return value;
		}
		/// <summary>
		/// Called at parse time when an identifier is followed directly by '('. The name is
		/// compared as typed, before the lower-casing applied to the function token; a result of 0
		/// means unknown and makes NextToken throw.
		/// </summary>
		private int GetFunctionParamCount(string name)
		{
			if (name == AssemblySite.RebuildVector(9838)
				|| name == AssemblySite.RebuildVector(9845))
			{
				// MAX and MIN -> 2 parametri
				return 2;
			}
			if (name == AssemblySite.RebuildVector(9852)
				|| name == AssemblySite.RebuildVector(9859)
				|| name == AssemblySite.RebuildVector(9866)
				|| name == AssemblySite.RebuildVector(9873)
				|| name == AssemblySite.RebuildVector(9880)
				|| name == AssemblySite.RebuildVector(9887)
				|| name == AssemblySite.RebuildVector(9894)
				|| name == AssemblySite.RebuildVector(9903)
				|| name == AssemblySite.RebuildVector(9912)
				|| name == AssemblySite.RebuildVector(9921)
				|| name == AssemblySite.RebuildVector(9930)
				|| name == AssemblySite.RebuildVector(9939)
				|| name == AssemblySite.RebuildVector(9948)
				|| name == AssemblySite.RebuildVector(9957))
			{
				return 1;
			}

			// Names that are not built in go to the OnFunctionParams handler; with no handler the
			// count is 0.
			if (OnFunctionParams != null)
			{
				FunctionParamsArgs args = new FunctionParamsArgs();
				args.FunctionName = name;
				args.nParamters = 0;
				OnFunctionParams(this, args);
				return args.nParamters;
			}
			return 0;
		}
		/// <summary>
		/// Receives the arguments left to right, as Evaluate fills them. Symbols are handled in the
		/// switch, built-in function names after it, and any other name goes to OnFunction, giving
		/// 0 when no handler is attached.
		/// </summary>
		private Double CallFunction(string name, List<Double> parameters)
		{
			switch (name)
			{
				case "+":
					{
						return parameters[0] + parameters[1];
					}
				case "-":
					{
						return parameters[0] - parameters[1];
					}
				case "~":
					{
						return -parameters[0];
					}
				case "*":
					{
						return parameters[0] * parameters[1];
					}
				case "/":
					{
						return parameters[0] / parameters[1];
					}
				case "^":
					{
						return Math.Pow(parameters[0], parameters[1]);
					}
				case "=":
					{
						// Equality allows a tolerance of 1e-8, so values that differ by less than
						// that compare as equal and give 1.
						return Math.Abs(parameters[0] - parameters[1]) < 0.00000001 ? 1 : 0;
					}
				case "<":
					{
						return parameters[0] < parameters[1] ? 1 : 0;
					}
				case ">":
					{
						return parameters[0] > parameters[1] ? 1 : 0;
					}
				case "&":
					{
						// Logical operators treat only values above 1e-8 as true, so zero and
						// negatives are false; for example !(-1) gives 1.
						return parameters[0] > 0.00000001 && parameters[1] > 0.00000001 ? 1 : 0;
					}
				case "|":
					{
						return parameters[0] > 0.00000001 || parameters[1] > 0.00000001 ? 1 : 0;
					}
				case "!":
					{
						return parameters[0] > 0.00000001 ? 0 : 1;
					}
				default:
					{
						break;
					}
			}

			// The two-argument names checked in GetFunctionParamCount map to Math.Min and Math.Max
			// here.
			if (name == AssemblySite.RebuildVector(9838))
			{
				return Math.Min(parameters[0], parameters[1]);
			}
			if (name == AssemblySite.RebuildVector(9845))
			{
				return Math.Max(parameters[0], parameters[1]);
			}
			if (name == AssemblySite.RebuildVector(9852))
			{
				return Math.Abs(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9859))
			{
				return Math.Sin(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9866))
			{
				return Math.Cos(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9873))
			{
				return Math.Tan(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9894))
			{
				return Math.Sinh(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9903))
			{
				return Math.Cosh(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9912))
			{
				return Math.Tanh(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9921))
			{
				return Math.Asin(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9930))
			{
				return Math.Acos(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9939))
			{
				return Math.Atan(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9948))
			{
				return Math.Sqrt(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9880))
			{
				return Math.Exp(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9887))
			{
				return Math.Log(parameters[0]);
			}
			if (name == AssemblySite.RebuildVector(9957))
			{
				return Math.Log10(parameters[0]);
			}

			if (OnFunction != null)
			{
				FunctionArgs function = new FunctionArgs();
				function.FunctionName = name;
				// The argument list itself is handed to the handler, not a copy.
				function.vParam = parameters;
				OnFunction(this, function);
				return function.result;
			}
			return 0;
		}
		/// <summary>
		/// Reads one token starting at position and moves position past it. expectOperand is true
		/// where an operand should come next, which lets '-' be read as unary minus instead of
		/// subtraction.
		/// </summary>
		private Token NextToken(ref int position, bool expectOperand)
		{
			char ch = this.expression[position];
			switch (ch)
			{
				case ' ':
					{
						//trim space; a trailing space ends the input with a separator, which adds nothing
						position++;
						if (position == this.expression.Length)
						{
							return new SeparatorToken();
						}
						return this.NextToken(ref position, expectOperand);
					}
				case ',':
					{
						position++;
						return new SeparatorToken();
					}
				case '<':
				case '=':
				case '>':
					{
						position++;
						return new BinaryOperatorToken(ch.ToString(), 9, 2);
					}
				case '+':
					{
						position++;
						return new BinaryOperatorToken(ch.ToString(), 10, 2);
					}
				case '-':
					{
						position++;
						// After an operator, an open bracket, a comma or at the start, '-' is
						// unary. For example -2^2 gives -(2^2) = -4, because ^ (13) outranks unary
						// minus (12).
						if (!expectOperand)
						{
							return new BinaryOperatorToken(ch.ToString(), 10, 2);
						}
						return new OperatorToken(AssemblySite.RebuildVector(9968), 12, 1);
					}
				case '*':
				case '/':
					{
						position++;
						return new BinaryOperatorToken(ch.ToString(), 11, 2);
					}
				case '(':
					{
						position++;
						return new OpenBracketToken();
					}
				case ')':
					{
						position++;
						return new CloseBracketToken();
					}
				case '&':
				case '|':
					{
						position++;
						return new BinaryOperatorToken(ch.ToString(), 8, 2);
					}
				case '!':
					{
						position++;
						return new OperatorToken(ch.ToString(), 200, 1);
					}
				case '^':
					{
						position++;
						return new BinaryOperatorToken(ch.ToString(), 13, 2);
					}

                case '[':
                    {
                        position++;
                        var name = string.Empty;
                        // Everything up to ']' becomes the field name, spaces included; a missing
                        // ']' reads to the end of the text.
                        while (position < this.expression.Length && this.expression[position] != ']')
                        {
                            name += this.expression[position];
                            position++;
                        }
                        position++;  // skip ]
                        return new FieldToken(this.fieldsToLower ? name.ToLower() : name);
                    }


				default:
					{
						// Identifiers take letters, digits and dots. Only a '(' right after the
						// name makes a function call, so a space before the bracket gives a field
						// followed by an implied operator.
						if (char.IsLetter(ch))
						{
							string identifier = string.Empty;
							while (position < this.expression.Length && (this.expression[position] == '.' || char.IsLetterOrDigit(this.expression[position])))
							{
								identifier += this.expression[position];
								position++;
							}
							if (position < this.expression.Length)
							{
								if (this.expression[position] == '(')
								{
									int paramCount = this.GetFunctionParamCount(identifier);
									if (paramCount == 0)
									{
										throw new Exception(AssemblySite.RebuildVector(9971) + this.expression + AssemblySite.RebuildVector(10030) + identifier + AssemblySite.RebuildVector(10059));
									}
									return new OperatorToken(identifier.ToLower(), 90, paramCount);
								}
							}
							return new FieldToken(this.fieldsToLower ? identifier.ToLower() : identifier);
						}
						// An unrecognised character gives an empty run here, and Double.Parse then
						// throws on it.
						string numberChars = AssemblySite.RebuildVector(10082);
						string number = string.Empty;
						while (position < this.expression.Length
							&& numberChars.IndexOf(this.expression[position]) >= 0)
						{
							number += this.expression[position];
							position++;
						}
						return new NumberToken(Double.Parse(number, CultureUti.ciUSA));
					}
			}
		}
		/// <summary>
		/// One step of operator-precedence conversion to postfix. Operands go straight to tokens,
		/// while operators wait on the operators stack until a lower-priority binary, a separator,
		/// a closing bracket or the end of input releases them. It also sets expectOperand for the
		/// next NextToken call.
		/// </summary>
		private void AddToken(Token token, Stack<Token> operators, ref bool expectOperand, ref int lastPosition)
		{
			if (token is SeparatorToken)
			{
				expectOperand = true;
				while (operators.Count > 0 && !(operators.Peek() is OpenBracketToken))
				{
					this.tokens.Add(operators.Pop());
				}
				return;
			}
			if (token is NumberToken || token is FieldToken)
			{
				expectOperand = false;
				this.tokens.Add(token);
				return;
			}
			if (token.GetType() == typeof(OpenBracketToken))
			{
				expectOperand = true;
				operators.Push(token);
				return;
			}
			if (token.GetType() == typeof(CloseBracketToken))
			{
				// Pops into the output down to the matching open bracket, which is dropped; if
				// none is found the ')' had no '(' and an exception reports a position based on
				// where this token began.
				expectOperand = false;
				bool openFound = false;
				while (operators.Count > 0)
				{
					Token node = operators.Pop();
					if (node.GetType() == typeof(OpenBracketToken))
					{
						openFound = true;
						break;
					}
					this.tokens.Add(node);
				}
				if (!openFound)
				{
					throw new Exception(AssemblySite.RebuildVector(9971) + this.expression + AssemblySite.RebuildVector(10105) + (lastPosition + 1).ToString() + AssemblySite.RebuildVector(10134));
				}
				return;
			}
			// Unary operators and functions are pushed without popping, so they stay until a
			// binary of lower or equal priority arrives. For example in sin(x)+1, the + (10) pops
			// sin (90) after the bracket closes.
			if (operators.Count == 0 || operators.Peek().priority < token.priority || !(token is BinaryOperatorToken))
			{
				expectOperand = true;
				operators.Push(token);
				return;
			}
			expectOperand = true;
			// Popping on equal priority makes binary operators left-associative: 8-3-2 gives
			// (8-3)-2 = 3, and 2^3^2 gives (2^3)^2 = 64.
			while (operators.Count > 0 && operators.Peek().priority >= token.priority)
			{
				this.tokens.Add(operators.Pop());
			}
			operators.Push(token);
		}
		private void Parse()
		{
			// Runs only when the text is non-empty and marked stale. The flag is cleared before
			// tokenizing, so later calls reuse the postfix list.
			if (string.IsNullOrEmpty(this.expression) || !this.toParse)
			{
				return;
			}
			tokens.Clear();
			if (string.IsNullOrEmpty(this.expression))
			{
				return;
			}
			this.toParse = false;
			bool expectOperand = true;
			Stack<Token> operators = new Stack<Token>();
			int position = 0;
			int lastPosition = 0;
			Token previous = null;
			while (position < this.expression.Length)
			{
				Token node = this.NextToken(ref position, expectOperand);
				if (!((node is OperatorToken) || (node is CloseBracketToken)))
				{
					// An operand or open bracket directly after a number or field gets an implied
					// binary operator of priority 11, the level of * and /, so text such as 2[x]
					// or 2(3) still reduces to one value.
					if (previous is NumberToken || previous is FieldToken)
					{
                        var implied = new BinaryOperatorToken(AssemblySite.RebuildVector(3862), 11, 2);
						expectOperand = false;
						this.AddToken(implied, operators, ref expectOperand, ref lastPosition);
					}
				}
				this.AddToken(node, operators, ref expectOperand, ref lastPosition);
				// Marks where the next token starts, for the error message in AddToken.
				lastPosition = position;
				previous = node;
			}
			// Remaining operators are flushed; an open bracket left here means a '(' was never
			// closed.
			while (operators.Count > 0)
			{
				Token node = operators.Pop();
				if (node is OpenBracketToken)
				{
					throw new Exception(AssemblySite.RebuildVector(9971) + this.expression + AssemblySite.RebuildVector(10189));
				}
				this.tokens.Add(node);
			}
		}
		/// <summary>
		/// Runs the postfix list with a value stack. Returns 0 when there is nothing to evaluate
		/// and Defs.Null when an operator throws or yields NaN.
		/// </summary>
		public Double Evaluate()
		{
			this.Parse();
			if (tokens.Count == 0)
			{
				return 0;
			}
			// Per-call cache, so each distinct field is looked up, and OnField raised, at most
			// once per Evaluate.
			Dictionary<string, Double> cache = new Dictionary<string, Double>();
			Stack<Double> stack = new Stack<Double>();
			foreach (Token node in tokens)
			{
				if (node is NumberToken)
				{
					stack.Push(((NumberToken)node).value);
					continue;
				}
				if (node is FieldToken)
				{
					string key = ((FieldToken)node).name;
					Double value = 0;
					if (cache.ContainsKey(key))
					{
						value = cache[key];
					}
					else
					{
						value = this.GetFieldValue(key);
						cache[key] = value;
					}
					stack.Push(value);
					continue;
				}
				if (!(node is OperatorToken))
				{
					continue;
				}
				OperatorToken op = node as OperatorToken;
				if (op.name == AssemblySite.RebuildVector(1866))
				{
					continue;
				}
				// Values pop in reverse, so filling from the end keeps the first argument at index
				// 0: for 8 3 -, 3 goes to index 1 and 8 to index 0, giving 5. The indexed writes
				// need Resize to have made paramCount slots.
				List<Double> parameters = new List<Double>(op.paramCount);
				parameters.Resize(op.paramCount);
				for (int i = 0; i < op.paramCount; i++)
				{
					parameters[op.paramCount - i - 1] = stack.Pop();
				}
				Double result;
				// Only the call is guarded, so a stack with too few values throws from Pop above
				// and the exception reaches the caller. Dividing a nonzero value by zero gives an
				// infinity, which is not NaN and is pushed like any other result.
				try
				{
					result = this.CallFunction(op.name, parameters);
					if (MathUti.IsNaN(result))
					{
						return Defs.Null;
					}
				}
				catch
				{
					return Defs.Null;
				}
				stack.Push(result);
			}

			// The top value is the result; with a comma at top level, such as 1,2, earlier values
			// stay below it and 2 is returned.
			return stack.Pop();
		}
	}
}
