/*
 * Holds the state of one queued operation: its kind, the tag to write or the item or server to
 * browse, and its result, completion flag and a 120-second default timeout.
 */
using IxbeVex;

namespace JalmeBex {

    #region 任务 



    public class Mission {
        public int TimeoutSeconds { get; set; } = 120;
        public object Result { get; set; }
        public HslCommunication.OperateResult operateResult = null;
        public bool Finished { get; set; }
        public MissionType Type { get; set; } // 任务类型
        public MyTag WriteTag { get; set; } // 写任务数据对象
        public object BrowseItem { get; set; } // 浏览项任务数据对象
        public object BrowseServer { get; set; } // 浏览服务器任务数据对象
    }
    #endregion
}
