/*
 * Observable description of one asset holding. Name is trimmed, and null is stored as empty.
 * Value, DividendYield and MonthlyContribution are floored at 0 before SetProperty compares, so
 * assigning -10 stores 0, and it raises nothing if the field was already 0.
 */
using System;

namespace JustFireSimulator.Models;

public sealed class AssetCategory : ObservableModel
{
    private string _name = string.Empty;

    private double _value;

    /// <summary>
    /// Starts at 0.05 and, unlike its neighbours, is never clamped, so a negative return is kept as
    /// given.
    /// </summary>
    private double _expectedReturn = 0.05;

    private double _dividendYield;

    private double _monthlyContribution;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value?.Trim() ?? string.Empty);
    }

    public double Value
    {
        get => _value;
        set => SetProperty(ref _value, Math.Max(0, value));
    }

    public double ExpectedReturn
    {
        get => _expectedReturn;
        set => SetProperty(ref _expectedReturn, value);
    }

    public double DividendYield
    {
        get => _dividendYield;
        set => SetProperty(ref _dividendYield, Math.Max(0, value));
    }

    public double MonthlyContribution
    {
        get => _monthlyContribution;
        set => SetProperty(ref _monthlyContribution, Math.Max(0, value));
    }
}
