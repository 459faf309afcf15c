using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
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
        window.GetVisualDescendants().OfType<TabControl>().Single().SelectedItem =
            window.GetVisualDescendants().OfType<TabItem>().Single(t => t.Header as string == header);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(Window window, Control control)
    {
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
            var delete = window.GetVisualDescendants().OfType<Button>()
                .Single(b => b.Content as string == "削除" && b.DataContext == item && b.IsEffectivelyVisible);
            var before = viewModel.Result;

            Click(window, delete);

            Assert.Empty(items);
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
        var combos = window.GetVisualDescendants().OfType<ComboBox>().ToList();

        plan.Assets[0].Name = "国内株式";
        plan.Assets.RemoveAt(1);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["株式", "債券"], plan.WithdrawalRules.Select(r => r.TargetAssetName));

        combos[0].SelectedItem = "国内株式";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["国内株式", "債券"], plan.WithdrawalRules.Select(r => r.TargetAssetName));
        Assert.Equal(["国内株式", "債券"], combos.Select(c => c.SelectedItem));
    }
}
