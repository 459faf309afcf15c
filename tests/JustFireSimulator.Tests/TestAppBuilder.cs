/*
 * Registers a headless build of the real App for the test assembly, so the window tests run
 * without a display.
 */
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(JustFireSimulator.Tests.TestAppBuilder))]

namespace JustFireSimulator.Tests;

public static class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
