// Stand-in for Enable.Design.Grids.Shared.Alignment: the text alignment of a grid column.
namespace Enable.Design.Grids.Shared;

public enum Alignment
{
    Left
}
