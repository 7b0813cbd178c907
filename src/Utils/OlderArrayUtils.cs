using System;

namespace Telbetec.Utils
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:Classes should be able to be divided up to reduce coupling", Justification = "<Ожидание>")]
	static class ArrayUtils
	{
		#region GetPart
		/// <summary>Gets the part.</summary>
		/// <param name="array">Source array.</param>
		/// <param name="idx">Part start index.</param>
		/// <param name="cnt">Length of the part. If less than zero the distance to the end of the source array.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Проверка аргументов открытых методов на NULL", Justification = "<Ожидание>")]
		public static T[] GetPart<T>(this T[] array, int idx, int cnt = -1)
		{
			// idx must address an existing element, so an empty source always throws, even with
			// cnt 0.
			if (idx < 0 || idx >= array.Length)
				throw new ArgumentOutOfRangeException(nameof(idx));

			if (cnt < 0)
				cnt = array.Length - idx;

			// The result always has cnt elements. Positions past the source end keep the default
			// value: for 5 items, idx 3, cnt 4 gives [a3, a4, default, default].
			T[] dstArray = new T[cnt];
			for (int i = idx; i < array.Length && i < (idx + cnt); i++)
				dstArray[i - idx] = array[i];

			return dstArray;
		}

		/// <summary>Gets the part.</summary>
		/// <param name="queue">Source quue.</param>
		/// <param name="idx">Part start index.</param>
		/// <param name="cnt">Length of the part. If less than zero the distance to the end of the source queue.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Проверка аргументов открытых методов на NULL", Justification = "<Ожидание>")]
		public static T[] GetPart<T>(this System.Collections.Generic.Queue<T> queue, int idx, int cnt = -1)
		{
			if (idx < 0 || idx >= queue.Count)
				throw new ArgumentOutOfRangeException(nameof(idx));

			if (cnt < 0)
				cnt = queue.Count - idx;

			T[] dstQue = new T[cnt];
			// ToArray lists the items in dequeue order, so idx 0 is the head.
			T[] items = queue.ToArray();
			for (int i = idx; i < items.Length && i < (idx + cnt); i++)
			{
				dstQue[i - idx] = items[i];
			}

			return dstQue;
		}
		#endregion
		#region Inserted
		/// <summary>The inserted array.</summary>
		/// <param name="array">The array.</param>
		/// <param name="inserted">The inserted.</param>
		/// <param name="idx">The idx.</param>
		public static void Inserted<T>(ref T[] array, T inserted, int idx)
		{
			// idx is not checked and must lie between 0 and the original length. Elements from idx
			// onward shift right by one.
			Array.Resize(ref array, array.Length + 1);

			for (int i = array.Length - 1; i > idx; i--)
			{
				array[i] = array[i - 1];
			}

			array[idx] = inserted;
		}

		/// <summary>The inserted array.</summary>
		/// <param name="array">The array.</param>
		/// <param name="inserted">The inserted.</param>
		/// <param name="idx">The idx.</param>
		public static void Inserted<T>(ref T[] array, T[] inserted, int idx)
		{
			// idx is clamped to 0 through Length, so an out-of-range index inserts at the start or
			// the end.
			if (idx < 0)
				idx = 0;
			else if (idx > array.Length)
				idx = array.Length;

			Array.Resize(ref array, array.Length + inserted.Length);

			// Elements are moved from back to front so none is overwritten before it is moved. For
			// example, [a,b,c] with [x,y] at 1 gives [a,x,y,b,c].
			for (int i = array.Length - inserted.Length; i > idx; i--)
			{
				array[i + inserted.Length - 1] = array[i - 1];
			}

			for (int i = 0; i < inserted.Length; i++)
			{
				array[idx + i] = inserted[i];
			}
		}

		/// <summary>The inserted list.</summary>
		/// <param name="list">The list.</param>
		/// <param name="inserted">The inserted.</param>
		/// <param name="idx">The idx.</param>
		public static void Inserted<T>(ref System.Collections.Generic.List<T> list, T[] inserted, int idx)
		{
			// idx is clamped to 0 through Count, as in the array overload.
			if (idx < 0)
				idx = 0;
			else if (idx > list.Count)
				idx = list.Count;

			list.InsertRange(idx, inserted);
		}
		#endregion
	}
}
