/*
 * Reads and writes plans as indented JSON, and deep-copies them in memory. Saving maps the
 * observable model to private plain DTOs and serializes those; archives wrap them in
 * PlanArchiveData and PlanSnapshotData. Loading deserializes the DTOs and rebuilds fresh models
 * through their setters, so trimming and clamping rules apply to file contents too.
 * LoadArchiveAsync accepts both archive and single-plan files, telling them apart by a top-level
 * CurrentPlan property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using JustFireSimulator.Models;

namespace JustFireSimulator.Services;

public sealed class PlanStorageService
{
    /// <summary>
    /// One shared options instance, reused across calls so the serializer's cached type metadata is
    /// built once. No naming policy is set, so JSON names equal the C# property names and matching
    /// on read is case-sensitive.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    /// <summary>
    /// Writes one plan without snapshots, creating or overwriting the file. The argument checks
    /// throw before any file work, so a null plan or blank path leaves the file untouched.
    /// </summary>
    public async Task SaveAsync(FirePlan plan, string filePath)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // Going through a DTO keeps computed read-only members such as SignedAmount and
        // AmountFormatString out of the file. Serializing the models directly would write them.
        var data = PlanData.FromPlan(plan);
        var json = JsonSerializer.Serialize(data, JsonOptions);
        await File.WriteAllTextAsync(filePath, json).ConfigureAwait(false);
    }

    public async Task<FirePlan> LoadAsync(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // With ConfigureAwait(false), the rest of the method may run on a thread-pool thread
        // rather than the caller's context. That includes building the FirePlan and its change
        // events.
        var json = await File.ReadAllTextAsync(filePath).ConfigureAwait(false);
        var data = JsonSerializer.Deserialize<PlanData>(json, JsonOptions)
            ?? throw new InvalidDataException("設定ファイルを読み込めませんでした。");

        return data.ToPlan();
    }

    /// <summary>
    /// Writes the current plan and every snapshot. The snapshot DTO has no Result member, so
    /// simulation output is not stored.
    /// </summary>
    public async Task SaveArchiveAsync(PlanArchive archive, string filePath)
    {
        ArgumentNullException.ThrowIfNull(archive);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        var data = PlanArchiveData.FromArchive(archive);
        var json = JsonSerializer.Serialize(data, JsonOptions);
        await File.WriteAllTextAsync(filePath, json).ConfigureAwait(false);
    }

    public async Task<PlanArchive> LoadArchiveAsync(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        var json = await File.ReadAllTextAsync(filePath).ConfigureAwait(false);
        // Parsing once into a JsonDocument lets the root be inspected before the target type is
        // chosen. Malformed text throws JsonException here, before any model is built; using
        // returns the document's pooled buffers.
        using var document = JsonDocument.Parse(json);

        // Exact, case-sensitive name check. A root that is not an object, such as a JSON null,
        // goes to the single-plan branch. There Deserialize returns null, so the
        // InvalidDataException below is thrown.
        if (document.RootElement.ValueKind == JsonValueKind.Object &&
            document.RootElement.TryGetProperty(nameof(PlanArchiveData.CurrentPlan), out _))
        {
            var archiveData = JsonSerializer.Deserialize<PlanArchiveData>(json, JsonOptions)
                ?? throw new InvalidDataException("アーカイブを読み込めませんでした。");

            return archiveData.ToArchive();
        }

        // A root object without CurrentPlan, as SaveAsync writes it, is read as one plan and
        // wrapped in an archive with no snapshots.
        var data = JsonSerializer.Deserialize<PlanData>(json, JsonOptions)
            ?? throw new InvalidDataException("設定ファイルを読み込めませんでした。");

        return new PlanArchive
        {
            CurrentPlan = data.ToPlan(),
            Snapshots = []
        };
    }

    /// <summary>
    /// Deep copy through the model setters. Every child object is new, so editing the clone's
    /// assets, rules, events or crashes leaves the source plan unchanged. Children are added after
    /// construction, so the clone's own wiring subscribes to each one.
    /// </summary>
    public FirePlan ClonePlan(FirePlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);

        var clone = new FirePlan
        {
            ProjectName = plan.ProjectName,
            CurrentAge = plan.CurrentAge,
            SpouseAge = plan.SpouseAge,
            FireAge = plan.FireAge,
            EndAge = plan.EndAge,
            InflationRate = plan.InflationRate,
            MonthlyLivingCost = plan.MonthlyLivingCost,
            Cash = plan.Cash,
            ApplyContributionsMonthly = plan.ApplyContributionsMonthly,
            UseDividendsForLivingCost = plan.UseDividendsForLivingCost
        };

        // TargetAssetGoal is get-only, so its values are copied onto the clone's existing goal,
        // and the goal subscription made in the constructor stays attached.
        clone.TargetAssetGoal.TargetAge = plan.TargetAssetGoal.TargetAge;
        clone.TargetAssetGoal.TargetAmount = plan.TargetAssetGoal.TargetAmount;

        foreach (var asset in plan.Assets)
        {
            clone.Assets.Add(new AssetCategory
            {
                Name = asset.Name,
                Value = asset.Value,
                ExpectedReturn = asset.ExpectedReturn,
                DividendYield = asset.DividendYield,
                MonthlyContribution = asset.MonthlyContribution
            });
        }

        foreach (var rule in plan.WithdrawalRules)
        {
            clone.WithdrawalRules.Add(new WithdrawalRule
            {
                TargetAssetName = rule.TargetAssetName,
                Priority = rule.Priority,
                IsPercentage = rule.IsPercentage,
                Amount = rule.Amount,
                LowerLimitAmount = rule.LowerLimitAmount
            });
        }

        foreach (var lifeEvent in plan.LifeEvents)
        {
            clone.LifeEvents.Add(new LifeEvent
            {
                Age = lifeEvent.Age,
                Type = lifeEvent.Type,
                AnnualAmount = lifeEvent.AnnualAmount,
                Description = lifeEvent.Description
            });
        }

        foreach (var crash in plan.Crashes)
        {
            clone.Crashes.Add(new CrashScenario
            {
                Age = crash.Age,
                DropRate = crash.DropRate
            });
        }

        return clone;
    }

    /// <summary>
    /// Archive DTO that mirrors PlanArchive using only serializable plain types.
    /// </summary>
    private sealed class PlanArchiveData
    {
        public PlanData CurrentPlan { get; set; } = new();

        public List<PlanSnapshotData> Snapshots { get; set; } = [];

        public static PlanArchiveData FromArchive(PlanArchive archive)
        {
            return new PlanArchiveData
            {
                CurrentPlan = PlanData.FromPlan(archive.CurrentPlan),
                Snapshots = archive.Snapshots
                    .Select(PlanSnapshotData.FromSnapshot)
                    .ToList()
            };
        }

        public PlanArchive ToArchive()
        {
            return new PlanArchive
            {
                CurrentPlan = CurrentPlan.ToPlan(),
                Snapshots = Snapshots.Select(snapshotData => snapshotData.ToSnapshot()).ToList()
            };
        }
    }

    /// <summary>
    /// Snapshot DTO without a Result member, so loaded snapshots keep PlanSnapshot's empty
    /// SimulationResult.
    /// </summary>
    private sealed class PlanSnapshotData
    {
        public string Name { get; set; } = string.Empty;

        public DateTime SavedAt { get; set; }

        public PlanData Plan { get; set; } = new();

        public static PlanSnapshotData FromSnapshot(PlanSnapshot snapshot)
        {
            return new PlanSnapshotData
            {
                Name = snapshot.Name,
                SavedAt = snapshot.SavedAt,
                Plan = PlanData.FromPlan(snapshot.Plan)
            };
        }

        /// <summary>
        /// The Plan is rebuilt by PlanData.ToPlan, so a snapshot's plan gets the same clamping and
        /// trimming as a loaded current plan.
        /// </summary>
        public PlanSnapshot ToSnapshot()
        {
            return new PlanSnapshot
            {
                Name = Name,
                SavedAt = SavedAt,
                Plan = Plan.ToPlan()
            };
        }
    }

    /// <summary>
    /// Flat mirror of FirePlan. Its initializers supply the value for any property missing from the
    /// JSON, which can differ from FirePlan's own defaults; for example, a file without CurrentAge
    /// loads as 0 rather than 45.
    /// </summary>
    private sealed class PlanData
    {
        public string ProjectName { get; set; } = string.Empty;

        public int CurrentAge { get; set; }

        public int SpouseAge { get; set; }

        public int FireAge { get; set; }

        public int EndAge { get; set; }

        public double InflationRate { get; set; }

        public double MonthlyLivingCost { get; set; }

        public double Cash { get; set; }

        public bool ApplyContributionsMonthly { get; set; }

        public bool UseDividendsForLivingCost { get; set; }

        public TargetAssetGoalData TargetAssetGoal { get; set; } = new();

        public List<AssetData> Assets { get; set; } = [];

        public List<WithdrawalRuleData> WithdrawalRules { get; set; } = [];

        public List<LifeEventData> LifeEvents { get; set; } = [];

        public List<CrashData> Crashes { get; set; } = [];

        /// <summary>
        /// Copies every scalar and builds new lists with Select and ToList, keeping item order. The
        /// DTO does not change when the plan is edited afterwards.
        /// </summary>
        public static PlanData FromPlan(FirePlan plan)
        {
            return new PlanData
            {
                ProjectName = plan.ProjectName,
                CurrentAge = plan.CurrentAge,
                SpouseAge = plan.SpouseAge,
                FireAge = plan.FireAge,
                EndAge = plan.EndAge,
                InflationRate = plan.InflationRate,
                MonthlyLivingCost = plan.MonthlyLivingCost,
                Cash = plan.Cash,
                ApplyContributionsMonthly = plan.ApplyContributionsMonthly,
                UseDividendsForLivingCost = plan.UseDividendsForLivingCost,
                TargetAssetGoal = new TargetAssetGoalData
                {
                    TargetAge = plan.TargetAssetGoal.TargetAge,
                    TargetAmount = plan.TargetAssetGoal.TargetAmount
                },
                Assets = plan.Assets.Select(a => new AssetData
                {
                    Name = a.Name.Trim(),
                    Value = a.Value,
                    ExpectedReturn = a.ExpectedReturn,
                    DividendYield = a.DividendYield,
                    MonthlyContribution = a.MonthlyContribution
                }).ToList(),
                WithdrawalRules = plan.WithdrawalRules.Select(r => new WithdrawalRuleData
                {
                    TargetAssetName = r.TargetAssetName?.Trim() ?? string.Empty,
                    Priority = r.Priority,
                    IsPercentage = r.IsPercentage,
                    Amount = r.Amount,
                    LowerLimitAmount = r.LowerLimitAmount
                }).ToList(),
                LifeEvents = plan.LifeEvents.Select(e => new LifeEventData
                {
                    Age = e.Age,
                    Type = e.Type,
                    AnnualAmount = e.AnnualAmount,
                    Description = e.Description
                }).ToList(),
                Crashes = plan.Crashes.Select(c => new CrashData
                {
                    Age = c.Age,
                    DropRate = c.DropRate
                }).ToList()
            };
        }

        /// <summary>
        /// Builds the model through its setters rather than copying fields, so file contents obey
        /// the same rules as user input. A Value of -10 in JSON loads as 0, a Priority of 0 as 1,
        /// and a null or padded name becomes an empty or trimmed string.
        /// </summary>
        public FirePlan ToPlan()
        {
            var plan = new FirePlan
            {
                ProjectName = ProjectName,
                CurrentAge = CurrentAge,
                SpouseAge = SpouseAge,
                FireAge = FireAge,
                EndAge = EndAge,
                InflationRate = InflationRate,
                MonthlyLivingCost = MonthlyLivingCost,
                Cash = Cash,
                ApplyContributionsMonthly = ApplyContributionsMonthly,
                UseDividendsForLivingCost = UseDividendsForLivingCost
            };

            // Copied into the plan's existing goal because the property is get-only; the goal's
            // setter floors a negative TargetAmount to 0.
            plan.TargetAssetGoal.TargetAge = TargetAssetGoal.TargetAge;
            plan.TargetAssetGoal.TargetAmount = TargetAssetGoal.TargetAmount;

            // Each Add fires the plan's CollectionChanged, which subscribes the new child and
            // raises "Assets". A freshly built plan has no PropertyChanged listeners yet, so these
            // notifications reach no one.
            foreach (var assetData in Assets)
            {
                plan.Assets.Add(new AssetCategory
                {
                    Name = assetData.Name?.Trim() ?? string.Empty,
                    Value = assetData.Value,
                    ExpectedReturn = assetData.ExpectedReturn,
                    DividendYield = assetData.DividendYield,
                    MonthlyContribution = assetData.MonthlyContribution
                });
            }

            foreach (var rule in WithdrawalRules)
            {
                plan.WithdrawalRules.Add(new WithdrawalRule
                {
                    TargetAssetName = rule.TargetAssetName?.Trim() ?? string.Empty,
                    Priority = rule.Priority,
                    IsPercentage = rule.IsPercentage,
                    Amount = rule.Amount,
                    LowerLimitAmount = rule.LowerLimitAmount
                });
            }

            foreach (var lifeEvent in LifeEvents)
            {
                plan.LifeEvents.Add(new LifeEvent
                {
                    Age = lifeEvent.Age,
                    Type = lifeEvent.Type,
                    AnnualAmount = lifeEvent.AnnualAmount,
                    Description = lifeEvent.Description
                });
            }

            foreach (var crash in Crashes)
            {
                plan.Crashes.Add(new CrashScenario
                {
                    Age = crash.Age,
                    DropRate = crash.DropRate
                });
            }

            return plan;
        }
    }

    private sealed class TargetAssetGoalData
    {
        public int TargetAge { get; set; }

        public double TargetAmount { get; set; }
    }

    private sealed class AssetData
    {
        public string Name { get; set; } = string.Empty;

        public double Value { get; set; }

        public double ExpectedReturn { get; set; }

        public double DividendYield { get; set; }

        public double MonthlyContribution { get; set; }
    }

    private sealed class WithdrawalRuleData
    {
        public string TargetAssetName { get; set; } = string.Empty;

        public int Priority { get; set; } = 1;

        /// <summary>
        /// When a rule's properties are missing from the JSON, Priority falls back to 1, but
        /// IsPercentage to false and Amount to 0. WithdrawalRule's own defaults are true and 0.04.
        /// </summary>
        public bool IsPercentage { get; set; }

        public double Amount { get; set; }

        public double LowerLimitAmount { get; set; }
    }

    private sealed class LifeEventData
    {
        public int Age { get; set; }

        /// <summary>
        /// A missing Type falls back to the same literal that LifeEvent uses as its default.
        /// </summary>
        public string Type { get; set; } = "支出";

        public double AnnualAmount { get; set; }

        public string Description { get; set; } = string.Empty;
    }

    private sealed class CrashData
    {
        public int Age { get; set; }

        public double DropRate { get; set; }
    }
}
