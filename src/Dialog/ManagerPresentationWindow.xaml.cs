using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Input;

namespace BelveNex.AMTA.Managers.Dialog
{
    /// <summary>
    /// Interaction logic for ManagerPresentationWindow.xaml
    /// </summary>
    public partial class ManagerPresentationWindow : MetroWindow
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagerPresentationWindow" /> class.
        /// </summary>
        /// <param name="usercontrol">The usercontrol.</param>
        public ManagerPresentationWindow(ManagerPresentationBase usercontrol)
        {
            InitializeComponent();

            usercontrol.ParentWindow = this;
            pnlPresentation.Children.Add(usercontrol);
        }
        #endregion

        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
                mainScrollViewer.LineDown();
            else
                mainScrollViewer.LineUp();
        }
    }
}
