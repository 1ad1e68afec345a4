namespace IxbeVex
{
    /// <summary>
    /// 模板文件
    /// </summary>
    internal class MyType
    {
    }
}
