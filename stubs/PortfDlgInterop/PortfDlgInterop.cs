// STAND-IN for PortfDlgInterop, the interop assembly of the host's symbol picker: a COM dialog of the trading
// platform, which is not here. It holds just the members that EditTaskModelView calls. Its dialog is a small
// modal Windows Forms window in which the user types the symbols, one a line:
//     name, data feed, exchange, category number
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PortfDlgInterop
{
    public struct PDM_SymbolInfo
    {
        public string Name;
        public string DataFeed;
        public string Exchange;
        public int Category;
    }

    public enum tagTSCATEGORIES_
    {
        TSCATEGORY_Xtra = 18
    }

    public enum ESelectSymbolDlgType
    {
        SelectSymbol_NewTree
    }

    public enum ESelectSymbolStartPage
    {
        Last_Page
    }

    public enum ESelectSymbolModalRes
    {
        SelectSymbol_OK,
        SelectSymbol_Cancel
    }

    public interface ISelectedSymbolList
    {
        uint Count();
        PDM_SymbolInfo Get(uint index);
    }

    public class CSelectedSymbolList : ISelectedSymbolList
    {
        private readonly List<PDM_SymbolInfo> _symbols = new List<PDM_SymbolInfo>();

        public void Add(PDM_SymbolInfo symbol)
        {
            _symbols.Add(symbol);
        }

        public uint Count()
        {
            return (uint)_symbols.Count;
        }

        public PDM_SymbolInfo Get(uint index)
        {
            return _symbols[(int)index];
        }
    }

    public class CSelectSymbolDialog
    {
        private CSelectedSymbolList _symbols = new CSelectedSymbolList();

        /// <summary>
        /// The symbols the dialog starts with.
        /// </summary>
        public void SetSelectedSymbols(CSelectedSymbolList symbols)
        {
            _symbols = symbols;
        }

        /// <summary>
        /// The symbols chosen in the dialog.
        /// </summary>
        public ISelectedSymbolList GetSymbols()
        {
            return _symbols;
        }

        /// <summary>
        /// Shows the dialog modal to the window hwnd (none for 0), on an STA thread of its own.
        /// </summary>
        public ESelectSymbolModalRes Show(int hwnd, ESelectSymbolDlgType dlgType, ESelectSymbolStartPage startPage)
        {
            var result = ESelectSymbolModalRes.SelectSymbol_Cancel;
            var thread = new Thread(() => result = ShowDialog(hwnd));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }

        private ESelectSymbolModalRes ShowDialog(int hwnd)
        {
            using (var form = new Form { Text = "Select Symbols", Width = 460, Height = 320, MinimizeBox = false, MaximizeBox = false })
            {
                var symbolsBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
                symbolsBox.Lines = Enumerable.Range(0, (int)_symbols.Count())
                    .Select(i => _symbols.Get((uint)i))
                    .Select(s => string.Join(", ", s.Name, s.DataFeed, s.Exchange, s.Category)).ToArray();
                var hint = new Label { Text = "One symbol a line: name, data feed, exchange, category number", Dock = DockStyle.Top };
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.AddRange(new Control[] { cancel, new Button { Text = "OK", DialogResult = DialogResult.OK } });
                form.Controls.AddRange(new Control[] { symbolsBox, hint, buttons });
                form.CancelButton = cancel;

                DialogResult result = hwnd == 0 ? form.ShowDialog() : form.ShowDialog(new OwnerWindow(hwnd));
                if (result != DialogResult.OK)
                {
                    return ESelectSymbolModalRes.SelectSymbol_Cancel;
                }
                _symbols = new CSelectedSymbolList();
                foreach (string line in symbolsBox.Lines)
                {
                    string[] parts = line.Split(',').Select(p => p.Trim()).ToArray();
                    int category;
                    if (parts.Length == 4 && parts[0].Length > 0 && int.TryParse(parts[3], out category))
                    {
                        _symbols.Add(new PDM_SymbolInfo { Name = parts[0], DataFeed = parts[1], Exchange = parts[2], Category = category });
                    }
                }
                return ESelectSymbolModalRes.SelectSymbol_OK;
            }
        }

        private class OwnerWindow : IWin32Window
        {
            public OwnerWindow(int hwnd)
            {
                Handle = new IntPtr(hwnd);
            }

            public IntPtr Handle { get; }
        }
    }
}
