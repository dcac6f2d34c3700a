using System.Windows.Controls;

namespace TelriNia.Prirator.CRM.UserControls
{
    /// <summary>
    /// The grid the configuration page lists its setup values in.
    /// </summary>
    public class PODataGrid : DataGrid
    {
    }
}
