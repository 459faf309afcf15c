/*
 * Observable rule that names an asset through a trimmed TargetAssetName. Priority is floored at 1,
 * and Amount and LowerLimitAmount at 0. IsPercentage decides how Amount is shown and stepped, so
 * its setter also raises both derived properties.
 */
using System;

namespace JustFireSimulator.Models;

public sealed class WithdrawalRule : ObservableModel
{
    private string _targetAssetName = string.Empty;

    private int _priority = 1;

    private bool _isPercentage = true;

    private double _amount = 0.04;

    private double _lowerLimitAmount;

    public string TargetAssetName
    {
        get => _targetAssetName;
        set => SetProperty(ref _targetAssetName, value?.Trim() ?? string.Empty);
    }

    public int Priority
    {
        get => _priority;
        set => SetProperty(ref _priority, Math.Max(1, value));
    }

    public bool IsPercentage
    {
        get => _isPercentage;
        set
        {
            if (SetProperty(ref _isPercentage, value))
            {
                RaisePropertyChanged(nameof(AmountFormatString));
                RaisePropertyChanged(nameof(AmountIncrement));
            }
        }
    }

    public double Amount
    {
        get => _amount;
        set => SetProperty(ref _amount, Math.Max(0, value));
    }

    public double LowerLimitAmount
    {
        get => _lowerLimitAmount;
        set => SetProperty(ref _lowerLimitAmount, Math.Max(0, value));
    }

    /// <summary>
    /// Percent mode shows the default 0.04 as 4.0% under en-US and steps by 0.005, half a
    /// percentage point. Switching modes leaves the stored Amount unchanged.
    /// </summary>
    public string AmountFormatString => IsPercentage ? "{0:P1}" : "{0:N0}";

    public double AmountIncrement => IsPercentage ? 0.005 : 1;
}
