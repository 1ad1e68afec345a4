/*
 * Declares an empty class in the PLC.Invt namespace.
 */
namespace PLC.Invt
{
    public class InvtPlaceholder
    {
    }
}
