/*
 * Builds in code the two row layouts of the portfolio list: a read-only summary row of bound text
 * cells and an editable row of a name box, numeric editors and a remove button. Every cell binds
 * by property path to the row's data context, so both builders expect an item exposing Name,
 * Value, ExpectedReturn, DividendYield and MonthlyContribution. Column indices passed to the
 * helpers must match each grid's column definitions.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;

namespace JustFireSimulator.Views
{
    public partial class MainWindow : Window
    {
        // 資産一覧の表示用の行
        private static Control BuildPortfolioSummaryRow()
        {
            // The name column gets twice the width of each of the other four star columns.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,*,*,*,*")
            };

            grid.Children.Add(CreateSummaryCell("Name", null, 0));
            grid.Children.Add(CreateSummaryCell("Value", "{0:N0} 万円", 1));
            // P1 multiplies by 100, so a stored 0.05 shows as a percentage with one decimal, 5.0%.
            grid.Children.Add(CreateSummaryCell("ExpectedReturn", "{0:P1}", 2));
            grid.Children.Add(CreateSummaryCell("DividendYield", "{0:P1}", 3));
            grid.Children.Add(CreateSummaryCell("MonthlyContribution", "{0:N0} 万円", 4));

            return grid;
        }

        private static TextBlock CreateSummaryCell(string path, string? stringFormat, int column)
        {
            var textBlock = new TextBlock();
            Grid.SetColumn(textBlock, column);
            // A null StringFormat leaves the bound value's plain text.
            textBlock.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = stringFormat });
            textBlock.Margin = new Thickness(6, 4, 6, 4);
            return textBlock;
        }

        // 資産一覧の編集用の行
        private static Control BuildPortfolioEditRow(INameScope? nameScope)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,*,*,*,*,Auto"),
                Margin = new Thickness(0, 3, 0, 3)
            };

            // No column is set, so the box sits in column 0, the wide name column.
            var nameBox = new TextBox();
            nameBox.Bind(TextBox.TextProperty, new Binding("Name"));
            grid.Children.Add(nameBox);

            grid.Children.Add(CreateNumberEditor("Value", 1, 0m, 999999m, null, null));
            // Allows -99% to 100% in steps of 0.005, i.e. half a percentage point.
            grid.Children.Add(CreateNumberEditor("ExpectedReturn", 2, -0.99m, 1m, 0.005m, "{0:P1}"));
            grid.Children.Add(CreateNumberEditor("DividendYield", 3, 0m, 1m, 0.005m, "{0:P1}"));
            grid.Children.Add(CreateNumberEditor("MonthlyContribution", 4, 0m, 99999m, null, null));

            var removeButton = new Button
            {
                Content = "削除"
            };
            Grid.SetColumn(removeButton, 5);
            // The row's own data context is the item, so the command is looked up on the named
            // root window's data context instead.
            var commandBinding = new Binding("DataContext.RemoveAssetCommand")
            {
                ElementName = RootWindowName
            };
            if (nameScope != null)
            {
                // Held weakly so the binding does not keep the name scope alive.
                commandBinding.NameScope = new WeakReference<INameScope>(nameScope);
            }
            removeButton.Bind(Button.CommandProperty, commandBinding);
            // An empty binding passes the row's item itself, telling the command which entry to
            // remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            removeButton.Foreground = new ImmutableSolidColorBrush(0xFFD9534F);
            removeButton.Margin = new Thickness(4, 0, 0, 0);
            removeButton.Width = 60;
            removeButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            grid.Children.Add(removeButton);

            return grid;
        }

        private static NumericUpDown CreateNumberEditor(string path, int column, decimal minimum, decimal maximum, decimal? increment, string? formatString)
        {
            var editor = new NumericUpDown();
            Grid.SetColumn(editor, column);
            editor.Minimum = minimum;
            editor.Maximum = maximum;
            // Without an increment the editor keeps its default step.
            if (increment.HasValue)
            {
                editor.Increment = increment.Value;
            }
            if (formatString != null)
            {
                editor.FormatString = formatString;
            }
            editor.Bind(NumericUpDown.ValueProperty, new Binding(path));
            return editor;
        }
    }
}
