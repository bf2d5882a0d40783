using System.Windows;

using wyDay.TurboActivate;

namespace PokerShowdown_WPF
{
    /// <summary>
    /// Shown when an activated copy is no longer verified. It closes with true once a retry finds
    /// the copy genuine, and with false when the user continues as a trial (noLongerActivated is
    /// then set) or cancels.
    /// </summary>
    public partial class ReVerifyNow : Window
    {
        public bool noLongerActivated = false;

        private readonly TurboActivate ta;
        private readonly uint daysBetweenChecks;
        private readonly uint gracePeriodLength;

        public ReVerifyNow(TurboActivate ta, uint daysBetweenChecks, uint gracePeriodLength)
        {
            InitializeComponent();

            this.ta = ta;
            this.daysBetweenChecks = daysBetweenChecks;
            this.gracePeriodLength = gracePeriodLength;
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Counted as genuine the way ViewModel.CheckLicense counts it.
                IsGenuineResult gRes = ta.IsGenuine(daysBetweenChecks, gracePeriodLength, true, false);
                if (gRes == IsGenuineResult.Genuine
                    || gRes == IsGenuineResult.GenuineFeaturesChanged
                    || gRes == IsGenuineResult.InternetError)
                {
                    this.DialogResult = true;
                    return;
                }

                textBlock1.Text = "The activation could not be verified. Retry, continue as a trial, or cancel.";
            }
            catch (TurboActivateException err)
            {
                MessageBox.Show("Failed to check if activated: " + err.Message);
            }
        }

        private void OnTrialClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ta.Deactivate(false);
            }
            catch (TurboActivateException err)
            {
                MessageBox.Show("Failed to deactivate: " + err.Message);
                return;
            }

            noLongerActivated = true;
            this.DialogResult = false;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
