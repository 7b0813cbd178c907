/*
 * Converts between byte arrays and strings with one Encoding, chosen by name in the constructor or
 * through SetEncoding. Failures come back as eGRetVal codes, except that an unknown encoding name
 * throws. StrToBinArray also turns '?' bytes that the encoding put in for characters it cannot
 * encode into spaces.
 */
using System;
using System.Text;

namespace Telbetec.RalriNex
{
	/// <summary>
	/// Character encoding helper classes
	/// </summary>
	sealed internal class TextBinConvertE50 : ITextBinConvert
	{
		private const Char invalidCharacterReplacement = ' ';
		private Encoding m_SystemEncoding;

    private TextBinConvertE50() {
		}

		public TextBinConvertE50( string f_ECR_Encoding ) {
			SetEncoding( f_ECR_Encoding );
		}

    #region Implementation of ITextBinConvert
    public eGRetVal BinToStr( byte[] f_Input, out string f_Output ) {
      return BinToStr( f_Input, 0, f_Input == null ? 0 : f_Input.Length, out f_Output );
    }
    public eGRetVal BinToStr( byte[] f_Input, int f_Start, int f_Len, out string f_Output ) {
      f_Output = null;

      // An empty array from the one-argument overload fails here with IntReqValueOutOfRange
      // instead of giving an empty string.
      if( f_Start < 0 || f_Len <= 0 || f_Input == null ) {
        return eGRetVal.IntReqValueOutOfRange;
      }
      try {
        f_Output = m_SystemEncoding.GetString( f_Input, f_Start, f_Len );
      }
      catch {
        return eGRetVal.UnknownError;
      }
      return eGRetVal.AllOk;
    }

    public eGRetVal BinArrayToStr( byte[] f_Input, out string f_Output ) {
			f_Output = null;

			if( f_Input == null ) {
				return eGRetVal.InvalidInputZeroData;
			}
      if (m_SystemEncoding == null) {
        return eGRetVal.InvalidCallOrder;
      }
			try {
				f_Output = m_SystemEncoding.GetString( f_Input );
			}
			catch {
				return eGRetVal.UnknownError;
			}

			return eGRetVal.AllOk;
		}

		public eGRetVal SetEncoding( string f_Encoding ) {
			try {
				m_SystemEncoding = Encoding.GetEncoding(f_Encoding);
				if (m_SystemEncoding != null) {
					return eGRetVal.AllOk;
				}
			} catch {
      }
      // Reached when the name is unknown or the lookup fails, so the public constructor throws
      // rather than returning an error code.
      throw new System.IO.InvalidDataException();
		}

		public eGRetVal StrToBinArray( string f_Input, out byte[] f_Output ) {
			f_Output = null;

			if( m_SystemEncoding == null ) {
				return eGRetVal.NotSupportedForCurrentSettings;
			}
			try {
				f_Output = m_SystemEncoding.GetBytes( f_Input );

        int pos = 0;
        // Walks input characters and output bytes in step, and counts a surrogate pair as one
        // character so that pos stays aligned. Example in ASCII: "é?" encodes to "??". The first
        // '?' came from 'é', so it becomes a space; the second is a real '?' and stays, which
        // gives " ?".
        for (int i = 0; i < f_Input.Length && pos < f_Output.Length; i++) {
          int charLen = (char.IsHighSurrogate(f_Input[i]) && i + 1 < f_Input.Length && char.IsLowSurrogate(f_Input[i + 1])) ? 2 : 1;
          int byteLen = m_SystemEncoding.GetByteCount(f_Input.ToCharArray(i, charLen));
          if (f_Output[pos] == '?' && f_Input[i] != '?') {
            for (int j = pos; j < pos + byteLen && j < f_Output.Length; j++) {
              if (f_Output[j] == '?') {
                f_Output[j] = (byte)invalidCharacterReplacement;
              }
            }
          }
          pos += byteLen;
          i += charLen - 1;
        }
      }
			catch {
				return eGRetVal.UnknownError;
			}

			return eGRetVal.AllOk;
		}
		#endregion
	}
}
