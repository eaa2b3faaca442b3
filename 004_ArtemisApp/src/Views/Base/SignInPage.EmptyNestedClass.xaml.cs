/*
 * Adds an empty private nested class to the sign-in page partial class; it holds no fields and
 * does no work.
 */
using System.Runtime.CompilerServices;
using Artemis.App.Services;
using Callisto.Api.Core;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Console = System.Console;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage
{
    private sealed partial class fd
{
    /// <summary>
    /// Takes no arguments and sets nothing up.
    /// </summary>
    public fd()
    {
    }
}
}
