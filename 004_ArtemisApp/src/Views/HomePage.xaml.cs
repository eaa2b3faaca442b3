/*
 * Lays out the home page by the width of its content area. One pass measures the navigation tiles
 * and the statistics tiles. It then picks one or two main columns, three or two navigation
 * columns, large or compact tile styles, and the wide or narrow statistics grid. A pass runs when
 * pageContent changes size, and also after statistics-related view-model property changes,
 * coalesced through the Dispatcher; a running flag drops nested calls raised while the pass
 * changes sizes. Measured tile widths are kept in fields and feed the next pass, so a layout can
 * settle over more than one pass. The backup run-now button switches between compact and full by
 * its row width, the backup tiles reserve room for it, and each navigation tile tap plays a press
 * animation before its original command runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Artemis.App.Components;
using Artemis.App.ViewModels;
using Artemis.App.Views.Base;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Artemis.App.Views
{
    public partial class HomePage : BaseContentPage
    {
        /// <summary>Šířka řádku, pod kterou se tlačítko „Zálohu spustit teď“ přepne na kompaktní verzi.</summary>
        private const double BackupRunNowCompactWidth = 480d;
        /// <summary>Maximální šířka sloupců obsahu (obsah stránky, status, statistiky).</summary>
        private const double ContentColumnMaxWidth = 800d;
        /// <summary>Odsazení obsahu stránky na každé straně.</summary>
        private const double PageContentPadding = 12d;
        /// <summary>Vnitřní okraj karty statistik.</summary>
        private const double StatsCardPadding = 12d;
        /// <summary>StatsTilesWide: 4 dlaždice vedle sebe.</summary>
        private const int StatsWideColumns = 4;
        /// <summary>
        /// Horizontal spacing between the four wide statistics tiles; NeededGridWidth adds it three
        /// times, once for each gap between four columns.
        /// </summary>
        private const double StatsWideColumnSpacing = 10d;
        /// <summary>Rezerva pro zaokrouhlení layoutu.</summary>
        private const double StatsFitReserve = 6d;
        /// <summary>Náhradní potřebná šířka širokých statistik, pokud ji nelze změřit.</summary>
        private const double StatsWideFallbackWidth = 730d;
        /// <summary>Mezera mezi velkými dlaždicemi navigace.</summary>
        private const double NavLargeTileGap = 20d;
        /// <summary>
        /// Gap between compact navigation tiles, also used as the grid padding and the title margin
        /// while the compact variant is active.
        /// </summary>
        private const double NavCompactTileGap = 12d;
        /// <summary>Horní okraj nadpisu nad mřížkou navigace.</summary>
        private const double NavTitleTopMargin = 12d;
        /// <summary>Mezera mezi dvěma hlavními sloupci.</summary>
        private const double MainColumnSpacing = 12d;
        /// <summary>
        /// Number of navigation columns tried first; ApplyNavLayout drops to 2 when three compact
        /// tiles with their gaps do not fit.
        /// </summary>
        private const int NavColumns = 3;
        /// <summary>Minimální šířka velké dlaždice navigace.</summary>
        private const double NavLargeTileWidth = 150d;
        /// <summary>
        /// Lower bound for the compact tile width, used while no compact tile has been measured or
        /// when the measurement comes out smaller.
        /// </summary>
        private const double NavCompactTileFallbackWidth = 90d;
        /// <summary>Maximální šířka dlaždice, ze které se počítá šířka bloku navigace.</summary>
        private const double NavTileMaxWidth = 170d;
        /// <summary>Nejmenší šířka sloupce statistik ve dvousloupcovém rozložení.</summary>
        private const double StatsMinColumnWidth = 420d;
        /// <summary>
        /// Widest measured compact navigation tile from an earlier pass; stays 0 until a pass runs
        /// with compact tiles.
        /// </summary>
        private double _tileNeedCompact = 0;
        /// <summary>
        /// Widest measured large navigation tile; once it exceeds NavLargeTileWidth it raises the
        /// required large width, which also moves the two-column threshold.
        /// </summary>
        private double _tileNeedLarge = 0;
        /// <summary>
        /// Stays null until ApplyTileVariant finds all four styles, so the first successful call
        /// always applies styles to the tiles.
        /// </summary>
        private bool? _tilesLarge; // null = nespočítáno
        /// <summary>
        /// Null forces the first ApplyMainColumns call to build the grid definitions, even when the
        /// widths happen to match the zero defaults.
        /// </summary>
        private bool? _twoColumns; // null = nespočítáno
        /// <summary>
        /// Column widths last applied by ApplyMainColumns, compared within 0.5 to skip rebuilding
        /// the grid definitions.
        /// </summary>
        private double _navColumnWidth;
        private double _statsColumnWidth;
        /// <summary>
        /// Set while a dispatched update is pending, so a burst of view-model changes yields one
        /// layout pass.
        /// </summary>
        private bool _statsLayoutUpdateQueued;
        /// <summary>
        /// Reentrancy guard: changing WidthRequest or visibility during a pass can raise
        /// SizeChanged before the pass returns, and that nested call is dropped.
        /// </summary>
        private bool _statsLayoutRunning;
        private int _runningJobsCount;
        private readonly object _runningJobsLock = new();

        public HomePage()
        {
            // The view model is assigned before InitializeComponent so the XAML bindings resolve
            // against it as soon as they are created.
            BindingContext = new HomePageViewModel();
            InitializeComponent();
            if (BindingContext is HomePageViewModel vm)
            {
                // Only statistics-related property names lead to a layout pass; the filtering
                // happens in OnViewModelPropertyChanged.
                vm.PropertyChanged += OnViewModelPropertyChanged;
            }

            // Every width change of the content area reruns the whole responsive pass.
            pageContent.SizeChanged += OnPageContentSizeChanged;
            // The run-now layout depends on the row width, the button's own width, both
            // visibilities and the neutral tile's chevron, so a change to any of them reruns it.
            backupRow.SizeChanged += (_, _) => UpdateBackupRunNowLayout();
            backupRunNow.SizeChanged += (_, _) => UpdateBackupRunNowLayout();
            backupRunNow.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Microsoft.Maui.Controls.VisualElement.IsVisible))
                {
                    UpdateBackupRunNowLayout();
                }
            };
            backupRow.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Microsoft.Maui.Controls.VisualElement.IsVisible))
                {
                    UpdateBackupRunNowLayout();
                }
            };
            // Both backup tiles are watched, but the chevron state is read from the neutral tile
            // only.
            backupTileNeutral.PropertyChanged += OnBackupTilePropertyChanged;
            backupTileHighlighted.PropertyChanged += OnBackupTilePropertyChanged;

            AttachTitleLogoSwitch(titleLogoHost, titleLogoFull, titleLogoMark);
            progressStack.IsVisible = true;
            SetProgressActivity(true);
            // Must run after InitializeComponent, because it wraps the commands of the tap
            // recognizers already present in navGrid.
            AttachTapAnimations();
            ApplyCanvasBackground();
            statsCompactHost.Content = CreateStatsSection();
            footerHost.Content = CreateFooterSection();
        }

        private void OnBackupTilePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StatTileView.ShowsChevron))
            {
                UpdateBackupRunNowLayout();
            }
        }

        /// <summary>
        /// Keeps the run-now button compact when its row is narrower than 480, and makes both
        /// backup tiles reserve room for it on the right so their text does not run under the
        /// button.
        /// </summary>
        private void UpdateBackupRunNowLayout()
        {
            var rowWidth = backupRow.Width;
            // Nothing is decided before the row has been measured; a later SizeChanged call does
            // the work.
            if (rowWidth <= 0)
            {
                return;
            }

            bool compact = rowWidth < BackupRunNowCompactWidth;
            if (backupRunNow.IsCompact != compact)
            {
                // Switching the variant resizes the button, so the pass stops here and relies on
                // the button's SizeChanged handler to call it again; computing margins now would
                // use the old width.
                backupRunNow.IsCompact = compact;
                return;
            }

            var showsChevron = backupTileNeutral.ShowsChevron;
            // With a chevron the button sits 34 from the right edge to clear it; without one it
            // uses the same 12 as the text boundary.
            var rightMargin = showsChevron ? 34 : 12;
            if (backupRunNow.Margin.Right != rightMargin)
            {
                backupRunNow.Margin = new Thickness(0, 0, rightMargin, 0);
            }

            var textRightBoundary = showsChevron ? 30 : 12;
            var childWidth = backupRunNow.IsVisible && backupRunNow.Width > 0 ? backupRunNow.Width : 0d;
            // Example with a chevron and a 100-wide button: 34 + 100 + 8 − 30 = 112 is reserved
            // beyond the text boundary; without a chevron it is 12 + 100 + 8 − 12 = 108. A hidden
            // or unmeasured button reserves 0.
            var contentEnd = childWidth > 0
                ? rightMargin + childWidth + 8d /* mezera */ - textRightBoundary
                : 0d;
            backupTileNeutral.ContentEndSpace = contentEnd;
            backupTileHighlighted.ContentEndSpace = contentEnd;
        }

        /// <summary>Pozadí stránky z gradientů aplikace pro světlý a tmavý motiv.</summary>
        /// <remarks>Na telefonu se nenastavuje.</remarks>
        private void ApplyCanvasBackground()
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                return;
            }

            var res = Application.Current?.Resources;
            if (res is null)
            {
                return;
            }

            // Both theme brushes must exist and be Brush instances; if either is missing, the page
            // keeps its default background.
            if (res.TryGetValue("AppCanvasGradientLight", out var light) && light is Brush lightBrush &&
                res.TryGetValue("AppCanvasGradientDark", out var dark) && dark is Brush darkBrush)
            {
                // SetAppTheme switches between the two brushes whenever the app theme changes,
                // with no further code here.
                this.SetAppTheme(BackgroundProperty, lightBrush, darkBrush);
            }
        }

        private void OnPageContentSizeChanged(object? sender, EventArgs e)
        {
            UpdateResponsiveLayout();
        }

        /// <summary>
        /// Rozložení podle aktuální šířky obsahu stránky:
        /// na široké ploše je blok navigace vlevo a karty obsahu vpravo, na úzké je vše pod sebou.
        /// Opakované volání během probíhajícího přepočtu se ignoruje.
        /// </summary>
        private void UpdateResponsiveLayout()
        {
            if (_statsLayoutRunning)
            {
                return;
            }

            // Before pageContent has been measured, the page width is used instead; with neither
            // known, the pass waits for the next size change.
            double hostWidth = pageContent.Width > 0 ? pageContent.Width : Width;
            if (hostWidth <= 0)
            {
                return;
            }
            // The flag is cleared in finally, so an exception during the pass does not block all
            // later passes.
            _statsLayoutRunning = true;
            try
            {
                ApplyResponsiveLayout(hostWidth);
            }
            finally
            {
                _statsLayoutRunning = false;
            }
        }

        private void ApplyResponsiveLayout(double hostWidth)
        {
            // Content width is the host width minus 12 of padding on each side.
            double contentWidth = hostWidth - PageContentPadding * 2d;
            if (contentWidth <= 0)
            {
                return;
            }

            // Dva sloupce jen tehdy, když se vedle bloku navigace s velkými dlaždicemi vejde i sloupec statistik.
            double navColumnWidth = NavCardWidth(Math.Max(NavLargeTileWidth, _tileNeedLarge), NavColumns, NavLargeTileGap);
            // With no large tile measured, the navigation column is 150 × 3 + 20 × 4 = 530 wide.
            // Two columns therefore need a content width of at least 530 + 12 + 420 = 962, which
            // is a host width of 986.
            bool twoColumns = contentWidth >= navColumnWidth + MainColumnSpacing + StatsMinColumnWidth;

            // In two columns the statistics take the rest, capped at 800: a host of 1200 gives
            // content 1176 and statistics min(800, 1176 − 542) = 634. In one column they take the
            // full content width.
            double statsColumnWidth = twoColumns
                ? Math.Min(ContentColumnMaxWidth, contentWidth - navColumnWidth - MainColumnSpacing)
                : contentWidth;

            ApplyMainColumns(twoColumns, navColumnWidth, statsColumnWidth);
            // In one column the navigation block gets the whole content width, and ApplyNavLayout
            // picks its own column count and tile variant from that width.
            ApplyNavLayout(twoColumns ? navColumnWidth : contentWidth);
            ApplyStatsLayout(statsColumnWidth);

            // The status column is not part of the two-column grid and always follows the content
            // width, capped at 800.
            double statusColumnWidth = Math.Min(ContentColumnMaxWidth, contentWidth);
            // Differences under half a unit are ignored, so rounding noise does not start new
            // layout passes.
            if (Math.Abs(statusColumn.WidthRequest - statusColumnWidth) > 0.5)
            {
                statusColumn.WidthRequest = statusColumnWidth;
            }
        }

        private void ApplyMainColumns(bool twoColumns, double navWidth, double statsWidth)
        {
            // Grid definitions are rebuilt only when the column mode or a width really changes,
            // since assigning new collections forces a new layout.
            if (_twoColumns == twoColumns && Math.Abs(_navColumnWidth - navWidth) <= 0.5 && Math.Abs(_statsColumnWidth - statsWidth) <= 0.5)
            {
                return;
            }

            _twoColumns = twoColumns;
            _navColumnWidth = navWidth;
            _statsColumnWidth = statsWidth;

            if (twoColumns)
            {
                // Dva sloupce s pevnými šířkami, celek vystředěný.
                mainColumns.HorizontalOptions = LayoutOptions.Center;
                mainColumns.RowDefinitions = new RowDefinitionCollection { new RowDefinition(GridLength.Auto) };
                mainColumns.ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition(navWidth),
                    new ColumnDefinition(statsWidth)
                };
                // Fill lets the navigation card stretch to the row height set by the taller
                // content column.
                navCard.VerticalOptions = LayoutOptions.Fill;
                Grid.SetRow(navCard, 0);
                Grid.SetColumn(navCard, 0);
                Grid.SetRow(contentColumn, 0);
                Grid.SetColumn(contentColumn, 1);
            }
            else
            {
                // Jeden sloupec: navigace nahoře, obsah pod ní.
                mainColumns.HorizontalOptions = LayoutOptions.Fill;
                // Start keeps the navigation card at its own height when it sits above the
                // content.
                navCard.VerticalOptions = LayoutOptions.Start;
                mainColumns.RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                };
                mainColumns.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(GridLength.Star) };
                Grid.SetRow(navCard, 0);
                Grid.SetColumn(navCard, 0);
                Grid.SetRow(contentColumn, 1);
                Grid.SetColumn(contentColumn, 0);
            }
        }

        /// <summary>Rozložení mřížky navigace: počet sloupců, velikost dlaždic, mezery a šířka bloku.</summary>
        /// <param name="navWidth">Šířka dostupná pro blok navigace.</param>
        private void ApplyNavLayout(double navWidth)
        {
            if (navWidth <= 0)
            {
                return;
            }

            double compactNeed = Math.Max(NavCompactTileFallbackWidth, _tileNeedCompact);
            double largeNeed = Math.Max(NavLargeTileWidth, _tileNeedLarge);
            // Three columns are used when three compact tiles fit, which needs 90 × 3 + 12 × 4 =
            // 318 while no compact tile has been measured; otherwise two columns are used, without
            // checking whether two fit.
            int columns = NavCardWidth(compactNeed, NavColumns, NavCompactTileGap) <= navWidth ? NavColumns : 2;
            // The large variant is chosen when a tile at the large gap would reach the required
            // large width, with 0.5 of slack. A navWidth of 530 in three columns gives (530 − 80)
            // / 3 = 150, which qualifies; 400 gives about 106.7, so the tiles stay compact.
            ApplyTileVariant(TileWidth(navWidth, columns, NavLargeTileGap) + 0.5 >= largeNeed);

            // The gap follows the variant actually applied; if the styles were not found,
            // _tilesLarge keeps its earlier value, and null falls back to the compact gap.
            double gap = _tilesLarge == true ? NavLargeTileGap : NavCompactTileGap;
            double tileWidth = TileWidth(navWidth, columns, gap);
            ApplyNavGrid(columns, gap);

            // Šířka bloku navigace je omezena maximální šířkou dlaždice.
            double blockNeed = NavCardWidth(Math.Min(tileWidth, NavTileMaxWidth), columns, gap);
            // Tiles are capped at 170 for the block width: a 900-wide single column with large
            // tiles gives a block of 170 × 3 + 20 × 4 = 590 rather than the full width.
            if (Math.Abs(navBlock.WidthRequest - blockNeed) > 0.5)
            {
                navBlock.WidthRequest = blockNeed;

                // Nadpis se zarovná s odsazením mřížky.
                navTitle.Margin = new Thickness(gap, NavTitleTopMargin, gap, 0);
            }

            // Změřená šířka nejširší dlaždice se uloží pro další přepočet.
            double widestChild = WidestChildWidth(navGrid);
            // The measurement is stored under the variant now in use and only affects the next
            // pass, where a larger measured tile can change the column count or variant decision.
            if (widestChild > 0)
            {
                if (_tilesLarge == true)
                {
                    _tileNeedLarge = widestChild;
                }
                else
                {
                    _tileNeedCompact = widestChild;
                }
            }
        }

        /// <summary>Šířka bloku navigace: dlaždice a mezery mezi nimi i po okrajích.</summary>
        private static double NavCardWidth(double tileWidth, int columns, double gap)
        {
            // Example: three 150-wide tiles with a gap of 20 need 450 + 80 = 530, since the gap
            // also appears at both outer edges.
            return tileWidth * columns + gap * (columns + 1);
        }

        private static double TileWidth(double cardWidth, int columns, double gap)
        {
            // Inverse of NavCardWidth: a 400-wide card with three columns and a gap of 12 gives
            // (400 − 48) / 3 ≈ 117.3 per tile.
            return (cardWidth - gap * (columns + 1)) / columns;
        }

        /// <summary>Nastaví sloupce, řádky a mezery mřížky podle počtu viditelných dlaždic.</summary>
        private void ApplyNavGrid(int columns, double gap)
        {
            // Only visible Frame children are placed, so hidden tiles leave no holes in the grid.
            var navTiles = navGrid.Children.OfType<Frame>().Where(f => f.IsVisible).ToList();
            if (navTiles.Count == 0)
            {
                return;
            }

            // Example: 5 visible tiles in 3 columns need ceil(5 / 3) = 2 rows, and the tile at
            // index 4 goes to row 1, column 1.
            int rows = (int)Math.Ceiling(navTiles.Count / (double)columns);
            // Spacing and padding are set together and only when the gap differs, so the padding
            // always equals the gap.
            if (Math.Abs(navGrid.ColumnSpacing - gap) > 0.5)
            {
                navGrid.ColumnSpacing = gap;
                navGrid.RowSpacing = gap;
                navGrid.Padding = new Thickness(gap);
            }

            // Definitions are replaced only when their count changes; all columns share the width
            // equally, and rows size to their tiles.
            if (navGrid.ColumnDefinitions.Count != columns)
            {
                var columnDefinitions = new ColumnDefinitionCollection();
                for (int i = 0; i < columns; i++)
                {
                    columnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                }
                navGrid.ColumnDefinitions = columnDefinitions;
            }

            if (navGrid.RowDefinitions.Count != rows)
            {
                var rowDefinitions = new RowDefinitionCollection();
                for (int i = 0; i < rows; i++)
                {
                    rowDefinitions.Add(new RowDefinition(GridLength.Auto));
                }
                navGrid.RowDefinitions = rowDefinitions;
            }

            for (int i = 0; i < navTiles.Count; i++)
            {
                Grid.SetRow(navTiles[i], i / columns);
                Grid.SetColumn(navTiles[i], i % columns);
            }
        }

        /// <summary>Přepnutí velikosti dlaždic: styly rámečku, vnitřního okraje, ikony a textu.</summary>
        private void ApplyTileVariant(bool large)
        {
            if (_tilesLarge == large)
            {
                return;
            }

            var frameStyle = NavStyle(large ? "NavFrameLargeStyle" : "NavFrameStyle");
            var innerStyle = NavStyle(large ? "NavBorderInnerLargeStyle" : "NavBorderInnerStyle");
            var iconStyle = NavStyle(large ? "NavIconLabelLargeStyle" : "NavIconLabelStyle");
            var textStyle = NavStyle(large ? "NavTextLabelLargeStyle" : "NavTextLabelStyle");
            // If any of the four styles is missing from the page resources, nothing changes and
            // _tilesLarge keeps its previous value, so a later pass tries again.
            if (frameStyle is null || innerStyle is null || iconStyle is null || textStyle is null)
            {
                return;
            }

            _tilesLarge = large;
            // Every Frame gets the new style, hidden ones included, so a tile that is shown later
            // already matches.
            foreach (var frame in navGrid.Children.OfType<Frame>())
            {
                frame.Style = frameStyle;
                var inner = InnerBorderOf(frame);
                if (inner is not null)
                {
                    inner.Style = innerStyle;
                    if (inner.Content is VerticalStackLayout tile)
                    {
                        // Spacing between icon and text grows from 6 to 8 with the large tiles.
                        tile.Spacing = large ? 8 : 6;
                        var labels = tile.Children.OfType<Label>().ToList();
                        // Tiles with fewer than two labels keep their label styles and get only
                        // the frame, border and spacing changes.
                        if (labels.Count >= 2)
                        {
                            // První label je ikona, druhý text.
                            labels[0].Style = iconStyle;
                            labels[1].Style = textStyle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The inner border is either the Frame's direct content or the first Border inside a Grid
        /// content; any other content yields null, and that tile gets only its frame style.
        /// </summary>
        private static Border? InnerBorderOf(Frame frame) => frame.Content switch
        {
            Border inner => inner,
            Grid tile => tile.Children.OfType<Border>().FirstOrDefault(),
            _ => null
        };

        private Style? NavStyle(string key)
        {
            // Looks the key up in this page's Resources; a missing key or a value that is not a
            // Style gives null, which ApplyTileVariant treats as not ready.
            return Resources.TryGetValue(key, out var style) ? style as Style : null;
        }

        /// <summary>
        /// Přepíná mezi <c>statsTilesNarrow</c> (2 × 2) a <c>statsTilesWide</c> (4 v řadě) podle toho,
        /// zda se změřené široké dlaždice vejdou do karty statistik.
        /// </summary>
        private void ApplyStatsLayout(double statsWidth)
        {
            // The card width is the statistics column capped at 800, and it is also applied to
            // contentColumn.
            double cardMax = Math.Min(ContentColumnMaxWidth, statsWidth);
            if (cardMax <= 0)
            {
                return;
            }

            if (Math.Abs(contentColumn.WidthRequest - cardMax) > 0.5)
            {
                contentColumn.WidthRequest = cardMax;
            }

            // Usable width inside the card: a 634-wide card gives 634 − 24 − 6 = 604.
            double innerWidth = cardMax - StatsCardPadding * 2d - StatsFitReserve;
            double wideNeed = NeededGridWidth(statsTilesWide, StatsWideColumns, StatsWideColumnSpacing);
            // A result of zero means no wide tile could be measured, so a need of 730 is assumed.
            if (wideNeed <= 0)
            {
                wideNeed = StatsWideFallbackWidth;
            }

            // Example: a widest wide tile of 170 needs 170 × 4 + 10 × 3 = 710, which exceeds 604,
            // so the narrow 2 × 2 grid is shown.
            bool fitsWide = wideNeed <= innerWidth;
            // Visibility is written only when it differs, and the two grids always end up with
            // opposite visibility.
            if (statsTilesWide.IsVisible != fitsWide)
            {
                statsTilesWide.IsVisible = fitsWide;
            }

            if (statsTilesNarrow.IsVisible == fitsWide)
            {
                statsTilesNarrow.IsVisible = !fitsWide;
            }
        }

        /// <summary>Šířka mřížky o daném počtu sloupců podle nejširší položky a mezer.</summary>
        private static double NeededGridWidth(Grid grid, int columns, double spacing)
        {
            double widest = WidestChildWidth(grid, spacing);
            return widest <= 0 ? 0 : widest * columns + spacing * (columns - 1);
        }

        /// <summary>
        /// Požadovaná šířka nejširší viditelné položky layoutu na jeden sloupec
        /// (u mřížky se položka přes více sloupců dělí jejich počtem).
        /// </summary>
        private static double WidestChildWidth(Layout layout, double columnSpacing = 0)
        {
            double widest = 0;
            foreach (var child in layout.Children)
            {
                if (child is not View view || !view.IsVisible)
                {
                    continue;
                }

                // Measuring with infinite constraints gives each child's natural width, not the
                // width it currently has in the layout.
                double width = ((IView)view).Measure(double.PositiveInfinity, double.PositiveInfinity).Width;
                if (width <= 0)
                {
                    continue;
                }

                // Example: a child 300 wide spanning 2 columns with spacing 10 counts as (300 −
                // 10) / 2 = 145 per column. Outside a Grid, every child counts as one column.
                int span = layout is Grid ? Math.Max(1, Grid.GetColumnSpan(view)) : 1;
                double perColumn = (width - (span - 1) * columnSpacing) / span;
                widest = Math.Max(widest, perColumn);
            }

            // The unconstrained measure may leave sizes that do not match the real constraints, so
            // the layout is asked to measure again.
            layout.InvalidateMeasure();
            return widest;
        }

        /// <summary>Při změně statistik se rozložení přepočítá jednou přes Dispatcher.</summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName;
            // A null or empty name, which signals that all properties changed, is ignored, as is
            // every name outside the statistics properties.
            if (string.IsNullOrEmpty(name) ||
                (!name.StartsWith("Stats", StringComparison.Ordinal) &&
                 name != nameof(HomePageViewModel.IsStatsFull) &&
                 name != nameof(HomePageViewModel.IsStatsExpanded)))
            {
                return;
            }

            // While an update is already queued, further changes are dropped; the single pending
            // pass reads the latest state.
            if (_statsLayoutUpdateQueued)
            {
                return;
            }

            _statsLayoutUpdateQueued = true;
            Dispatcher.Dispatch(() =>
            {
                // The flag is cleared before the pass, so changes raised during it can queue
                // another one.
                _statsLayoutUpdateQueued = false;
                UpdateResponsiveLayout();
            });
        }

        /// <summary>
        /// Animace kliknutí na dlaždici navigace: dlaždice se krátce zvýrazní a zmenší,
        /// poté se spustí původní příkaz.
        /// </summary>
        private void AttachTapAnimations()
        {
            // Only taps on Frames directly inside navGrid are wrapped, and the command and
            // parameter present at this moment are captured.
            foreach (var frame in navGrid.Children.OfType<Frame>())
            {
                // ToList takes a snapshot of the recognizers before their commands are replaced.
                foreach (var tap in frame.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    var originalCommand = tap.Command;
                    var originalCommandParameter = tap.CommandParameter;
                    // The wrapper awaits the animation before the original command runs, so the
                    // command starts after the press effect.
                    tap.Command = new Command(async () =>
                    {
                        await AnimateButtonTapSimple(frame, originalCommand, originalCommandParameter);
                    });
                }
            }
        }

        private async Task AnimateButtonTapSimple(Frame frame, ICommand? originalCommand, object? originalCommandParameter)
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    frame.BackgroundColor = Colors.LightGray;
                    try
                    {
                        // Scales to 0.95 and back, 75 ms each way, about 150 ms in total.
                        await frame.ScaleTo(0.95, 75, Easing.CubicOut);
                        await frame.ScaleTo(1.0, 75, Easing.CubicOut);
                    }
                    finally
                    {
                        // Clearing brings back the style's colour, also when an earlier tap's
                        // highlight is still showing.
                        frame.ClearValue(VisualElement.BackgroundColorProperty);
                    }
                });

                // A null command, or one that refuses its parameter, is skipped, while the
                // animation still plays.
                if (originalCommand?.CanExecute(originalCommandParameter) ?? false)
                {
                    originalCommand.Execute(originalCommandParameter);
                }

                // A second, longer highlight of 544 ms follows the command; the task is discarded,
                // so this method returns without waiting for it.
                _ = Task.Run(async () =>
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        frame.BackgroundColor = Colors.LightGray;
                        await Task.Delay(544);
                        frame.ClearValue(VisualElement.BackgroundColorProperty);
                    });
                });
            }
            catch (Exception ex)
            {
                // Failures in the animation or in the original command are logged here instead of
                // escaping from the async command.
                App.Log?.LogError(ex, "HomePage: tile tap failed.");
            }
        }
    }
}
