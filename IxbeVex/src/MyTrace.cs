/*
 * Info returns "Type.FullName:Method@line" for whoever called it. Skipping one frame leaves Info
 * itself out, and the line is 0 when no debug symbols are available.
 */
using System.Diagnostics;

namespace IxbeVex
{
    public class MyTrace
    {
        public static string Info()
        {
            StackTrace st = new StackTrace(1, true);
            StackFrame sf = st.GetFrame(0);
            return string.Format("{0}:{1}@{2}", sf.GetMethod().DeclaringType.FullName, sf.GetMethod().Name, sf.GetFileLineNumber());
        }
    }
}
