/*
 * Declares only an empty class with no fields or methods in this namespace.
 */
namespace PLC.Yaskawa;

public class YaskawaPlaceholder
{
}
