/*
 * Holds the plan being edited and keeps its simulation result and target calculation current.
 * Assigning a new Plan, or any change the plan reports, reruns both service calls. The Add and
 * Remove commands edit the plan's lists. Snapshots keep deep copies of a plan, each with its own
 * result. Every file action goes through one wrapper that writes either a success message or a
 * caught failure into StatusMessage. AssetNamesWithAll is patched in place, and only when the plan
 * reports a change named Assets.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JustFireSimulator.Models;
using JustFireSimulator.Services;

namespace JustFireSimulator.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    private readonly FireSimulationService _simulationService = new();

    private readonly PlanStorageService _storageService = new();

    /// <summary>
    /// Assigning a different plan runs OnPlanChanged, which moves the change subscription to the
    /// new plan and recomputes.
    /// </summary>
    [ObservableProperty]
    private FirePlan _plan = new();

    /// <summary>
    /// BalanceNames is derived from this result, so each new result also raises a change for
    /// BalanceNames.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BalanceNames))]
    private SimulationResult _result = new();

    [ObservableProperty]
    private TargetAssetCalculation _targetResult = new();

    [ObservableProperty]
    private string _snapshotName = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Each snapshot owns its own cloned plan, so nothing links it to the live Plan.
    /// </summary>
    public ObservableCollection<PlanSnapshot> Snapshots { get; } = [];

    // The types of life event that FireSimulationService knows.
    public IReadOnlyList<string> EventTypes { get; } = ["支出", "収入", "生活費減額", "生活費増額"];

    // A blank name targets all assets, 現金 the cash balance, then each asset by its name.
    public ObservableCollection<string> AssetNamesWithAll { get; } = [];

    // The balance columns of the yearly table, in the order the rows show them (現金 first).
    public IReadOnlyList<string> BalanceNames =>
        Result.Years.FirstOrDefault()?.AssetBalances.Select(b => b.AssetName).ToList() ?? [];

    /// <summary>
    /// The _plan field initializer does not go through the generated setter, so the hook is called
    /// by hand to subscribe and compute the first result.
    /// </summary>
    public MainWindowViewModel()
    {
        OnPlanChanged(null, Plan);
    }

    /// <summary>
    /// Unhooking the old plan stops a replaced plan, such as one dropped by an import or restore,
    /// from still triggering recalculation.
    /// </summary>
    partial void OnPlanChanged(FirePlan? oldValue, FirePlan newValue)
    {
        if (oldValue is not null)
        {
            oldValue.PropertyChanged -= OnPlanPropertyChanged;
        }

        newValue.PropertyChanged += OnPlanPropertyChanged;
        UpdateAssetNames();
        Recalculate();
    }

    /// <summary>
    /// Every reported plan change reruns the whole simulation; the combo names are rebuilt only for
    /// a change named Assets.
    /// </summary>
    private void OnPlanPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FirePlan.Assets))
        {
            UpdateAssetNames();
        }

        Recalculate();
    }

    /// <summary>
    /// Both results are rebuilt from scratch and assigned as new objects, which is what raises the
    /// change notices for the view.
    /// </summary>
    private void Recalculate()
    {
        Result = _simulationService.Simulate(Plan);
        TargetResult = _simulationService.CalculateTargetAssetGoal(Plan);
    }

    // On asset changes only, by appends and removes, keeping the names that rules still hold: a rule's combo
    // whose item goes away, or moves under an insert or under its own selection, writes back another name
    // (a blank turns the rule onto all assets).
    private void UpdateAssetNames()
    {
        // Candidates are blank, 現金, every non-empty asset name, then every rule's current target,
        // with duplicates allowed; e.g. assets A, A and a rule on B give "", 現金, A, A, B, so B
        // stays even without an asset B.
        string[] names =
        [
            string.Empty, "現金", .. Plan.Assets.Select(a => a.Name).Where(n => n.Length > 0),
            .. Plan.WithdrawalRules.Select(r => r.TargetAssetName)
        ];
        // Walking backwards means RemoveAt never shifts an item that has not been checked yet.
        for (var i = AssetNamesWithAll.Count - 1; i >= 0; i--)
        {
            if (!names.Contains(AssetNamesWithAll[i]))
            {
                AssetNamesWithAll.RemoveAt(i);
            }
        }

        // Distinct and Except leave only names not yet listed, appended in candidate order; with
        // the list "", 現金, A and candidates "", 現金, B, A, only B is added, after A.
        foreach (var name in names.Distinct().Except(AssetNamesWithAll).ToList())
        {
            AssetNamesWithAll.Add(name);
        }
    }

    [RelayCommand]
    private void AddAsset() => Plan.Assets.Add(new AssetCategory());

    [RelayCommand]
    private void RemoveAsset(AssetCategory asset) => Plan.Assets.Remove(asset);

    [RelayCommand]
    private void AddWithdrawalRule() => Plan.WithdrawalRules.Add(new WithdrawalRule());

    [RelayCommand]
    private void RemoveWithdrawalRule(WithdrawalRule rule) => Plan.WithdrawalRules.Remove(rule);

    /// <summary>
    /// A new event starts at the plan's current age.
    /// </summary>
    [RelayCommand]
    private void AddLifeEvent() => Plan.LifeEvents.Add(new LifeEvent { Age = Plan.CurrentAge });

    [RelayCommand]
    private void RemoveLifeEvent(LifeEvent lifeEvent) => Plan.LifeEvents.Remove(lifeEvent);

    [RelayCommand]
    private void AddCrash() => Plan.Crashes.Add(new CrashScenario { Age = Plan.CurrentAge });

    [RelayCommand]
    private void RemoveCrash(CrashScenario crash) => Plan.Crashes.Remove(crash);

    [RelayCommand]
    private void SaveSnapshot()
    {
        // The snapshot keeps a clone, so later edits to Plan leave it unchanged; its result is
        // simulated from that clone.
        var plan = _storageService.ClonePlan(Plan);
        Snapshots.Add(new PlanSnapshot
        {
            Name = SnapshotName,
            SavedAt = DateTime.Now,
            Plan = plan,
            Result = _simulationService.Simulate(plan)
        });
    }

    /// <summary>
    /// Cloning again keeps edits to the restored plan out of the stored snapshot; the assignment
    /// recomputes through OnPlanChanged.
    /// </summary>
    [RelayCommand]
    private void RestoreSnapshot(PlanSnapshot snapshot) => Plan = _storageService.ClonePlan(snapshot.Plan);

    /// <summary>
    /// The archive holds the live plan plus an array copy of the current snapshots.
    /// </summary>
    public Task SaveFileAsync(string filePath) => RunFileActionAsync(
        () => _storageService.SaveArchiveAsync(new PlanArchive { CurrentPlan = Plan, Snapshots = [.. Snapshots] }, filePath),
        $"保存しました: {filePath}");

    public Task OpenFileAsync(string filePath) => RunFileActionAsync(async () =>
    {
        var archive = await _storageService.LoadArchiveAsync(filePath);
        // Plan changes only after the load returns, so a load that throws leaves both plan and
        // snapshots as they were.
        Plan = archive.CurrentPlan;
        Snapshots.Clear();
        foreach (var snapshot in archive.Snapshots)
        {
            // Result is not in the file.
            snapshot.Result = _simulationService.Simulate(snapshot.Plan);
            Snapshots.Add(snapshot);
        }
    }, $"開きました: {filePath}");

    /// <summary>
    /// Export writes the plan alone, without snapshots, unlike SaveFileAsync.
    /// </summary>
    public Task ExportAsync(string filePath) =>
        RunFileActionAsync(() => _storageService.SaveAsync(Plan, filePath), $"エクスポートしました: {filePath}");

    /// <summary>
    /// Import replaces only Plan; the snapshot list is kept.
    /// </summary>
    public Task ImportAsync(string filePath) =>
        RunFileActionAsync(async () => Plan = await _storageService.LoadAsync(filePath), $"インポートしました: {filePath}");

    /// <summary>
    /// Only the four listed exception types become a failure message; any other exception reaches
    /// the caller. The success message is set only after the action has completed.
    /// </summary>
    private async Task RunFileActionAsync(Func<Task> action, string doneMessage)
    {
        try
        {
            await action();
            StatusMessage = doneMessage;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidDataException)
        {
            StatusMessage = $"失敗しました: {ex.Message}";
        }
    }
}
