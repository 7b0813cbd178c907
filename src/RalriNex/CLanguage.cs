/*
 * Maps numeric text IDs to display strings loaded lazily from a ".lang" file beside the executing
 * assembly. The first lookup fills the static dictionary, and later lookups read it directly.
 * Internal texts share the table through a 0x80000000 offset on their enum value. GetTextFromEnum
 * turns an enum name into spaced words for use when no entry exists.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
	static class CLanguage
	{
		static Dictionary<uint,string> m_StingList;

        static public eGRetVal GetTextByID(uint f_TextID, out string f_Text)
        {
            f_Text = null;
            if (m_StingList == null)
            {
                // m_StingList is created at the start of LoadTexts, before the file is opened, so
                // after a failed load later calls skip loading, find no entries and report
                // DescriptionTextNotFound.
                eGRetVal GRetVal = LoadTexts();
                if (GRetVal != eGRetVal.AllOk) return GRetVal;
            }
            try
            {
                // A missing key makes the indexer throw KeyNotFoundException, which is reported as
                // DescriptionTextNotFound.
                f_Text = m_StingList[f_TextID];
            }
            catch
            {
                return eGRetVal.DescriptionTextNotFound;
            }
            return eGRetVal.AllOk;
        }//GetText

        static public eGRetVal GetText(eInternalTexts f_TextName, out string f_Text)
        { 
            // The offset moves internal texts into the upper half of the ID range, apart from the
            // eGRetVal-based IDs used by CLibLang; for example, internal value 5 is looked up as
            // 0x80000005.
            return GetTextByID((uint)f_TextName + 0x80000000u, out f_Text); 
        }//GetText
        

        static private string GetLanguageFileName()
        {
            string FileName = Assembly.GetExecutingAssembly().Location;
            // For example, "Tool.dll" becomes "Tool.lang". The check is case-sensitive, so
            // "Tool.DLL" becomes "Tool.DLL.lang".
            if (FileName.EndsWith(".exe") || FileName.EndsWith(".dll")) FileName = FileName.Substring(0, FileName.Length - 4);
            FileName += ".lang";
            return FileName;
        }//GetLanguageFileName
        
        
        static private eGRetVal LoadTexts()
        {
            m_StingList = new Dictionary<uint, string>(901);
            CDataFile DataFile = new CDataFile();
            eGRetVal GRetVal = DataFile.OpenFile(GetLanguageFileName());
            if (GRetVal != eGRetVal.AllOk) return GRetVal;
            string Res;
            string Key;
            while (DataFile.ReadLine(out Res))
            {
                // Only lines starting with a digit are entries; all other lines are skipped.
                if (!string.IsNullOrEmpty(Res) && Res[0] >= '0' && Res[0] <= '9')
                {
                	// Support.Split returns the key text and leaves the rest in Res through ref;
                	// an entry is added only when that rest is non-empty.
                	Key = Support.Split(ref Res, new char[] { '=' });
                	if (!string.IsNullOrEmpty(Res))
                	{
	                    try
	                    {
	                        // A key that fails to parse also lands in the catch and is skipped,
	                        // and for repeated keys the first occurrence wins.
	                        m_StingList.Add(Support.ParseUInt(Key), Res);
	                    }
	                    catch (Exception) {}   // This key already exists...
                	}
                }
            }
            GRetVal = DataFile.Close();
            DataFile.Dispose();
            return GRetVal;
        }//LoadTexts
        
        
        public static eGRetVal GetTextFromEnum(ref string f_Text, eGRetVal f_PrevError)
        {
        	// Text whose first character lies outside 'A'..'z' is not treated as an enum name: it
        	// is cleared, and the caller's earlier error is returned.
        	if (f_Text[0] < 'A' || f_Text[0] > 'z')
        	{
        		f_Text = "";
        		return f_PrevError;
        	}
        	StringBuilder WorkSB = new StringBuilder(f_Text.Length * 2);
        	WorkSB.Append(f_Text);
        	bool AddSpace = false;
        	bool PrevUpper = false;
        	for (int i = 0; i < WorkSB.Length; i++)
        	{
        		char TestChar = WorkSB[i];
        		if (TestChar == '_')
        		{
        			WorkSB[i] = ' ';
        			PrevUpper = false;
        			continue;
        		}
        		if (TestChar >= 'A' && TestChar <= 'Z')
        		{
        			// A capital that follows a non-capital starts a new word, so "AllOk" becomes
        			// "All Ok".
        			if (i > 0 && !PrevUpper)
        			{
        				WorkSB.Insert(i, ' ');
        				i++;
        			}
        			AddSpace = PrevUpper;
        			PrevUpper = true;
        			continue;
        		}
        		if (AddSpace)
        		{
        			WorkSB.Insert(i, ' ');
        			i++;
        			AddSpace = false;
        		}
        		PrevUpper = false;
        	}
        	// Collapses doubled spaces. For example, "Not_Found" first becomes "Not  Found"
        	// (underscore turned into a space, plus the space inserted before F) and then "Not
        	// Found".
        	f_Text = WorkSB.ToString().Replace("  ", " ");
        	return eGRetVal.AllOk;
        }//GetTextFromEnum

    }//CLanguage
}//namespace
