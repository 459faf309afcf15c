/*
 * Draws one line per asset across the simulated years, with a value grid, age labels along the
 * bottom and a colour legend. Render collects every asset balance from Items to set the vertical
 * scale and the list of asset names, then builds one age-ordered series per name and draws it. The
 * same palette index is used for each series and its legend entry, so their colours match. Setting
 * Items triggers a repaint through the AffectsRender registration.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using JustFireSimulator.Models;

namespace JustFireSimulator.Controls;

public sealed class AssetBalanceChart : Control
{
    public static readonly StyledProperty<IReadOnlyList<YearlyResult>?> ItemsProperty =
        AvaloniaProperty.Register<AssetBalanceChart, IReadOnlyList<YearlyResult>?>(nameof(Items));

    static AssetBalanceChart()
    {
        AffectsRender<AssetBalanceChart>(ItemsProperty);
    }

    public IReadOnlyList<YearlyResult>? Items
    {
        get => GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var bounds = Bounds;
        // The plot area leaves 58 px on the left for amount labels, 16 px at the top, 12 px on the
        // right and 32 px below for age labels; each side is clamped to at least 10 px so a tiny
        // control still gets a drawable area.
        var rect = new Rect(58, 16, Math.Max(10, bounds.Width - 70), Math.Max(10, bounds.Height - 48));
        // With no data, an empty 0 to 1 grid is drawn so the frame stays visible.
        if (Items is null || Items.Count == 0)
        {
            DrawGrid(context, rect, 0, 1);
            return;
        }
        var allBalances = Items.SelectMany(item => item.AssetBalances).ToList();
        if (allBalances.Count == 0)
        {
            DrawGrid(context, rect, 0, 1);
            return;
        }
        // Adds 12% headroom above the largest balance and never goes below 1, so all-zero data
        // still gives a nonzero scale; e.g. a peak of 5000 gives a top of 5600.
        var max = Math.Max(1, allBalances.Max(b => b.Balance) * 1.12);
        var min = 0d;
        DrawGrid(context, rect, min, max);
        IBrush[] palette = [Brushes.CornflowerBlue, Brushes.IndianRed, Brushes.MediumSeaGreen, Brushes.Goldenrod, Brushes.MediumPurple, Brushes.DarkOrange, Brushes.Teal];
        // Names are matched case-insensitively, and the first spelling seen is kept for the
        // legend.
        var assetNames = allBalances.Select(b => b.AssetName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        for (var assetIndex = 0; assetIndex < assetNames.Count; assetIndex++)
        {
            var assetName = assetNames[assetIndex];
            // Each year gets a point, and a year without this asset counts as 0, so every series
            // has exactly Items.Count points and lines up on the shared x axis.
            var series = Items.Select(item => new
            {
                item.Age,
                Balance = item.AssetBalances.FirstOrDefault(b => string.Equals(b.AssetName, assetName, StringComparison.OrdinalIgnoreCase))?.Balance ?? 0
            }).ToList();
            // Colours repeat after seven assets.
            DrawLine(context, rect, series, max, palette[assetIndex % palette.Length]);
        }
        DrawLegend(context, rect, assetNames, palette);
        for (var i = 0; i < Math.Min(6, Items.Count); i++)
        {
            // Spreads at most six age labels evenly over the indexes; with 20 years, 19*i/5 rounds
            // to 0, 4, 8, 11, 15, 19. A single year gives index 0, because the divisor is clamped
            // to 1.
            var index = (int)Math.Round((Items.Count - 1) * i / Math.Max(1d, Math.Min(6, Items.Count) - 1));
            var x = rect.Left + rect.Width * index / Math.Max(1, Items.Count - 1);
            DrawText(context, $"{Items[index].Age}歳", new Point(x - 12, rect.Bottom + 6), 11, Brushes.DimGray);
        }
        DrawText(context, "万円", new Point(4, rect.Top - 14), 11, Brushes.DimGray);
        DrawText(context, "年齢", new Point(rect.Right - 20, rect.Bottom + 22), 11, Brushes.DimGray);
        context.DrawRectangle(null, new Pen(Brushes.Silver), rect);
    }

    /// <summary>
    /// Lays the legend out in a row, 110 px per entry, inside the top of the plot area. It stops
    /// once the next entry would pass the right edge, so later assets get no legend entry.
    /// </summary>
    private static void DrawLegend(DrawingContext context, Rect rect, IReadOnlyList<string> assetNames, IReadOnlyList<IBrush> brushes)
    {
        var x = rect.Left;
        var y = rect.Top + 4;
        for (var i = 0; i < assetNames.Count; i++)
        {
            var brush = brushes[i % brushes.Count];
            context.DrawRectangle(brush, null, new Rect(x, y, 12, 12));
            DrawText(context, assetNames[i], new Point(x + 18, y - 1), 11, Brushes.DimGray);
            x += 110;
            if (x + 110 > rect.Right)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Draws five horizontal lines with amount labels at equal fifths of min to max, plus nine
    /// vertical lines. The vertical lines divide the width into eighths and are not tied to data
    /// years.
    /// </summary>
    private static void DrawGrid(DrawingContext context, Rect rect, double min, double max)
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
    }

    /// <summary>
    /// Values are read through dynamic, so each element only needs a Balance property at run time.
    /// A point's x comes from its index, and its y comes from Balance over max, with 0 at the
    /// bottom edge.
    /// </summary>
    private static void DrawLine(DrawingContext context, Rect rect, IReadOnlyList<dynamic> values, double max, IBrush brush)
    {
        var geometry = new StreamGeometry();
        using (var gc = geometry.Open())
        {
            for (var i = 0; i < values.Count; i++)
            {
                var x = rect.Left + rect.Width * i / Math.Max(1, values.Count - 1);
                var y = rect.Bottom - (double)(values[i].Balance / max) * rect.Height;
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

        var pen = new Pen(brush, 2);
        context.DrawGeometry(null, pen, geometry);
    }

    /// <summary>
    /// Amounts are in ten-thousand-yen units, so 10000 or more is shown in hundred-millions with
    /// one decimal; e.g. 25000 becomes 2.5億, and 8000 stays 8,000.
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
