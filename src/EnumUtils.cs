/*
 * The same enum helpers on a class made generic over the enum type, plus conversion from a member
 * name to a value and back to text.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class EnumUtils<T>
{
	public EnumUtils() 
	{
	}

	public static IEnumerable<T> GetValues()
	{
		return Enum.GetValues(typeof(T)).Cast<T>();
	}

	public static int GetCount()
	{
		return Enum.GetNames(typeof(T)).Length;
	}


	public static IEnumerable<string> GetNames()
	{
		return Enum.GetNames(typeof(T));
	}

	public static T FromString(string value)
	{
		// Enum.Parse is case-sensitive in this overload and throws for a null or unknown name.
		return (T) Enum.Parse(typeof(T), value);
	}

	public static string ToString(T value)
	{
		return value.ToString();
	}
}
