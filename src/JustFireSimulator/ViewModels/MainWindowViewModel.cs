using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JustFireSimulator.Models;
using JustFireSimulator.Services;

namespace JustFireSimulator.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    private readonly FireSimulationService _simulationService = new();

    [ObservableProperty]
    private FirePlan _plan = new();

    [ObservableProperty]
    private SimulationResult _result = new();

    public MainWindowViewModel()
    {
        OnPlanChanged(null, Plan);
    }

    partial void OnPlanChanged(FirePlan? oldValue, FirePlan newValue)
    {
        if (oldValue is not null)
        {
            oldValue.PropertyChanged -= OnPlanPropertyChanged;
        }

        newValue.PropertyChanged += OnPlanPropertyChanged;
        Recalculate();
    }

    private void OnPlanPropertyChanged(object? sender, PropertyChangedEventArgs e) => Recalculate();

    private void Recalculate()
    {
        Result = _simulationService.Simulate(Plan);
    }
}
