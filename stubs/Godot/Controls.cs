// A stand-in for the Godot engine's C# API: the controls that the army builder's scripts use,
// with their signals as events, and one member each for the user's acts on them (Click, Type,
// Pick, Choose) that the engine would take from the mouse and keyboard.
namespace Godot;

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;

    public void Show() => Visible = true;

    public void Hide() => Visible = false;
}

public class Control : CanvasItem
{
}

public class PanelContainer : Control
{
}

public class ColorRect : Control
{
}

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class Button : Control
{
    public string Text { get; set; } = "";
    /// <summary>Set from code, it raises nothing.</summary>
    public bool ButtonPressed { get; set; }

    public event Action? Pressed;

    public virtual void _Pressed()
    {
    }

    /// <summary>The user's click: a CheckBox flips first, then _Pressed, then Pressed.</summary>
    public void Click()
    {
        if (this is CheckBox)
            ButtonPressed = !ButtonPressed;
        _Pressed();
        Pressed?.Invoke();
    }
}

public class CheckBox : Button
{
}

public class OptionButton : Button
{
    /// <summary>Set from code, it raises nothing.</summary>
    public int Selected { get; set; }

    public event Action<long>? ItemSelected;

    /// <summary>The user's pick of an item by its index.</summary>
    public void Pick(int index)
    {
        Selected = index;
        ItemSelected?.Invoke(index);
    }
}

public class SpinBox : Control
{
    private double value;

    public event Action<double>? ValueChanged;

    /// <summary>Raises ValueChanged when the value changes, set from code or by the user.</summary>
    public double Value
    {
        get => value;
        set
        {
            if (this.value == value)
                return;
            this.value = value;
            ValueChanged?.Invoke(value);
        }
    }
}

public class LineEdit : Control
{
    /// <summary>Set from code, it raises nothing.</summary>
    public string Text { get; set; } = "";

    public event Action<string>? TextChanged;

    /// <summary>The user's typing of the whole text.</summary>
    public void Type(string text)
    {
        Text = text;
        TextChanged?.Invoke(text);
    }
}

/// <summary>A window in Godot, hidden until shown; here it is shown and hidden like any item.</summary>
public class FileDialog : CanvasItem
{
    public FileDialog()
    {
        Visible = false;
    }

    public event Action<string>? FileSelected;

    /// <summary>The user's choice of a file: the dialog closes and gives its full path.</summary>
    public void Choose(string path)
    {
        Hide();
        FileSelected?.Invoke(Path.GetFullPath(path));
    }
}
