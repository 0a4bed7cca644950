using System;
using System.Runtime.Serialization;

namespace ASCIIExportSсhedulerLib
{
    /// <summary>
    /// A symbol of a task, with the data to export for it and when it was last exported.
    /// </summary>
    [DataContract]
    public class InstrumentForExport
    {
        public InstrumentForExport(string name, string dataFeed, string exchange, string categoryEx, int fields, DateTime lastExport)
        {
            Name = name;
            DataFeed = dataFeed;
            Exchange = exchange;
            CategoryEx = categoryEx;
            Fields = fields;
            LastExport = lastExport;
        }

        [DataMember] public string Name { get; set; }
        [DataMember] public string DataFeed { get; set; }
        [DataMember] public string Exchange { get; set; }
        [DataMember] public string CategoryEx { get; set; }

        /// <summary>
        /// Bits of the data to export: 1, 2, 4 ask tick, minute, day; 16, 32, 64 bid; 256, 512, 1024 trade.
        /// </summary>
        [DataMember] public int Fields { get; set; }

        [DataMember] public DateTime LastExport { get; set; }
    }
}
