/*
 * Three init-only figures, each fixed once an object initializer sets it.
 */
namespace JustFireSimulator.Models;

public sealed class TargetAssetCalculation
{
    public double MonthlySpendable { get; init; }

    public double RequiredInitialAssets { get; init; }

    public double ProjectedAssets { get; init; }
}
