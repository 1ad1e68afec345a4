using Opc.Ua;
using System;

namespace OpcUaHelper
{
    /// <summary>
    /// Event arguments with a message that describes the status of the subscription.
    /// </summary>
    public class OpcUaStatusEventArgs
    {
        /// <summary>
        /// Indicates if it is an error message.
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        /// The message time.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The status text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Normal entries give the marker, then Time as "yyyy-MM-dd HH:mm:ss" padded by two spaces
        /// each side, then Text. Error entries give only their marker, leaving out Time and Text.
        /// </summary>
        public override string ToString()
        {
            if (!Error)
            {
                return "[正常]" + Time.ToString("  yyyy-MM-dd HH:mm:ss  ") + Text;
            }

            return "[异常]";
        }
    }

    /// <summary>
    /// Holds one node's browse name, mapped type, status and raw value.
    /// </summary>
    public class OpcNodeAttribute
    {
        public string Name { get; set; } // browse name

        public string Type { get; set; } // mapped to real driver data type

        // StatusCode.good or other error value
        public StatusCode StatusCode { get; set; }

        // bare data
        public object? Value { get; set; }
    }
}
