/*
 * Declares the empty class WeConPlaceholder, which holds no members at all.
 */
namespace PLC.WeCon;

public class WeConPlaceholder
{

}
