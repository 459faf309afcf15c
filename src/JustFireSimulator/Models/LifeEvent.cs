/*
 * Observable yearly event. The Type and AnnualAmount setters also raise SignedAmount, because that
 * computed property has no field of its own and bindings would otherwise show a stale value.
 */
namespace JustFireSimulator.Models;

public sealed class LifeEvent : ObservableModel
{
    private int _age;

    private string _type = "支出";

    private double _annualAmount;

    private string _description = string.Empty;

    public int Age
    {
        get => _age;
        set => SetProperty(ref _age, value);
    }

    public string Type
    {
        get => _type;
        set
        {
            if (SetProperty(ref _type, value))
            {
                RaisePropertyChanged(nameof(SignedAmount));
            }
        }
    }

    public double AnnualAmount
    {
        get => _annualAmount;
        set
        {
            if (SetProperty(ref _annualAmount, value))
            {
                RaisePropertyChanged(nameof(SignedAmount));
            }
        }
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// Only the exact literal compared here keeps the amount positive. The default Type and any
    /// other string negate it, so AnnualAmount 120 with the default Type gives -120.
    /// </summary>
    public double SignedAmount => Type == "収入" ? AnnualAmount : -AnnualAmount;
}
