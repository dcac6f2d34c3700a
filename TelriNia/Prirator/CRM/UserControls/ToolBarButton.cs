/*
 * A button with its own default style key that can be created with a reference to the toolbar that
 * generated it.
 */
using System.Windows.Controls;

namespace TelriNia.Prirator.CRM.UserControls
{
    public class ToolBarButton : Button
    {
        /// <summary>
        /// This is set only by the toolbar constructor and stays null for buttons made with the
        /// parameterless one.
        /// </summary>
        private ToolBar _parentToolBar;

        public ToolBarButton()
        {
            this.DefaultStyleKey = typeof(ToolBarButton);
        }

        public ToolBarButton(ToolBar tb)
        {
            this.DefaultStyleKey = typeof(ToolBarButton);
            this._parentToolBar = tb;
        }
    }
}
