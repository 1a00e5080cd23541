/// <summary>
/// Result of sending a message: a success flag plus an error code and error message.
/// </summary>
public class MsgSendResult
{
    public bool IsSucceed { get; set; }

    public int Errcode { get; set; }

    public string Errmsg { get; set; }
}
