using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Telbetec.Utils
{
	/// <summary>
	/// A dotted version such as "1.2b.3" held as a chain of nodes, one per part: this node's number
	/// and letter suffix, SubVer for the rest and Parent back up. Equality and hash go by ToString,
	/// order by CompareTo, so "1.02" and "1.2" compare as 0 yet are not Equal.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	sealed class VersionInfo : IVersionInfo, IEquatable<IVersionInfo>, IEquatable<VersionInfo>
	{
		/// <summary>Initializes a new instance of the <see cref="VersionInfo"/> class.</summary>
		/// <param name="versionStr">The version.</param>
		/// <param name="supportAlpha">The Support alpha characters.</param>
		/// <exception cref="ArgumentNullException">version</exception>
		public VersionInfo(string versionStr, bool supportAlpha)
		{
			// An empty string also throws ArgumentNullException; an empty part, as in "1..2" or
			// ".1", fails later while parsing.
			if (string.IsNullOrEmpty(versionStr))
				throw new ArgumentNullException("versionStr");

			// These must be set before SetVersion: the child node built there reads FullStr and
			// CurSubLevel from this node, and SetCurVersion reads AlphaSupport.
			Parent = null;
			FullStr = versionStr;
			CurSubLevel = 0;
			AlphaSupport = supportAlpha;

			SetVersion(versionStr);
		}

		/// <summary>Initializes a new instance of the <see cref="VersionInfo"/> class.</summary>
		/// <param name="versionStr">The version.</param>
		/// <exception cref="ArgumentNullException">version</exception>
		public VersionInfo(string versionStr) : this(versionStr, false) { }

		/// <summary>Initializes a new instance of the <see cref="VersionInfo"/> class.</summary>
		/// <param name="parent">The parent.</param>
		/// <param name="versionStr">The version.</param>
		/// <param name="supportAlpha">The AlphaSupport.</param>
		private VersionInfo(IVersionInfo parent, string versionStr, bool supportAlpha)
		{
			Parent = parent;
			// A child shares the root's full string and sits one level deeper; AlphaSupport is
			// passed down so every part parses alike.
			FullStr = parent.FullStr;
			CurSubLevel = parent.CurSubLevel + 1;
			AlphaSupport = supportAlpha;
			SetVersion(versionStr);
		}

		/// <summary>Sets this version.</summary>
		/// <param name="versionStr">The version.</param>
		private void SetVersion(string versionStr)
		{
			try
			{
				// Parses this node's part and keeps the text after the first '.'; a child is built
				// only for a non-empty rest, so "1." ends the chain with no extra level.
				versionStr = SplitVerStr(versionStr);

				if (!string.IsNullOrEmpty(versionStr))
				{
					SubVer = new VersionInfo(this, versionStr, AlphaSupport);
				}
			}
			finally
			{
				// The child has run its own constructor already, so its count is final here: the
				// root of "1.2.3" gets 2, the last node 0.
				if (SubVer != null)
				{
					SubLevelCnt = SubVer.SubLevelCnt + 1;
				}
				else
				{
					SubLevelCnt = 0;
				}
			}
		}

		/// <summary>Splits the version string.</summary>
		/// <param name="versionStr">The version string.</param>
		/// <returns>The residue or <c>null</c> if not exist.</returns>
		private string SplitVerStr(string versionStr)
		{
			int i = versionStr.IndexOf('.');

			if (i < 0)
			{
				SetCurVersion(versionStr);
				return null;
			}
			SetCurVersion(versionStr.Substring(0, i));
			return versionStr.Remove(0, i + 1);
		}

		/// <summary>Sets the current version.</summary>
		/// <param name="curVerInfo">The current version information.</param>
		private void SetCurVersion(string curVerInfo)
		{
			int pos = curVerInfo.Length;

			if (AlphaSupport)
			{
				// Backs off over trailing letters so "12rc" splits into number "12" and suffix
				// "rc"; the loop stops on the first non-letter from the end and ++pos steps past
				// it.
				while (pos > 0)
				{
					--pos;
					char chr = curVerInfo[pos];

					// Only ASCII A to Z and a to z count as letters; the characters between 'Z'
					// and 'a' do not.
					if (chr < 'A' || chr > 'z' || (chr < 'a' && chr > 'Z'))
						break;
				}
				++pos;
			}

			// Without alpha support pos is the whole length, so the suffix is empty (CurAlpha 0)
			// and a part holding letters fails in int.Parse.
			CurAlpha = GetAlphaVer(curVerInfo.Remove(0, pos));

			CurNum = int.Parse(curVerInfo.Substring(0, pos));

			// The part is kept as written, only lowercased, so "1.02" prints as "1.02" while it
			// compares like "1.2".
			CurrStr = curVerInfo.ToLower();
		}

		/// <summary>Gets the alpha version.</summary>
		/// <param name="characterVersion">The character version.</param>
		/// <returns>The alpha version.</returns>
		private static int GetAlphaVer(string characterVersion)
		{
			// No suffix gives 0, which ranks below any letter.
			if (string.IsNullOrEmpty(characterVersion))
				return 0;

			characterVersion = characterVersion.ToLower();
			int ver = 0;

			foreach (var chr in characterVersion)
			{
				// Base-30 places with a=1 to z=26: "b" is 2, "rc" is 18*30+3 = 543, so a longer
				// suffix outranks a shorter one ("aa" is 31, "z" 26).
				ver *= 30;
				if (chr < 'a' || chr > 'z')
					throw new ArgumentException(characterVersion);
				ver += chr - 'a' + 1;
			}

			return ver;
		}

		/// <summary>Returns a <see cref="string"/> that represents this instance.</summary>
		/// <returns>A <see cref="string"/> that represents this instance.</returns>
		public override string ToString()
		{
			return ToString(-1, ".");
		}

		/// <summary>Определяет равно ли текущий объект указанному объекту.</summary>
		/// <param name="obj">Объект для сравнения с текущим объектом.</param>
		/// <returns>Значение <c>true</c>, если указанный объект равен текущему объекту; в противном случае — значение <c>false</c>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Проверка аргументов открытых методов на NULL", Justification = "<Ожидание>")]
		public override bool Equals(object obj)
		{
			// An object that is not an IVersionInfo, or null, gives false.
			return Equals(this, obj as IVersionInfo);
		}

		/// <summary>Serves as a hash function for a particular type.</summary>
		/// <returns>A hash code for the current <see cref="object"/>.</returns>
		public override int GetHashCode()
		{
			// Hashes the same string Equals compares, so equal versions hash alike.
			return ToString().GetHashCode();
		}

		/// <summary>Equalses the specified a.</summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		public static bool Equals(IVersionInfo a, IVersionInfo b)
		{
			// Both operands are typed IVersionInfo, so == here compares references and does not
			// reach the VersionInfo operators below, which call back into this method.
			if (a == b)
				return true;
			if (a == null || b == null)
				return false;
			// Text equality: the digits as written and the parent prefix count, AlphaSupport does
			// not.
			return string.Equals(a.ToString(), b.ToString());
		}

		#region Properties
		/// <summary>Gets a value indicating whether alpha characters are supported.</summary>
		/// <value><c>true</c> if supports alpha; otherwise, <c>false</c>.</value>
		public bool AlphaSupport { get; }

		/// <summary>Gets the current string.</summary>
		/// <value>The current string.</value>
		public string CurrStr { get; private set; }

		/// <summary>Gets the full version string.</summary>
		/// <value>The full version string.</value>
		public string FullStr { get; }

		/// <summary>Gets the parent version.</summary>
		/// <value>The parent version.</value>
		public IVersionInfo Parent { get; }

		/// <summary>Gets the sub version.</summary>
		/// <value>The sub version.</value>
		public IVersionInfo SubVer { get; private set; }

		/// <summary>Gets the <see cref="System.String"/> with the specified level.</summary>
		/// <value>The <see cref="System.String"/>.</value>
		/// <param name="i">The level.</param>
		public string this[int i]
		{
			get
			{
				// i counts levels below this node, not from the root; past the last level gives
				// null, and 0 or a negative i gives this node's own part.
				IVersionInfo ver = this;
				while (i > 0)
				{
					if (ver.SubVer == null)
						return null;
					ver = ver.SubVer;
					--i;
				}
				return ver.CurrStr;
			}
		}

		/// <summary>Gets the current number.</summary>
		/// <value>The current number.</value>
		public int CurNum { get; private set; }

		/// <summary>Gets the current alpha number.</summary>
		/// <value>The current alpha number.</value>
		public int CurAlpha { get; private set; }

		/// <summary>Gets the current sub level.</summary>
		public int CurSubLevel { get; }

		/// <summary>Gets the maximum level.</summary>
		/// <value>The maximum level..</value>
		public int SubLevelCnt { get; private set; }
		#endregion
		#region IVersionComparable

		/// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
		/// <param name="toSubLevel">To sub level.</param>
		public string ToString(int toSubLevel)
		{
			return ToString(toSubLevel, ".");
		}

		/// <summary>Returns a <see cref="string" /> that represents this instance without parent.</summary>
		/// <param name="levelSeparator">The level separator.</param>
		public string ToString(string levelSeparator)
		{
			return ToString(-1, levelSeparator);
		}

		/// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
		/// <param name="toSubLevel">To sub level.</param>
		/// <param name="levelSeparator">The level separator.</param>
		public string ToString(int toSubLevel, string levelSeparator)
		{
			string result = null;

			{
				var curVersionInfo = this.Parent;
				// Only for a negative level are the ancestors prefixed, in parentheses: node "2"
				// of "1.2.3" gives "(1).2.3".
				if (toSubLevel < 0)
				{
					while (curVersionInfo != null)
					{
						if (result == null)
							result = curVersionInfo.CurrStr;
						else
							result = curVersionInfo.CurrStr + levelSeparator + result;
						curVersionInfo = curVersionInfo.Parent;
					}
					if (result != null)
						result = "(" + result + ")";
				}
			}

			{
				IVersionInfo curVersionInfo = this;
				while (curVersionInfo != null)
				{
					if (result == null)
						result = curVersionInfo.CurrStr;
					else
						result = result + levelSeparator + curVersionInfo.CurrStr;
					// The level is counted from the root and is inclusive: the root of "1.2.3"
					// with 1 gives "1.2", with 0 gives "1".
					if (toSubLevel >= 0 && curVersionInfo.CurSubLevel >= toSubLevel)
						break;
					curVersionInfo = curVersionInfo.SubVer;
				}
			}

			return result;
		}

		/// <summary>Tests whether two instances are the same objects.</summary>
		/// <param name="other">Other Version.</param>
		public bool Equals(VersionInfo other)
		{
			return Equals(this, other);
		}

		/// <summary>Tests whether two instances are the same objects.</summary>
		/// <param name="other">Other Version.</param>
		public bool Equals(IVersionInfo other)
		{
			return Equals(this, other);
		}

		/// <summary>Compares instances full version.</summary>
		/// <param name="other">Other Version.</param>
		public int CompareTo(IVersionInfo other)
		{
			return CompareTo(other, -1);
		}

		/// <summary>Compares instances full version.</summary>
		/// <param name="other">Other Version.</param>
		public int CompareTo(string other)
		{
			if (other == null)
				throw new ArgumentNullException("other");
			// The string is always parsed with alpha support, so a letter suffix in it is accepted
			// and also turns on suffix comparison below; an empty string throws
			// ArgumentNullException from the constructor.
			return CompareTo(new VersionInfo(other, true), -1);
		}

		/// <summary>Compares instances version to "toSubLevel" level.</summary>
		/// <param name="other">Other Version.</param>
		/// <param name="toSubLevel">To sub level.</param>
		public int CompareTo(IVersionInfo other, int toSubLevel)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// Only the sign matters; the value is the difference of the parts, e.g. 5 against 2
			// gives 3.
			int cmpNum = CurNum - other.CurNum;
			if (cmpNum != 0)
				return cmpNum;

			// Suffixes count when either side supports them; a side without support has CurAlpha
			// 0.
			if (this.AlphaSupport || other.AlphaSupport)
			{
				cmpNum = CurAlpha - other.CurAlpha;
				if (cmpNum != 0)
					return cmpNum;
			}

			// Stops once this level reaches toSubLevel, counted from the root: "1.2.3" and "1.2.4"
			// are equal up to level 1.
			if (toSubLevel >= 0 && this.CurSubLevel >= toSubLevel)
				return 0;

			if (SubVer != null && other.SubVer != null)
				return SubVer.CompareTo(other.SubVer, toSubLevel);
			if (SubVer == null && other.SubVer == null)
				return 0;
			// A missing level ranks lower: "1.2" is less than "1.2.0".
			return SubVer == null ? -1 : 1;
		}

		/// <summary>Tests whether two instances are the same objects.</summary>
		/// <param name="other">Other Version.</param>
		/// <param name="toSubLevel">To sub level.</param>
		public bool Equals(IVersionInfo other, int toSubLevel)
		{
			// Goes by CompareTo, so "1.02" equals "1.2" here, unlike Equals(object).
			return CompareTo(other, toSubLevel) == 0;
		}

		/// <summary>Compares instances version to "toSubLevel" level.</summary>
		/// <param name="other">Other Version.</param>
		/// <param name="toSubLevel">To sub level.</param>
		public int CompareTo(string other, int toSubLevel)
		{
			if (other == null)
				throw new ArgumentNullException("other");
			return CompareTo(new VersionInfo(other, true), toSubLevel);
		}

		/// <summary>Tests whether two instances are the same objects.</summary>
		/// <param name="other">Other Version.</param>
		/// <param name="toSubLevel">To sub level.</param>
		public bool Equals(string other, int toSubLevel)
		{
			return CompareTo(other, toSubLevel) == 0;
		}
		#endregion
		#region Comparable
		#region VersionInfo Type
		/// <summary>
		/// Operator ==.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator ==(VersionInfo a, VersionInfo b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Operator !=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator !=(VersionInfo a, VersionInfo b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Operator ==.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator ==(VersionInfo a, IVersionInfo b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Operator !=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator !=(VersionInfo a, IVersionInfo b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Operator ==.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator ==(IVersionInfo a, VersionInfo b)
		{
			return Equals(a, b);
		}

		/// <summary>
		/// Operator !=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator !=(IVersionInfo a, VersionInfo b)
		{
			return !Equals(a, b);
		}

		/// <summary>
		/// Operator &gt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >(VersionInfo a, VersionInfo b)
		{
			// Two nulls count as equal, so > and < give false and >= and <= true for them; with
			// one null, CompareTo throws, NullReferenceException for a null left side and
			// ArgumentNullException for a null right side.
			if (Equals(a, b)) return false;
			return a.CompareTo(b) > 0;
		}

		/// <summary>
		/// Operator &lt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <(VersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return false;
			return a.CompareTo(b) < 0;
		}

		/// <summary>
		/// Operator &gt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >(VersionInfo a, IVersionInfo b)
		{
			if (Equals(a, b)) return false;
			return a.CompareTo(b) > 0;
		}

		/// <summary>
		/// Operator &lt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <(VersionInfo a, IVersionInfo b)
		{
			if (Equals(a, b)) return false;
			return a.CompareTo(b) < 0;
		}

		/// <summary>
		/// Operator &gt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >(IVersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return false;
			return a.CompareTo(b) > 0;
		}

		/// <summary>
		/// Operator &lt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <(IVersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return false;
			return a.CompareTo(b) < 0;
		}

		/// <summary>
		/// Operator &gt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >=(VersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) >= 0;
		}

		/// <summary>
		/// Operator &lt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <=(VersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) <= 0;
		}

		/// <summary>
		/// Operator &gt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >=(VersionInfo a, IVersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) >= 0;
		}

		/// <summary>
		/// Operator &lt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <=(VersionInfo a, IVersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) <= 0;
		}

		/// <summary>
		/// Operator &gt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >=(IVersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) >= 0;
		}

		/// <summary>
		/// Operator &lt;=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <=(IVersionInfo a, VersionInfo b)
		{
			if (Equals(a, b)) return true;
			return a.CompareTo(b) <= 0;
		}
		#endregion
		#endregion
	}
}
