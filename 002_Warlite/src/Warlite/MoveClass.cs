/*
 * Movement kinds a unit can have; Unit prices and labels each one.
 */
namespace Warlite;

public enum MoveClass
{
    Normal,
    Flying,
    Tires,
    Tracks,
    Hover,
    Plane,
}
