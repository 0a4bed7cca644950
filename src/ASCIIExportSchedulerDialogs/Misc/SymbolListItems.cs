using System.Collections.ObjectModel;

namespace ASCIIExportSchedulerDialogs.Misc
{
    /// <summary>
    /// The symbols of the task being edited.
    /// </summary>
    public class SymbolListItems : ObservableCollection<SymbolItem>
    {
    }
}
