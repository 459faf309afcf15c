/*
 * Observable Age and DropRate pair; both setters store values unchanged, with no clamping or range
 * check.
 */
namespace JustFireSimulator.Models;

public sealed class CrashScenario : ObservableModel
{
    private int _age;

    private double _dropRate;

    public int Age
    {
        get => _age;
        set => SetProperty(ref _age, value);
    }

    public double DropRate
    {
        get => _dropRate;
        set => SetProperty(ref _dropRate, value);
    }
}
