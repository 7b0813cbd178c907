using System;
using System.Collections;
using System.Collections.Generic;
namespace Telbetec.Utils
{
    /// <summary>
    /// Utilities for string and arrays
    /// </summary>
    internal static class ArrayUtils
    {
        /// <summary>
        /// Obtain the count of objects in the collection.
        /// </summary>
        /// <typeparam name="T">Type of an object.</typeparam>
        /// <param name="source">List to count.</param>
        /// <returns>The number of objects in the collection.</returns>
        public static int GetCount<T>(this IEnumerable<T> source)
        {
            int l_Count = 0;
            foreach (T item in source) { l_Count++; }
            return l_Count;
        }

        /// <summary>
        /// Appends data in append to source but list is new.
        /// </summary>
        /// <typeparam name="T">Object of a list.</typeparam>
        /// <param name="source">Source list.</param>
        /// <param name="append">List to apply to the source list.</param>
        /// <returns>A new list with a combination of both.</returns>
        public static List<T> AppendNew<T>(this IEnumerable<T> source, params IEnumerable<T>[] append)
        {
            if (source == null && (append == null || append.Length < 1)) return null;
            List<T> l_Joined = new List<T>(5);
            if (source != null) l_Joined.AddRange(source);
            if (append != null) foreach (IEnumerable<T> item in append) { if (item != null) l_Joined.AddRange(item); }
            return l_Joined;
        }

        /// <summary>
        /// Null and empty strings are removed.
        /// </summary>
        /// <param name="source">List to process.</param>
        /// <returns>Source list for operation cascading.</returns>
        public static IList<string> Compress(this IList<string> source)
        {
            if (source == null) return null;
            for (int i = 0; i < source.Count; ) if (String.IsNullOrEmpty(source[i])) source.RemoveAt(i); else i++;
            return source;
        }
        /// <summary>
        /// Adds a single item to a list only if it is not null and not already in the list.
        /// </summary>
        /// <typeparam name="T">The data type of objects in a list.</typeparam>
        /// <param name="list">List to expand.</param>
        /// <param name="value">Object to be added.</param>
        public static void AddNew<T>(this IList<T> list,T value)
        {
            if (value == null) return;
            foreach (T item in list)
            {
                if (value.Equals(item)) return;
            }
            list.Add(value);
        }

        /// <summary>
        /// Obtains the last element in the list without deleting it from the list.
        /// </summary>
        /// <typeparam name="T">Generic list type.</typeparam>
        /// <param name="array">Array within which the last element is obtained.</param>
        public static T GetLast<T>(this IList<T> array)
        {
            return array[array.Count - 1];
        }

        /// <summary>
        /// Returns the length of the shortest sublist in the list.
        /// </summary>
        /// <returns>Null value if the list if empty or if one of the sublists is null.</returns>
        public static int? GetMinLength<T>(this IList<T> array) where T : class, ICollection
        {
            if (array.Count < 1 || array[0] == null) return null;
            int? l_min = array[0].Count;
            foreach (T item in array)
            {
                if (item == null) return null;
                if (l_min > item.Count) l_min = item.Count;
            }
            return l_min;
        }
        /// <summary>
        /// Returns the length of the longest sublist in the list.
        /// </summary>
        /// <returns>Null value if the list if empty or if all of the sublists are null.</returns>
        public static int? GetMaxLength<T>(this IList<T> array) where T : class, ICollection
        {
            int? l_max = null;
            foreach (T item in array)
            {
                if (item != null && (l_max == null || item.Count > l_max)) l_max = item.Count;
            }
            return l_max;
        }
        /// <summary>
        /// Compares contents of two arrays.
        /// </summary>
        /// <typeparam name="T">The generic type of arrays.</typeparam>
        /// <param name="a1">First array.</param>
        /// <param name="a2">Second array.</param>
        /// <returns>True if the elements of arrays are the same (equal), otherwise False.</returns>
        public static bool Equals1D<T>(this IList<T> a1, IList<T> a2)
        {
            if (a1 == a2) return true;
            if (a1 == null || a2 == null) return false;
            if (a1.Count != a2.Count) return false;
            EqualityComparer<T> l_Comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Count; i++)
            {
                if (!l_Comparer.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }
        /// <summary>
        /// Converts the parameters of this function to an array of given generic type.
        /// </summary>
        /// <typeparam name="T">The generic type of the output array.</typeparam>
        /// <param name="data">Data to create the array from.</param>
        /// <returns>Array containing 0,1 and more elements.</returns>
        public static T[] ToArray<T>(params T[] data)
        {
            return data;
        }
        /// <summary>
        /// Gets an element and returns the default value if the index is out of range.
        /// </summary>
        public static T SafeGetValueAt<T>(this T[] array, int position)
        {
            if (array == null || position < 0 || position >= array.Length) return default(T);
            return array[position];
        }
        /// <summary>
        /// Gets an element and returns the default value if the index is out of range.
        /// </summary>
        public static T SafeGetValueAt<T>(this T[] array, int position, T defaultValue)
        {
            if (array == null || position < 0 || position >= array.Length) return defaultValue;
            return array[position];
        }
        public static T[] CloneSingle<T>(this T[] array)
        {
            if (array == null) return null;
            T[] clone = new T[array.Length];
            for (int i = 0; i < array.Length; i++) { clone[i] = array[i]; }
            return clone;
        }

        /// <summary>
        /// Obtains a portion of the array
        /// </summary>
        /// <param name="array">The array to get a portion of.</param>
        /// <param name="start">The index to start with.</param>
        /// <param name="length">The number of elements to export.</param>
        /// <returns>A new array containing subset.</returns>
        public static T[] GetPart<T>(this T[] array, int start, int length)
        {
            if (start < 0 || start >= array.Length) throw new ArgumentOutOfRangeException("start");
            if (start + length > array.Length) throw new ArgumentOutOfRangeException("length");
            T[] part = new T[length];
            for (int i = 0; i < length; i++)
            {
                part[i] = array[start];
                start++;
            }
            return part;
        }

        public static T[] Append<T>(this T[] first, params T[] append)
        {
            if (first == null || first.Length == 0) return CloneSingle(append);
            if (append == null || append.Length == 0) return CloneSingle(first);

            T[] joined = new T[first.Length + append.Length];
            int i = 0;
            for (; i < first.Length; i++) { joined[i] = first[i]; }
            for (int j = 0; j < append.Length; j++)
            {
                joined[i] = append[j];
                i++;
            }
            return joined;
        }
        public static byte XorToByte(this byte[] data)
        {
            return XorToByte(data, 0, data.Length);
        }
        public static byte XorToByte(this byte[] data, int start, int length)
        {
            byte xorByte = 0;
            for (int i = start; i < start + length; i++) { xorByte ^= data[i]; }
            return xorByte;
        }
        public static int SumValues(this byte[] data)
        {
            return SumValues(data, 0, data.Length);
        }
        public static int SumValues(this byte[] data, int start, int length)
        {
            int sum = 0;
            for (int i = start; i < start + length; i++) { sum += data[i]; }
            return sum;
        }
    }
}
