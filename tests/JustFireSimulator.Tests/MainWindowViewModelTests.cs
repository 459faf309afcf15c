/*
 * Checks that MainWindowViewModel recalculates its result whenever the plan changes. It also
 * checks that AssetNamesWithAll, a live list that starts with a blank and 現金, stays in step with
 * asset names and rule targets.
 */
using JustFireSimulator.Models;
using JustFireSimulator.ViewModels;

namespace JustFireSimulator.Tests;

public class MainWindowViewModelTests
{
    [Fact]
    public void ChangingThePlanRecalculatesTheResult()
    {
        var viewModel = new MainWindowViewModel();
        viewModel.Plan.Cash = 3000;
        var before = viewModel.Result;

        viewModel.Plan.MonthlyLivingCost = 5;

        // Changing a plan property replaces Result at once, with no explicit recalculation call.
        Assert.NotSame(before, viewModel.Result);
        Assert.True(viewModel.Result.MinimumAssets > before.MinimumAssets);

        viewModel.Plan.FireAge = 90;

        Assert.Null(viewModel.Result.DepletionAge);
    }

    [Fact]
    public void AssetNamesWithAllFollowTheAssetsAndKeepTheNamesRulesHold()
    {
        var viewModel = new MainWindowViewModel();
        var names = viewModel.AssetNamesWithAll;
        viewModel.AddAssetCommand.Execute(null);
        viewModel.AddAssetCommand.Execute(null);
        // New assets start with blank names and add no entry.
        Assert.Equal(["", "現金"], names);

        viewModel.Plan.Assets[0].Name = "株式";
        viewModel.Plan.Assets[1].Name = "債券";
        Assert.Equal(["", "現金", "株式", "債券"], names);

        viewModel.Plan.Assets[0].Name = "外国株式";
        // A renamed asset's name moves to the end of the list.
        Assert.Equal(["", "現金", "債券", "外国株式"], names);

        viewModel.Plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "債券" });
        viewModel.RemoveAssetCommand.Execute(viewModel.Plan.Assets[1]);
        // Removing the asset named 債券 keeps that name, because a withdrawal rule still targets it.
        Assert.Equal(["", "現金", "債券", "外国株式"], names);

        viewModel.Plan = new FirePlan { Assets = { new AssetCategory { Name = "金" } } };
        // Replacing the plan rebuilds the same list instance from the new plan's assets.
        Assert.Equal(["", "現金", "金"], names);
    }
}
