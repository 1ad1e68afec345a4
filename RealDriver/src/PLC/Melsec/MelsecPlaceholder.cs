/*
 * Empty class in PLC.Melsec with no members or behavior.
 */
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using RealDriver.Melsec;

namespace PLC.Melsec
{
    public class MelsecPlaceholder
    {
    }
}
