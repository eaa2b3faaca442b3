namespace Artemis.App.Views.Setup;

#pragma warning disable

public partial class SetupHomePage : global::Artemis.App.Views.Base.BaseContentPage
{
}
