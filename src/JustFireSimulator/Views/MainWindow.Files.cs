/*
 * Connects the window's file clicks to the view model. Each handler asks Avalonia's storage
 * provider for a path limited to *.json and passes it to the matching view model method. It does
 * nothing when no path comes back. Save and export use the save dialog, while open and import use
 * the open dialog.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using JustFireSimulator.ViewModels;

namespace JustFireSimulator.Views;

public partial class MainWindow : Window
{
    private static readonly FilePickerFileType[] JsonFileTypes = [new("JSON") { Patterns = ["*.json"] }];

    /// <summary>
    /// Assumes DataContext is a MainWindowViewModel; any other value makes the cast throw.
    /// </summary>
    private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext!;

    private async void OnSaveClick(object? sender, RoutedEventArgs e)
    {
        if (await PickSavePathAsync("保存") is { } path)
        {
            await ViewModel.SaveFileAsync(path);
        }
    }

    private async void OnOpenClick(object? sender, RoutedEventArgs e)
    {
        if (await PickOpenPathAsync("開く") is { } path)
        {
            await ViewModel.OpenFileAsync(path);
        }
    }

    private async void OnExportClick(object? sender, RoutedEventArgs e)
    {
        if (await PickSavePathAsync("エクスポート") is { } path)
        {
            await ViewModel.ExportAsync(path);
        }
    }

    private async void OnImportClick(object? sender, RoutedEventArgs e)
    {
        if (await PickOpenPathAsync("インポート") is { } path)
        {
            await ViewModel.ImportAsync(path);
        }
    }

    private async Task<string?> PickSavePathAsync(string title)
    {
        // The suggested file name is the current plan's ProjectName.
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = ViewModel.Plan.ProjectName,
            DefaultExtension = "json",
            FileTypeChoices = JsonFileTypes
        });
        // Null when the dialog is cancelled or the chosen file has no local path.
        return file?.TryGetLocalPath();
    }

    private async Task<string?> PickOpenPathAsync(string title)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            FileTypeFilter = JsonFileTypes
        });
        // Only the first picked file is used; an empty selection gives null.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
