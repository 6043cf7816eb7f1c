/*
 * Wraps one object, either passed in or created from a ProgID through Type.GetTypeFromProgID and
 * Activator.CreateInstance, and reaches its methods and properties by name through
 * Type.InvokeMember, so callers need no compile-time type. Attach stores the object together with
 * the type used for every invoke, and it throws if an object is already held, so an instance holds
 * one object at a time. Every invoke goes through WrappedObjectNotNull, which throws
 * ObjectDisposedException once the object is released. Release, reached from Dispose or the
 * finalizer, calls Marshal.ReleaseComObject only for COM types and then clears the field, after
 * which Attach may be called again.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Solveto.Runtime.InteropServices
{
	/// <summary>
	/// リフレクションでインターフェースを呼び出すクラスです。
	/// </summary>
	public class LateBindObject : IDisposable
	{
		/// <summary>
		/// ラップされたオブジェクト
		/// </summary>
		protected object _object;

		/// <summary>
		/// ラップされたオブジェクトの型
		/// </summary>
		protected Type _type;

		/// <summary>
		/// オブジェクトからインスタンスを初期化します。
		/// </summary>
		public LateBindObject(object obj)
		{
			Attach(obj);
		}

		/// <summary>
		/// ProgIDからインスタンスを初期化します。
		/// </summary>
		public LateBindObject(string progId)
		{
			AttachProgId(progId);
		}

		// IDisposable

		/// <summary>
		/// リソースを解放します。
		/// </summary>
		public void Dispose()
		{
			Release();
			// Release has already cleared the object, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// ファイナライザです。
		/// </summary>
		~LateBindObject()
		{
			// Runs only when Dispose was never called.
			Release();
		}

		// 存在確認

		/// <summary>
		/// オブジェクトを参照します。
		/// </summary>
		public object WrappedObject
		{
			get { return _object; }
		}

		/// <summary>
		/// オブジェクトを取得します。
		/// このオブジェクトはnullであってはなりません。
		/// </summary>
		protected object WrappedObjectNotNull
		{
			get
			{
				ValidateAttached();
				var rv = _object;
				Logging.Assert(rv != null, "WrappedObject");
				return rv;
			}
		}

		/// <summary>
		/// オブジェクトが作成されているかどうかを返します。
		/// </summary>
		public bool IsAttached
		{
			get { return _object != null; }
		}

		// アタッチ・デタッチ

		/// <summary>
		/// オブジェクトを作成します。
		/// </summary>
		public void Attach(object obj)
		{
			Logging.ValidateArgumentIsNotNull(obj, "obj");
			Attach(obj, obj.GetType());
		}

		/// <summary>
		/// オブジェクトを作成します。
		/// </summary>
		private void Attach(object obj, Type type)
		{
			Logging.ValidateArgumentIsNotNull(obj, "obj");
			Logging.ValidateArgumentIsNotNull(type, "type");

			ValidateNotAttached();

			_object = obj;
			_type = type;

			Logging.Verbose("LateBindObject.Attach: {0}", type.FullName);
		}

		/// <summary>
		/// programmatic identifier文字列からオブジェクトを作成します。
		/// </summary>
		private void AttachProgId(string progId)
		{
			Logging.ValidateArgumentIsNotNullNorEmpty(progId, "progId");
			// Passing true makes an unknown ProgID throw here instead of returning null, so
			// Activator never receives a null type.
			Type type = Type.GetTypeFromProgID(progId, true);
			Attach(Activator.CreateInstance(type), type);
		}

		/// <summary>
		/// オブジェクトを解放します。
		/// </summary>
		public virtual void Release()
		{
			// Only _object is cleared; _type stays set, so ValidateAttached can still name the
			// wrapped type in its exception message.
			ReleaseObject(ref _object, _type);
		}

		/// <summary>
		/// COMオブジェクトを解放します。
		/// </summary>
		static public void ReleaseObject(ref object obj)
		{
			if (obj != null)
				ReleaseObject(ref obj, obj.GetType());
		}

		/// <summary>
		/// オブジェクトを解放します。
		/// </summary>
		static private void ReleaseObject(ref object obj, Type type)
		{
			if (obj == null)
				return;

			Logging.ValidateArgumentIsNotNull(type, "type");
			Logging.Assert(type == obj.GetType(), "Wrong type");

			// Plain managed objects are only dropped; for COM objects the runtime callable
			// wrapper's reference count is decremented.
			if (type.IsCOMObject)
			{
				Logging.Verbose("LateBindObject.Release: {0}", type.FullName);
				Marshal.ReleaseComObject(obj);
			}

			// Because obj is passed by ref, this clears the caller's variable, which for Release
			// is the _object field.
			obj = null;
		}

		/// <summary>
		/// オブジェクトが作成されているかを調べ、されていなければObjectDisposedExceptionを発生させます。
		/// </summary>
		private void ValidateAttached()
		{
			if (!IsAttached)
				throw new ObjectDisposedException(_type != null ? _type.Name : GetType().Name);
		}

		/// <summary>
		/// オブジェクトが作成されていないことを確認します。
		/// </summary>
		private void ValidateNotAttached()
		{
			if (IsAttached)
				throw new InvalidOperationException();
		}

		/// <summary>
		/// メソッドを取得し、呼び出します。
		/// </summary>
		public object InvokeMethod(string name, params object[] args)
		{
			return InvokeMember(name, BindingFlags.InvokeMethod, args);
		}

		public object InvokeMethod(string name, ref object arg)
		{
			// the argument goes by reference (to COM too, through the modifier) and its new value comes back from the array
			var args = new object[] { arg };
			var byRef = new ParameterModifier(1);
			byRef[0] = true;
			object rv = _type.InvokeMember(name, BindingFlags.InvokeMethod, null, WrappedObjectNotNull, args, new ParameterModifier[] { byRef }, null, null);
			arg = args[0];
			return rv;
		}

		/// <summary>
		/// プロパティを取得、設定します。
		/// </summary>
		public object this[string name]
		{
			// Property access with no index arguments; for example, obj["Visible"] = true goes to
			// SetProperty with args {true}.
			get { return GetProperty(name); }
			set { SetProperty(name, value); }
		}

		public object GetProperty(string name, params object[] args)
		{
			return InvokeMember(name, BindingFlags.GetProperty, args);
		}

		/// <summary>
		/// With BindingFlags.SetProperty the last element of args is the value to assign, and any
		/// earlier elements are index arguments.
		/// </summary>
		public void SetProperty(string name, params object[] args)
		{
			InvokeMember(name, BindingFlags.SetProperty, args);
		}

		/// <summary>
		/// メンバーをinvokeします。
		/// </summary>
		private object InvokeMember(string name, BindingFlags invokeAttr, params object[] args)
		{
			Logging.ValidateArgumentIsNotNullNorEmpty(name, "name");
			var obj = WrappedObjectNotNull;
			Logging.Assert(obj != null, "obj");
			var type = _type;
			Logging.Assert(type != null, "type");
			// Passing a null binder selects the default binder; for a COM object, InvokeMember
			// dispatches the name through IDispatch.
			return type.InvokeMember(name, invokeAttr, null, obj, args);
		}
	}
}
