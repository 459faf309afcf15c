/*
 * Observable goal of an age and an amount. The amount is floored at 0 before comparison, so
 * assigning -5 stores 0.
 */
using System;

namespace JustFireSimulator.Models;

public sealed class TargetAssetGoal : ObservableModel
{
    private int _targetAge = 95;

    private double _targetAmount;

    public int TargetAge
    {
        get => _targetAge;
        set => SetProperty(ref _targetAge, value);
    }

    public double TargetAmount
    {
        get => _targetAmount;
        set => SetProperty(ref _targetAmount, Math.Max(0, value));
    }
}
