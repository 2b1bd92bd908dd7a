/*
 * Extension that reads a property named Instance by reflection and returns its value as T, or null
 * if the property is absent or its value is not a T.
 */
using System;
using System.Reflection;

namespace DalveTia
{
	public static class ObjectTypeHelper
	{
		public static T Cast<T> (this Java.Lang.Object obj) where T : class 
		{
			PropertyInfo propInfo = obj.GetType().GetProperty("Instance");
			return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
		}
	}
}
