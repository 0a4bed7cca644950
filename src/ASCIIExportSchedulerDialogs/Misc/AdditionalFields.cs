using ASCIIExportSсhedulerLib;

namespace ASCIIExportSchedulerDialogs.Misc
{
    /// <summary>
    /// A column of the exported files, checked when it is exported.
    /// </summary>
    public class AdditionalFields
    {
        public AdditionalFields(DataFields field, bool isChecked)
        {
            Field = field;
            Checked = isChecked;
        }

        public DataFields Field { get; }

        public bool Checked { get; set; }
    }
}
