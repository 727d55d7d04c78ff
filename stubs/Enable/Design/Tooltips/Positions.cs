// Stand-in for Enable.Design.Tooltips' XPosition and YPosition: where a tooltip opens.
namespace Enable.Design.Tooltips;

public enum XPosition
{
    Left,
    Right
}

public enum YPosition
{
    Top
}
