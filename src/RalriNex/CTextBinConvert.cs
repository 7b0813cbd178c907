using System;
using System.Text;

namespace Telbetec.RalriNex
{
    /// <summary>
    /// Класс за конвертиране в байтов масив и обратно на стрингове
    /// </summary>
    /// <remarks>
    /// The encoding is set by name through Encoding.GetEncoding(...), so the
    /// conversion does not depend on the code page of the operating system.
    /// </remarks>
    internal sealed class CTextBinConvertE50 : ITextBinConvert
    {
        private char m_InvalidCharacter;
        private Encoding m_SystemEncoding;

        private CTextBinConvertE50() { }

        /// <summary>
		/// Creates the class and sets the encoding by f_ECR_Encoding.
		/// </summary>
		/// <param name="f_ECR_Encoding">Encoding name. It uses FP default names. Ex: windows-1251</param>
		public CTextBinConvertE50(string f_ECR_Encoding)
		{
			// SetEncoding throws InvalidDataException for an unknown encoding name, so the
			// constructor throws too and never leaves m_SystemEncoding unset.
			SetEncoding(f_ECR_Encoding);
			// Characters the encoding cannot map become this byte in StrToBinArray; the cast to
			// byte keeps only the low eight bits.
			m_InvalidCharacter = (char)' ';
		}

        /// <summary>
        /// Конвертира байтов масив в стринг
        /// </summary>
        /// <param name="f_Input">Входящ масив от байтове.</param>
        /// <param name="f_Output">Резултантен стринг</param>
        /// <returns>AllOk или грешка</returns>
		public eGRetVal BinToStr(byte[] f_Input, out string f_Output)
        {
            // An empty array gives IntReqValueOutOfRange here, because a zero length is rejected
            // below.
            return BinToStr(f_Input, (int)0, f_Input.Length, out f_Output);
        }

        /// <summary>
        /// Конвертира част от байтов масив в стринг
        /// </summary>
        /// <param name="f_Input">Входящ масив от байтове.</param>
        /// <param name="f_Start">Начало на конвертиране в масива.</param>
        /// <param name="f_Len">Дължина на конвертиране от масива в стринг.</param>
        /// <param name="f_Output">Резултантен стринг.</param>
        /// <returns>AllOk или грешка</returns>
        public eGRetVal BinToStr(byte[] f_Input, int f_Start, int f_Len, out string f_Output)
        {
            f_Output = null;
            // A zero length is an error and not an empty string, unlike BinArrayToStr, which
            // accepts an empty array.
            if (f_Start < 0 || f_Len <= 0 || f_Input == null)
                return eGRetVal.IntReqValueOutOfRange;

            try
            {
                // A start plus length past the end of the array throws inside GetString and is
                // reported as UnknownError.
                f_Output = m_SystemEncoding.GetString(f_Input, f_Start, f_Len);
                return eGRetVal.AllOk;
            }
            catch
            {
                return eGRetVal.UnknownError;
            }
        }


        /// <summary>
        /// Конвертира байтов масив в стринг
        /// </summary>
        /// <param name="f_Input">Входящ масив от байтове.</param>
        /// <param name="f_Output">Резултантен стринг.</param>
        /// <returns>AllOk или грешка</returns>
        public eGRetVal BinArrayToStr(byte[] f_Input, out string f_Output)
		{
			f_Output = null;
			if(f_Input == null)
				return eGRetVal.InvalidInputZeroData;
			if(m_SystemEncoding == null)
				return eGRetVal.InvalidCallOrder;

			try
			{
				f_Output = m_SystemEncoding.GetString(f_Input);
				return eGRetVal.AllOk; 
			}
			catch
			{ 
				return eGRetVal.UnknownError; 
			}
		}
        
        /// <summary>
        /// Sets encoding from set of known encodings. For available encoding names see the Windows NET Framework documentation.
        /// </summary>
        /// <param name="f_Encoding">Name of the code page in standard names.</param>
        /// <returns>AllOk or error</returns>
        public eGRetVal SetEncoding(string f_Encoding)
        {
            try
            {
                m_SystemEncoding = Encoding.GetEncoding(f_Encoding);
                if (m_SystemEncoding != null)
                    return eGRetVal.AllOk;
            }
            catch
            { }
            // Reached on any failure, so this method returns AllOk or throws and never returns an
            // error code.
            throw new System.IO.InvalidDataException();
        }

        /// <summary>
        /// Converts string to byte array using FP code page.
        /// </summary>
        /// <param name="f_Input">String to be converted.</param>
        /// <param name="f_Output">Returned byte array.</param>
        /// <returns>AllOk or error</returns>
        public eGRetVal StrToBinArray(string f_Input, out byte[] f_Output)
		{
			f_Output = null;
			if(m_SystemEncoding == null)
				return eGRetVal.NotSupportedForCurrentSettings;

			try
			{
				// Characters the encoding cannot map come out as '?'; the loop below finds those
				// bytes and replaces them with m_InvalidCharacter.
				f_Output = m_SystemEncoding.GetBytes(f_Input);
                int pos = 0;
                for (int i = 0; i < f_Input.Length && pos < f_Output.Length; i++)
                {
                    // A surrogate pair is measured as one unit, so its byte count matches what
                    // GetBytes wrote for it.
                    int charLen = (char.IsHighSurrogate(f_Input[i]) && i + 1 < f_Input.Length && char.IsLowSurrogate(f_Input[i + 1])) ? 2 : 1;
                    int byteLen = m_SystemEncoding.GetByteCount(f_Input.ToCharArray(i, charLen));
                    // A '?' byte only counts as a replacement when the source character was not a
                    // literal '?', so real question marks are kept.
                    if (f_Output[pos] == '?' && f_Input[i] != '?')
                    {
                        for (int j = pos; j < pos + byteLen && j < f_Output.Length; j++)
                        {
                            if (f_Output[j] == '?')
                                f_Output[j] = (byte)m_InvalidCharacter;
                        }
                    }
                    pos += byteLen;
                    // Skips the low surrogate already counted with its high surrogate.
                    i += charLen - 1;
                }

                return eGRetVal.AllOk;
            }
			catch
			{ 
				return eGRetVal.UnknownError; 
			}
		}
	}
}
