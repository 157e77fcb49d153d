// Stand-in for Unity's Android bridge (Unity engine, not available here): AndroidJavaClass/AndroidJavaObject reach
// the stand-in class whose full C# name is the Java class name by reflection; AndroidJavaProxy.Invoke calls the
// proxy's C# method of that name, as Unity does when Java calls a proxy.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly object instance;
		internal readonly Type type;

		internal AndroidJavaObject(object instance, Type type)
		{
			this.instance = instance;
			this.type = type;
		}

		internal static object[] unwrap(object[] args)
		{
			return args.Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).instance : a).ToArray();
		}

		internal object invoke(string methodName, object[] args)
		{
			MethodInfo m = type.GetMethods().First(x => x.Name == methodName && x.GetParameters().Length == args.Length);
			return m.Invoke(instance, unwrap(args));
		}

		internal static T wrap<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)(value == null ? null : new AndroidJavaObject(value, value.GetType()));
			return (T)value;
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(null, AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null)) { }

		public void CallStatic(string methodName, params object[] args)
		{
			invoke(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return wrap<T>(invoke(methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			FieldInfo f = type.GetField(fieldName);
			return wrap<T>(f != null ? f.GetValue(null) : type.GetProperty(fieldName).GetValue(null));
		}
	}

	public class AndroidJavaProxy
	{
		public readonly string javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			this.javaInterface = javaInterface;
		}

		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.First(m => m.Name == methodName && m.GetParameters().Length == args.Length).Invoke(this, args);
			return null;
		}
	}
}
