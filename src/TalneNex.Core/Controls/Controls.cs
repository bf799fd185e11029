/*
 * Avalonia controls shared by the program's screens: a themed numeric box, a button without
 * chrome, a panel that places children by fractional rectangles, and an on-screen keypad.
 * NumberBox and Numpad work together. The keypad's buttons never take focus, so the text box
 * focused before a press stays the target. A read-only NumberBox still accepts the keypad's keys.
 * RelativeCanvas reads each child's attached Position string on every measure and arrange, and
 * changing that string re-arranges the panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace TalneNex.Core.Controls;

/// <summary>
/// A numeric box: NumericUpDown with the theme's look.
/// </summary>
public class NumberBox : NumericUpDown
{
    /// <summary>
    /// Steps by a whole 1, so whole numbers stay shown without decimals; a value typed past a
    /// bound is clamped to it.
    /// </summary>
    public NumberBox()
    {
        Increment = 1m;
        ClipValueToMinMax = true;
    }

    /// <summary>
    /// Uses NumericUpDown's theme styles. They are keyed to that type and would otherwise not apply
    /// to the subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(NumericUpDown);
}

/// <summary>
/// A button with no chrome: only its content, background and border.
/// </summary>
public class UnstyledButton : Button
{
    public UnstyledButton()
    {
        // The template is a single ContentPresenter bound to the button's own properties, so
        // Background, Padding, border and alignment set on the button still show. The presenter is
        // registered under PART_ContentPresenter in the template's name scope, where Button looks
        // for its presenter.
        Template = new FuncControlTemplate<UnstyledButton>((button, scope) => new ContentPresenter
        {
            Name = "PART_ContentPresenter",
            [!ContentPresenter.ContentProperty] = button[!ContentProperty],
            [!ContentPresenter.ContentTemplateProperty] = button[!ContentTemplateProperty],
            [!ContentPresenter.BackgroundProperty] = button[!BackgroundProperty],
            [!ContentPresenter.BorderBrushProperty] = button[!BorderBrushProperty],
            [!ContentPresenter.BorderThicknessProperty] = button[!BorderThicknessProperty],
            [!ContentPresenter.CornerRadiusProperty] = button[!CornerRadiusProperty],
            [!ContentPresenter.PaddingProperty] = button[!PaddingProperty],
            [!ContentPresenter.HorizontalContentAlignmentProperty] = button[!HorizontalContentAlignmentProperty],
            [!ContentPresenter.VerticalContentAlignmentProperty] = button[!VerticalContentAlignmentProperty],
        }.RegisterInNameScope(scope));
    }
}

/// <summary>
/// Places each child by RelativeCanvas.Position="x1 y1 x2 y2", fractions of the panel's size.
/// </summary>
public class RelativeCanvas : Panel
{
    /// <summary>
    /// Four space-separated fractions, x1 y1 x2 y2. The default "0 0 1 1" fills the whole panel.
    /// </summary>
    public static readonly AttachedProperty<string> PositionProperty =
        AvaloniaProperty.RegisterAttached<RelativeCanvas, Control, string>("Position", "0 0 1 1");

    /// <summary>
    /// Changing a child's Position invalidates the parent's arrange, so the child moves without a
    /// manual re-layout.
    /// </summary>
    static RelativeCanvas() => AffectsParentArrange<RelativeCanvas>(PositionProperty);

    public static string GetPosition(Control control) => control.GetValue(PositionProperty);

    public static void SetPosition(Control control, string value) => control.SetValue(PositionProperty, value);

    private static Rect GetRect(Control child, Size size)
    {
        // Parsed with the invariant culture, so "0.5" reads the same on every locale; fewer than
        // four numbers, or text that is not a number, throws. Example: "0.25 0 0.75 1" on a
        // 400×200 panel gives x 100, y 0, width 200 and height 200.
        var p = GetPosition(child).Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        return new Rect(p[0] * size.Width, p[1] * size.Height, (p[2] - p[0]) * size.Width, (p[3] - p[1]) * size.Height);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Asks for all the space it is given. Where a bound is infinite, it asks for zero in that
        // direction instead.
        var size = new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        // Children are measured with their fractional share of the available size, not of the size
        // returned.
        foreach (var child in Children) child.Measure(GetRect(child, availableSize).Size);
        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Each child is placed at its fractional rectangle of the final size. Siblings overlap
        // where their rectangles overlap.
        foreach (var child in Children) child.Arrange(GetRect(child, finalSize));
        return finalSize;
    }
}

/// <summary>
/// An on-screen numeric keypad: its keys type into the focused text box inside ParentControl,
/// unless that box has Numpad.NumpadDisabled set. A read-only NumberBox takes its keys (the numpad
/// is how such a box is entered); other read-only boxes do not.
/// </summary>
public class Numpad : UserControl
{
    public static readonly StyledProperty<Control?> ParentControlProperty =
        AvaloniaProperty.Register<Numpad, Control?>(nameof(ParentControl));

    public static readonly AttachedProperty<bool> NumpadDisabledProperty =
        AvaloniaProperty.RegisterAttached<Numpad, Control, bool>("NumpadDisabled");

    public static bool GetNumpadDisabled(Control control) => control.GetValue(NumpadDisabledProperty);

    public static void SetNumpadDisabled(Control control, bool value) => control.SetValue(NumpadDisabledProperty, value);

    public Control? ParentControl
    {
        get => GetValue(ParentControlProperty);
        set => SetValue(ParentControlProperty, value);
    }

    /// <summary>
    /// Laid out row by row into three columns: 7 8 9, 4 5 6, 1 2 3, - 0 ., and C ⌫ ↵.
    /// </summary>
    private static readonly string[] Keys = ["7", "8", "9", "4", "5", "6", "1", "2", "3", "-", "0", ".", "C", "⌫", "↵"];

    public Numpad()
    {
        var grid = new UniformGrid { Columns = 3, MinWidth = 180 };
        foreach (var key in Keys)
        {
            // Focusable is false so that a press leaves focus on the text box being typed into.
            var button = new Button
            {
                Content = key, Focusable = false, FontSize = 20, Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center
            };
            button.Click += (_, _) => Type(key);
            grid.Children.Add(button);
        }
        Content = grid;
    }

    private void Type(string key)
    {
        // Keys act only on a focused TextBox. Checked in order: it must be inside ParentControl
        // when one is set, neither it nor any visual ancestor may have NumpadDisabled, and it must
        // not be read-only unless its templated parent is a NumberBox.
        if (TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() is not TextBox box) return;
        if (ParentControl is not null && !ParentControl.IsVisualAncestorOf(box)) return;
        if (box.GetSelfAndVisualAncestors().OfType<Control>().Any(GetNumpadDisabled)) return;
        if (box.IsReadOnly && box.TemplatedParent is not NumberBox) return;

        var text = box.Text ?? "";
        // A selection may run backwards, so start is its lower end and length the distance between
        // its ends. With no selection, length is 0 and the key is inserted at the caret.
        var start = Math.Min(box.SelectionStart, box.SelectionEnd);
        var length = Math.Abs(box.SelectionEnd - box.SelectionStart);
        switch (key)
        {
            // Empties the text whatever is selected.
            case "C":
                box.Text = "";
                return;
            case "↵":
                // Raised as a KeyDown routed event with the box as source, so Enter handlers on
                // the box and its ancestors see it.
                box.RaiseEvent(new KeyEventArgs { RoutedEvent = KeyDownEvent, Key = Key.Enter, Source = box });
                return;
            case "⌫":
                // With no selection, backspace deletes the character before the caret; with a
                // selection, it deletes the selection; at position 0 with nothing selected, it
                // does nothing. Example: "123" with the caret at 3 gives start 2 and length 1, so
                // the text becomes "12" with the caret at 2.
                if (length == 0 && start > 0) (start, length) = (start - 1, 1);
                key = "";
                break;
        }
        // The key replaces the selection. Selecting "2" in "123" and pressing 9 gives start 1 and
        // length 1, so the text becomes "193".
        box.Text = text.Remove(start, length).Insert(start, key);
        // Collapses the selection and puts the caret after what was inserted: 1 + 1 = 2 in the
        // example above.
        box.SelectionStart = box.SelectionEnd = box.CaretIndex = start + key.Length;
    }
}
