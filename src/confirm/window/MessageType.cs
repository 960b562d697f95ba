namespace BririRia.confirm.window
{
    /// <summary>
    /// 提示框的图标类型
    /// </summary>
    public enum MessageType
    {
        Info,
        Success,
        Warning,
        Error,
        Choice
    }
}
