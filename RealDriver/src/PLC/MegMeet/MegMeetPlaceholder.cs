/*
 * Declares an empty class with no members in the PLC.MegMeet namespace.
 */
using HslCommunication;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.MegMeet;

namespace PLC.MegMeet
{
    public class MegMeetPlaceholder
    {
    }
}
