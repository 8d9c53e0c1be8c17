/*
 * Holds a selection weight and light multiplier that Dock writes during layout.
 */
using Evrerel.Interface;

public class DockItem : Control
{
    public float selected;
    public float lightColorComponent;
}
