/*
 * Serial channel variant that holds a single Com text setting with a preset default.
 */
namespace IxbeVex
{
    public class MyChannelCom : MyChannel
    {
        public string Com { get; set; } = "COM5-9600-8-N-1";
    }
}
