using Artemis.App.ViewModels.Base;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Artemis.Shared;

namespace Artemis.App.Views.Base;

public partial class SignInPage : BaseContentPage {
}
