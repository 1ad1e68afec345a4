/*
 * Declares an empty public class with no fields, members or behavior.
 */
namespace PLC.Vigor
{
    public class VigorPlaceholder
    {
    }
}
