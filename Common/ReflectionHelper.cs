using System;
using System.Reflection;

namespace Leap.Timesheet.Common
{
	public static class ReflectionHelper
	{
		/// <summary>
		/// Loads the named assembly, finds the type in it and returns its public parameterless
		/// constructor. Throws when the assembly or type cannot be found.
		/// </summary>
		public static ConstructorInfo GetDefaultConstructor(string typeName, string assemblyName)
		{
			Type type = Assembly.Load(assemblyName).GetType(typeName, true);
			ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
			if (constructor == null)
				throw new MissingMethodException(typeName, ".ctor");
			return constructor;
		}

		public static string GetTypeName<T>(T obj)
		{
			return obj == null ? typeof(T).FullName : obj.GetType().FullName;
		}
	}
}
