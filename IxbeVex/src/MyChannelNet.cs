/*
 * Network channel variant that holds one Adapter string, empty unless assigned.
 */
namespace IxbeVex
{
    public class MyChannelNet : MyChannel
    {
        public string Adapter { get; set; } = "";
    }
}
