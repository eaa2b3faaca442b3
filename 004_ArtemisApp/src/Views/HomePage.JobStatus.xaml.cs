using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using Artemis.App.Helpers;
using Artemis.App.ModelsMessages;
using Artemis.App.Services;
using Artemis.App.ViewModels;
using Artemis.App.Views.Base;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
namespace Artemis.App.Views
{
    public partial class HomePage : BaseContentPage
    {
        /// <summary>
        /// Runs the command between the press animation and the reset, so the loading indicator is
        /// visible while the command starts. The catch puts scale, opacity and the indicator back
        /// to their resting values if an animation throws.
        /// </summary>
        private async Task AnimateButtonTapWithLoading(Frame frame, VerticalStackLayout contentStack, ActivityIndicator activityIndicator, System.Windows.Input.ICommand originalCommand, object originalCommandParameter)
        {
            try
            {
                // Phase 1: Press down
                await frame.ScaleTo(0.95, 50, Easing.CubicOut);

                // Hide content, show loading indicator
                if (contentStack != null)
                {
                    await contentStack.FadeTo(0.3, 100);
                }
                if (activityIndicator != null)
                {
                    activityIndicator.IsVisible = true;
                    activityIndicator.IsRunning = true;
                }

                // Scale back to normal while loading
                await frame.ScaleTo(1.0, 100, Easing.CubicOut);

                // Execute the navigation
                if (originalCommand?.CanExecute(originalCommandParameter) == true)
                {
                    originalCommand.Execute(originalCommandParameter);
                }

                // Small delay to show the loading state
                await Task.Delay(200);

                // Reset states (navigation might have already happened)
                if (activityIndicator != null)
                {
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                }
                if (contentStack != null)
                {
                    await contentStack.FadeTo(1.0, 150);
                }
            }
            catch
            {
                frame.Scale = 1.0;
                if (contentStack != null) contentStack.Opacity = 1.0;
                if (activityIndicator != null)
                {
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                }
            }
        }
        private async Task AnimateButtonTap(VisualElement element)
        {
            try
            {
                // Scale down
                await element.ScaleTo(0.95, 50, Easing.CubicOut);
                await Task.Delay(50);
                // Scale back up
                await element.ScaleTo(1.0, 100, Easing.CubicOut);
            }
            catch
            {
                element.Scale = 1.0;
            }
        }

        #region Protected Methods

        /// <summary>
        /// Returning true consumes the back press, so the user cannot leave the home page this way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        #endregion Protected Methods

        private void OnLight(object s, EventArgs e) { Application.Current.UserAppTheme = AppTheme.Light; Settings.AppThemePreference = 1; }
        private void OnDark(object s, EventArgs e) { Application.Current.UserAppTheme = AppTheme.Dark; Settings.AppThemePreference = 2; }
        /// <summary>
        /// Unspecified makes the app follow the system theme.
        /// </summary>
        private void OnSystem(object s, EventArgs e) { Application.Current.UserAppTheme = AppTheme.Unspecified; Settings.AppThemePreference = 0; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registers on every appearance, and the handlers are removed in OnDisappearing, so
            // the page only gets job messages while it is on screen. A job that ended while the
            // page was hidden did not lower the count, so it starts again from zero.
            lock (_runningJobsLock)
                _runningJobsCount = 0;
            WeakReferenceMessenger.Default.Register<JobStartedMessage>(this, (r, m) => OnJobStarted(m));
            WeakReferenceMessenger.Default.Register<JobFinishedMessage>(this, (r, m) => OnJobFinished(m));
            // Shows the service state on entry, because messages sent while the page was hidden
            // were not received.
            UpdateJobServiceStateUI();
            UpdateResponsiveLayout();

        }
        protected override void OnDisappearing()
        {
            WeakReferenceMessenger.Default.Unregister<JobStartedMessage>(this);
            WeakReferenceMessenger.Default.Unregister<JobFinishedMessage>(this);
            base.OnDisappearing();
        }


        private void UpdateJobServiceStateUI()
        {
            var running = App.Services?.SyncJobServiceState() == Helpers.ServiceStateEnum.Started;
            progressText.Text = running ? Properties.AppResources.StateJobServiceRunning : Properties.AppResources.StateJobServiceStopped;
            SetProgressActivity(running);
        }

        private void SetProgressActivity(bool running)
        {
            progressActivityStopIcon.IsVisible = !running;
            progressActivityRunningIcon.IsVisible = running;
        }

        /// <summary>
        /// Prefers the description and falls back to the name. Returns null when the state is null,
        /// and the caller then shows the generic running text.
        /// </summary>
        private static string JobDisplayName(JobDetailState state)
        {
            if (!string.IsNullOrWhiteSpace(state?.Description))
                return state.Description;
            return state?.Name;
        }

        /// <summary>
        /// Counts jobs that have started but not finished, so the status text stays on a running
        /// job until every one has finished. The counter is updated under a lock on the thread that
        /// sends the message, and only the UI update is moved to the main thread.
        /// </summary>
        private void OnJobStarted(JobStartedMessage m)
        {
            lock (_runningJobsLock)
                _runningJobsCount++;
            var jobName = JobDisplayName(m?.JobDetailState);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetProgressActivity(true);
                progressText.Text = string.IsNullOrWhiteSpace(jobName)
                    ? Properties.AppResources.StateJobServiceRunning
                    : string.Format(Properties.AppResources.StateJobServiceBusy, jobName);
            });
        }

        private void OnJobFinished(JobFinishedMessage m)
        {
            // Never goes below zero, so a finish message without a matching start, such as one for
            // a job that started before this page registered, does not throw the count off.
            lock (_runningJobsLock)
            {
                if (_runningJobsCount > 0)
                    _runningJobsCount--;
                // Other jobs are still running: keep showing the name of the last one that started
                // instead of going back to the service state.
                if (_runningJobsCount > 0)
                    return;
            }
            MainThread.BeginInvokeOnMainThread(UpdateJobServiceStateUI);
        }

        private void OnMenuClicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = true;
        }
    }
}
