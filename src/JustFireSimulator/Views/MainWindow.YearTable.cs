/*
 * Builds one row of the yearly table in code. Four fixed-width cells show age, income, expenses
 * and total assets. After them comes a horizontal list with one cell per entry of the year's
 * AssetBalances. All formatting happens in the bindings, so the row item supplies raw numbers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace JustFireSimulator.Views
{
    public partial class MainWindow : Window
    {
        private static Control CreateYearRow()
        {
            // MinWidth keeps the row at least 1200 wide, however few balances it has.
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                MinWidth = 1200
            };

            row.Children.Add(CreateValueCell("Age", "{0}歳"));
            row.Children.Add(CreateValueCell("Income", "{0:N0} 万円"));
            row.Children.Add(CreateValueCell("Expenses", "{0:N0} 万円"));
            row.Children.Add(CreateValueCell("Assets", "{0:N0} 万円"));

            // Each entry of AssetBalances gets its own cell, in the list's order.
            var balances = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal }),
                ItemTemplate = new FuncDataTemplate<object>((item, scope) => CreateBalanceCell())
            };
            balances.Bind(ItemsControl.ItemsSourceProperty, new Binding("AssetBalances"));
            row.Children.Add(balances);

            return row;
        }

        private static Control CreateValueCell(string path, string format)
        {
            var text = new TextBlock();
            // StringFormat applies to the bound value: under comma grouping, {0:N0} 万円 shows
            // 1234.5 as 1,235 万円.
            text.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });

            return new Border
            {
                Width = 120,
                Padding = new Thickness(6, 4, 6, 4),
                Child = text
            };
        }

        /// <summary>
        /// Sized like BuildLabelTile (140 wide, 6 right margin), so each balance can sit under the
        /// label at the same position in BalanceNames, which lists the first year's balances in
        /// order.
        /// </summary>
        private static Control CreateBalanceCell()
        {
            var text = new TextBlock
            {
                FontSize = 11,
                TextWrapping = TextWrapping.NoWrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            text.Bind(TextBlock.TextProperty, new Binding("Balance") { StringFormat = "{0:N0} 万円" });

            return new Border
            {
                Width = 140,
                Background = new ImmutableSolidColorBrush(0xFFF8FAFD),
                BorderBrush = new ImmutableSolidColorBrush(0xFFDDE5EF),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(0, 0, 6, 0),
                Child = text
            };
        }
    }
}
