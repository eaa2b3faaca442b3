/*
 * Builds three parts of the home page in code: a wrapping set of statistic tiles, a settings menu
 * and a footer. No binding names a source, so each one resolves against the BindingContext the
 * views inherit from the page once they are placed in it. Property names come from nameof on
 * HomePageViewModel, so a renamed view-model member breaks the build rather than silently emptying
 * a label. Visibility, enabled state, text and commands all follow view-model properties, so these
 * views hold no state of their own.
 */
using Microsoft.Maui.Controls;
using Artemis.App.ViewModels;

namespace Artemis.App.Views;

public partial class HomePage : Base.BaseContentPage
{
    /// <summary>
    /// Eight tiles in fixed order: the first five open the stats report, the open-orders tile has
    /// its own command and navigable flag, and the last two open the personal stats. The refunds
    /// tile passes two value paths, so it shows count and value stacked.
    /// </summary>
    private View CreateStatsSection()
    {
        // Wrap lets tiles flow onto the next row when the width runs out instead of squeezing onto
        // one line.
        var section = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap };

        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsReportCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsCard)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsReportCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsOther)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsReportCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsPapersCount)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsReportCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsAvgReceipt)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsReportCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsRefundsCount), nameof(HomePageViewModel.StatsRefundsValue)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsOrdersCommand), nameof(HomePageViewModel.IsOpenOrdersNavigable), nameof(HomePageViewModel.StatsOpenOrders)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsMineCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsMyRevenue)));
        section.Children.Add(CreateStatTile(nameof(HomePageViewModel.OpenStatsMineCommand), nameof(HomePageViewModel.IsStatsNavigable), nameof(HomePageViewModel.StatsMyPapersCount)));

        return section;
    }

    /// <summary>
    /// Static because it touches no page fields; it relies only on the inherited BindingContext.
    /// Each value path adds one label in argument order, so an empty array yields a tile with no
    /// labels.
    /// </summary>
    private static View CreateStatTile(string commandPath, string isNavigablePath, params string[] valuePaths)
    {
        var tile = new Border();

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        tile.GestureRecognizers.Add(tap);

        tile.SetBinding(IsEnabledProperty, isNavigablePath);

        var content = new VerticalStackLayout();
        foreach (var valuePath in valuePaths)
        {
            var value = new Label();
            value.SetBinding(Label.TextProperty, valuePath);
            content.Children.Add(value);
        }
        tile.Content = content;

        return tile;
    }

    /// <summary>
    /// All buttons share one command and tell themselves apart by CommandParameter. One visibility
    /// flag shows or hides the whole menu.
    /// </summary>
    private View CreateSettingsNav(params string[] menuItems)
    {
        var nav = new VerticalStackLayout();
        nav.SetBinding(IsVisibleProperty, nameof(HomePageViewModel.IsSettingsNavVisible));

        foreach (var menuItem in menuItems)
        {
            // The item string is both the command parameter and the suffix of the localization
            // key, so "Backup" gives key "HomeNavBackup". The text is read once here and does not
            // follow later changes.
            var item = new Button { CommandParameter = menuItem, Text = Helpers.Loc.Get("HomeNav" + menuItem) };
            item.SetBinding(Button.CommandProperty, nameof(HomePageViewModel.NavMenuItemCommand));
            nav.Children.Add(item);
        }

        return nav;
    }

    /// <summary>
    /// Stacks, in order, the registration button, user, store, version and update-status labels,
    /// the update banner and the backup reminder.
    /// </summary>
    private View CreateFooterSection()
    {
        var footer = new VerticalStackLayout();

        var registration = new Button { Text = Helpers.Loc.Get("HomeRegister") };
        registration.SetBinding(IsVisibleProperty, nameof(HomePageViewModel.IsLicenceVisible));
        registration.SetBinding(Button.CommandProperty, nameof(HomePageViewModel.OpenRegistrationCommand));
        footer.Children.Add(registration);

        var userName = new Label();
        userName.SetBinding(Label.TextProperty, nameof(HomePageViewModel.UserInfoName));
        footer.Children.Add(userName);

        var storeName = new Label();
        storeName.SetBinding(Label.TextProperty, nameof(HomePageViewModel.StoreName));
        footer.Children.Add(storeName);

        var version = new Label();
        version.SetBinding(Label.TextProperty, nameof(HomePageViewModel.VerziaApp));
        footer.Children.Add(version);

        var updateStatus = new Label();
        updateStatus.SetBinding(Label.TextProperty, nameof(HomePageViewModel.UpdateStatusText));
        footer.Children.Add(updateStatus);

        // The banner's tap and its button run the same InstallUpdateCommand, so a tap on the
        // border around the button also installs.
        var update = new Border();
        update.SetBinding(IsVisibleProperty, nameof(HomePageViewModel.IsUpdate));
        var updateTap = new TapGestureRecognizer();
        updateTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(HomePageViewModel.InstallUpdateCommand));
        update.GestureRecognizers.Add(updateTap);
        var installUpdate = new Button { Text = Helpers.Loc.Get("HomeUpdateInstall") };
        installUpdate.SetBinding(Button.CommandProperty, nameof(HomePageViewModel.InstallUpdateCommand));
        update.Content = installUpdate;
        footer.Children.Add(update);

        // The reminder text comes from the view model. The reminder offers only the postpone
        // command.
        var backupNag = new Border();
        backupNag.SetBinding(IsVisibleProperty, nameof(HomePageViewModel.IsBackupNagVisible));
        var backupNagContent = new VerticalStackLayout();
        var backupNagText = new Label();
        backupNagText.SetBinding(Label.TextProperty, nameof(HomePageViewModel.BackupNagText));
        backupNagContent.Children.Add(backupNagText);
        var backupNagLater = new Button { Text = Helpers.Loc.Get("HomeBackupNagLater") };
        backupNagLater.SetBinding(Button.CommandProperty, nameof(HomePageViewModel.BackupNagLaterCommand));
        backupNagContent.Children.Add(backupNagLater);
        backupNag.Content = backupNagContent;
        footer.Children.Add(backupNag);

        return footer;
    }
}
