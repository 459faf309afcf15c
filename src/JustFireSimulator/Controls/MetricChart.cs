/*
 * Draws one line chart over the simulated years, chosen by Mode: dividends when Mode is
 * "Dividend", and total assets for any other value. Render sets the vertical range for the chosen
 * metric, then DrawGrid draws the frame, amount and age labels, and DrawLine plots the metric
 * through a selector function. Changing Items or Mode triggers a repaint.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using JustFireSimulator.Models;

namespace JustFireSimulator.Controls;

public sealed class MetricChart : Control
{
    public static readonly StyledProperty<IReadOnlyList<YearlyResult>?> ItemsProperty =
        AvaloniaProperty.Register<MetricChart, IReadOnlyList<YearlyResult>?>(nameof(Items));

    public static readonly StyledProperty<string> ModeProperty =
        AvaloniaProperty.Register<MetricChart, string>(nameof(Mode), "Assets");

    static MetricChart()
    {
        AffectsRender<MetricChart>(ItemsProperty, ModeProperty);
    }

    public IReadOnlyList<YearlyResult>? Items
    {
        get => GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public string Mode
    {
        get => GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var bounds = Bounds;
        // Same margins as the asset balance chart: 58 px left, 16 px top, 12 px right and 32 px
        // bottom, each side at least 10 px.
        var rect = new Rect(58, 16, Math.Max(10, bounds.Width - 70), Math.Max(10, bounds.Height - 48));
        if (Items is null || Items.Count == 0)
        {
            DrawGrid(context, rect, 0, 1, null);
            return;
        }

        if (Mode == "Dividend")
        {
            // The dividend scale starts at 0 with no headroom and a top of at least 1.
            var dividendMax = Math.Max(1, Items.Max(i => i.Dividends));
            DrawGrid(context, rect, 0, dividendMax, Items);
            DrawLine(context, rect, Items, y => y.Dividends, 0, dividendMax, Brushes.ForestGreen, 2.5);
            return;
        }

        // The asset scale gets 8% headroom, and its floor drops below 0 only when some year's
        // assets are negative, so shortfalls stay inside the plot.
        var max = Math.Max(1, Items.Max(i => i.Assets) * 1.08);
        var min = Math.Min(0, Items.Min(i => i.Assets));
        DrawGrid(context, rect, min, max, Items);
        DrawLine(context, rect, Items, y => y.Assets, min, max, Brushes.RoyalBlue, 2.5);
    }

    private void DrawGrid(DrawingContext context, Rect rect, double min, double max, IReadOnlyList<YearlyResult>? items)
    {
        var pen = new Pen(Brushes.LightGray);
        for (var i = 0; i <= 4; i++)
        {
            var y = rect.Bottom - rect.Height * i / 4;
            context.DrawLine(pen, new Point(rect.Left, y), new Point(rect.Right, y));
            var value = min + (max - min) * i / 4;
            DrawText(context, FormatAmount(value), new Point(4, y - 8), 11, Brushes.DimGray);
        }
        for (var i = 0; i <= 8; i++)
        {
            var x = rect.Left + rect.Width * i / 8;
            context.DrawLine(pen, new Point(x, rect.Top), new Point(x, rect.Bottom));
        }
        // Age labels are placed only when data exists; the index spread matches the asset balance
        // chart, up to six evenly chosen years.
        if (items is { Count: > 0 })
        {
            for (var i = 0; i < Math.Min(6, items.Count); i++)
            {
                var index = (int)Math.Round((items.Count - 1) * i / Math.Max(1d, Math.Min(6, items.Count) - 1));
                var x = rect.Left + rect.Width * index / Math.Max(1, items.Count - 1);
                DrawText(context, $"{items[index].Age}歳", new Point(x - 12, rect.Bottom + 6), 11, Brushes.DimGray);
            }
        }
        DrawText(context, "万円", new Point(4, rect.Top - 14), 11, Brushes.DimGray);
        DrawText(context, "年齢", new Point(rect.Right - 20, rect.Bottom + 22), 11, Brushes.DimGray);
        context.DrawRectangle(null, new Pen(Brushes.Silver), rect);
    }

    private static void DrawLine(DrawingContext context, Rect rect, IReadOnlyList<YearlyResult> items, Func<YearlyResult, double> selector, double min, double max, IBrush brush, double thickness, bool dash = false)
    {
        // The span is clamped to at least 1, so a flat or tiny range cannot divide by zero; a
        // value of min sits on the bottom edge.
        var span = Math.Max(1d, max - min);
        var geometry = new StreamGeometry();
        using (var gc = geometry.Open())
        {
            for (var i = 0; i < items.Count; i++)
            {
                var x = rect.Left + rect.Width * i / Math.Max(1, items.Count - 1);
                var y = rect.Bottom - (selector(items[i]) - min) / span * rect.Height;
                if (i == 0)
                {
                    gc.BeginFigure(new Point(x, y), false);
                }
                else
                {
                    gc.LineTo(new Point(x, y));
                }
            }
        }
        var pen = new Pen(brush, thickness);
        if (dash)
        {
            // When dash is set, the pen draws alternating 4-unit dashes and gaps.
            pen.DashStyle = new DashStyle(new[] { 4d, 4d }, 0);
        }
        context.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// Input is in ten-thousand-yen units; values of 10000 or more switch to hundred-millions with
    /// one decimal, and negative values are treated the same way because the check uses the
    /// absolute value.
    /// </summary>
    private static string FormatAmount(double value)
        => Math.Abs(value) >= 10000
            ? $"{value / 10000:N1}億"
            : $"{value:N0}";

    private static void DrawText(DrawingContext context, string text, Point origin, double fontSize, IBrush brush)
    {
        var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Meiryo UI"), fontSize, brush);
        context.DrawText(formatted, origin);
    }
}
