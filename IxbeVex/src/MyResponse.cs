/*
 * Carries a result code, a message that defaults to empty and an optional data payload.
 */
namespace IxbeVex
{
    public class MyResponse
    {
        public int Code;
        public string Msg = "";
        public object Data = null;
    }
}
