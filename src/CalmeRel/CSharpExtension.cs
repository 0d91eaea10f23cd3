/*
 * General helpers: enum values and counts through Enum.GetValues, null-or-empty checks for strings
 * and collections, a bounds check for list indexes, and an in-place shuffle driven by Unity's
 * random generator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalmeRel
{
    public static class CSharpExtension
    {
        public static T[] EnumArray<T>() where T : struct
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static int EnumTypeCount<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Length;
        }

        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        // Arrays and lists.
        public static bool IsNullOrEmpty(this ICollection collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static bool IsSafeIndex<T>(this IList<T> list, int index)
        {
            // A null list or a negative index gives false instead of throwing.
            return list != null && index >= 0 && index < list.Count;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            // Fisher–Yates: from the last slot down, each slot swaps with a random slot at or
            // before it; the int Random.Range excludes its maximum, hence n + 1, so for three
            // items slot 2 picks from 0 to 2 and slot 1 from 0 to 1.
            for (int n = list.Count - 1; n > 0; --n)
            {
                int other = UnityEngine.Random.Range(0, n + 1);
                T item = list[n];
                list[n] = list[other];
                list[other] = item;
            }
        }
    }
}
