/*
 * Provides two clickable Avalonia dials and a height converter for the rotator view.
 * CompassControl draws a north-up rose with a heading wedge, a target arrow and optional stop
 * bands. ElevationControl draws a quadrant or a half-disc. Both controls turn pointer positions
 * into whole-degree angles by inverting the same polar mapping they draw with. Pointer moves store
 * a hover angle and request a redraw, presses raise BearingPicked or ElevationPicked, and Render
 * repaints everything from the styled properties and theme brushes each time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using LogBook.Rotator;

namespace RotoStation;

/// <summary>
/// A polar compass: 0° (North) at the top, bearings running clockwise.  Shows a marker for
/// the current heading and a small arrow for the requested target; clicking anywhere on the
/// rose reports that bearing through <see cref="BearingPicked"/>.
/// </summary>
public sealed class CompassControl : Control
{
    /// <summary>
    /// A null heading, target or limits value leaves out the wedge, arrow or stop band in Render.
    /// </summary>
    public static readonly StyledProperty<double?> HeadingProperty =
        AvaloniaProperty.Register<CompassControl, double?>(nameof(Heading));
    public static readonly StyledProperty<double?> TargetProperty =
        AvaloniaProperty.Register<CompassControl, double?>(nameof(Target));
    public static readonly StyledProperty<RotorLimits?> LimitsProperty =
        AvaloniaProperty.Register<CompassControl, RotorLimits?>(nameof(Limits));

    /// <summary>Where to point the rotator (degrees), when the operator clicks the rose.</summary>
    public event Action<double>? BearingPicked;

    public double? Heading { get => GetValue(HeadingProperty); set => SetValue(HeadingProperty, value); }
    public double? Target { get => GetValue(TargetProperty); set => SetValue(TargetProperty, value); }
    public RotorLimits? Limits { get => GetValue(LimitsProperty); set => SetValue(LimitsProperty, value); }

    static CompassControl()
    {
        // With all three registered through AffectsRender, any change to them schedules a Render,
        // so callers never need to invalidate the control.
        AffectsRender<CompassControl>(HeadingProperty, TargetProperty, LimitsProperty);
    }

    public CompassControl()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
        // Res resolves brushes against ActualThemeVariant on every Render, so a theme switch needs
        // only a redraw to pick up the new colours.
        ActualThemeVariantChanged += (_, _) => InvalidateVisual();
    }

    // ---- geometry ------------------------------------------------------------------

    private (Point center, double radius) Geometry()
    {
        // The rose fits the smaller side with a 30 px margin for the outer labels and target
        // arrow, and the radius never drops below 20; a 300×200 control gives centre (150,100) and
        // radius 200/2 − 30 = 70.
        var side = Math.Min(Bounds.Width, Bounds.Height);
        return (new Point(Bounds.Width / 2, Bounds.Height / 2), Math.Max(20, side / 2 - 30));
    }

    /// <summary>
    /// Bearings run clockwise from straight up, so sine drives X and cosine drives negative Y: with
    /// centre (150,100) and r 70, bearing 90 lands at (220,100) and bearing 0 at (150,30).
    /// </summary>
    private static Point At(Point c, double r, double bearing)
    {
        var a = bearing * Math.PI / 180;
        return new Point(c.X + r * Math.Sin(a), c.Y - r * Math.Cos(a));
    }

    /// <summary>
    /// Inverts At: Atan2(dx, −dy) gives the clockwise angle from up, which is passed through
    /// RotorMath.Normalize and rounded to whole degrees; a point straight right of centre yields
    /// 90, one straight left yields −90 before normalizing.
    /// </summary>
    private double? BearingAt(Point p)
    {
        var (c, r) = Geometry();
        var dx = p.X - c.X;
        var dy = p.Y - c.Y;
        var d = Math.Sqrt(dx * dx + dy * dy);
        // Points within 12 px of the hub or more than 28 px past the rim give null, so no hover
        // ray appears and a press is ignored; the allowance still covers the cardinal numerals at
        // r + 16.
        if (d < 12 || d > r + 28) return null; // hub area, or well outside the rose
        return Math.Round(RotorMath.Normalize(Math.Atan2(dx, -dy) * 180 / Math.PI));
    }

    /// <summary>
    /// Last whole-degree bearing under the pointer, or null outside the active ring; Render draws
    /// it as a faint preview ray.
    /// </summary>
    private double? _hover;

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var bearing = BearingAt(e.GetPosition(this));
        // Because bearings are rounded, a redraw happens only when the pointer enters a new degree
        // or crosses into or out of a null zone.
        if (bearing != _hover) { _hover = bearing; InvalidateVisual(); }
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // Clearing the hover on exit keeps a stale preview ray from staying on screen.
        _hover = null;
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Only the left button picks; other buttons, and presses in the null zones, leave the
        // event unhandled so it keeps routing.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if (BearingAt(e.GetPosition(this)) is { } b)
        {
            BearingPicked?.Invoke(b);
            e.Handled = true;
        }
    }

    // ---- rendering -----------------------------------------------------------------

    private IBrush Res(string key, string fallback)
    {
        // A missing key, or a resource that is not a brush, falls back to the parsed colour
        // string.
        if (this.TryFindResource(key, ActualThemeVariant, out var v) && v is IBrush b) return b;
        return Brush.Parse(fallback);
    }

    /// <summary>
    /// Only solid brushes get the opacity; any other brush comes back unchanged at full strength.
    /// </summary>
    private static IBrush WithAlpha(IBrush b, double a) =>
        b is not ISolidColorBrush s ? b : new SolidColorBrush(s.Color, a);

    public override void Render(DrawingContext ctx)
    {
        // Layers are painted in order, each over the last: rose, stop band, ticks and labels,
        // hover ray, target arrow, heading wedge, then the hub on top.
        var (c, r) = Geometry();
        var surface = Res("LbSurface", "#FFFFFF");
        var border = Res("LbBorder", "#CBD2D9");
        var text = Res("LbText", "#141B24");
        var muted = Res("LbMuted", "#46515D");
        var accent = Res("LbAccent", "#1F7A8C");
        var target = Res("LbTarget", "#D98B0B");
        var danger = Res("LbError", "#B3261E");

        var tf = new Typeface(FontFamily.Default);
        var bold = new Typeface(FontFamily.Default, weight: FontWeight.Bold);

        // Rose.
        ctx.DrawEllipse(surface, new Pen(border, 1.5), c, r, r);

        var limits = Limits;
        if (limits is not null)
        {
            // Blocked sector: bearings that correspond to angles beyond a stop are "forbidden".
            // [Max .. (Min+360)] in span terms => a band around the gap.
            var fromBearing = RotorMath.ToBearing(limits.Max, limits);
            var sweep = 360 - limits.Span;
            // A Span below 359.5 draws a translucent red band inside the rim over the 360 − Span
            // unreachable degrees, clockwise from the bearing of Max (Span 340 gives 20°). A Span
            // above 360.5 marks the Span − 360 overlapping degrees outside the rim from the
            // bearing of Min (Span 450 gives 90°). A Span within half a degree of 360 draws
            // neither.
            if (limits.Span < 359.5)
                DrawBand(ctx, c, r - 1, r * 0.8, fromBearing, sweep, WithAlpha(danger, 0.18));
            else if (limits.Span > 360.5)
                DrawBand(ctx, c, r + 4, r + 10, RotorMath.ToBearing(limits.Min, limits), limits.Span - 360, WithAlpha(target, 0.55));
        }

        // Ticks every 5°, numbers every 30°.
        for (var b = 0; b < 360; b += 5)
        {
            // 72 ticks in all: 14 px at multiples of 30°, 9 px at other multiples of 10°, and 5 px
            // elsewhere.
            var major = b % 30 == 0;
            var len = major ? 14 : (b % 10 == 0 ? 9 : 5);
            ctx.DrawLine(new Pen(major ? text : muted, major ? 1.6 : 1), At(c, r, b), At(c, r - len, b));
            // Multiples of 90° skip the inner numeral because the N/E/S/W letters take that spot
            // at r − 30.
            if (major && b % 90 != 0)
                DrawText(ctx, b.ToString(System.Globalization.CultureInfo.InvariantCulture), At(c, r - 28, b), tf, 12, muted);
        }
        foreach (var (label, deg) in new[] { ("N", 0), ("E", 90), ("S", 180), ("W", 270) })
            DrawText(ctx, label, At(c, r - 30, deg), bold, 18, label == "N" ? danger : text);
        // The cardinal numerals sit outside the rim at r + 16, the same radius as the hover
        // readout.
        foreach (var deg in new[] { 0, 90, 180, 270 })
            DrawText(ctx, deg + "°", At(c, r + 16, deg), tf, 11, muted);

        // Hover preview (faint ray).
        if (_hover is { } h)
        {
            ctx.DrawLine(new Pen(WithAlpha(accent, 0.35), 2), c, At(c, r, h));
            DrawText(ctx, $"{h:0}°", At(c, r + 16, h), bold, 12, accent);
        }

        // Target arrow (outside the rim).
        if (Target is { } t)
        {
            // The dashed line stops 2 px inside the rim, where the arrow's tip sits; the
            // arrowhead's base lies 12 px outside the rim across t ± 4°, so it points inward at
            // the target bearing.
            ctx.DrawLine(new Pen(target, 2.5, new DashStyle(new double[] { 4, 3 }, 0)), c, At(c, r - 2, t));
            var arrow = new StreamGeometry();
            using (var g = arrow.Open())
            {
                g.BeginFigure(At(c, r - 2, t), true);
                g.LineTo(At(c, r + 12, t - 4), true);
                g.LineTo(At(c, r + 12, t + 4), true);
                g.EndFigure(true);
            }
            ctx.DrawGeometry(target, null, arrow);
        }

        // Current heading: a solid wedge from the hub (clearly "where you are").
        if (Heading is { } h2)
        {
            // The wedge is a kite: tip at 0.86 r along the heading, side points 0.08 r out at
            // ±90°, and a tail 0.35 r behind at heading + 180.
            var tip = At(c, r * 0.86, h2);
            var a = At(c, r * 0.08, h2 - 90);
            var b = At(c, r * 0.08, h2 + 90);
            var tail = At(c, r * 0.35, h2 + 180);
            var wedge = new StreamGeometry();
            using (var g = wedge.Open())
            {
                g.BeginFigure(tip, true);
                g.LineTo(b, true);
                g.LineTo(tail, true);
                g.LineTo(a, true);
                g.EndFigure(true);
            }
            ctx.DrawGeometry(accent, new Pen(WithAlpha(text, 0.25), 1), wedge);
            // The rear triangle b–tail–a is repainted in the muted brush over the kite, so the
            // forward half reads as the pointing end.
            var back = new StreamGeometry();
            using (var g = back.Open())
            {
                g.BeginFigure(b, true);
                g.LineTo(tail, true);
                g.LineTo(a, true);
                g.EndFigure(true);
            }
            ctx.DrawGeometry(muted, null, back);
        }

        // Hub.
        ctx.DrawEllipse(text, null, c, 6, 6);
    }

    /// <summary>
    /// Fills a ring sector between two radii, starting at fromBearing and running clockwise for
    /// sweep degrees; a zero or negative sweep draws nothing.
    /// </summary>
    private static void DrawBand(DrawingContext ctx, Point c, double outer, double inner, double fromBearing, double sweep, IBrush brush)
    {
        if (sweep <= 0) return;
        var geo = new StreamGeometry();
        using (var g = geo.Open())
        {
            // Two endpoints alone leave ArcTo free to take either the short or the long way round,
            // so the large-arc flag is set past 180°; the outer arc goes clockwise and the inner
            // one comes back counter-clockwise to close the shape.
            var big = sweep > 180;
            g.BeginFigure(At(c, outer, fromBearing), true);
            g.ArcTo(At(c, outer, fromBearing + sweep), new Size(outer, outer), 0, big, SweepDirection.Clockwise, true);
            g.LineTo(At(c, inner, fromBearing + sweep), true);
            g.ArcTo(At(c, inner, fromBearing), new Size(inner, inner), 0, big, SweepDirection.CounterClockwise, true);
            g.EndFigure(true);
        }
        ctx.DrawGeometry(brush, null, geo);
    }

    private static void DrawText(DrawingContext ctx, string s, Point centre, Typeface tf, double size, IBrush brush)
    {
        var ft = new FormattedText(s, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, tf, size, brush);
        // Centres the text on the point by offsetting half its measured width and height.
        ctx.DrawText(ft, new Point(centre.X - ft.Width / 2, centre.Y - ft.Height / 2));
    }
}

/// <summary>
/// Elevation counterpart of CompassControl, with angles measured up from the horizon on the right:
/// a 0–90 quadrant, or a 0–180 half-disc when Maximum exceeds 90.5, and picks clamped to Maximum.
/// </summary>
public sealed class ElevationControl : Control
{
    public static readonly StyledProperty<double?> ElevationProperty =
        AvaloniaProperty.Register<ElevationControl, double?>(nameof(Elevation));
    public static readonly StyledProperty<double?> TargetProperty =
        AvaloniaProperty.Register<ElevationControl, double?>(nameof(Target));
    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<ElevationControl, double>(nameof(Maximum), 90);

    /// <summary>
    /// Raised with a whole-degree elevation already clamped to 0..Maximum.
    /// </summary>
    public event Action<double>? ElevationPicked;

    public double? Elevation { get => GetValue(ElevationProperty); set => SetValue(ElevationProperty, value); }
    public double? Target { get => GetValue(TargetProperty); set => SetValue(TargetProperty, value); }
    public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

    static ElevationControl()
    {
        AffectsRender<ElevationControl>(ElevationProperty, TargetProperty, MaximumProperty);
    }

    public ElevationControl()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
        ActualThemeVariantChanged += (_, _) => InvalidateVisual();
    }

    /// <summary>
    /// The same 90.5 threshold is used by ElArcHeight to size the card.
    /// </summary>
    private bool Half => Maximum > 90.5;

    /// <summary>
    /// The centre sits 16 px above the bottom. Half-disc: centred, with radius min(W/2 − 22, H −
    /// 38), so 300×150 gives 112 at (150,134). Quadrant: radius min(W − 44, H − 38), so 300×190
    /// gives 152 with centre x (300 − 152)/2 + 6 = 80.
    /// </summary>
    private (Point centre, double radius) Geometry()
    {
        if (Half)
        {
            var radius = Math.Max(20, Math.Min(Bounds.Width / 2 - 22, Bounds.Height - 44 + 6));
            return (new Point(Bounds.Width / 2, Bounds.Height - 16), radius);
        }
        else
        {
            var radius = Math.Max(20, Math.Min(Bounds.Width - 44, Bounds.Height - 44 + 6));
            return (new Point((Bounds.Width - radius) / 2 + 6, Bounds.Height - 16), radius);
        }
    }

    /// <summary>
    /// Angle 0 points right along the horizon, 90 straight up and 180 left; Y is subtracted because
    /// screen Y grows downward.
    /// </summary>
    private static Point At(Point c, double r, double elevation)
    {
        var a = elevation * Math.PI / 180;
        return new Point(c.X + r * Math.Cos(a), c.Y - r * Math.Sin(a));
    }

    private double? ElevationAt(Point p)
    {
        var (c, r) = Geometry();
        var dx = p.X - c.X;
        var dy = c.Y - p.Y; // up is positive
        var d = Math.Sqrt(dx * dx + dy * dy);
        // Rejects the 8 px hub, anything over 20 px past the rim, and points more than 8 px below
        // the horizon; a point slightly below counts as 0° on the right, or 180° on the left
        // before clamping.
        if (d < 8 || d > r + 20 || dy < -8) return null;
        // With Maximum 90, a point up and to the left at 120° picks 90.
        return Math.Round(Math.Clamp(Math.Atan2(Math.Max(0, dy), dx) * 180 / Math.PI, 0, Maximum));
    }

    private double? _hover;

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var elevation = ElevationAt(e.GetPosition(this));
        if (elevation != _hover) { _hover = elevation; InvalidateVisual(); }
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _hover = null;
        InvalidateVisual();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if (ElevationAt(e.GetPosition(this)) is { } el)
        {
            ElevationPicked?.Invoke(el);
            e.Handled = true;
        }
    }

    private IBrush Res(string key, string fallback)
    {
        if (this.TryFindResource(key, ActualThemeVariant, out var v) && v is IBrush b) return b;
        return Brush.Parse(fallback);
    }

    private static IBrush WithAlpha(IBrush b, double a) =>
        b is not ISolidColorBrush s ? b : new SolidColorBrush(s.Color, a);

    public override void Render(DrawingContext ctx)
    {
        var (c, r) = Geometry();
        // Span is the drawn extent while Maximum only limits picks, so a Maximum of 80 still draws
        // the full quadrant.
        var span = Half ? 180 : 90;
        var surface = Res("LbSurface", "#FFFFFF");
        var border = Res("LbBorder", "#CBD2D9");
        var text = Res("LbText", "#141B24");
        var muted = Res("LbMuted", "#46515D");
        var accent = Res("LbAccent", "#1F7A8C");
        var target = Res("LbTarget", "#D98B0B");

        var tf = new Typeface(FontFamily.Default);
        var bold = new Typeface(FontFamily.Default, weight: FontWeight.Bold);

        // Quadrant.
        var wedge = new StreamGeometry();
        using (var g = wedge.Open())
        {
            g.BeginFigure(c, true);
            g.LineTo(At(c, r, 0), true);
            g.ArcTo(At(c, r, span), new Size(r, r), 0, false, SweepDirection.CounterClockwise, true);
            g.EndFigure(true);
        }
        ctx.DrawGeometry(surface, new Pen(border, 1.5), wedge);
        // The horizon line runs 6 px past the rim; in a quadrant its left end is only 6 px left of
        // the centre.
        ctx.DrawLine(new Pen(muted, 2), Half ? At(c, r + 6, 180) : new Point(c.X - 6, c.Y), At(c, r + 6, 0));

        // Ticks every 5°, numbers every 30°.
        for (var e = 0; e <= span; e += 5)
        {
            // The loop includes span itself, so 90 or 180 gets its own tick and label.
            var major = e % 30 == 0;
            var len = major ? 10 : 5;
            ctx.DrawLine(new Pen(major ? text : muted, major ? 1.5 : 1), At(c, r, e), At(c, r - len, e));
            if (major)
                DrawText(ctx, e.ToString(System.Globalization.CultureInfo.InvariantCulture) + "°", At(c, r + 12, e), tf, 10, muted);
        }

        if (_hover is { } h)
        {
            ctx.DrawLine(new Pen(WithAlpha(accent, 0.35), 2), c, At(c, r, h));
            // The hover value goes inside the dial at 0.55 r, since the tick labels occupy the
            // outer ring.
            DrawText(ctx, $"{h:0}°", At(c, r * 0.55, h), bold, 12, accent);
        }
        if (Target is { } t)
            ctx.DrawLine(new Pen(target, 2.5, new DashStyle(new double[] { 4, 3 }, 0)), c, At(c, r - 1, t));
        if (Elevation is { } el)
        {
            // A thin triangle with its tip at 0.9 r and base points 0.06 r either side of the hub.
            var tip = At(c, r * 0.9, el);
            var normal = At(c, r * 0.06, el + 90);
            var reverse = At(c, r * 0.06, el - 90);
            var pointer = new StreamGeometry();
            using (var g = pointer.Open())
            {
                g.BeginFigure(tip, true);
                g.LineTo(reverse, true);
                g.LineTo(normal, true);
                g.EndFigure(true);
            }
            ctx.DrawGeometry(accent, new Pen(WithAlpha(text, 0.25), 1), pointer);
        }
        ctx.DrawEllipse(text, null, c, 4, 4);
    }

    private static void DrawText(DrawingContext ctx, string s, Point centre, Typeface tf, double size, IBrush brush)
    {
        var ft = new FormattedText(s, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, tf, size, brush);
        ctx.DrawText(ft, new Point(centre.X - ft.Width / 2, centre.Y - ft.Height / 2));
    }
}

/// <summary>
/// The elevation card's height for the chosen maximum: a rotator going past 90° shows a
/// half-disc (150 px), otherwise a quadrant (190 px).
/// </summary>
public sealed class ElArcHeight : Avalonia.Data.Converters.IValueConverter
{
    public static ElArcHeight Instance { get; } = new();

    /// <summary>
    /// Anything but a double above 90.5, null included, yields 190.0.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => value is double mx && mx > 90.5 ? 150.0 : 190.0;

    /// <summary>
    /// One-way only: converting back throws.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
