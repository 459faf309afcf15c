/*
 * Round-trips plans through JSON files on disk. SaveFileAsync and OpenFileAsync carry the plan
 * together with its named snapshots, while ExportAsync and ImportAsync carry the plan alone. Each
 * test starts from ViewModelWithSnapshot, which records a snapshot named 案A of a plan with living
 * costs of 18, so that field's later value shows which plan was loaded. Results are compared by
 * MinimumAssets to confirm they are recomputed after loading.
 */
using JustFireSimulator.Models;
using JustFireSimulator.ViewModels;

namespace JustFireSimulator.Tests;

public sealed class PlanFilesAndSnapshotsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary file, which
    /// Dispose deletes.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"fire-{Guid.NewGuid():N}.json");

    public void Dispose() => File.Delete(_path);

    private static MainWindowViewModel ViewModelWithSnapshot()
    {
        var viewModel = new MainWindowViewModel();
        viewModel.Plan.MonthlyLivingCost = 18;
        viewModel.Plan.Assets.Add(new AssetCategory { Name = "株式", Value = 3000 });
        viewModel.Plan.LifeEvents.Add(new LifeEvent { Age = 65, Type = "収入", AnnualAmount = 150 });
        viewModel.SnapshotName = "案A";
        viewModel.SaveSnapshotCommand.Execute(null);
        return viewModel;
    }

    [Fact]
    public async Task SaveThenOpenGivesBackThePlanAndItsSnapshotsWithResults()
    {
        var saved = ViewModelWithSnapshot();
        saved.Plan.MonthlyLivingCost = 30;
        // The saved file holds the live plan at 30 and the snapshot's plan at 18.
        await saved.SaveFileAsync(_path);

        var opened = new MainWindowViewModel();
        await opened.OpenFileAsync(_path);

        Assert.Equal(30, opened.Plan.MonthlyLivingCost);
        Assert.Equal("株式", opened.Plan.Assets.Single().Name);
        Assert.Equal(150, opened.Plan.LifeEvents.Single().AnnualAmount);
        var snapshot = Assert.Single(opened.Snapshots);
        Assert.Equal("案A", snapshot.Name);
        Assert.Equal(18, snapshot.Plan.MonthlyLivingCost);
        Assert.Equal(saved.Snapshots[0].Result.MinimumAssets, snapshot.Result.MinimumAssets, 6);
        Assert.Equal(opened.Result.MinimumAssets, saved.Result.MinimumAssets, 6);
    }

    [Fact]
    public async Task ExportThenImportReplacesThePlanAndKeepsTheSnapshots()
    {
        var viewModel = ViewModelWithSnapshot();
        await viewModel.ExportAsync(_path);
        viewModel.Plan = new FirePlan { MonthlyLivingCost = 40 };

        // Importing replaces only the plan and keeps the snapshots. The imported plan equals the
        // snapshot's plan, so their results match.
        await viewModel.ImportAsync(_path);

        Assert.Equal(18, viewModel.Plan.MonthlyLivingCost);
        Assert.Equal("株式", viewModel.Plan.Assets.Single().Name);
        Assert.Single(viewModel.Snapshots);
        Assert.Equal(viewModel.Snapshots[0].Result.MinimumAssets, viewModel.Result.MinimumAssets, 6);

        // A file that holds one plan opens as an archive without snapshots.
        await viewModel.OpenFileAsync(_path);
        Assert.Equal(18, viewModel.Plan.MonthlyLivingCost);
        Assert.Empty(viewModel.Snapshots);
    }

    [Fact]
    public void ARestoredSnapshotIsACopyThatLaterEditsLeaveAlone()
    {
        var viewModel = ViewModelWithSnapshot();
        var snapshot = viewModel.Snapshots[0];
        viewModel.Plan.MonthlyLivingCost = 50;
        // The snapshot kept its own plan when it was saved, so later edits do not reach it.
        Assert.Equal(18, snapshot.Plan.MonthlyLivingCost);

        viewModel.RestoreSnapshotCommand.Execute(snapshot);
        Assert.Equal(18, viewModel.Plan.MonthlyLivingCost);
        Assert.Equal(snapshot.Result.MinimumAssets, viewModel.Result.MinimumAssets, 6);

        // Edits after restoring, including an asset's value, leave the snapshot's plan unchanged,
        // so restoring did not hand out the snapshot's own objects.
        viewModel.Plan.Assets[0].Value = 1;
        viewModel.Plan.MonthlyLivingCost = 60;
        Assert.Equal(3000, snapshot.Plan.Assets[0].Value);
        Assert.Equal(18, snapshot.Plan.MonthlyLivingCost);
    }

    [Theory]
    [InlineData("not json", "失敗しました")]
    [InlineData("null", "設定ファイルを読み込めませんでした。")]
    public async Task AnUnreadableFileShowsAMessageAndChangesNothing(string content, string message)
    {
        var viewModel = ViewModelWithSnapshot();
        var plan = viewModel.Plan;
        await File.WriteAllTextAsync(_path, content);

        await viewModel.OpenFileAsync(_path);
        Assert.Contains(message, viewModel.StatusMessage);
        await viewModel.ImportAsync(_path);
        Assert.Contains(message, viewModel.StatusMessage);

        Assert.Same(plan, viewModel.Plan);
        Assert.Single(viewModel.Snapshots);
    }
}
