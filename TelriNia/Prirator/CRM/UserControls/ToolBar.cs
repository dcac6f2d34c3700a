/*
 * An items control whose generated item containers are toolbar buttons, styled by its own default
 * style key.
 */
using System.Windows.Controls;
using System.Windows;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class ToolBar : ItemsControl
    {
        public ToolBar()
        {
            this.DefaultStyleKey = typeof(ToolBar);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each generated button gets a reference to this toolbar.
            return new ToolBarButton(this);
        }
    }
}
