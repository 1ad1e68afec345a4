/*
 * Holds a begin and end address value as a plain pair.
 */
namespace IxbeVex
{
    public class MyBeginEndPair {

        public int begin_addrValue;
        public int end_addrValue;
    }
}
