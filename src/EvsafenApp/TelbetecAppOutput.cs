/*
 * Declares the data-table and communication contracts, their separator and info-text enums, and a
 * console progress reporter. CommProgressInfo tracks one open function call at a time, the nesting
 * level of operation blocks and a progress maximum. It turns StartFunction/EndFunction pairs,
 * progress positions and blocks into indented text passed to abstract output methods.
 * CommProgressInfoCon writes that text to the console, and m_FreeLinesCount records whether the
 * cursor sits after a partial function line, after an in-place progress line, or after some number
 * of blank lines. This lets progress overwrite itself with a carriage return and keeps finished
 * results separated by a blank line.
 */
using System;
using System.Text;
using Telbetec.ConUtils;
using System.ComponentModel;

namespace Telbetec.EvsafenApp
{
  internal interface ICommInt : Telbetec.RalriNex.ICommLib, IDisposable
  {
    Telbetec.RalriNex.eGRetVal StartTest(string param);
  }

  /// <summary>
  /// Inherits from IDataSource and IDataDestination, which both declare GetHeader(out string) with
  /// the same signature, so one implementation serves both.
  /// </summary>
  public interface IDataTable : IDataSource, IDataDestination
  {
    new bool SetDataMode(bool f_IsSource);
  }

  public interface IDataTableCore
  {
    bool OpenTable(string f_TableName);
    bool CloseTable();
    eSeparatorsError SetSeparator(eSeparatorType f_SeparatorType, string f_NewSeparator);
    eSeparatorsError GetSeparator(eSeparatorType f_SeparatorType, out string f_Separator);
  }

  public interface IDataSource : IDataTableCore, IDisposable
  {
    bool GetHeader(out string f_Header);
    bool GetDataCount(out int f_DataCount);
    bool GetDataLine([System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")] out string f_RecordIndex, [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "0#")] out string f_RecordData);
    bool GetIdToClearList([System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "0#")] out string f_IdsToClear);
  }

  public interface IDataDestination : IDataTableCore, IDisposable
  {
    bool GetHeader(out string f_Header);
    bool SetHeader(string f_Header);
    void SetDataCount(int f_DataCount);
    bool SetDataLine(string f_RecordIndex, string f_RecordData);

    Exception LastError { get; }
  }

  public enum eSeparatorType
  {
    ItemSeparator,
    LineSeparator,
    StringSeparator,
    DecimalSeparator,
    ThousandSeparator,
  }

  public enum eSeparatorsError
  {
    OK,
    ReadOnly,	// can not write separators
    CharacterOnly,	// only one character is accepted
    NotSupported,	// unknown separator type
  }

  public enum eInfoText
  {
    EcrName,
    Operation,
    TableName,
    EcrInfoHeader,
    EcrInfoData
  }

  public interface ICommProgressInfo
  {
    void InfoText(eInfoText f_TextType, string f_Text);
    void StartFunction(string f_Function, string f_Param, bool f_InitFnct);
    void EndFunction(string f_RetVal, bool f_IsError, bool f_IsWarning);
    void EndFunction();
    void SetupProgressCount(Int32 f_Count);
    void DisplayProgress(Int32 f_ActPos);
    void StartOperationBlock(string f_BlockName);
    void EndOperationBlock();
    void EnterFinallyBlock();
    void DisplayError(string f_ErrorText, bool f_Warning);
  }

  internal abstract class CommProgressInfo : ICommProgressInfo
  {
    /// <summary>
    /// Name and parameter of the call opened by StartFunction; they are null once EndFunction has
    /// run, which is how StartFunction detects an unclosed call.
    /// </summary>
    protected string m_FunctionName;
    protected string m_FunctionParam;
    protected readonly bool m_DisplayAllFunctions;
    protected readonly bool m_DisplayProgress = true;
    protected bool m_InitializationFunction;
    protected Int32 m_ProgressMaxCount;
    /// <summary>
    /// Nesting depth of operation blocks; each level indents lines by two spaces.
    /// </summary>
    protected Int32 m_BlockLevel;
    protected Int32 m_FreeLinesCount;	// -2 not on comm. line, -1 progress dipl. on the comm. line  0 no blank lines after 'line' progress  1 one blank line ...
    protected abstract void DisplayLine(string f_DisplayLine, bool f_NewLine);
    protected abstract void DisplayProgress(StringBuilder f_ProgressLine);
    public abstract void EnterFinallyBlock();
    public abstract void DisplayError(string f_ErrorText, bool f_Warning);
    protected abstract void ProcessError(string f_Function, string f_ErrorText, bool f_Warning);
    public abstract void InfoText(eInfoText f_TextType, string f_Text);
    public abstract void SetErrorFileName(string f_FileName);
    // **********************
    protected virtual void DisplayLine(Int32 f_IdentLevel, string f_DisplayLine, bool f_NewLine)
    {
      // Empty text is passed on without indentation, so blank lines carry no trailing spaces.
      if (String.IsNullOrEmpty(f_DisplayLine))
      {
        DisplayLine(null, f_NewLine);
        return;
      }
      // A level of 0 means the current block level, so callers pass 0 to follow the nesting and
      // cannot request an explicit zero indent here.
      if (f_IdentLevel == 0)
        f_IdentLevel = m_BlockLevel;
      StringBuilder blanks = new StringBuilder(80);
      while (f_IdentLevel-- > 0)
        blanks.Append("  ");
      blanks.Append(f_DisplayLine);

      DisplayLine(blanks.ToString(), f_NewLine);
    }
    protected virtual void DisplayStartFunction(string f_FunctionName, string f_Param) { }
    protected virtual void DisplayEndFunction(StringBuilder f_DisplayText, bool f_IsError)
    {
      DisplayLine(0, f_DisplayText.ToString(), true);
    }
    // **********************
    public virtual void StartFunction(string f_Function, string f_Param, bool f_InitFnct)
    {
      // An earlier call that was never ended is closed first and reported as a warning, with "???"
      // as its result.
      if (m_FunctionName != null)
        EndFunction("???", false, true);
      m_FunctionName = f_Function;
      m_FunctionParam = (f_Param != null) ? f_Param : "";
      m_InitializationFunction = f_InitFnct;
      if (m_DisplayAllFunctions || m_InitializationFunction)
      {
        if (m_FunctionName != null)
          DisplayStartFunction(f_Function, m_FunctionParam);
      }
    }
    public virtual void EndFunction(string f_RetVal, bool f_IsError, bool f_IsWarning)
    {
      // Ordinary calls are shown only for initialization functions or when all functions are
      // displayed; errors and warnings are shown whenever a call is open.
      if ((m_DisplayAllFunctions || m_InitializationFunction) || f_IsError || f_IsWarning)
      {
        if (m_FunctionName != null)
        {
          StringBuilder displayText = new StringBuilder(80);
          displayText.Append(m_FunctionName);
          if (m_FunctionParam != null)
          {
            displayText.Append('(');
            displayText.Append(m_FunctionParam);
            displayText.Append(')');
          }
          else
            displayText.Append("()");
          // ProcessError receives "Name(param)" before the result is appended, with the result
          // passed separately as the error text.
          if (f_IsError || f_IsWarning)
            ProcessError(displayText.ToString(), f_RetVal, f_IsWarning);

          if (f_RetVal != null)
          {
            displayText.Append(" == ");
            displayText.Append(f_RetVal);
          }
          DisplayEndFunction(displayText, f_IsError || f_IsWarning);
        }
      }
      // These are cleared whether or not anything was displayed, so the next StartFunction sees no
      // open call.
      m_FunctionName = null;
      m_FunctionParam = null;
    }
    public virtual void EndFunction()
    {
      EndFunction(null, false, false);
    }
    // **********************
    public virtual void SetupProgressCount(Int32 f_Count)
    {
      m_ProgressMaxCount = f_Count;
    }
    public virtual void DisplayProgress(Int32 f_ActPos)
    {
      StringBuilder displayText = new StringBuilder(80);

      Int32 blankCount = m_BlockLevel;
      while (blankCount-- > 0)
        displayText.Append("  ");
      displayText.Append("Q:");
      displayText.Append(f_ActPos);
      // With no maximum set (zero or less), only the position is shown; a position past the
      // maximum gets blanks instead of a percentage.
      if (m_ProgressMaxCount > 0)
      {
        if (m_ProgressMaxCount < f_ActPos)
          displayText.Append("           ");
        else
        {
          displayText.Append(" (");
          // The percentage is kept in hundredths and widened to 64 bits so position times 10000
          // cannot overflow; e.g. position 1 of 3 gives 10000/3 = 3333, printed as "33.33 %".
          Int64 percent = unchecked((Int64)f_ActPos) * 10000L;
          percent /= m_ProgressMaxCount;
          displayText.Append(percent / 100L);
          displayText.Append('.');
          displayText.Append((percent % 100L) / 10L);
          displayText.Append(percent % 10L);
          displayText.Append(" %)");
        }
      }

      DisplayProgress(displayText);
    }
    public virtual void StartOperationBlock(string f_BlockName)
    {
      // Writes a blank line and the block name at the outer level, then a blank line after raising
      // the level, so the lines that follow are indented one step deeper.
      DisplayLine(m_BlockLevel, null, true);
      DisplayLine(m_BlockLevel, f_BlockName, true);
      m_BlockLevel++;
      DisplayLine(m_BlockLevel, null, true);
    }
    public virtual void EndOperationBlock()
    {
      DisplayLine(m_BlockLevel, null, true);
      // The level never goes below zero, so an unmatched EndOperationBlock leaves it at zero.
      if (m_BlockLevel > 0)
        m_BlockLevel--;
      DisplayLine(m_BlockLevel, null, true);
    }
  }	// CommProgressInfo

  internal sealed class CommProgressInfoCon : CommProgressInfo
  {
    private string m_DisplayTableName;
    private string m_DisplayOperation;
    private string m_DisplayEcrName;
    private string[] m_DevInfoHeader;
    private string[] m_DevInfoData;
    private Char m_DevInfoSplitChar = '\t';
    // **********************
    protected override void DisplayLine(string f_DisplayLine, bool f_NewLine)
    {
      // A negative state means the cursor is still on a partial function or progress line, so that
      // line is finished first when a new line is wanted.
      if (f_NewLine && m_FreeLinesCount < 0)
      {
        Console.WriteLine();
        m_FreeLinesCount = 0;
      }

      Console.WriteLine(f_DisplayLine);

      // Afterwards the state counts trailing blank lines: text resets it to 0, and an empty line
      // adds one to a negative state taken as -1; e.g. after a progress line (-1), an empty line
      // leaves 0.
      if (m_FreeLinesCount < 0)
        m_FreeLinesCount = -1;

      if (String.IsNullOrEmpty(f_DisplayLine))
        m_FreeLinesCount++;
      else
        m_FreeLinesCount = 0;
    }
    protected override void DisplayProgress(StringBuilder f_ProgressLine)
    {
      if (f_ProgressLine == null)
        return;

      // The carriage return sends the cursor to the line start, so new progress text overwrites
      // the previous one, or the partial function line, in place.
      if (m_FreeLinesCount < 0)
        f_ProgressLine.Insert(0, '\r');

      Console.Write(f_ProgressLine.ToString());
      m_FreeLinesCount = -1;
    }
    protected override void DisplayStartFunction(string f_FunctionName, string f_Param)
    {
      Console.Write(f_FunctionName);
      Console.Write("(");
      if (f_Param != null)
        Console.Write((f_Param != null) ? f_Param : "");
      // The opening text is left without a closing parenthesis or line end; DisplayEndFunction
      // later rewrites the whole line.
      m_FreeLinesCount = -2;	// not on comm. line
    }
    protected override void DisplayEndFunction(StringBuilder f_DisplayText, bool f_IsError)
    {
      string convertedText = ConsoleOut.TextToCon(f_DisplayText.ToString());
      f_DisplayText.Length = 0;
      f_DisplayText.Append(convertedText);
      // After a start line, '\r' overwrites it with the full "Name(param) == result" text;
      // otherwise blank lines are added until one exists, e.g. from a progress line (-1) a single
      // call ends that line and writes one blank line, leaving 1.
      if (m_FreeLinesCount == -2)
        f_DisplayText.Insert(0, '\r');
      else
        while (m_FreeLinesCount < 1)
          DisplayLine(0, null, true);

      // Passed with f_NewLine false so no extra line break is inserted before the text.
      DisplayLine(0, f_DisplayText.ToString(), false);
    }

    public override void EnterFinallyBlock()
    {
      // Ensures at least one blank line before what follows, finishing any partial line first.
      while (m_FreeLinesCount < 1)
        DisplayLine(0, null, true);
    }
    public override void DisplayError(string f_ErrorText, bool f_Warning)
    {
      while (m_FreeLinesCount < 1)
        DisplayLine(0, null, true);
      DisplayLine(0, f_ErrorText, true);

      // The error is reported with a null function name; in this class ProcessError does nothing.
      ProcessError(null, f_ErrorText, f_Warning);
    }
    protected override void ProcessError(string f_Function, string f_ErrorText, bool f_Warning)
    {
    }
    public override void InfoText(eInfoText f_TextType, string f_Text)
    {
      switch (f_TextType)
      {
      case eInfoText.EcrName: m_DisplayEcrName = f_Text; break;
      case eInfoText.Operation: m_DisplayOperation = f_Text; break;
      case eInfoText.TableName: m_DisplayTableName = f_Text; break;
      // Split by m_DevInfoSplitChar (tab by default); a later SetDevInfoSplitChar affects only
      // texts received afterwards.
      case eInfoText.EcrInfoData: m_DevInfoData = f_Text.Split(m_DevInfoSplitChar); break;
      case eInfoText.EcrInfoHeader: m_DevInfoHeader = f_Text.Split(m_DevInfoSplitChar); break;
      }

      switch (f_TextType)
      {
      case eInfoText.EcrName:
      case eInfoText.Operation:
      case eInfoText.TableName:
        // The title line prints only once all three values are non-empty, and it prints again
        // whenever any of them is set later.
        if (!String.IsNullOrEmpty(m_DisplayEcrName) && !String.IsNullOrEmpty(m_DisplayOperation) && !String.IsNullOrEmpty(m_DisplayTableName))
        {
          // Uses the two-argument DisplayLine, so info lines are not indented by block level.
          DisplayLine("\"" + m_DisplayEcrName + "\" " + m_DisplayTableName + " /" + m_DisplayOperation, true);
          DisplayLine("", true);
        }
        break;

      case eInfoText.EcrInfoData:
      case eInfoText.EcrInfoHeader:
        // Data and header may arrive in either order; the table prints once both are present.
        if (m_DevInfoData != null && m_DevInfoHeader != null)
        {
          Int32 i;
          Int32 maxLength = 0;
          // Header names are padded to the longest one so the " = " signs line up; data items
          // beyond the header count get no name but the same padding.
          for (i = 0; i < m_DevInfoHeader.Length; i++)
            if (maxLength < m_DevInfoHeader[i].Length)
              maxLength = m_DevInfoHeader[i].Length;
          i = 0;
          StringBuilder line = new StringBuilder(80);
          while (i < m_DevInfoData.Length)
          {
            line.Length = 0;
            if (i < m_DevInfoHeader.Length)
              line.Append(m_DevInfoHeader[i]);
            // An item with empty data is skipped entirely, its header name included.
            if (String.IsNullOrEmpty(m_DevInfoData[i]))
            {
              i++;
              continue;
            }
            while (line.Length < maxLength)
              line.Append(' ');
            line.Append(" = ");
            if (i < m_DevInfoData.Length)
              line.Append(ConsoleOut.TextToCon(m_DevInfoData[i]));
            i++;
            DisplayLine(line.ToString(), true);
          }
          // Data is dropped after printing while the header is kept, so each new data text prints
          // once against the stored header.
          m_DevInfoData = null;
        }
        break;
      }
    }

    public void SetDevInfoSplitChar(Char f_DevInfoSplitChar)
    {
      m_DevInfoSplitChar = f_DevInfoSplitChar;
    }

    public override void SetErrorFileName(string f_FileName)
    {
    }
  }	// CommProgressInfoCon
}	// namespace
