namespace PM5000ET.Core.Interfaces
{
    /// <summary>
    /// Both enums take implicit values from 0 in declaration order, so None and Read are the
    /// defaults.
    /// </summary>
    public enum ReplyType
    {
        None,
        Single,
        File,
        History
    }
    public enum CommandMode
    {
        Read,
        Write,
        Exec
    }
}
