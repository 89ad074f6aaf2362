/// <summary>
/// Kinds of message a MessageBox carries. ServerAssistant stores each one by its name in the
/// MessageType field.
/// </summary>
public enum FBMessageType
{
    NA,
    SL,
    AL,
    SI,
    AU,
    SU
}
