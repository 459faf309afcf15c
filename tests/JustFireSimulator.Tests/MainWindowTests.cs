/*
 * Drives the real MainWindow headlessly against a MainWindowViewModel. It checks that the list
 * editors, the rules' asset pickers, the yearly table and the charts stay bound to the plan and
 * its result. Open, ShowTab and Click each end by running the dispatcher's pending jobs, because
 * bindings, tab content and input only take effect once those jobs run, and later lookups in the
 * visual tree depend on that. Controls are found by walking the visual tree and matching header
 * text, button content or data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JustFireSimulator.Controls;
using JustFireSimulator.Models;
using JustFireSimulator.ViewModels;
using JustFireSimulator.Views;

namespace JustFireSimulator.Tests;

public class MainWindowTests
{
    private static (MainWindow Window, MainWindowViewModel ViewModel) Open(FirePlan plan)
    {
        var viewModel = new MainWindowViewModel { Plan = plan };
        var window = new MainWindow { DataContext = viewModel };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (window, viewModel);
    }

    private static void ShowTab(Window window, string header)
    {
        // Selects the tab whose header equals the given text; Single throws if that header is
        // missing or appears twice.
        window.GetVisualDescendants().OfType<TabControl>().Single().SelectedItem =
            window.GetVisualDescendants().OfType<TabItem>().Single(t => t.Header as string == header);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(Window window, Control control)
    {
        // Clicks at the control's centre, converted into window coordinates, because the headless
        // mouse input is given relative to the window.
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void EachListRowIsShownAndItsDeleteButtonRemovesItsItem()
    {
        var plan = new FirePlan();
        plan.Assets.Add(new AssetCategory { Name = "株式", Value = 1000 });
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "株式" });
        plan.LifeEvents.Add(new LifeEvent { Age = 60, Type = "収入", AnnualAmount = 100 });
        plan.Crashes.Add(new CrashScenario { Age = 55, DropRate = -0.3 });
        var (window, viewModel) = Open(plan);

        var lists = new (string Tab, System.Collections.IList Items)[]
        {
            ("資産", plan.Assets), ("取り崩しルール", plan.WithdrawalRules),
            ("ライフイベント", plan.LifeEvents), ("暴落シナリオ", plan.Crashes)
        };
        foreach (var (tab, items) in lists)
        {
            ShowTab(window, tab);
            var item = items[0]!;
            // IsEffectivelyVisible keeps only buttons that are actually shown, so Single finds one
            // button even if hidden ones with the same item stay in the tree.
            var delete = window.GetVisualDescendants().OfType<Button>()
                .Single(b => b.Content as string == "削除" && b.DataContext == item && b.IsEffectivelyVisible);
            var before = viewModel.Result;

            Click(window, delete);

            Assert.Empty(items);
            // Deleting also replaces Result, which shows that the removal triggered a
            // recalculation.
            Assert.NotSame(before, viewModel.Result);
        }
    }

    [AvaloniaFact]
    public void RulesKeepTheirTargetsWhileAssetsAreRenamedAndRemoved()
    {
        var plan = new FirePlan();
        plan.Assets.Add(new AssetCategory { Name = "株式" });
        plan.Assets.Add(new AssetCategory { Name = "債券" });
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "株式" });
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "債券" });
        var (window, viewModel) = Open(plan);
        ShowTab(window, "取り崩しルール");
        // Exactly two combo boxes are expected, one per rule and in rule order, as the later
        // assertion over all of them shows.
        var combos = window.GetVisualDescendants().OfType<ComboBox>().ToList();

        plan.Assets[0].Name = "国内株式";
        plan.Assets.RemoveAt(1);
        Dispatcher.UIThread.RunJobs();
        // Renaming or removing an asset leaves the rules' target names unchanged.
        Assert.Equal(["株式", "債券"], plan.WithdrawalRules.Select(r => r.TargetAssetName));

        combos[0].SelectedItem = "国内株式";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["国内株式", "債券"], plan.WithdrawalRules.Select(r => r.TargetAssetName));
        Assert.Equal(["国内株式", "債券"], combos.Select(c => c.SelectedItem));
    }

    [AvaloniaFact]
    public void TheYearlyTableAndTheChartsShowTheResultsYears()
    {
        var plan = new FirePlan { CurrentAge = 50, EndAge = 59 };
        plan.Assets.Add(new AssetCategory { Name = "株式", Value = 1000 });
        var (window, viewModel) = Open(plan);

        ShowTab(window, "年次表");
        var lists = window.GetVisualDescendants().OfType<ItemsControl>().ToList();
        var rows = lists.Single(l => l.ItemsSource == viewModel.Result.Years);
        // Ages 50 to 59 give ten rows, one per simulated year.
        Assert.Equal(10, rows.ItemsPanelRoot!.Children.Count);
        var firstRow = rows.ItemsPanelRoot.Children[0].GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Equal("50歳", firstRow[0]);
        var tiles = lists.Single(l => l.ItemTemplate == MainWindow.LabelTileTemplate).GetVisualDescendants().OfType<TextBlock>();
        // The label tiles list cash first and then each asset by name.
        Assert.Equal(["現金", "株式"], tiles.Select(t => t.Text));

        ShowTab(window, "グラフ");
        var metricCharts = window.GetVisualDescendants().OfType<MetricChart>().ToList();
        Assert.Equal(["Assets", "Dividend"], metricCharts.Select(c => c.Mode));
        Assert.All(metricCharts, c => Assert.Same(viewModel.Result.Years, c.Items));
        var balanceChart = window.GetVisualDescendants().OfType<AssetBalanceChart>().Single();

        // No jobs run after this change, so both the recalculation and the chart's new Items must
        // arrive synchronously; ages 50 to 54 give five years.
        plan.EndAge = 54;
        Assert.Equal(5, balanceChart.Items!.Count);
        Assert.Same(viewModel.Result.Years, balanceChart.Items);
    }
}
