/// <summary>
/// Error block of a reply: the code and the messages the server or the client gives for it.
/// </summary>
public class ErrorData
{
    public int code;
    public string[] messages;

    public ErrorData()
    {
    }
}
