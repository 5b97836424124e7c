/*
 * Base user control for panels hosted in a window; it holds a reference to that host window so the
 * panel's handlers can set its dialog result and close it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveNex.AMTA.Managers.Dialog
{
    public class ManagerPresentationBase : UserControl
    {
        private static DependencyProperty ParentWindowProperty;
        /// <summary>
        /// Gets or sets the parent window.
        /// </summary>
        /// <value>The parent window.</value>
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }

        /// <summary>
        /// Registers ParentWindow with default metadata, so its value is null until the hosting
        /// window assigns itself.
        /// </summary>
        static ManagerPresentationBase()
        {
            FrameworkPropertyMetadata parentWindowMetadata = new FrameworkPropertyMetadata();
            ParentWindowProperty = DependencyProperty.Register("ParentWindow",
                          typeof(Window),
                          typeof(ManagerPresentationBase),
                          parentWindowMetadata);
        }
    }
}
