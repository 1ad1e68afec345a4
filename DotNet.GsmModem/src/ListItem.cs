/*
 * An id and name pair whose ToString returns the name, so a control that displays items through
 * ToString shows the name. Id holds the value to look up. Both default to the empty string and can
 * be changed after construction.
 */
namespace DotNet.GsmModem
{
    public class ListItem
    {
        private string _id = string.Empty;

        private string _name = string.Empty;

        public ListItem()
        {
        }

        public ListItem(string id, string name)
        {
            _id = id;
            _name = name;
        }

        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }

        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }

        }

        /// <summary>
        /// 返回名称
        /// </summary>
        public override string ToString()
        {
            // Returns null if Name was set to null.
            return _name;
        }
    }

}
