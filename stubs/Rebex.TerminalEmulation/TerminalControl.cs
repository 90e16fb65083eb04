// Stand-in for Rebex.TerminalEmulation.TerminalControl (Rebex Terminal Emulation, WinForms, paid licence):
// the members 010's SshControl uses. A plain terminal host: it keeps the screen text, cursor and options
// that 010 sets and holds the bound shell channel factory; it does no VT emulation or rendering.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Rebex.TerminalEmulation
{
    public enum AltKeyMode
    {
        Normal
    }

    public enum CursorStyle
    {
        Block
    }

    public enum ColorScheme
    {
        CgaColor
    }

    public enum SchemeColorName
    {
        TextBackground,
        TextForeground,
        TextBold,
        TextUnderline
    }

    public enum FunctionKeysMode
    {
        ANSI
    }

    public enum FunctionKey
    {
        Return
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(string rawData)
        {
            RawData = rawData;
        }

        public string RawData { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class TerminalCell
    {
        public char Character { get; set; }
    }

    public class TerminalPalette
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int index, Color color)
        {
            colors[index] = color;
        }
    }

    public class TerminalOptions
    {
        private readonly Dictionary<SchemeColorName, int> colorIndexes = new Dictionary<SchemeColorName, int>();

        public ColorScheme ColorScheme { get; set; }
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public FunctionKeysMode FunctionKeysMode { get; set; }

        public void SetColorIndex(SchemeColorName name, int index)
        {
            colorIndexes[name] = index;
        }
    }

    /// <summary>
    /// The terminal's text screen: rows of cells and a cursor.
    /// </summary>
    public class TerminalScreen
    {
        private readonly List<StringBuilder> rows = new List<StringBuilder> { new StringBuilder() };

        public int CursorLeft { get; private set; }
        public int CursorTop { get; private set; }

        public void Write(string text)
        {
            foreach (var c in text)
            {
                SetCell(CursorLeft, CursorTop, new TerminalCell { Character = c });
                CursorLeft++;
            }
        }

        public void WriteLine()
        {
            WriteLine(string.Empty);
        }

        public void WriteLine(string text)
        {
            Write(text);
            SetCursorPosition(0, CursorTop + 1);
        }

        public void SetCell(int column, int row, TerminalCell cell)
        {
            var line = Row(row);
            if (line.Length <= column)
                line.Append(' ', column - line.Length + 1);
            line[column] = cell.Character;
        }

        public void SetCursorPosition(int column, int row)
        {
            Row(row);
            CursorLeft = column;
            CursorTop = row;
        }

        private StringBuilder Row(int row)
        {
            while (rows.Count <= row)
                rows.Add(new StringBuilder());
            return rows[row];
        }
    }

    /// <summary>
    /// Sends input to the bound shell channel (this stand-in has no transport behind it).
    /// </summary>
    public class Scripting
    {
        private readonly TerminalControl terminal;

        internal Scripting(TerminalControl terminal)
        {
            this.terminal = terminal;
        }

        public void Send(string text)
        {
            terminal.SendInput(text);
        }

        public void Send(FunctionKey key)
        {
            if (key == FunctionKey.Return)
                terminal.SendInput("\r");
        }

        public void Send(ConsoleKey key, ConsoleModifiers modifiers)
        {
            var text = ((char)key).ToString();
            if ((modifiers & ConsoleModifiers.Control) != 0 && key >= ConsoleKey.A && key <= ConsoleKey.Z)
                text = ((char)(key - ConsoleKey.A + 1)).ToString();
            terminal.SendInput(text);
        }
    }

    public class TerminalControl : Control
    {
        private object channelFactory;

        public TerminalControl()
        {
            Scripting = new Scripting(this);
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler Disconnected;
        public event EventHandler<ErrorEventArgs> ProcessingError;

        public AltKeyMode AltKeyMode { get; set; }
        public CursorStyle CursorStyle { get; set; }
        public TerminalPalette Palette { get; set; } = new TerminalPalette();
        public TerminalOptions Options { get; } = new TerminalOptions();
        public TerminalScreen Screen { get; } = new TerminalScreen();
        public Scripting Scripting { get; }
        public int HistoryMaxLength { get; set; }

        /// <summary>
        /// Binds the terminal to a shell channel factory (an <c>Rebex.Net.Ssh</c> session).
        /// </summary>
        public void Bind(object shellChannelFactory)
        {
            channelFactory = shellChannelFactory ?? throw new ArgumentNullException(nameof(shellChannelFactory));
        }

        internal void SendInput(string text)
        {
            if (channelFactory == null)
                ProcessingError?.Invoke(this, new ErrorEventArgs(new InvalidOperationException("Terminal is not bound.")));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && channelFactory != null)
            {
                channelFactory = null;
                Disconnected?.Invoke(this, EventArgs.Empty);
            }

            base.Dispose(disposing);
        }
    }
}
