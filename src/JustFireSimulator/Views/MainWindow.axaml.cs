/*
 * Loads the window's XAML markup, then looks up its element named RootWindow.
 */
using Avalonia.Controls;
namespace JustFireSimulator.Views;
public partial class MainWindow : Window {
  internal Window RootWindow;

  public MainWindow() {
    InitializeComponent(true);
  }

  public void InitializeComponent(bool loadXaml = true) {
    if (loadXaml) {
      global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
    this.RootWindow = this.FindNameScope()?.Find<global::Avalonia.Controls.Window>("RootWindow");
  }
}
