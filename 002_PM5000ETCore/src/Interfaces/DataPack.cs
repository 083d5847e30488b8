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
        History,
        Text,
        ByteWithLog
    }
    public enum CommandMode
    {
        Read,
        Write,
        Exec
    }
    /// <summary>
    /// One query to the monitor and, once answered, its reply: the reply line for Single, the
    /// list of lines for File and History.
    /// </summary>
    public class DataPack
    {
        public DataPack(string query, ReplyType typeCommand, CommandMode mode)
        {
            Query = query;
            TypeCommand = typeCommand;
            Mode = mode;
        }

        public string Query { get; private set; }
        public ReplyType TypeCommand { get; private set; }
        public CommandMode Mode { get; private set; }
        public object Reply { get; set; }
    }
}
