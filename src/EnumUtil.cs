/*
 * Generic helpers that return the values, the names and the member count of the enum type given as
 * the type argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class EnumUtil
{

    public static IEnumerable<T> GetValues<T>()
    {
        return Enum.GetValues(typeof(T)).Cast<T>();
    }

    public static int GetCount<T>()
    {
        // The count comes from the member names, so two names that share one numeric value both
        // count.
        return Enum.GetNames(typeof(T)).Length;
    }


    public static IEnumerable<string> GetNames<T>()
    {
        return Enum.GetNames(typeof(T));
    }

}
