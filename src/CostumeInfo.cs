/// <summary>
/// A shop costume's goodId and seedsCount, which the console's costume line writes into
/// CostumeButton.costumeInfo.
/// </summary>
public class CostumeInfo
{
    public string goodId;
    public int seedsCount;
}
