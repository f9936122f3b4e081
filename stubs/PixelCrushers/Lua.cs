// Stand-in for PixelCrushers Lua: registered C# functions, Variable["x"] reads/assignments, + - .. and return in entry scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
	public static class Lua
	{
		public struct Result
		{
			public object value;

			public Result(object value) { this.value = value; }

			public string AsString => ToText(value);
			public double AsDouble => value == null || value is bool ? 0 : double.TryParse(ToText(value), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
			public int AsInt => (int)AsDouble;
		}

		internal static readonly Dictionary<string, object> variables = new Dictionary<string, object>();
		static readonly Dictionary<string, (object target, MethodInfo method)> functions = new Dictionary<string, (object, MethodInfo)>();

		public static void RegisterFunction(string functionName, object target, MethodInfo method)
		{
			functions[functionName] = (target, method);
		}

		public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
		{
			if (string.IsNullOrWhiteSpace(luaCode)) return new Result(null);
			try
			{
				return new Result(new Parser(luaCode).RunAll());
			}
			catch (Exception e) when (!allowExceptions)
			{
				Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + e.Message + "'");
				return new Result(null);
			}
		}

		internal static void ResetStatics()
		{
			variables.Clear();
			functions.Clear();
		}

		internal static string ToText(object v)
		{
			if (v == null) return "nil";
			if (v is bool b) return b ? "true" : "false";
			return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
		}

		static object To(object v, Type t)
		{
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(v)) return v;
			if (t == typeof(string)) return ToText(v);
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(v, CultureInfo.InvariantCulture));
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		sealed class Parser
		{
			readonly string s;
			int p;

			public Parser(string code) { s = code; }

			/// <summary>
			/// Only Variable[...] assignments, function calls and return count as statements here,
			/// unlike Lua, which also has locals, if, loops and other statements.
			/// </summary>
			public object RunAll()
			{
				object last = null;
				while (true)
				{
					Skip();
					if (p >= s.Length) return last;
					if (s[p] == ';')
					{
						p++;
						continue;
					}
					var id = Ident();
					if (id == "return") return Peek(';') || p >= s.Length ? null : Expr();
					if (id == "Variable" && Peek('['))
					{
						var key = Index();
						Expect('=');
						variables[key] = Expr();
						last = null;
					}
					else if (Peek('(')) last = Call(id);
					else throw new Exception("syntax error near '" + id + "'");
				}
			}

			void Skip()
			{
				while (p < s.Length)
				{
					if (char.IsWhiteSpace(s[p])) p++;
					else if (Dash2()) while (p < s.Length && s[p] != '\n') p++;
					else break;
				}
			}

			bool Dash2() { return p + 1 < s.Length && s[p] == '-' && s[p + 1] == '-'; }

			bool Peek(char c)
			{
				Skip();
				return p < s.Length && s[p] == c;
			}

			bool Take(char c)
			{
				if (!Peek(c)) return false;
				p++;
				return true;
			}

			void Expect(char c)
			{
				if (!Take(c)) throw new Exception("'" + c + "' expected at position " + p);
			}

			string Ident()
			{
				Skip();
				int b = p;
				while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '_')) p++;
				if (b == p) throw new Exception("unexpected symbol at position " + p);
				return s.Substring(b, p - b);
			}

			string Index()
			{
				Expect('[');
				var key = ToText(Expr());
				Expect(']');
				return key;
			}

			/// <summary>
			/// All of .., + and - share one left-to-right level here, unlike Lua, where + and -
			/// bind tighter: "a" .. 1 + 2 gives "a3" in Lua but 2 here, since "a1" reads as 0.
			/// Non-numeric operands count as 0 and nil concatenates as "nil", where Lua raises an
			/// error.
			/// </summary>
			object Expr()
			{
				var v = Term();
				while (true)
				{
					Skip();
					if (p + 1 < s.Length && s[p] == '.' && s[p + 1] == '.')
					{
						p += 2;
						v = ToText(v) + ToText(Term());
					}
					else if (p < s.Length && (s[p] == '+' || s[p] == '-') && !Dash2())
					{
						var op = s[p++];
						double a = new Result(v).AsDouble, b = new Result(Term()).AsDouble;
						v = op == '+' ? a + b : a - b;
					}
					else return v;
				}
			}

			object Term()
			{
				Skip();
				if (p >= s.Length) throw new Exception("unexpected end of code");
				char c = s[p];
				if (c == '"' || c == '\'')
				{
					var sb = new StringBuilder();
					for (p++; p < s.Length && s[p] != c; p++)
					{
						// A backslash keeps the next character as it is, so "\n" gives n, unlike
						// Lua, where it gives a newline.
						if (s[p] == '\\' && p + 1 < s.Length) p++;
						sb.Append(s[p]);
					}
					p++;
					return sb.ToString();
				}
				if (char.IsDigit(c) || c == '.' || c == '-')
				{
					int b = p++;
					while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) p++;
					return double.Parse(s.Substring(b, p - b), NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				if (Take('('))
				{
					var v = Expr();
					Expect(')');
					return v;
				}
				var id = Ident();
				if (id == "true" || id == "false") return id == "true";
				if (id == "nil") return null;
				if (id == "Variable" && Peek('['))
				{
					variables.TryGetValue(Index(), out var v);
					return v;
				}
				if (Peek('(')) return Call(id);
				throw new Exception("unknown name '" + id + "'");
			}

			object Call(string name)
			{
				Expect('(');
				var args = new List<object>();
				if (!Peek(')'))
				{
					do args.Add(Expr());
					while (Take(','));
				}
				Expect(')');
				if (!functions.TryGetValue(name, out var f)) throw new Exception("attempt to call a nil value (global '" + name + "')");
				var ps = f.method.GetParameters();
				var a = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					a[i] = i < args.Count ? To(args[i], ps[i].ParameterType) : ps[i].HasDefaultValue ? ps[i].DefaultValue : To(null, ps[i].ParameterType);
				}
				try
				{
					return f.method.Invoke(f.target, a);
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException ?? e;
				}
			}
		}
	}

	public static class DialogueLua
	{
		public static void SetVariable(string variable, object value)
		{
			Lua.variables[variable] = value;
		}

		public static Lua.Result GetVariable(string variable)
		{
			Lua.variables.TryGetValue(variable, out var v);
			return new Lua.Result(v);
		}
	}
}
