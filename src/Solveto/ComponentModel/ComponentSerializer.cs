using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using Debug = System.Logging;

namespace Solveto.ComponentModel {
	public class ComponentSerializer {

		readonly object _TargetObject;
		PropertyDescriptorCollection _Properties;

		public ComponentSerializer(object target) {
			Debug.ValidateArgumentIsNotNull(target, "target");
			_TargetObject = target;
		}

		// 永続化されるターゲットオブジェクトです
		protected object TargetObject {
			get {
				Debug.Assert(_TargetObject != null, "TargetObject");
				return _TargetObject;
			}
		}

		// 永続化の対象であるプロパティの集合です
		protected PropertyDescriptorCollection Properties {
			get {
				PropertyDescriptorCollection properties = _Properties;
				if (properties == null) {
					object target = TargetObject;
					Debug.Assert(target != null, "TargetObject");
					properties = TypeDescriptor.GetProperties(target);
					Debug.Assert(properties != null, "TypeDescriptor.GetProperties({0})", target);
					_Properties = properties;
				}
				return properties;
			}
		}

		bool TryEvaluate(string expression, bool throwOnFailure) {
			if (expression == null) {
				if (throwOnFailure) throw new ArgumentNullException("expression");
				return false;
			}
			// name=value
			int opos = expression.IndexOf('=');
			if (opos <= 0) {
				if (throwOnFailure) throw new ArgumentException();
				return false;
			}
			string name = expression.Substring(0, opos);
			string value = expression.Substring(opos + 1);

			return TryEvaluate(name, value, throwOnFailure);
		}

		// 式を評価して TargetObject に 値を設定します
		// throwOnFailure が true なら評価失敗時に例外を投げます
		// そうでなければ、失敗戻り値ですませます
		protected bool TryEvaluate(string name, object value, bool throwOnFailure) {
			var target = TargetObject;
			Debug.Assert(target != null, "TargetObject");
			var properties = this.Properties;
			Debug.Assert(properties != null, "Properties");

			var pd = properties[name];
			if (pd == null) {
				if (throwOnFailure) throw new MissingMemberException(target.GetType().FullName, name);
				return false;
			}
			try {
				if (value == null) {
					pd.SetValue(target, value);
					return true;
				}
				var tc = pd.Converter;
				if (tc != null && tc.CanConvertFrom(value.GetType())) {
					pd.SetValue(target, tc.ConvertFrom(value));
					return true;
				} else {
					Debug.Fail("Cannot convert {1} ({2}) for property {0}, try anyway.", name, value, value.GetType());
					pd.SetValue(target, value);
					return true;
				}
			} catch (Exception err) {
				if (throwOnFailure) throw;
				Debug.Fail(err, "Cannot set {0}={1} ({2})", name, value, value == null ? null : value.GetType());
				return false;
			}
		}

		// throws an exception if any error occurred
		protected void Evaluate(string expression) {
			Evaluate(expression, null);
		}

		// evaluates an expression and sets the value to a property.
		// unknownArgumentHandler is called if the expression could not be evaluated.
		public void Evaluate(string expression, Action<string> unknownArgumentHandler) {
			bool throwOnFailure = unknownArgumentHandler == null;
			if (!TryEvaluate(expression, throwOnFailure)) {
				unknownArgumentHandler(expression);
			}
		}

		// シリアライズすべきプロパティの特性属性 (System.Attribute) の 値 です
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Attributes [] takes ownership")]
		protected static IEnumerable<PropertyDescriptor> GetSerializeProperties(
			[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Debug.ValidateArgumentIsNotNull")]
			object target) {
			Debug.ValidateArgumentIsNotNull(target, "target");

			var allProperties = TypeDescriptor.GetProperties(target, new Attribute[] {
				new BrowsableAttribute(true)
			});

			foreach (PropertyDescriptor pd in allProperties) {
				// System.ComponentModel.DefaultValueAttribute を指定しても
				// Visual Studio の WindowForms Designer は何も値が設定されていないことで
				// プロパティからこの属性を消し去ってしまう。
				// だから デフォルト値を取るためにはやっぱりクラスを作ってインスタンスを
				// 作るしかないね。
				if (pd.ShouldSerializeValue(target)) {
					yield return pd;
				}
			}
		}

		/// <summary>
		/// <see cref="PropertyDescriptor.GetValue"/> したのPropertyConverterで、
		/// target のproperty から取得します
		/// </summary>
		/// <param name="target">プロパティを持つインスタンスを指定します</param>
		/// <param name="property">取得したいプロパティを指定します</param>
		/// <returns>取得した値をStringで返します</returns>
		protected static string GetStringValue(object target, PropertyDescriptor property) {
			Debug.ValidateArgumentIsNotNull(target, "target");
			Debug.ValidateArgumentIsNotNull(property, "property");

			object o = property.GetValue(target);
			if (o == null) {
				return null;
			}
			// まずは特性クラスを探す
			var converter = property.Converter;
			if (converter != null) {
				return converter.ConvertToString(o);
			}
			// そして適当にキャストする
			return Convert.ToString(o);
		}

	}

	public class CommandLineSerializer : ComponentSerializer {

		public CommandLineSerializer(object target)
			: base(target) {
		}

		// Environment.GetCommandLineArgs の結果を使って、評価を行います
		public void EvaluateCommandLineArgs(Action<string> unknownArgumentHandler) {
			var argv = Environment.GetCommandLineArgs();
			if (argv == null || argv.Length <= 1) return;

			// argv[0] は 実行ファイルのパスです。スキップします
			for (int i = 1; i < argv.Length; ++i) {
				Evaluate(argv[i], unknownArgumentHandler);
			}
		}

		public static void WriteCommandLineTo(object target, TextWriter writer, bool isBatchFile) {
			// START takes a first quoted argument for the window title, so an empty title comes before the program
			if (isBatchFile) writer.Write("START \"\" /W ");
			var assembly = Assembly.GetEntryAssembly();
			WriteArgumentTo(assembly.Location, writer, isBatchFile);
			WriteArgumentsTo(target, writer, isBatchFile);
			if (isBatchFile) writer.Write(" %*");
		}

		static void WriteArgumentsTo(object target, TextWriter writer, bool isBatchFile) {
			foreach (PropertyDescriptor pd in GetSerializeProperties(target)) {
				writer.Write(" ");
				string value = GetStringValue(target, pd);
				WriteArgumentTo(pd.Name + "=" + value, writer, isBatchFile);
			}
		}

		// Writes one argument quoted so that the program's command line parser gives it back unchanged: a quote
		// is escaped with a backslash, and the backslashes before a quote are doubled. In a batch file % is doubled
		// and cmd's special characters (the quotes too) are escaped with ^, so cmd passes the argument on as it is.
		static void WriteArgumentTo(string argument, TextWriter writer, bool isBatchFile) {
			var quoted = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in argument) {
				if (c == '\\') { ++backslashes; continue; }
				quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes).Append(c);
				backslashes = 0;
			}
			quoted.Append('\\', backslashes * 2).Append('"');
			if (isBatchFile) {
				quoted.Replace("%", "%%");
				foreach (char c in "^\"&|<>()") quoted.Replace(c.ToString(), "^" + c);
			}
			writer.Write(quoted.ToString());
		}
	}
}
