/*
 * Checks how withdrawal rules, life events and crash scenarios change the yearly balances of
 * FireSimulationService. Most tests use RetiredPlan and read the final year's balances by name,
 * with cash listed as 現金, rounded to six places so the dictionaries compare exactly.
 */
using JustFireSimulator.Models;
using JustFireSimulator.Services;

namespace JustFireSimulator.Tests;

// The rules that the list editors feed into FireSimulationService.
public class WithdrawalAndEventRulesTests
{
    private readonly FireSimulationService _service = new();

    // One retired year with no living costs, so only the rules move money.
    private static FirePlan RetiredPlan(double cash, params (string Name, double Value)[] assets)
    {
        var plan = new FirePlan { CurrentAge = 60, FireAge = 60, EndAge = 60, Cash = cash, MonthlyLivingCost = 0, InflationRate = 0 };
        foreach (var (name, value) in assets)
            plan.Assets.Add(new AssetCategory { Name = name, Value = value, ExpectedReturn = 0 });
        return plan;
    }

    private Dictionary<string, double> Balances(FirePlan plan) =>
        _service.Simulate(plan).Years[^1].AssetBalances.ToDictionary(b => b.AssetName, b => Math.Round(b.Balance, 6));

    [Fact]
    public void PercentageAndFixedRulesMoveMoneyFromTheirAssetIntoCash()
    {
        var plan = RetiredPlan(0, ("株式", 1000), ("債券", 1000));
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "株式", IsPercentage = true, Amount = 0.04 });
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "債券", IsPercentage = false, Amount = 100 });

        // 4% of 1000 and a fixed 100 move 40 + 100 = 140 into cash.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 140, ["株式"] = 960, ["債券"] = 900 }, Balances(plan));

        plan.FireAge = 61;
        // With the FIRE age after the end age the plan has no retired year, so no rule runs.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 0, ["株式"] = 1000, ["債券"] = 1000 }, Balances(plan));
    }

    [Fact]
    public void APriorityGroupsShortfallIsTakenFromTheNextGroup()
    {
        var plan = RetiredPlan(0, ("A", 100), ("B", 200));
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "A", Priority = 1, IsPercentage = false, Amount = 150 });
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "B", Priority = 2, IsPercentage = false, Amount = 10 });

        // A can pay only 100 of its 150. The 50 it is short is added to B's 10, so B pays 60 and
        // cash ends at 160.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 160, ["A"] = 0, ["B"] = 140 }, Balances(plan));

        // B first: its rule is met, and A's shortfall is left to the other sources after the last group.
        plan.WithdrawalRules[0].Priority = 3;
        // B pays its 10 first, A pays all of its 100, and 25 more leave B: cash is 10 + 100 + 25 =
        // 135.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 135, ["A"] = 0, ["B"] = 165 }, Balances(plan));
    }

    [Fact]
    public void TheLowerLimitStaysInTheAsset()
    {
        var plan = RetiredPlan(0, ("株式", 100));
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "株式", IsPercentage = true, Amount = 1, LowerLimitAmount = 40 });

        // Taking 100% would empty the asset, but the lower limit keeps 40 back, so only 60 moves.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 60, ["株式"] = 40 }, Balances(plan));
    }

    [Fact]
    public void ABlankTargetTakesFromEveryBalanceAndKeepsTheTotal()
    {
        var plan = RetiredPlan(1000, ("株式", 1000));
        plan.WithdrawalRules.Add(new WithdrawalRule { TargetAssetName = "", IsPercentage = true, Amount = 0.1 });

        // 10% of each balance moves to cash: cash's own 100 stays where it is and 100 comes from
        // 株式, so the total stays 2000.
        Assert.Equal(new Dictionary<string, double> { ["現金"] = 1100, ["株式"] = 900 }, Balances(plan));
    }

    [Fact]
    public void LifeEventsChangeIncomeOrLivingCostsFromTheirAgeOn()
    {
        var plan = new FirePlan { CurrentAge = 60, FireAge = 60, EndAge = 62, Cash = 10000, MonthlyLivingCost = 10, InflationRate = 0 };
        plan.LifeEvents.Add(new LifeEvent { Age = 61, Type = "収入", AnnualAmount = 50, Description = "年金" });
        plan.LifeEvents.Add(new LifeEvent { Age = 61, Type = "支出", AnnualAmount = 20 });
        plan.LifeEvents.Add(new LifeEvent { Age = 61, Type = "生活費減額", AnnualAmount = 30 });
        plan.LifeEvents.Add(new LifeEvent { Age = 62, Type = "生活費増額", AnnualAmount = 5 });

        var years = _service.Simulate(plan).Years;

        // From age 61 the income of 50 less the expense of 20 gives 30 a year, and it still
        // applies at 62.
        Assert.Equal([0.0, 30, 30], years.Select(y => y.Income));
        // Living costs of 120 a year fall by 30 from age 61 and rise by 5 from age 62.
        Assert.Equal([120.0, 90, 95], years.Select(y => y.Expenses));
        // The year's main event text begins with the first event's description.
        Assert.StartsWith("年金", years[1].MainEvent);
    }

    [Fact]
    public void ACrashDropsEveryAssetInItsYear()
    {
        var plan = RetiredPlan(0, ("株式", 1000), ("債券", 500));
        plan.EndAge = 61;
        plan.Crashes.Add(new CrashScenario { Age = 61, DropRate = -0.3 });

        var result = _service.Simulate(plan);

        // The crash at age 61 cuts 1500 by 30% to 1050.
        Assert.Equal([1500.0, 1050], result.Years.Select(y => Math.Round(y.Assets, 6)));
        Assert.StartsWith("暴落 -30", result.Years[1].MainEvent);
        // MaxDrawdown reports the largest fall as a positive fraction.
        Assert.Equal(0.3, result.MaxDrawdown, 6);
    }
}
