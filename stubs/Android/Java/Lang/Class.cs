// Stand-in for Java.Lang.Class and Java.Lang.ClassLoader of Mono.Android: a type handle and its loader.
using System;

namespace Java.Lang
{
	public sealed class Class : Object
	{
		Class (Type type) { Type = type; }

		internal Type Type { get; }

		public ClassLoader ClassLoader => new ClassLoader (Type.Assembly);

		internal static Class Of (Type type) => new Class (type);
	}

	public sealed class ClassLoader : Object
	{
		internal ClassLoader (System.Reflection.Assembly assembly) { Assembly = assembly; }

		internal System.Reflection.Assembly Assembly { get; }
	}
}
