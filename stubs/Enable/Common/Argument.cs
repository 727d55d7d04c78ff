// Stand-in for Enable.Common: argument guards.
namespace Enable.Common;

public static class Argument
{
    public static void IsNotNull(object? value)
    {
        if (value is null)
        {
            throw new ArgumentNullException(nameof(value));
        }
    }
}
