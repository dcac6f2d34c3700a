/*
 * A styled separator control that ignores mouse hit testing, so clicks pass through to what lies
 * beneath it.
 */
using System.Windows.Controls;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class VerticalToolBarSeparator : Control
    {
        public VerticalToolBarSeparator()
        {
            this.DefaultStyleKey = typeof(VerticalToolBarSeparator);
            this.IsHitTestVisible = false;
        }
    }
}
