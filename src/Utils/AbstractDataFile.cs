using System;

using Telbetec.RalriNex;

namespace Telbetec.Utils
{
    /// <summary>
    /// A generic interface of all data files. Provides additional helper functions.
    /// </summary>
    internal abstract class AbstractDataFile : IDisposable
    {
        #region Public operations

        public abstract eGRetVal OpenFile(string f_FileName);
        
        /// <summary>
        /// Reads the whole string of a data file to memory.
        /// </summary>
        public abstract bool ReadWholeStr(out string f_Data);

        /// <summary>
        /// Reads the whole string of a data file to memory, splits it into lines and returns the array of lines.
        /// </summary>
        public virtual bool ReadWholeArray(out string[] f_DataLines)
        {
            // The output stays null whenever false is returned.
            f_DataLines = null;
            string l_DataString;
            if (!ReadWholeStr(out l_DataString)) return false;
            try
            {
                // Any exception from splitting, such as a null string reported as read, gives
                // false.
                f_DataLines = SplitStringToLines(l_DataString);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Splits a string that contains new line characters to a string[] array
        /// </summary>
        /// <param name="f_InputString">String that contains new line characters</param>
        /// <returns>Splited string array</returns>
        public static string[] SplitStringToLines(string f_InputString)
        {
            // Blank lines are dropped and trailing breaks removed, so "a\r\n\r\nb\n" gives
            // {"a","b"}. A leading break still yields an empty first element, and empty input
            // yields one empty element.
            f_InputString = f_InputString.Replace("\r\n", "\n");
            f_InputString = f_InputString.Replace('\r', '\n');
            while (f_InputString.IndexOf("\n\n") >= 0) f_InputString = f_InputString.Replace("\n\n", "\n");
            while (f_InputString.EndsWith("\n", StringComparison.Ordinal)) f_InputString = f_InputString.Substring(0, f_InputString.Length - 1);
            return f_InputString.Split('\n');
        }
        public abstract eGRetVal Close();
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// The result of Close is ignored here.
        /// </summary>
        public virtual void Dispose()
        {
            Close();
        }
        #endregion
    }

}
