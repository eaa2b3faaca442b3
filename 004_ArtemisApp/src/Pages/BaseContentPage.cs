/*
 * A base page that takes its view model in the constructor and makes it the binding context, then
 * exposes it typed as TViewModel.
 */
using Artemis.App.Helpers;
using Microsoft.Maui.Controls;
using Artemis.App.ViewModels.Setup;
using Microsoft.Extensions.Logging;
using Artemis.Data;
using CommunityToolkit.Mvvm.Messaging;
using Artemis.App.ModelsMessages;
using Artemis.MessagesModels;
using Artemis.App.Services;

namespace Artemis.App.Pages
{
    internal abstract class BaseContentPage<TViewModel> : ContentPage where TViewModel : BaseViewModel
    {
        protected BaseContentPage(TViewModel viewModel)
        {
            base.BindingContext = viewModel;
        }

        /// <summary>
        /// This hides the base property and does not override it. The cast throws
        /// InvalidCastException if an object of another type is later put into base.BindingContext.
        /// </summary>
        protected new TViewModel BindingContext { get => (TViewModel)base.BindingContext; }
    }
}
