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

        Assert.NotSame(before, viewModel.Result);
        Assert.True(viewModel.Result.MinimumAssets > before.MinimumAssets);

        viewModel.Plan.FireAge = 90;

        Assert.Null(viewModel.Result.DepletionAge);
    }
}
