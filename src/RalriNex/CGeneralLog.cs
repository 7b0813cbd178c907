/*
 * Formats communication and call-trace events into text lines and passes every line to the
 * abstract SendToLog, so derived classes only choose where output goes. Packet logging writes a
 * direction marker and records that direction in m_LastOperation. It adds a blank line when the
 * direction changes, then converts the payload through the optional m_DataConvertor. Call logging
 * keeps a nesting depth in m_CurrentLevel: EnterFunction raises it after writing and LeaveFunction
 * lowers it before writing, so matched pairs line up at the same indent. GenerateLogClass picks
 * the concrete logger from a config word.
 */
using System;
using System.Text;
using Telbetec.ConUtils;

namespace Telbetec.RalriNex
{
    abstract class CGeneralLog : ITextAppPacketLog, IAppCallLog, ICallInterfaceLog
    {
        /// <summary>
        /// Direction of the last packet written; the packet methods compare it to decide whether a
        /// blank separator line is needed.
        /// </summary>
        protected enum eLastLogOperation : int
        {
            lloNone = 0,
            lloSent = 1,
            lloRcv = 2,
        };

        protected eLastLogOperation m_LastOperation;
        /// <summary>
        /// Nesting depth for call tracing; each level adds two spaces of indent, and LeaveFunction
        /// never lets it drop below zero.
        /// </summary>
        protected int m_CurrentLevel;
        /// <summary>
        /// When true, the packet methods drop trailing CR and LF bytes before converting the
        /// payload to text.
        /// </summary>
        protected bool m_RemoveLastLineEd;

        /// <summary>
        /// Converts packet bytes to text; while it is null the packet methods write only the
        /// direction marker.
        /// </summary>
        protected ITextBinConvert m_DataConvertor;
        
        /// <summary>Sends content of f_DataToLog characters into output</summary>
        public abstract bool SendToLog(string f_DataToLog);

        /// <summary>Sends empty line into output</summary>
        public abstract bool FreeLineToLog();

        public abstract string GetCurrentConfig();



        /// <summary>
        /// A null or empty config yields null with AllOk, meaning no logging is wanted. The word is
        /// compared case-insensitively, so "CON" also gives a console logger, and any other word
        /// yields null with NotSupportedOperationParam.
        /// </summary>
        static public CGeneralLog GenerateLogClass(string f_ConfigValue, out eGRetVal f_RetVal)
        {
            f_RetVal = eGRetVal.AllOk;
            if (f_ConfigValue == null || f_ConfigValue == "") return null;

            f_ConfigValue = f_ConfigValue.ToLower();
            if (f_ConfigValue == "con") return new CConsoleLog(true);

            f_RetVal = eGRetVal.NotSupportedOperationParam;
            return null;
        }//GenerateLogClass


        /// <summary>
        /// Set data convertor for text logging.
        /// </summary>
        /// <param name="f_DataConvertor">new data convertor - objekt which handle transformation between binary and text data</param>
        public void SetDataConvertor(ITextBinConvert f_DataConvertor)
        {
            m_DataConvertor = f_DataConvertor;
        }//SetDataConvertor

        #region ITextAppPacketLog Members

        public virtual void ReadedLinkPacket(byte[]f_Data, int f_DataLength)
        {
            // A blank line separates a received block from the preceding sent block; consecutive
            // receives stay together without separators.
            if (m_LastOperation == eLastLogOperation.lloSent) FreeLineToLog();
            SendToLog("<-- (received)");
            m_LastOperation = eLastLogOperation.lloRcv;

            if (m_DataConvertor == null) return;

            //Removal of \0D\0A from end of string data
            if (m_RemoveLastLineEd && f_DataLength > 0)
            {
                while (f_DataLength > 0 && (f_Data[f_DataLength - 1] == 0x0A || f_Data[f_DataLength - 1] == 0x0D)) f_DataLength--;
            }

            // After trimming, for example, bytes 'O', 'K', 0x0D, 0x0A with length 4 become length
            // 2; a packet made only of line ends drops to length 0 and writes no text.
            if (f_Data != null && f_DataLength > 0)
            {
                string TextData;
                // Received packets are always converted from offset 0, unlike SentLinkPacket,
                // which passes its own start offset.
                m_DataConvertor.BinToStr(f_Data, 0, f_DataLength, out TextData);
                SendToLog(TextData);
            }
        }//ReadedLinkPacket

        public virtual void SentLinkPacket(byte[] f_Data, int f_DataStart, int f_DataLength)
        {
            // Mirror of ReadedLinkPacket: a blank line appears only when switching from receive to
            // send.
            if (m_LastOperation == eLastLogOperation.lloRcv) FreeLineToLog();
            SendToLog("--> (sent)");
            m_LastOperation = eLastLogOperation.lloSent;

            if (m_DataConvertor == null) return;

            //Removal of \0D\0A from end of string data
            if (m_RemoveLastLineEd && f_Data != null)
            {
                while (f_DataLength > 0 && (f_Data[f_DataLength - 1] == 0x0A || f_Data[f_DataLength - 1] == 0x0D)) f_DataLength--;
            }

            if (f_Data != null && f_DataLength > 0)
            {
                string TextData;
                m_DataConvertor.BinToStr(f_Data, f_DataStart, f_DataLength, out TextData);
                SendToLog(TextData);
            }
        }//SentLinkPacket

        #endregion


        #region ICallInterfaceLog Members

        /// <summary>
        /// Writes the enum member name as it is, without the language-table lookup that CLibLang
        /// performs.
        /// </summary>
        public virtual void ErrorState(eGRetVal f_GlobalErrorType)
        {
            SendToLog(f_GlobalErrorType.ToString());
        }//ICallInterfaceLog.ErrorState

        public virtual void AdditionalInfo(string f_AddDeription)
        {
            SendToLog(f_AddDeription);
        }//ICallInterfaceLog.AditionalInfo

        #endregion
 

        #region IAppCallLog Members
        
        /// <summary>
        /// Builds the indent prefix with two spaces per level, so level 3 gives six spaces and
        /// level 0 gives an empty string.
        /// </summary>
        protected virtual string GetCurrentLevelSring()
        {
            int f_CurrentLevel = m_CurrentLevel;
            StringBuilder SB = new StringBuilder(80);
            while (f_CurrentLevel > 0)
            {
                SB.Append("  ");
                f_CurrentLevel--;
            }
            return SB.ToString();
        }//GetCurrentLevelSring

        public virtual void EnterFunction(string f_FunctionName, params string[] f_Params)
        {
            // Example at level 1: EnterFunction("Open", "COM1", "9600") writes "  →Open(COM1,
            // 9600)" and raises the level to 2; with no parameters it writes "  →Open()".
            string PrependedStr = GetCurrentLevelSring() + "→" + f_FunctionName + "(";
            if (f_Params != null && f_Params.Length != 0)
            {
                for (int i = 0; i < f_Params.Length; i++)
                {
                    if (i == 0) PrependedStr += f_Params[i];
                    else PrependedStr = PrependedStr + ", " + f_Params[i];
                }
            }
            PrependedStr += ")";
            SendToLog(PrependedStr);
            // Raised after writing, so the entry line sits at the caller's depth and nested calls
            // appear indented beneath it.
            m_CurrentLevel++;
        }//ICallLog.EnterFunction

        public virtual void LeaveFunction(params string[] values)
        {
            // Lowered before the line is built so the return line aligns with its matching
            // EnterFunction line.
            if (m_CurrentLevel > 0) m_CurrentLevel--;
            string PrependedStr = GetCurrentLevelSring(); 
            if (values != null && values.Length != 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The first value is prefixed with "← = " and later ones with "← ", so values
                    // "ok" and "5" give "← = ok← 5"; with no values only the indent is written.
                    if (i == 0) PrependedStr = PrependedStr + "← = " + values[i];
                    else PrependedStr = PrependedStr + "← " + values[i];
                }
            }
            SendToLog(PrependedStr);
        }//ICallLog.LeaveFunction

        public virtual void LeaveFunction(object firstParam, params string[] values)
        {
            if (m_CurrentLevel > 0) m_CurrentLevel--;
            string PrependedStr = GetCurrentLevelSring();
            // A null first value still writes the "← = " marker with nothing after it, and each
            // extra value follows as "← value".
            if (firstParam == null) PrependedStr += "← = ";
            else PrependedStr = PrependedStr + "← = " + firstParam.ToString();
            if (values != null && values.Length != 0)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    PrependedStr = PrependedStr + "← " + values[i];
                }
            }
            SendToLog(PrependedStr);
        }//ICallLog.LeaveFunction

        public virtual void ReceivedData(string f_ReceivedData)
        {
            SendToLog(GetCurrentLevelSring() + "<-- Data: " + f_ReceivedData.ToString());
        }//ICallLog.ReceivedData
        
        public virtual void ReceivedError(string f_ReceivedError)
        {
            SendToLog(GetCurrentLevelSring() + "<-- Error: " + f_ReceivedError.ToString());
        }//ICallLog.ReceivedError
        
        #endregion

    }//CGeneralLog

    /// <summary>
    /// Console logger that writes each line through CConOut.TextToCon to standard output and
    /// reports "con" as its config word, the same word GenerateLogClass accepts.
    /// </summary>
    class CConsoleLog : CGeneralLog
    {
        public CConsoleLog(bool f_RemoveLastLineEd)
        {
        }//CConsoleLog
        
        public override bool SendToLog(string f_DataToLog)
        {
            System.Console.WriteLine(CConOut.TextToCon(f_DataToLog));
            return true;
        }//CConsoleLog.SendToLog

        /// <summary>
        /// Used by the packet methods as the separator written on a direction change.
        /// </summary>
        public override bool FreeLineToLog()
        {
            System.Console.WriteLine();
            return true;
        }//CConsoleLog.FreeLineToLog

        public override string GetCurrentConfig()
        {
            return "con";
        }//GetCurrentConfig
    }//CConsoleLog
}//namespace
