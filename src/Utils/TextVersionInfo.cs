using System;
using System.Diagnostics;

namespace Telbetec.Utils
{
	/// <summary>
	/// A free-text version with a single level and no parent or sub-version.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	sealed class TextVersionInfo : IVersionInfo
	{
		/// <summary>Initializes a new instance of the <see cref="TextVersionInfo" /> class.</summary>
		/// <param name="versionStr">The version.</param>
		public TextVersionInfo(string versionStr)
		{
			FullStr = versionStr;
		}

		/// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
		public override string ToString()
		{
			// Equals and GetHashCode are built on this text, so two instances are equal exactly
			// when FullStr matches, and two null FullStr values compare equal.
			return "Ver: " + FullStr;
		}

		/// <summary>Определяет равно ли текущий объект указанному объекту.</summary>
		/// <param name="obj">Объект для сравнения с текущим объектом.</param>
		/// <returns>Значение <c>true</c>, если указанный объект равен текущему объекту; в противном случае — значение <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			var ver = obj as TextVersionInfo;
			if (ver == null)
				return false;
			// Only another TextVersionInfo can be equal. Other IVersionInfo types always give
			// false.
			return this.ToString() == ver.ToString();
		}

		/// <summary>Serves as a hash function for a particular type.</summary>
		/// <returns>A hash code for the current <see cref="object"/>.</returns>
		public override int GetHashCode()
		{
			// The hash comes from the same string Equals compares, which keeps the two consistent.
			return ToString().GetHashCode();
		}

		#region Реализация IVersionInfo
		/// <summary>Gets a value indicating whether alpha characters are supported.</summary>
		/// <value><c>true</c> if supports alpha; otherwise, <c>false</c>.</value>
		public bool AlphaSupport => true;

		/// <summary>Gets the current string.</summary>
		/// <value>The current string.</value>
		public string CurrStr
			=> FullStr;

		/// <summary>Gets the full version.</summary>
		/// <value>The full version.</value>
		public string FullStr { get; }

		/// <summary>Gets the parent version.</summary>
		/// <value>The parent version.</value>
		public IVersionInfo Parent => null;

		/// <summary>Gets the sub version.</summary>
		/// <value>The sub version.</value>
		public IVersionInfo SubVer => null;

		/// <summary>Gets the <see cref="string" /> with the specified level.</summary>
		/// <value>The <see cref="string" />.</value>
		/// <param name="i">The level.</param>
		public string this[int i]
			=> (i <= 0) ? FullStr : null;

		/// <summary>Gets the current number.</summary>
		/// <value>The current number.</value>
		public int CurNum => 0;

		/// <summary>Gets the current alpha number.</summary>
		/// <value>The current alpha number.</value>
		public int CurAlpha => 0;

		/// <summary>Gets the current sub level.</summary>
		public int CurSubLevel => 0;

		/// <summary>Gets the maximum level.</summary>
		/// <value>The maximum level..</value>
		public int SubLevelCnt => 0;
		#endregion

		#region Реализация IVersionComparable
		/// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
		/// <param name="toSubLevel">To sub level.</param>
		public string ToString(int toSubLevel)
		{
			return FullStr;
		}

		public string ToString(string levelSeparator)
		{
			// Only dots are treated as level separators. Example: "1.2.3" with "-" gives "1-2-3".
			return FullStr.Replace(".", levelSeparator);
		}

		public string ToString(int toSubLevel, string levelSeparator)
		{
			return FullStr.Replace(".", levelSeparator);
		}

		public int CompareTo(IVersionInfo other, int toSubLevel)
		{
			// These versions cannot be ordered, so any sort or comparison of them throws.
			throw new NotSupportedException();
		}

		public bool Equals(IVersionInfo other, int toSubLevel)
		{
			// Level-aware equality is always false, even for the same instance. Only
			// Equals(object) matches text.
			return false;
		}

		public int CompareTo(IVersionInfo other)
		{
			throw new NotSupportedException();
		}

		public int CompareTo(string other, int toSubLevel)
		{
			throw new NotSupportedException();
		}

		public bool Equals(string other, int toSubLevel)
		{
			return false;
		}

		public int CompareTo(string other)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
