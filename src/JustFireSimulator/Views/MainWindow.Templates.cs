/*
 * Builds, in code, the row and tile controls for the window's item lists. Each row binds its
 * editors to properties of the row's item. Its delete button runs a command on the window's view
 * model and passes the item itself as the parameter. The static templates reach the view model by
 * searching up the tree for the Window. The withdrawal rule row instead binds by element name in
 * this window's name scope, so its template is an instance property.
 */
using System;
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
    /// <summary>
    /// Element name that RootWindowBinding looks up in the window's name scope.
    /// </summary>
    private const string RootWindowName = "RootWindow";

    public static FuncDataTemplate<object> LifeEventRowTemplate { get; } =
        new((_, _) => BuildLifeEventRow());

    public static FuncDataTemplate<object> CrashRowTemplate { get; } =
        new((_, _) => BuildCrashRow());

    public static FuncTemplate<Panel?> HorizontalItemsPanel { get; } =
        new(() => new StackPanel { Orientation = Orientation.Horizontal });

    public static FuncDataTemplate<object> LabelTileTemplate { get; } =
        new((_, _) => BuildLabelTile());

    public static FuncDataTemplate<object> PortfolioSummaryRowTemplate { get; } =
        new((_, _) => BuildPortfolioSummaryRow());

    public static FuncDataTemplate<object> YearRowTemplate { get; } =
        new((_, _) => CreateYearRow());

    /// <summary>
    /// Unlike the static templates, these two are instance properties because their rows need this
    /// window's name scope; each read returns a new template.
    /// </summary>
    public FuncDataTemplate<object> PortfolioEditRowTemplate =>
        new((_, _) => BuildPortfolioEditRow(NameScope.GetNameScope(this)));

    public FuncDataTemplate<object> WithdrawalRuleRowTemplate =>
        new((_, _) => BuildWithdrawalRuleRow());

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
        // The row's DataContext is the event, so the list of types is taken from the ancestor
        // Window's DataContext.
        eventType.Bind(ItemsControl.ItemsSourceProperty,
            new Binding("DataContext.EventTypes") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) } });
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

        // The drop rate is a fraction from -1 to 0, shown as a whole percent: -0.35 displays as
        // -35%, and each step moves by 0.05, that is 5 points.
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

    /// <summary>
    /// Command comes from the ancestor Window's DataContext by path, and the empty binding passes
    /// the row's own item as the parameter, so a Remove command receives the object to delete.
    /// </summary>
    private static Button CreateDeleteButton(int column, string commandPath)
    {
        var button = new Button { Content = "削除" };
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, new Binding(commandPath) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) } });
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Foreground = new ImmutableSolidColorBrush(0xFFD9534F);
        button.Margin = new Thickness(4, 0, 0, 0);
        button.Width = 60;
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        return button;
    }

    /// <summary>
    /// The item itself is the text. Width, margin, padding and border match CreateBalanceCell, so
    /// these tiles can line up with the year table's balance cells.
    /// </summary>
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

    /// <summary>
    /// Finds the window by name in its name scope, which is held weakly, instead of walking up the
    /// tree; the scope is read when the binding is created.
    /// </summary>
    private Binding RootWindowBinding(string path)
    {
        var scope = NameScope.GetNameScope(this);
        return new Binding(path)
        {
            ElementName = RootWindowName,
            NameScope = new WeakReference<INameScope?>(scope)
        };
    }

    private Control BuildWithdrawalRuleRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,Auto,*,*,*,Auto"),
            Margin = new Thickness(0, 3, 0, 3)
        };

        // Items come from the view model's AssetNamesWithAll, and the selection is written back
        // into the rule's TargetAssetName.
        var assetBox = new ComboBox();
        assetBox.Bind(ItemsControl.ItemsSourceProperty, RootWindowBinding("DataContext.AssetNamesWithAll"));
        assetBox.Bind(ComboBox.SelectedItemProperty, new Binding("TargetAssetName") { Mode = BindingMode.TwoWay });
        grid.Children.Add(assetBox);

        // Priority is limited to whole steps between 1 and 999.
        var priority = new NumericUpDown
        {
            Minimum = 1m,
            Maximum = 999m,
            Width = 120,
            HorizontalAlignment = HorizontalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(priority, 1);
        priority.Bind(NumericUpDown.ValueProperty, new Binding("Priority"));
        grid.Children.Add(priority);

        var isPercentage = new CheckBox
        {
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(isPercentage, 2);
        isPercentage.Bind(CheckBox.IsCheckedProperty, new Binding("IsPercentage"));
        grid.Children.Add(isPercentage);

        var amount = new NumericUpDown
        {
            Minimum = 0m,
            Maximum = 999999m
        };
        Grid.SetColumn(amount, 3);
        // Step and display format come from the rule itself rather than being fixed here, so they
        // can differ from rule to rule.
        amount.Bind(NumericUpDown.IncrementProperty, new Binding("AmountIncrement"));
        amount.Bind(NumericUpDown.FormatStringProperty, new Binding("AmountFormatString"));
        amount.Bind(NumericUpDown.ValueProperty, new Binding("Amount"));
        grid.Children.Add(amount);

        var lowerLimit = new NumericUpDown
        {
            Minimum = 0m,
            Maximum = 999999m,
            Increment = 1m
        };
        Grid.SetColumn(lowerLimit, 4);
        lowerLimit.Bind(NumericUpDown.ValueProperty, new Binding("LowerLimitAmount"));
        grid.Children.Add(lowerLimit);

        var removeButton = new Button
        {
            Content = "削除",
            Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFD9534F)),
            Margin = new Thickness(4, 0, 0, 0),
            Width = 60,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(removeButton, 5);
        // Same command and parameter pattern as CreateDeleteButton, but the window is found by
        // element name.
        removeButton.Bind(Button.CommandProperty, RootWindowBinding("DataContext.RemoveWithdrawalRuleCommand"));
        removeButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(removeButton);

        return grid;
    }
}
