/*
 * Result records built from init-only properties, fixed once an object initializer completes. Each
 * YearlyResult row carries a list of AssetBalanceSnapshot name and balance pairs. SimulationResult
 * groups the rows with summary figures. Strings and lists default to empty rather than null, so a
 * default instance can be enumerated and displayed without null checks.
 */
using System.Collections.Generic;

namespace JustFireSimulator.Models;

public sealed class YearlyResult
{
    public int Age { get; init; }

    public int Year { get; init; }

    public double Income { get; init; }

    public double Expenses { get; init; }

    public double CashFlow { get; init; }

    public double Assets { get; init; }

    public double Dividends { get; init; }

    public string MainEvent { get; init; } = string.Empty;

    public string AssetBalanceSummary { get; init; } = string.Empty;

    public IReadOnlyList<AssetBalanceSnapshot> AssetBalances { get; init; } = [];
}

public sealed class AssetBalanceSnapshot
{
    public string AssetName { get; init; } = string.Empty;

    public double Balance { get; init; }
}

public sealed class SimulationResult
{
    public IReadOnlyList<YearlyResult> Years { get; init; } = [];

    public double MinimumAssets { get; init; }

    public int? DepletionAge { get; init; }

    public double CurrentAnnualDividends { get; init; }

    public double FireAnnualCashFlow { get; init; }

    public double MaxDrawdown { get; init; }

    public int ResilienceScore { get; init; }
}
