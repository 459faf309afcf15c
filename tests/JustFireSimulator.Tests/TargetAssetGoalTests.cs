/*
 * Checks CalculateTargetAssetGoal against the simulation itself. The projected assets must equal
 * the simulated assets at the target age, and following the suggested monthly spending or the
 * required starting assets must bring that age's assets to the target, within a small margin above
 * it.
 */
using JustFireSimulator.Models;
using JustFireSimulator.Services;

namespace JustFireSimulator.Tests;

public class TargetAssetGoalTests
{
    private readonly FireSimulationService _service = new();

    private static FirePlan Plan(double targetAmount)
    {
        // Starting assets total 5000: cash of 1000 plus 4000 in stocks. The scaling test divides
        // by this sum.
        var plan = new FirePlan { CurrentAge = 50, FireAge = 55, EndAge = 95, Cash = 1000, MonthlyLivingCost = 20 };
        plan.Assets.Add(new AssetCategory { Name = "株式", Value = 4000, ExpectedReturn = 0.04, DividendYield = 0.02, MonthlyContribution = 5 });
        plan.TargetAssetGoal.TargetAge = 80;
        plan.TargetAssetGoal.TargetAmount = targetAmount;
        return plan;
    }

    private double AssetsAt(FirePlan plan, int age) => _service.Simulate(plan).Years.Single(y => y.Age == age).Assets;

    [Fact]
    public void SpendingTheMonthlySpendableLeavesTheTargetAtTheTargetAge()
    {
        var plan = Plan(2000);
        var goal = _service.CalculateTargetAssetGoal(plan);
        Assert.Equal(AssetsAt(plan, 80), goal.ProjectedAssets, 6);

        plan.MonthlyLivingCost = goal.MonthlySpendable;

        Assert.InRange(AssetsAt(plan, 80), 2000, 2010);
    }

    [Fact]
    public void APlanScaledToTheRequiredInitialAssetsReachesTheTarget()
    {
        var plan = Plan(20000);
        var goal = _service.CalculateTargetAssetGoal(plan);
        Assert.True(goal.ProjectedAssets < 20000);

        // Multiplying every starting balance by the same factor brings the total to
        // RequiredInitialAssets.
        var scale = goal.RequiredInitialAssets / 5000;
        plan.Cash *= scale;
        plan.Assets[0].Value *= scale;

        Assert.InRange(AssetsAt(plan, 80), 20000, 20100);
    }

    [Fact]
    public void ATargetThatCannotBeReachedGivesNoSpendingAndNoRequiredAssets()
    {
        var plan = new FirePlan { CurrentAge = 50, FireAge = 50, Cash = 0, MonthlyLivingCost = 10 };
        plan.TargetAssetGoal.TargetAge = 60;
        plan.TargetAssetGoal.TargetAmount = 1000;

        var goal = _service.CalculateTargetAssetGoal(plan);

        // With no assets and spending from age 50, the target is out of reach, and both
        // suggestions come back as zero.
        Assert.Equal(0, goal.MonthlySpendable);
        Assert.Equal(0, goal.RequiredInitialAssets);
        Assert.True(goal.ProjectedAssets < 0);
    }
}
