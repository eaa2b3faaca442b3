/*
 * Sets up the sign-in page with its view model and hosts a Blazor web view whose root component
 * receives an HttpClient aimed at a configured base address.
 */
using Artemis.App.Helpers;
using Artemis.App.ViewModels.Base;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage
{
  private int SetMyWebViewBindingContextCounter = 0;
  public SignInPage(SignInViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel ?? this.AddTransient<SignInViewModel>();
		LoadUserTiles();
		SetupBackground();
		this.Loaded += OnPageLoaded;
  }

 

  protected void AddMyWebView(BlazorWebView webView)
  {
    webView.HostPage = "wwwroot/index.html";
    // Clearing first keeps repeated calls from adding a second root component.
    webView.RootComponents.Clear();
    var httpClient = new HttpClient(new HttpClientHandler());
    // The base address comes from invoking a Func<string> resolved from the MAUI services, so this
    // must run once the page has a handler.
    httpClient.BaseAddress = new Uri(Handler.MauiContext.Services.GetService<Func<string>>()());
    webView.RootComponents.Add(new RootComponent() { ComponentType = typeof(Sarah.SignInOutpage), Selector = "#app", Parameters = new Dictionary<string, object>() { { "HttpClient", httpClient } } });
    
  }
}
