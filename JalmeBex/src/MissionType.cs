/*
 * Defines four mission kinds, numbered zero to three: two value writes and two browse requests.
 */
using HslCommunication.LogNet;
using Opc.Ua;
using Opc.Ua.Client;
using IxbeVex;

namespace JalmeBex
{
    public enum MissionType
    {
        WriteVaue = 0,
        WriteVaue_0X = 1,
        BrowseItem = 2,
        BrowseServer = 3

    }
}
