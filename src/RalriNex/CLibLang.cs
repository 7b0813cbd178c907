/*
 * Gives display text for an eGRetVal code from the language table by its numeric value, falling
 * back to the member name split into words.
 */
using Telbetec.Utils;

namespace Telbetec.RalriNex
{
	static class CLibLang
	{
		static public eGRetVal GetText(eGRetVal f_ErrVal, out string f_Text)
		{
			eGRetVal GRetVal = CLanguage.GetTextByID((uint)f_ErrVal, out f_Text);
			if (GRetVal != eGRetVal.AllOk)
			{
				f_Text = f_ErrVal.ToString();
				// On fallback the result becomes AllOk when the name converts, so callers see
				// success with the generated text. A value with no enum name prints as digits and
				// yields an empty string with the lookup's error.
				GRetVal = CLanguage.GetTextFromEnum(ref f_Text, GRetVal);
			}
			return GRetVal;
		}//GetText
	}//CLIbLang
}//namespace
