/*
 * Projects a savings and retirement plan year by year, and works out goal figures by running that
 * projection many times. Simulate copies the plan's balances into mutable working entries and
 * precomputes running income and expense adjustments from life events. For each age it then grows
 * the assets, applies crashes, runs the withdrawal rules and settles the year's cash flow. It tops
 * cash back up from investments before recording a snapshot. The withdrawal helpers share one
 * routine that splits an amount evenly across targets, down to their lower limits, and moves the
 * proceeds into cash. CalculateTargetAssetGoal runs Simulate on copied, altered plans and bisects
 * over living cost or over a scale applied to the starting balances.
 */
using JustFireSimulator.Models;

namespace JustFireSimulator.Services;

public sealed class FireSimulationService
{
    public SimulationResult Simulate(FirePlan plan)
    {
        // Cash is tracked as an extra balance with its own category, so withdrawal rules can
        // target it by that name. The investment entries hold copies of the values, so simulating
        // never changes the plan's AssetCategory values.
        var cashBalance = new AssetBalance(new AssetCategory { Name = "現金" }, plan.Cash, isCash: true);
        var assets = plan.Assets.Select(asset => new AssetBalance(asset, asset.Value)).ToList();
        // The starting total seeds the peak, so a fall in the very first year already counts
        // toward maximum drawdown.
        var peak = TotalAssets(cashBalance.Value, assets);
        var maxDrawdown = 0.0;
        var yearCount = Math.Max(1, plan.EndAge - plan.CurrentAge + 1);
        var years = new List<YearlyResult>(yearCount);
        // Dividends at the starting balances; they are reported as the current annual figure and
        // also feed the resilience score.
        var currentDividends = assets.Sum(a => a.Value * a.Category.DividendYield);
        // Converts each annual return to a monthly factor, so twelve monthly steps compound to
        // exactly the annual rate: 5% gives about 1.004074 per month.
        var monthlyReturnFactors = assets.Select(a => Math.Pow(1 + a.Category.ExpectedReturn, 1.0 / 12.0)).ToArray();
        var cumulativeIncome = new double[yearCount];
        var cumulativeExpenses = new double[yearCount];
        var cumulativeIncomeTotal = 0.0;
        var cumulativeExpenseAdjustment = 0.0;
        // Life events are cumulative: each event changes every later year, not only its own. For
        // example, an income event "収入" of 100 at 40 and an expense event "支出" of 30 at 45 give
        // income 100 for ages 40 to 44 and 70 from 45 on. Any other Type adds nothing to either
        // total.
        for (var index = 0; index < yearCount; index++)
        {
            var age = plan.CurrentAge + index;
            foreach (var lifeEvent in plan.LifeEvents.Where(e => e.Age == age))
            {
                cumulativeIncomeTotal += lifeEvent.Type switch
                {
                    "支出" => -lifeEvent.AnnualAmount,
                    "収入" => lifeEvent.AnnualAmount,
                    _ => 0
                };
                cumulativeExpenseAdjustment += lifeEvent.Type switch
                {
                    "生活費減額" => -lifeEvent.AnnualAmount,
                    "生活費増額" => lifeEvent.AnnualAmount,
                    _ => 0
                };
            }
            cumulativeIncome[index] = cumulativeIncomeTotal;
            cumulativeExpenses[index] = cumulativeExpenseAdjustment;
        }

        // Several crashes at one age are kept together and applied one after another.
        var crashLookup = plan.Crashes
            .GroupBy(c => c.Age)
            .ToDictionary(g => g.Key, g => g.Select(c => c.DropRate).ToList());

        // Calendar years are counted from the day the simulation runs, so the Year labels depend
        // on the run date.
        var startYear = DateTime.Today.Year;
        for (var age = plan.CurrentAge; age <= plan.EndAge; age++)
        {
            var yearIndex = age - plan.CurrentAge;
            var income = cumulativeIncome[yearIndex];
            var additionalExpense = cumulativeExpenses[yearIndex];
            // Inflation compounds from the first year. The running adjustment is added after
            // inflation, so the adjustment itself is not inflated. Example: 20 a month at 2% in
            // year index 2 gives 240 × 1.0404 ≈ 249.7. The Math.Max stops a large reduction from
            // making expenses negative.
            var expenses = Math.Max(0, plan.MonthlyLivingCost * 12 * Math.Pow(1 + plan.InflationRate, yearIndex) + additionalExpense);

            for (var i = 0; i < assets.Count; i++)
            {
                var asset = assets[i];
                var monthlyReturnFactor = monthlyReturnFactors[i];

                // Contributions stop at FireAge; from then on the assets only grow.
                if (age < plan.FireAge)
                {
                    // In monthly mode each contribution is added before that month's growth. The
                    // other mode adds all twelve contributions at the start of the year, so they
                    // earn slightly more.
                    if (plan.ApplyContributionsMonthly)
                        for (var month = 0; month < 12; month++)
                            asset.Value = (asset.Value + asset.Category.MonthlyContribution) * monthlyReturnFactor;
                    else
                    {
                        asset.Value += asset.Category.MonthlyContribution * 12;
                        for (var month = 0; month < 12; month++)
                            asset.Value *= monthlyReturnFactor;
                    }
                }
                else
                {
                    for (var month = 0; month < 12; month++)
                        asset.Value *= monthlyReturnFactor;
                }
            }

            // A drop is applied as a factor of 1 + drop, so -0.3 leaves 70%. Two drops of -0.3 and
            // -0.2 at one age compound to 56%. Cash is not touched.
            if (crashLookup.TryGetValue(age, out var drops))
                foreach (var drop in drops)
                    foreach (var asset in assets)
                        asset.Value *= 1 + drop;

            // Dividends are measured after growth and crashes but before withdrawals. They are
            // only added to income and are never taken out of the asset values.
            var dividends = assets.Sum(a => a.Value * a.Category.DividendYield);
            // Rule withdrawals move money from assets into cash before the year's cash flow is
            // settled.
            ApplyWithdrawalRules(plan.WithdrawalRules, age, plan.FireAge, cashBalance, assets);
            var effectiveIncome = income + (plan.UseDividendsForLivingCost ? dividends : 0);
            // Life-event income counts in every year, but living expenses count only from FireAge
            // onward.
            var effectiveExpenses = age >= plan.FireAge ? expenses : 0;
            var cashFlow = effectiveIncome - effectiveExpenses;
            cashBalance.Value += cashFlow;
            // Cash is topped back up to its own lower limit, drawing from assets that sit above
            // theirs. An asset with no matching rule has a limit of 0.
            var lowerLimit = GetAssetLowerLimit(cashBalance, plan.WithdrawalRules);
            if (cashBalance.Value < lowerLimit)
            {
                var shortage = lowerLimit - cashBalance.Value;
                var withdrawTargets = assets
                    .Where(a => a.Value > GetAssetLowerLimit(a, plan.WithdrawalRules))
                    .OrderBy(a => GetAssetPriority(a, plan.WithdrawalRules))
                    .ToList();
                WithdrawFromTargets(shortage, withdrawTargets, cashBalance, false, target => GetAssetLowerLimit(target, plan.WithdrawalRules));
                // If cash is still negative, WithdrawProportionally sells across all assets and
                // ignores their limits. Example: a shortage of 50 against assets totalling 200
                // takes 25% of each and sets cash to 0. A shortage of 300 empties every asset and
                // leaves cash at -100.
                if (cashBalance.Value < 0)
                    cashBalance.Value = WithdrawProportionally(-cashBalance.Value, assets);
            }
            var total = TotalAssets(cashBalance.Value, assets);
            peak = Math.Max(peak, total);
            // Drawdown is measured against the highest total seen so far, cash included.
            if (peak > 0) maxDrawdown = Math.Max(maxDrawdown, (peak - total) / peak);
            var balances = new List<AssetBalanceSnapshot>(assets.Count + 1)
            {
                new() { AssetName = "現金", Balance = cashBalance.Value }
            };
            balances.AddRange(assets.Select(asset => new AssetBalanceSnapshot { AssetName = asset.Category.Name, Balance = asset.Value }));
            years.Add(new YearlyResult
            {
                Age = age,
                Year = startYear + yearIndex,
                Income = effectiveIncome,
                Expenses = effectiveExpenses,
                CashFlow = cashFlow,
                Assets = total,
                Dividends = dividends,
                MainEvent = BuildEventLabel(plan, age),
                AssetBalanceSummary = string.Join(" / ", balances.Select(b => $"{b.AssetName}: {b.Balance:N0}万円")),
                AssetBalances = balances
            });
        }
        // The first year whose total, cash included, is at or below zero; null if that never
        // happens.
        var depletion = years.FirstOrDefault(r => r.Assets <= 0)?.Age;
        return new SimulationResult
        {
            Years = years,
            MinimumAssets = years.Min(r => r.Assets),
            DepletionAge = depletion,
            CurrentAnnualDividends = currentDividends,
            FireAnnualCashFlow = years.FirstOrDefault(r => r.Age >= plan.FireAge)?.CashFlow ?? 0,
            MaxDrawdown = maxDrawdown,
            ResilienceScore = CalculateResilienceScore(plan, years, currentDividends)
        };
    }

    /// <summary>
    /// Answers two questions about the target: how much can be spent each month, and how large the
    /// starting balances must be. Both are found by bisection, where each step is a full simulation
    /// that ends at the target age.
    /// </summary>
    public TargetAssetCalculation CalculateTargetAssetGoal(FirePlan plan)
    {
        var targetAge = Math.Max(plan.CurrentAge, plan.TargetAssetGoal.TargetAge);
        var target = Math.Max(0, plan.TargetAssetGoal.TargetAmount);
        var projected = AssetsAtTarget(plan, targetAge, plan.MonthlyLivingCost, 1);

        var monthlySpendable = 0.0;
        // A spendable amount exists only if the target is reached even with zero living cost. The
        // upper bound doubles from max(1000, 4 × cost + 100) until the target fails or the bound
        // passes 1,000,000. Bisection then finds the largest monthly cost that still reaches the
        // target.
        if (AssetsAtTarget(plan, targetAge, 0, 1) >= target)
        {
            var upper = Math.Max(1000.0, plan.MonthlyLivingCost * 4 + 100);
            while (AssetsAtTarget(plan, targetAge, upper, 1) >= target && upper < 1_000_000)
                upper *= 2;
            monthlySpendable = BinarySearchDecreasing(0, upper, cost => AssetsAtTarget(plan, targetAge, cost, 1) >= target);
        }

        var requiredInitialAssets = 0.0;
        var currentAssetTotal = plan.Cash + plan.Assets.Sum(a => a.Value);
        var scale = 1.0;
        // Scales every starting balance, cash included, but not the contributions. Doubling stops
        // at a scale of 10,000, and if even that misses the target the result stays 0. Example: a
        // required scale of 1.5 on current holdings of 2,000 gives 3,000.
        while (AssetsAtTarget(plan, targetAge, plan.MonthlyLivingCost, scale) < target && scale < 10_000)
            scale *= 2;
        if (AssetsAtTarget(plan, targetAge, plan.MonthlyLivingCost, scale) >= target)
        {
            var requiredScale = BinarySearchIncreasing(0, scale, value => AssetsAtTarget(plan, targetAge, plan.MonthlyLivingCost, value) >= target);
            requiredInitialAssets = currentAssetTotal * requiredScale;
        }

        return new TargetAssetCalculation
        {
            MonthlySpendable = Math.Max(0, monthlySpendable),
            RequiredInitialAssets = Math.Max(0, requiredInitialAssets),
            ProjectedAssets = projected
        };
    }

    /// <summary>
    /// Executes the withdrawal rules in ascending Priority groups, moving proceeds into cash.
    /// Whatever a group cannot supply falls back to wider pools of balances, and finally the lower
    /// limits are ignored.
    /// </summary>
    private static void ApplyWithdrawalRules(
        IEnumerable<WithdrawalRule> rules,
        int age,
        int fireAge,
        AssetBalance cashBalance,
        List<AssetBalance> assets)
    {
        // Rules act only from fireAge onward. Rules with Amount 0 are dropped here, but they still
        // set lower limits.
        var activeRules = rules
            .Where(r => age >= fireAge && r.Amount > 0)
            .OrderBy(r => r.Priority)
            .ToList();
        if (activeRules.Count == 0)
            return;

        var withdrawableAssets = new[] { cashBalance }.Concat(assets).ToList();
        // The shortfall is carried across priority groups, so an amount left unmet by an earlier
        // group is retried with each later group's fallback targets.
        var withdrawalShortfall = 0.0;
        foreach (var ruleGroup in activeRules
            .GroupBy(r => r.Priority)
            .OrderBy(g => g.Key))
        {
            foreach (var amountRule in ruleGroup.Where(r => !r.IsPercentage))
            {
                var targets = GetRuleTargets(amountRule, cashBalance, assets);
                if (targets.Count == 0)
                    continue;

                var withdrawn = WithdrawFromTargets(amountRule.Amount, targets, cashBalance, false, target => GetAssetLowerLimit(target, rules));
                withdrawalShortfall += amountRule.Amount - withdrawn;
            }

            foreach (var percentageRule in ruleGroup.Where(r => r.IsPercentage))
            {
                var targets = GetRuleTargets(percentageRule, cashBalance, assets);
                if (targets.Count == 0)
                    continue;
                foreach (var percentTarget in targets)
                {
                    // A percentage Amount is a fraction clamped to 0 to 1 and taken from each
                    // target separately. For example, 0.04 of a balance of 500 asks for 20, which
                    // the target's lower limit may reduce.
                    var withdraw = Math.Min(
                        percentTarget.Value,
                        percentTarget.Value * Math.Clamp(percentageRule.Amount, 0, 1));
                    var withdrawn = WithdrawFromTargets(
                        withdraw,
                        [percentTarget],
                        cashBalance,
                        false,
                        target => GetAssetLowerLimit(target, rules));
                    withdrawalShortfall += withdraw - withdrawn;
                }
            }

            if (withdrawalShortfall > 0)
            {
                // If any rule in the group has no target, the fallback pool is every balance above
                // its limit, cash included. Otherwise it is only the group's own targets, without
                // duplicates.
                var generalTargets = ruleGroup.Any(rule => string.IsNullOrWhiteSpace(rule.TargetAssetName))
                    ? withdrawableAssets
                        .Where(source => source.Value > GetAssetLowerLimit(source, rules))
                        .ToList()
                    : ruleGroup
                        .SelectMany(rule => GetRuleTargets(rule, cashBalance, assets))
                        .Distinct()
                        .ToList();
                var generalWithdrawn = WithdrawFromTargets(
                    withdrawalShortfall,
                    generalTargets,
                    cashBalance,
                    false,
                    target => GetAssetLowerLimit(target, rules));
                withdrawalShortfall -= generalWithdrawn;
            }
        }

        if (withdrawalShortfall > 0)
        {
            var generalRuleTargets = withdrawableAssets
                .Where(source => source.Value > GetAssetLowerLimit(source, rules))
                .ToList();
            var generalWithdrawn = WithdrawFromTargets(
                withdrawalShortfall,
                generalRuleTargets,
                cashBalance,
                false,
                target => GetAssetLowerLimit(target, rules));
            withdrawalShortfall -= generalWithdrawn;
        }

        // Last resort: ignore the lower limits and draw from any positive balance.
        if (withdrawalShortfall > 0)
        {
            var forcedTargets = withdrawableAssets.Where(source => source.Value > 0).ToList();
            WithdrawFromTargets(withdrawalShortfall, forcedTargets, cashBalance, true, _ => 0);
        }
    }

    /// <summary>
    /// A rule with a blank target applies to every balance, and among matching rules the highest
    /// LowerLimitAmount wins. For example, a blank rule of 100 and a cash-named rule of 300 give
    /// cash 300 and every other asset 100. All rules count, whatever their Amount.
    /// </summary>
    private static double GetAssetLowerLimit(AssetBalance asset, IEnumerable<WithdrawalRule> rules)
    {
        var name = asset.Category.Name.Trim();
        var ruleMatches = rules.Where(r => string.IsNullOrWhiteSpace(r.TargetAssetName)
            || string.Equals(r.TargetAssetName.Trim(), name, StringComparison.OrdinalIgnoreCase)).ToList();
        return ruleMatches.Count == 0 ? 0.0 : ruleMatches.Max(r => r.LowerLimitAmount);
    }

    private static int GetAssetPriority(AssetBalance asset, IEnumerable<WithdrawalRule> rules)
    {
        var name = asset.Category.Name.Trim();
        var ruleMatches = rules.Where(r => string.IsNullOrWhiteSpace(r.TargetAssetName)
            || string.Equals(r.TargetAssetName.Trim(), name, StringComparison.OrdinalIgnoreCase)).ToList();
        // The lowest Priority number among matching rules. int.MaxValue makes balances with no
        // matching rule sort last.
        return ruleMatches.Count == 0 ? int.MaxValue : ruleMatches.Min(r => r.Priority);
    }

    private static IReadOnlyList<AssetBalance> GetRuleTargets(WithdrawalRule rule, AssetBalance cashBalance, List<AssetBalance> assets)
    {
        if (string.IsNullOrWhiteSpace(rule.TargetAssetName))
            return new[] { cashBalance }.Concat(assets).ToList();
        // The rule name is trimmed, but the cash category name is compared as it stands.
        if (string.Equals(rule.TargetAssetName.Trim(), cashBalance.Category.Name, StringComparison.OrdinalIgnoreCase))
            return [cashBalance];

        var normalized = rule.TargetAssetName.Trim();
        // May return several assets that share a name, or none; callers skip an empty result.
        return assets
            .Where(asset => string.Equals(asset.Category.Name, normalized, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Splits an amount in even rounds across targets, each capped at its value above the lower
    /// limit (or its whole value when ignoring limits). Returns how much was taken.
    /// </summary>
    private static double WithdrawFromTargets(
        double amount,
        IReadOnlyList<AssetBalance> targets,
        AssetBalance cashBalance,
        bool ignoreLowerLimit,
        Func<AssetBalance, double> lowerLimitSelector)
    {
        var remaining = amount;
        var candidates = targets
            .Select(target => new WithdrawCandidate(
                target,
                ignoreLowerLimit
                    ? target.Value
                    : Math.Max(0, target.Value - lowerLimitSelector(target))))
            .Where(candidate => candidate.Maximum > 0)
            .ToList();

        // Example: taking 90 from capacities 20, 100 and 100 gives shares of 30. The first target
        // gives 20 and the others 30 each, leaving 10. The next round takes 5 from each of the two
        // remaining targets.
        while (remaining > 0 && candidates.Count > 0)
        {
            // The share is fixed before each round, so the order of the targets does not change
            // the amounts taken.
            var share = remaining / candidates.Count;
            var withdrawn = 0.0;
            foreach (var candidate in candidates.ToList())
            {
                var portion = Math.Min(candidate.Maximum, share);
                if (portion > 0)
                {
                    ApplyWithdrawal(candidate.Target, portion, cashBalance);
                    remaining -= portion;
                    withdrawn += portion;
                    candidate.Maximum -= portion;
                }
            }

            // Stops when no candidate gives anything, so the loop cannot spin forever.
            if (withdrawn <= 0)
                break;
            candidates = candidates.Where(candidate => candidate.Maximum > 0).ToList();
        }

        // Portions taken from cash targets count as withdrawn even though ApplyWithdrawal moves
        // nothing for them.
        return amount - remaining;
    }

    private static void ApplyWithdrawal(AssetBalance target, double amount, AssetBalance cashBalance)
    {
        // Taken from cash, the amount is already in cash: taking it out would lose it.
        if (!target.IsCash)
        {
            target.Value -= amount;
            cashBalance.Value += amount;
        }
    }

    /// <summary>
    /// Each call runs a complete simulation of a copy of the plan that ends at targetAge.
    /// </summary>
    private double AssetsAtTarget(FirePlan source, int targetAge, double monthlyLivingCost, double initialAssetScale)
    {
        var plan = CopyPlan(source, targetAge, monthlyLivingCost, initialAssetScale);
        return Simulate(plan).Years.Last().Assets;
    }

    /// <summary>
    /// Returns the highest value known to satisfy the condition, assuming it holds at lower and
    /// stops holding as the value rises. A range of 1000 narrows below 0.01 after 17 halvings.
    /// </summary>
    private static double BinarySearchDecreasing(double lower, double upper, Func<double, bool> condition)
    {
        for (var i = 0; i < 24; i++)
        {
            if (upper - lower < 0.01) break;
            var mid = (lower + upper) / 2;
            if (condition(mid)) lower = mid; else upper = mid;
        }
        return lower;
    }

    /// <summary>
    /// Returns upper, which the caller has already checked satisfies the condition; the loop keeps
    /// it satisfying while narrowing.
    /// </summary>
    private static double BinarySearchIncreasing(double lower, double upper, Func<double, bool> condition)
    {
        for (var i = 0; i < 24; i++)
        {
            if (upper - lower < 0.001) break;
            var mid = (lower + upper) / 2;
            if (condition(mid)) upper = mid; else lower = mid;
        }
        return upper;
    }

    /// <summary>
    /// Builds new instances of every list item, so the changed end age, living cost and scaled
    /// balances never reach the caller's plan.
    /// </summary>
    private static FirePlan CopyPlan(FirePlan source, int endAge, double monthlyLivingCost, double initialAssetScale)
    {
        var plan = new FirePlan
        {
            CurrentAge = source.CurrentAge,
            SpouseAge = source.SpouseAge,
            FireAge = source.FireAge,
            EndAge = endAge,
            InflationRate = source.InflationRate,
            MonthlyLivingCost = monthlyLivingCost,
            Cash = source.Cash * initialAssetScale,
            ApplyContributionsMonthly = source.ApplyContributionsMonthly,
            UseDividendsForLivingCost = source.UseDividendsForLivingCost
        };

        foreach (var asset in source.Assets)
        {
            plan.Assets.Add(new AssetCategory
            {
                Name = asset.Name,
                Value = asset.Value * initialAssetScale,
                ExpectedReturn = asset.ExpectedReturn,
                DividendYield = asset.DividendYield,
                MonthlyContribution = asset.MonthlyContribution
            });
        }

        foreach (var rule in source.WithdrawalRules)
        {
            plan.WithdrawalRules.Add(new WithdrawalRule
            {
                TargetAssetName = rule.TargetAssetName,
                Priority = rule.Priority,
                IsPercentage = rule.IsPercentage,
                Amount = rule.Amount,
                LowerLimitAmount = rule.LowerLimitAmount
            });
        }

        foreach (var crash in source.Crashes)
        {
            plan.Crashes.Add(new CrashScenario
            {
                Age = crash.Age,
                DropRate = crash.DropRate
            });
        }

        foreach (var lifeEvent in source.LifeEvents)
        {
            plan.LifeEvents.Add(new LifeEvent
            {
                Age = lifeEvent.Age,
                Type = lifeEvent.Type,
                AnnualAmount = lifeEvent.AnnualAmount,
                Description = lifeEvent.Description
            });
        }

        return plan;
    }

    /// <summary>
    /// Takes from each asset in proportion to its share of the total; an empty or non-positive
    /// total takes nothing. The return value is the new cash balance: 0 if the assets covered the
    /// shortage, otherwise the uncovered part as a negative number.
    /// </summary>
    private static double WithdrawProportionally(double shortage, List<AssetBalance> assets)
    {
        var total = assets.Sum(a => a.Value);
        foreach (var asset in assets)
            asset.Value -= Math.Min(asset.Value, shortage * (total <= 0 ? 0 : asset.Value / total));
        return Math.Min(0, total - shortage);
    }

    private static double TotalAssets(double cash, IEnumerable<AssetBalance> assets) => cash + assets.Sum(a => a.Value);

    /// <summary>
    /// Working balance for one category during a single simulation. IsCash marks the cash entry,
    /// which ApplyWithdrawal does not move money out of.
    /// </summary>
    private sealed class AssetBalance(AssetCategory category, double value, bool isCash = false)
    {
        public AssetCategory Category { get; } = category;
        public double Value { get; set; } = value;
        public bool IsCash { get; } = isCash;
    }

    /// <summary>
    /// Pairs a target with its capacity left in the current withdrawal; WithdrawFromTargets lowers
    /// Maximum after each portion.
    /// </summary>
    private sealed class WithdrawCandidate(AssetBalance target, double maximum)
    {
        public AssetBalance Target { get; } = target;
        public double Maximum { get; set; } = maximum;
    }

    /// <summary>
    /// Lists the year's event descriptions followed by each crash formatted as a whole percentage.
    /// </summary>
    private static string BuildEventLabel(FirePlan plan, int age) => string.Join(" / ",
        plan.LifeEvents.Where(e => e.Age == age).Select(e => e.Description)
            .Concat(plan.Crashes.Where(c => c.Age == age).Select(c => $"暴落 {c.DropRate:P0}")));

    /// <summary>
    /// Five parts of up to 20 points each: the cash share of starting holdings against 15%, the
    /// summed "収入" event income and the dividends each against annual living cost, the lowest total
    /// against starting holdings, and 20 if the plan never hits zero or 4 if it does. Example: cash
    /// of 75 out of 1000 scores 10 on the first part.
    /// </summary>
    private static int CalculateResilienceScore(FirePlan plan, IReadOnlyList<YearlyResult> years, double dividends)
    {
        var liquid = plan.Cash + plan.Assets.Sum(a => a.Value);
        var annual = plan.MonthlyLivingCost * 12;
        var income = plan.LifeEvents.Where(e => e.Type == "収入").Sum(e => e.AnnualAmount);
        var score = 20 * Math.Min(1, liquid <= 0 ? 0 : plan.Cash / liquid / .15) + 20 * Math.Min(1, annual <= 0 ? 0 : income / annual) +
                    20 * Math.Min(1, annual <= 0 ? 0 : dividends / annual) + 20 * Math.Min(1, liquid <= 0 ? 0 : Math.Max(0, years.Min(y => y.Assets) / liquid)) +
                    20 * (years.Any(y => y.Assets <= 0) ? .2 : 1);
        return (int)Math.Round(Math.Clamp(score, 0, 100));
    }
}
