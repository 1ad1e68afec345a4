/*
 * Defines seven named integer states, numbered zero to six. No logic in this file moves between
 * them.
 */
using HslCommunication.LogNet;
using Newtonsoft.Json;
using System.Net.Http.Json;
using IxbeVex;

namespace JalmeBex
{
    public enum ENUM_STATUS_WECOM
    {
        UNKNOWN = 0,
        CHECK_AUTH = 1,
        CHECK_AUTH_FAILED = 2,
        READY = 3,
        SEND_KFMSG = 4,
        GET_TOKEN = 5,
        STOP = 6
    }

}
