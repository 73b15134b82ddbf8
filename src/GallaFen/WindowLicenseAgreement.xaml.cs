/**
 * File:	WindowLicenseAgreement.xaml.cs
 * 
 * Window per la gestione della visualizzazione della licenza e della accettazione della stessa
 * 
 */

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EventLoggerAndDebug;

namespace GallaFen
{
    /// <summary>
    /// Interaction logic for WindowLicenseAgreement.xaml
    /// </summary>
    public partial class WindowLicenseAgreement : Window
    {
        /// <summary>
        /// Loads the agreement page and starts with the box unticked and the accept button
        /// disabled.
        /// </summary>
        public WindowLicenseAgreement(string AgreementFile)
        {
            InitializeComponent();
            Init(AgreementFile);
        }

        private void ButtonChiudi_Click(object sender, RoutedEventArgs e)
        {
            // Answering No keeps the window open; Yes closes it with a false result, which
            // declines the agreement.
            if (MessageBoxWindow.Show(
                "Se non si accetta l'accordo di licenza non sarà possibile utilizzare il software. " +
                "Si desidera uscire?"
                , Utility._titleWin
                , MessageBoxButton.YesNo
                , MessageBoxImage.Question
                , MessageBoxResult.OK) == MessageBoxResult.No)
                return;
            this.DialogResult = false;
            this.Close();
        }

        private void ButtonAccetta_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// Accept stays enabled only while the agreement box is ticked.
        /// </summary>
        private void CheckBoxAgree_Checked(object sender, RoutedEventArgs e)
        {
            this.ButtonAgree.IsEnabled = true;
        }

        private void CheckBoxAgree_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ButtonAgree.IsEnabled = false;
        }

        private void Init(string AgreementFile)
        {
            // The Uri constructor needs an absolute path; a relative one throws before the
            // existence check.
            Uri uri = new Uri(AgreementFile);
            // A missing file shows an error, but the window still opens with an empty browser.
            if (File.Exists(AgreementFile))
            {
                // solo per i testi html
                WebBrowser1.Navigate(uri);
            }
            else
                MessageBoxWindow.Show("Unable to find file in " + AgreementFile, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

            this.CheckBoxAgree.IsChecked = false;
            this.ButtonAgree.IsEnabled = false;
        }
    }
}
