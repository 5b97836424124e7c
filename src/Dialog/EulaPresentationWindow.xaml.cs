/*
 * Shows an end-user agreement in a rich text box and lets the user accept or decline it. The
 * constructor shows a loading message with both buttons disabled, then a background task picks the
 * RTF file name and hands the load back to the UI thread. There, the file next to the executable
 * replaces the message, and the buttons are enabled only if that load succeeds; otherwise two
 * problem paragraphs are shown. Accepting sets a true dialog result before closing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using BelveNex.Utilities.v10;
using BelveNex.Constructs.v10;
using BelveNex.Resources.AMTA.Managers;

namespace BelveNex.AMTA.Managers.Dialog
{
    /// <summary>
    /// Interaction logic for EulaPresentationWindow.xaml
    /// </summary>
    public partial class EulaPresentationWindow
    {
        private EULA m_ShownEula = EULA.NotSet;

        public EulaPresentationWindow(EULA eulaType)
        {
            InitializeComponent();

            // Both stay disabled until the agreement text has loaded, so it cannot be accepted
            // unseen.
            btnYes.IsEnabled = btnNo.IsEnabled = false;

            m_ShownEula = eulaType;

            Paragraph paragraph = new Paragraph();
            Run loadingMessage = new Run(R.CommonLoadingMessage);
            paragraph.Inlines.Add(loadingMessage);
            rtbEULA.Document.Blocks.Add(paragraph);

            // Only the file-name choice runs on the pool thread; the file read and all control
            // access happen inside Dispatcher.Invoke, since WPF controls may only be touched on
            // their owning thread.
            System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                {
                    string eulaShownPath = "EULA_English.rtf";
                    switch (m_ShownEula)
                    {
                        case EULA.Professional:
                            eulaShownPath = "EULA_English.rtf";
                            break;
                    }

                    Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                // Clearing first removes the loading message and leaves an empty
                                // selection, so Selection.Load fills the whole document with the
                                // RTF.
                                rtbEULA.Document.Blocks.Clear();
                                try
                                {
                                    // Reading all bytes first closes the file before the RTF is
                                    // parsed; a missing file or unreadable RTF throws into the
                                    // catch below.
                                    using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(Path.Combine(InfoManager.GetExePath(), eulaShownPath))))
                                    {
                                        rtbEULA.Selection.Load(ms, DataFormats.Rtf);
                                    }
                                    btnNo.IsEnabled = true;
                                    btnYes.IsEnabled = true;
                                }
                                catch (Exception)
                                {
                                    Paragraph problemParagraph = new Paragraph();
                                    Run problemMessage = new Run(R.EulaFileLoadProblemMessage);
                                    problemParagraph.Inlines.Add(problemMessage);
                                    rtbEULA.Document.Blocks.Add(problemParagraph);

                                    Paragraph missingParagraph = new Paragraph(new Run(R.EulaFileLoadProblemMissing));
                                    rtbEULA.Document.Blocks.Add(missingParagraph);
                                }
                            }));
                });
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws if the window was not opened with ShowDialog; the
                // catch passes that to ExceptionManager.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("BelveNex Task Administrator 10", ex);
            }
        }

        private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }
    }
}
