/*
 * Labelled copy of a FirePlan. Only Name and SavedAt raise change notifications; Plan and Result
 * are plain auto-properties.
 */
using System;
using System.Text.Json.Serialization;

namespace JustFireSimulator.Models;

public sealed class PlanSnapshot : ObservableModel
{
    private string _name = string.Empty;

    private DateTime _savedAt;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public DateTime SavedAt
    {
        get => _savedAt;
        set => SetProperty(ref _savedAt, value);
    }

    public FirePlan Plan { get; set; } = new();

    /// <summary>
    /// Excluded from JSON written for this type; a new snapshot starts with an empty result.
    /// </summary>
    [JsonIgnore]
    public SimulationResult Result { get; set; } = new();
}
