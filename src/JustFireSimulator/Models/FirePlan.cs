/*
 * Root observable model of a plan: scalar settings with defaults, a TargetAssetGoal, and four
 * observable child collections. The constructor wires each collection's CollectionChanged, so
 * items arriving later get a PropertyChanged handler. Each handler re-raises one notification
 * named after the owning collection or goal. A listener on the plan therefore hears "Assets" both
 * when an asset is added or removed and when any asset's property changes, without subscribing to
 * the children itself.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace JustFireSimulator.Models;

public sealed class FirePlan : ObservableModel
{
    private string _projectName = "2026 FIREシミュレーション";

    /// <summary>
    /// Age defaults are current 45, FIRE 50 and end 95; no setter checks their order, so a FireAge
    /// below CurrentAge is stored as given.
    /// </summary>
    private int _currentAge = 45;

    private int _spouseAge = 43;

    private int _fireAge = 50;

    private int _endAge = 95;

    private double _inflationRate = 0.02;

    private double _monthlyLivingCost = 25;

    private double _cash = 500;

    private bool _applyContributionsMonthly = true;

    private bool _useDividendsForLivingCost = true;

    public FirePlan()
    {
        // Subscriptions are made while the collections are still empty. Every item that later
        // arrives through Add, Insert or an indexer set therefore passes through the handlers
        // below and is hooked up.
        Assets.CollectionChanged += OnAssetsCollectionChanged;
        WithdrawalRules.CollectionChanged += OnWithdrawalRulesCollectionChanged;
        LifeEvents.CollectionChanged += OnLifeEventsCollectionChanged;
        Crashes.CollectionChanged += OnCrashesCollectionChanged;
        // TargetAssetGoal is get-only and created once per plan, so this single subscription lasts
        // for the plan's lifetime and nothing detaches it.
        TargetAssetGoal.PropertyChanged += OnTargetAssetGoalPropertyChanged;
    }

    public string ProjectName
    {
        get => _projectName;
        set => SetProperty(ref _projectName, value);
    }

    public int CurrentAge
    {
        get => _currentAge;
        set => SetProperty(ref _currentAge, value);
    }

    public int SpouseAge
    {
        get => _spouseAge;
        set => SetProperty(ref _spouseAge, value);
    }

    public int FireAge
    {
        get => _fireAge;
        set => SetProperty(ref _fireAge, value);
    }

    public int EndAge
    {
        get => _endAge;
        set => SetProperty(ref _endAge, value);
    }

    public double InflationRate
    {
        get => _inflationRate;
        set => SetProperty(ref _inflationRate, value);
    }

    public double MonthlyLivingCost
    {
        get => _monthlyLivingCost;
        set => SetProperty(ref _monthlyLivingCost, value);
    }

    public double Cash
    {
        get => _cash;
        set => SetProperty(ref _cash, value);
    }

    public bool ApplyContributionsMonthly
    {
        get => _applyContributionsMonthly;
        set => SetProperty(ref _applyContributionsMonthly, value);
    }

    public bool UseDividendsForLivingCost
    {
        get => _useDividendsForLivingCost;
        set => SetProperty(ref _useDividendsForLivingCost, value);
    }

    public TargetAssetGoal TargetAssetGoal { get; } = new();

    public ObservableCollection<AssetCategory> Assets { get; } = [];

    public ObservableCollection<WithdrawalRule> WithdrawalRules { get; } = [];

    public ObservableCollection<LifeEvent> LifeEvents { get; } = [];

    public ObservableCollection<CrashScenario> Crashes { get; } = [];

    private void OnAssetsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Subscriptions are adjusted before the notification is raised. If a listener edits a
        // just-added asset in response, that edit is already reported.
        UpdateSubscriptions<AssetCategory>(e, OnAssetPropertyChanged);
        RaisePropertyChanged(nameof(Assets));
    }

    private void OnWithdrawalRulesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSubscriptions<WithdrawalRule>(e, OnWithdrawalRulePropertyChanged);
        RaisePropertyChanged(nameof(WithdrawalRules));
    }

    private void OnCrashesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSubscriptions<CrashScenario>(e, OnCrashPropertyChanged);
        RaisePropertyChanged(nameof(Crashes));
    }

    private void OnLifeEventsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSubscriptions<LifeEvent>(e, OnLifeEventPropertyChanged);
        RaisePropertyChanged(nameof(LifeEvents));
    }

    /// <summary>
    /// Detaches handler from each item in OldItems and attaches it to each item in NewItems. A
    /// Replace carries both lists, so the outgoing item stops reporting and the incoming one
    /// starts. The handler is the same instance method on the same plan each time, so -= matches
    /// the delegate that += added earlier.
    /// </summary>
    private static void UpdateSubscriptions<T>(
        NotifyCollectionChangedEventArgs e,
        PropertyChangedEventHandler handler)
        where T : INotifyPropertyChanged
    {
        if (e.OldItems is not null)
        {
            foreach (T oldItem in e.OldItems)
            {
                oldItem.PropertyChanged -= handler;
            }
        }

        if (e.NewItems is not null)
        {
            foreach (T newItem in e.NewItems)
            {
                newItem.PropertyChanged += handler;
            }
        }
    }

    /// <summary>
    /// Child edits are collapsed to the collection name. The sender and the changed property name
    /// are dropped, so listeners cannot tell which item or field changed.
    /// </summary>
    private void OnAssetPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(Assets));
    }

    private void OnWithdrawalRulePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(WithdrawalRules));
    }

    private void OnCrashPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(Crashes));
    }

    private void OnLifeEventPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(LifeEvents));
    }

    /// <summary>
    /// Forwards any goal change. For example, setting TargetAmount to 1000 raises TargetAmount on
    /// the goal and then TargetAssetGoal on the plan.
    /// </summary>
    private void OnTargetAssetGoalPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(TargetAssetGoal));
    }
}
