/*
 * A message between players. ServerAssistant stores msg as a JSON Message field.
 */
using System.Collections.Generic;

public class MessageBox
{
    public string datecreated;
    public string senderFbId;
    public string recevierFbId;
    public FBMessageType msgType;
    public Dictionary<string, string> msg = new Dictionary<string, string>();
}
