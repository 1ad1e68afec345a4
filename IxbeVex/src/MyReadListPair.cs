/*
 * Plain holders that pair a device with lists of address runs, each run a start address, a count
 * and its tags.
 */
namespace IxbeVex
{


    public class MyReadListPair
    {


        public MyDevice device;
        public List<MyReadPair> AllReadListByteList;
        public List<MyReadPair> AllReadListBitList;
    }
    public class MyReadPair
    {
        public string addrType;
        public int begin_addrValue;
        public int count;
        public List<MyTag> TagList;
    }
}
