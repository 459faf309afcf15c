using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JustFireSimulator.Views;

public partial class MainWindow : Window
{
    private const string RootWindowName = "RootWindow";

    public static FuncDataTemplate<object> LifeEventRowTemplate { get; } =
        new((_, _) => BuildLifeEventRow());

    public static FuncDataTemplate<object> CrashRowTemplate { get; } =
        new((_, _) => BuildCrashRow());

    public static FuncTemplate<Panel?> HorizontalItemsPanel { get; } =
        new(() => new StackPanel { Orientation = Orientation.Horizontal });

    public static FuncDataTemplate<object> LabelTileTemplate { get; } =
        new((_, _) => BuildLabelTile());

    private static Control BuildLifeEventRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,Auto"),
            Margin = new Thickness(0, 3, 0, 3)
        };

        var age = new NumericUpDown { Minimum = 0, Maximum = 120 };
        age.Bind(NumericUpDown.ValueProperty, new Binding("Age"));
        row.Children.Add(age);

        var eventType = new ComboBox();
        Grid.SetColumn(eventType, 1);
        eventType.Bind(ItemsControl.ItemsSourceProperty,
            new Binding("DataContext.EventTypes") { ElementName = RootWindowName });
        eventType.Bind(SelectingItemsControl.SelectedItemProperty,
            new Binding("Type") { Mode = BindingMode.TwoWay });
        row.Children.Add(eventType);

        var annualAmount = new NumericUpDown { Minimum = 0, Maximum = 999999 };
        Grid.SetColumn(annualAmount, 2);
        annualAmount.Bind(NumericUpDown.ValueProperty, new Binding("AnnualAmount"));
        row.Children.Add(annualAmount);

        var description = new TextBox { Watermark = "例: 年金、住宅修繕" };
        Grid.SetColumn(description, 3);
        description.Bind(TextBox.TextProperty, new Binding("Description"));
        row.Children.Add(description);

        row.Children.Add(CreateDeleteButton(4, "DataContext.RemoveLifeEventCommand"));

        return row;
    }

    private static Control BuildCrashRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,Auto"),
            Margin = new Thickness(0, 3, 0, 3)
        };

        var age = new NumericUpDown { Minimum = 0, Maximum = 120 };
        age.Bind(NumericUpDown.ValueProperty, new Binding("Age"));
        row.Children.Add(age);

        var dropRate = new NumericUpDown
        {
            Minimum = -1,
            Maximum = 0,
            Increment = 0.05m,
            FormatString = "{0:P0}"
        };
        Grid.SetColumn(dropRate, 1);
        dropRate.Bind(NumericUpDown.ValueProperty, new Binding("DropRate"));
        row.Children.Add(dropRate);

        row.Children.Add(CreateDeleteButton(2, "DataContext.RemoveCrashCommand"));

        return row;
    }

    private static Button CreateDeleteButton(int column, string commandPath)
    {
        var button = new Button { Content = "削除" };
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, new Binding(commandPath) { ElementName = RootWindowName });
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Foreground = new ImmutableSolidColorBrush(0xFFD9534F);
        button.Margin = new Thickness(4, 0, 0, 0);
        button.Width = 60;
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        return button;
    }

    private static Control BuildLabelTile()
    {
        var text = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap
        };
        text.Bind(TextBlock.TextProperty, new Binding());

        return new Border
        {
            Width = 140,
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            BorderBrush = new ImmutableSolidColorBrush(0xFFDDE5EF),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4, 2, 4, 2),
            Margin = new Thickness(0, 0, 6, 0),
            Child = text
        };
    }
}
