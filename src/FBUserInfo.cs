/// <summary>
/// A Facebook user as the game holds it: id, name, image fields and friendtype.
/// </summary>
public class FBUserInfo
{
    public string id;
    public string name;
    public bool is_silhouette;
    public string img_url;
    public FriendType friendtype;
}
