/*
 * Checks FireSimulationService's yearly simulation on small plans whose numbers can be worked by
 * hand: contributions before the FIRE age, inflated living costs after it, dividend handling and
 * the depletion age. Each test builds its plan with Plan, which fixes inflation at zero so the
 * expected values stay exact. It then changes one setting and simulates again.
 */
using JustFireSimulator.Models;
using JustFireSimulator.Services;

namespace JustFireSimulator.Tests;

public class FireSimulationServiceTests
{
    private readonly FireSimulationService _service = new();

    private static FirePlan Plan(int currentAge, int fireAge, int endAge, double cash, double monthlyLivingCost) => new()
    {
        CurrentAge = currentAge,
        FireAge = fireAge,
        EndAge = endAge,
        Cash = cash,
        MonthlyLivingCost = monthlyLivingCost,
        InflationRate = 0
    };

    [Fact]
    public void ContributionsGrowBeforeFireAgeMonthlyOrYearly()
    {
        var plan = Plan(30, 31, 31, 0, 10);
        plan.UseDividendsForLivingCost = false;
        plan.Assets.Add(new AssetCategory { Name = "株式", Value = 100, ExpectedReturn = 0.12, MonthlyContribution = 10 });
        // The yearly 12% is spread over twelve equal monthly growth steps, so twelve steps of this
        // factor multiply to exactly 1.12.
        var factor = Math.Pow(1.12, 1.0 / 12.0);

        var monthlyValue = 100.0;
        // Each month adds the 10 contribution and then grows, which is the order the assertion
        // below requires.
        for (var month = 0; month < 12; month++)
            monthlyValue = (monthlyValue + 10) * factor;
        var monthly = _service.Simulate(plan).Years;
        Assert.Equal(monthlyValue, monthly[0].Assets, 6);
        Assert.Equal(0, monthly[0].Expenses);
        // No contributions from the FIRE age on: only growth, less the living costs taken from cash.
        Assert.Equal(monthlyValue * 1.12 - 120, monthly[1].Assets, 6);

        plan.ApplyContributionsMonthly = false;
        var yearly = _service.Simulate(plan).Years;
        // Yearly mode adds the whole year's 120 at the start and applies one full year's growth:
        // (100 + 120) * 1.12 = 246.4.
        Assert.Equal((100 + 120) * 1.12, yearly[0].Assets, 6);
    }

    [Fact]
    public void LivingCostsStartAtFireAgeWithInflation()
    {
        var plan = Plan(40, 42, 43, 10000, 10);
        plan.InflationRate = 0.1;

        var years = _service.Simulate(plan).Years;

        // Costs are inflated from the current age, so age 42 pays 120 * 1.1^2 = 145.2 and age 43
        // pays 120 * 1.1^3 = 159.72.
        Assert.Equal([0, 0, 145.2, 159.72], years.Select(y => Math.Round(y.Expenses, 6)));
        Assert.Equal(10000 - 120 * 1.21 - 120 * 1.331, years[^1].Assets, 6);
    }

    [Fact]
    public void DividendsAreIncomeOnlyWhenUsedForLivingCosts()
    {
        var plan = Plan(50, 50, 50, 0, 0);
        plan.Assets.Add(new AssetCategory { Name = "高配当株", Value = 1000, ExpectedReturn = 0, DividendYield = 0.05 });

        var used = _service.Simulate(plan);
        Assert.Equal(50, used.CurrentAnnualDividends, 6);
        Assert.Equal(50, used.Years[0].Income, 6);
        Assert.Equal(1050, used.Years[0].Assets, 6);

        plan.UseDividendsForLivingCost = false;
        var unused = _service.Simulate(plan).Years[0];
        // The dividend is still reported, but with UseDividendsForLivingCost off it counts neither
        // as income nor toward the assets.
        Assert.Equal(50, unused.Dividends, 6);
        Assert.Equal(0, unused.Income);
        Assert.Equal(1000, unused.Assets, 6);
    }

    [Fact]
    public void DepletionAgeIsTheFirstYearWithoutAssets()
    {
        var plan = Plan(60, 60, 70, 250, 10);

        var result = _service.Simulate(plan);

        // Cash goes 250 → 130 → 10 → -110 over ages 60 to 62, so 62 is the first age below zero.
        // The minimum is the last year's 250 - 120 * 11, after eleven years of costs.
        Assert.Equal(62, result.DepletionAge);
        Assert.Equal(250 - 120 * 11, result.MinimumAssets, 6);

        // Starting with one more than eleven years of costs keeps every year positive, so no
        // depletion age is reported.
        plan.Cash = 120 * 11 + 1;
        Assert.Null(_service.Simulate(plan).DepletionAge);
    }
}
