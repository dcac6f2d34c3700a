/*
 * Code-behind for the merge page: on Loaded it creates a MainViewModel and makes it the
 * DataContext, and the button handlers then act on that one instance. Count and Merge both need at
 * least one match field that is enabled and checked. Merge also stops once the view model reports
 * Expired, and otherwise resets its paging and counter state before retrieval starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using Power_Merge.ViewModels;

namespace Power_Merge
{
    public partial class MainPage : UserControl
    {
        #region  private variables
        /// <summary>
        /// Stays null until UserControl_Loaded runs, so every click handler relies on Loaded having
        /// fired first.
        /// </summary>
        MainViewModel _viewModel = null;
        #endregion
        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Merge button click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMergeButton_Click(object sender, RoutedEventArgs e)
        {
            // An expired trial blocks merging before the field check; the view model's own message
            // is shown when it has one, else a fixed text.
            if (_viewModel.Expired)
            {
                if (!string.IsNullOrEmpty(_viewModel.Message))
                    MessageBox.Show(_viewModel.Message, "Alert", MessageBoxButton.OK);
                else
                    MessageBox.Show("Trial date expired.", "Alert", MessageBoxButton.OK);
                return;
            }
            // && binds tighter than ||, so a field counts only when it is enabled and checked; an
            // option that is checked but disabled does not allow the merge.
            if (!(_viewModel.IsEmailEnabled && _viewModel.IsEmailChecked || _viewModel.IsFirstNameEnabled && _viewModel.IsFirstNameChecked || _viewModel.IsLastNameEnabled && _viewModel.IsLastNameChecked || _viewModel.IsAccountNameEnabled && _viewModel.IsAccountNameChecked))
            {
                MessageBox.Show("Please select a matching option to merge records.");
            }
            else
            {
                // Clears state left by any earlier run, so retrieval starts with no paging cookie
                // and zero counts.
                _viewModel.moreRecords = true;
                _viewModel.retrieveType = 2;
                _viewModel.totalRecordsOf = 0;
                _viewModel.pagingCookie = null;
                _viewModel.startTime = DateTime.Now;
                _viewModel.mergeableRecordsCount = 0;
                _viewModel.RetreiveSelectedViewRecords();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the JavaScript function CloseWindow on the hosting browser page.
            HtmlPage.Window.Invoke("CloseWindow");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = new MainViewModel();
            this.DataContext = _viewModel;

        }

        private void btnCount_Click(object sender, RoutedEventArgs e)
        {
            if (!(_viewModel.IsEmailEnabled && _viewModel.IsEmailChecked || _viewModel.IsFirstNameEnabled && _viewModel.IsFirstNameChecked || _viewModel.IsLastNameEnabled && _viewModel.IsLastNameChecked || _viewModel.IsAccountNameEnabled && _viewModel.IsAccountNameChecked))
                MessageBox.Show("Please select a matching option to merge records.");
            else
            {
                _viewModel.CheckForDuplicateRecords();
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
