using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JustFireSimulator.Views;

public partial class MainWindow : Window
{
    private Binding RootWindowBinding(string path)
    {
        var scope = NameScope.GetNameScope(this);
        return new Binding(path)
        {
            ElementName = "RootWindow",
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

        var assetBox = new ComboBox();
        assetBox.Bind(ItemsControl.ItemsSourceProperty, RootWindowBinding("DataContext.AssetNamesWithAll"));
        assetBox.Bind(ComboBox.SelectedItemProperty, new Binding("TargetAssetName") { Mode = BindingMode.TwoWay });
        grid.Children.Add(assetBox);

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
        removeButton.Bind(Button.CommandProperty, RootWindowBinding("DataContext.RemoveWithdrawalRuleCommand"));
        removeButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(removeButton);

        return grid;
    }
}
