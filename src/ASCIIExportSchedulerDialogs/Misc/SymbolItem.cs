using System;
using ASCIIExportSсhedulerLib;

namespace ASCIIExportSchedulerDialogs.Misc
{
    /// <summary>
    /// A symbol of the task being edited. Two items of the same symbol are equal.
    /// </summary>
    public class SymbolItem
    {
        private const string CategoryPrefix = "TSCATEGORY_";

        public SymbolItem(InstrumentForExport instrument)
            : this(instrument.Name, instrument.DataFeed, instrument.Exchange, instrument.CategoryEx)
        {
            Fields = instrument.Fields;
            LastExport = instrument.LastExport;
        }

        /// <param name="category">The host's name of the category (tagTSCATEGORIES_).</param>
        public SymbolItem(string name, string dataFeed, string exchange, string category)
        {
            SymbolName = name;
            SymbolDataFeed = dataFeed;
            SymbolExchange = exchange;
            CategoryEx = category;
            LastExport = DateTime.MinValue;
        }

        public string SymbolName { get; }

        public string SymbolDataFeed { get; }

        public string SymbolExchange { get; }

        /// <summary>
        /// The host's name of the category, as the task keeps it.
        /// </summary>
        public string CategoryEx { get; }

        /// <summary>
        /// The category as the list shows it and the exported files are named: without the host's prefix.
        /// </summary>
        public string SymbolCategory
        {
            get { return CategoryEx.StartsWith(CategoryPrefix) ? CategoryEx.Substring(CategoryPrefix.Length) : CategoryEx; }
        }

        /// <summary>
        /// Bits of the data to export: 1, 2, 4 ask tick, minute, day; 16, 32, 64 bid; 256, 512, 1024 trade.
        /// </summary>
        public int Fields { get; set; }

        public DateTime LastExport { get; }

        public override bool Equals(object obj)
        {
            var other = obj as SymbolItem;
            return other != null && other.SymbolName == SymbolName && other.SymbolDataFeed == SymbolDataFeed
                && other.SymbolExchange == SymbolExchange && other.CategoryEx == CategoryEx;
        }

        public override int GetHashCode()
        {
            return string.Join("|", SymbolName, SymbolDataFeed, SymbolExchange, CategoryEx).GetHashCode();
        }
    }
}
