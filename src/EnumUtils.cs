/*
 * Provides helpers for parsing, listing, cycling and randomly picking enum values.
 * GetEnumStringValues reaches the generic name lister through reflection when the enum type is
 * known only by name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;
using Random = UnityEngine.Random;

public static class EnumUtils
{
    public static T ParseEnum<T>(String s, bool safe = true)
    {
        // Parsing ignores case; in safe mode any failure, including null or unknown text, yields
        // GetDefaultEnum instead of an exception.
        if (safe)
        {
            try
            {
                T val  = (T)Enum.Parse(typeof(T), s, true);
                return val;
            }
            catch
            {
                return GetDefaultEnum<T>();
            }
        }
        else
        {
            T val = (T)Enum.Parse(typeof(T), s, true);
            return val;
        }
    }


    public static string[] GetEnumStringValues(string enumName)
    {
        // Type.GetType looks up a plain name in the calling assembly and the core library; other
        // assemblies need an assembly-qualified name.
        Type type = Type.GetType(enumName);
        Type helper = typeof(EnumFetcher);
        MethodInfo method = helper.GetMethod("GetEnumNames");
        MethodInfo generic = method.MakeGenericMethod(type);
        EnumFetcher instance = new EnumFetcher();

        return (string[])generic.Invoke(instance, null);
    }

    public class EnumFetcher
    {
        public string[] GetEnumNames<T>()
        {
            T[] vals = GetEnumArray<T>();
            string[] vars = new string[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                vars[i] = vals[i].ToString();
            }

            return vars;
        }
    }


    public static T GetRandomEnum<T>()
    {
        Array A = System.Enum.GetValues(typeof(T));
        T value = (T)A.GetValue(Random.Range(0, A.Length));
        return value;
    }

    /// <summary>
    /// prev is a position in the Enum.GetValues array, not an underlying value; with three values,
    /// 2 wraps to 0 and 0 gives 1.
    /// </summary>
    public static T GetNextEnum<T>(int prev)
    {
        Array A = System.Enum.GetValues(typeof(T));
        int next = prev;
        next = (prev + 1 < A.Length) ? next + 1 : 0;
        T value = (T)A.GetValue(next);
        return value;
    }

    public static IEnumerable<T> GetEnumValues<T>()
    {
        return (T[])Enum.GetValues(typeof(T));
    }

    public static T[] GetEnumArray<T>()
    {
        T[] _val = (T[])Enum.GetValues(typeof(T));        
        return _val;
    }


    public static T GetDefaultEnum<T>()
    {
        // Get values
        T[] _val = (T[])Enum.GetValues(typeof(T));
        // Returns the first element of Enum.GetValues, which is sorted by underlying value rather
        // than declaration order.
        return _val[0];
    }
}
