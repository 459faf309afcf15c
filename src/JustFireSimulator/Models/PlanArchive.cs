/*
 * Plain container, not observable: one current FirePlan plus saved snapshots.
 */
using System.Collections.Generic;

namespace JustFireSimulator.Models;

public sealed class PlanArchive
{
    public FirePlan CurrentPlan { get; set; } = new();

    public List<PlanSnapshot> Snapshots { get; set; } = [];
}
