/*
 * Shows a progress window whose throbber text comes from FileReader and whose theme follows the
 * Outlook theme read from the registry. ShowDialog shows the window fully transparent and arms a
 * one-shot timer that makes it opaque after the registry's ProgressDialogDelay. It then blocks in
 * a nested dispatcher loop until Close exits that loop. Close stops and disposes the timer under
 * the same lock that ShowDialog uses to create it. Errors in setup or showing are reported to the
 * ControlActivityHandler, not thrown.
 */
using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.ControlLibraries.UserDialogs.Controls;
using Obrabex.ControlLibraries.UserDialogs.Utils;
using Obrabex.Libraries.Registrar.ThemeKeys;
using System;
using System.Threading;
using System.Windows;

namespace Obrabex.ControlLibraries.UserDialogs
{
    public partial class ThrobberDialog : Window
    {
        private readonly IControlService _controlService;

        private readonly object _timerLock = new object();
        /// <summary>
        /// Initial timer has infinite due time and period, so it never fires, but Close can still
        /// stop and dispose it even if ShowDialog never ran.
        /// </summary>
        private Timer _timer = new Timer(e => { }, null, Timeout.Infinite, Timeout.Infinite);

        public ThrobberDialog(IControlService controlService)
        {
            InitializeComponent();
            _controlService = controlService;
            try
            {
                SetAnalysis();
                ConfigureBrandingFromRegistry();
            }
            catch (Exception ex)
            {
                // A failure in text or theme setup leaves the window constructed, with whatever
                // text and resources were in place.
                controlService.ControlActivityHandler.ActivityOccurred(ControlActivity.Exceptional(ex));
            }
        }

        public void SetAnalysis()
        {
            Throbber.ThrobberText = _controlService.FileReader["Analysing"];
        }

        public void SetEncrypting()
        {
            Throbber.ThrobberText = _controlService.FileReader["Encrypting"];
        }

        public void SetExtracting()
        {
            Throbber.ThrobberText = _controlService.FileReader["GenericExportExtracting"];
        }

        public enum Skin
        {
            Dark,
            Light
        }

        /// <summary>
        /// Static, so the last skin applied by any instance is shared by all of them.
        /// </summary>
        public static Skin SelectedSkin { get; set; } = Skin.Light;

        public void ShowDialog(IntPtr parentWindowHandle)
        {
            WindowUtils.CenterInOwner(this, parentWindowHandle);
            ShowDialog();
        }

        public void ShowDialog()
        {
            try
            {
                lock (_timerLock)
                {
                    // Replaces the initial timer under the lock so Close cannot dispose it halfway
                    // through the swap. A delay of 2 seconds gives a due time of 2000 ms. The
                    // infinite period makes it fire once.
                    _timer = new Timer(e =>
                    {
                        try
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                Opacity = 100;
                            }));
                            // Disarms the timer once the window has been revealed.
                            _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                        catch (ObjectDisposedException)
                        {
                            // The timer may already have been disposed by Close; nothing left to do then.
                        }
                    }, null, (int)TimeSpan.FromSeconds(_controlService.EsiRegistry.LocalMachineSwitch().ProgressDialogDelay).TotalMilliseconds, Timeout.Infinite);
                }

                // The window is shown but invisible, so operations that end before the delay close
                // it without it ever appearing.
                Opacity = 0;
                Show();
            }
            catch (Exception ex)
            {
                _controlService.ControlActivityHandler.ActivityOccurred(ControlActivity.Exceptional(ex));
            }
            // Runs even when showing failed, and blocks the caller until ExitAllFrames in Close
            // ends this loop.
            System.Windows.Threading.Dispatcher.Run();
        }

        public new void Close()
        {
            lock (_timerLock)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Dispose();
            }

            // Close may be called from another thread, and both the frame exit and base.Close
            // have to run on the window's own thread.
            Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.Threading.Dispatcher.ExitAllFrames();
                // Skips base.Close when the window is not visible.
                if (IsVisible)
                {
                    base.Close();
                }
            }));
        }

        public void ConfigureBrandingFromRegistry()
        {
            var officeSettings = new OfficeSettings();
            // Any theme other than Dark gives the light skin.
            ChangeSkin(officeSettings.OutlookThemeRegistry() == OutlookTheme.Dark ? Skin.Dark : Skin.Light);
        }

        private void ChangeSkin(Skin newSkin)
        {
            SelectedSkin = newSkin;

            // Clearing first keeps the other skin's dictionaries from lingering. It also drops any
            // resources the window itself defined.
            Resources.Clear();
            Resources.MergedDictionaries.Clear(); 
            if (SelectedSkin == Skin.Dark)
            {
                ApplyDarkskin();
            }
            else if (SelectedSkin == Skin.Light)
            {
                ApplyLightSkin();
            }
        }

        private void ApplyLightSkin()
        {
            AddResourceDictionary(new Uri("pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Light/ControlsLight.xaml", UriKind.Absolute));
            AddResourceDictionary(new Uri("pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Icons/ObrabexLogoLight.xaml", UriKind.Absolute));
        }

        private void ApplyDarkskin()
        {
            AddResourceDictionary(new Uri("pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Dark/ControlsDark.xaml", UriKind.Absolute));
            AddResourceDictionary(new Uri("pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Icons/ObrabexLogoDark.xaml", UriKind.Absolute));

        }

        private void AddResourceDictionary(Uri src)
        {

            // When keys clash, WPF uses the dictionary added last.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = src });

        }
    }
}
