/*
 * Button that toggles the target's visibility, labelled - when shown and + when hidden.
 */
using Godot;

public partial class VisibilityToggle : Button
{
    [Export]
    private CanvasItem target;

    public override void _Pressed()
    {
        target.Visible = !target.Visible;
        Text = target.Visible ? "-" : "+";
    }
}
