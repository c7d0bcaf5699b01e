/// <summary>
/// Bundles a player's info with their unit, name tag, ping and order. The constructor leaves the
/// ping unchecked, the revision at 0 and tLeftBeforeBan at 5.
/// </summary>
public class csSlot
{
    public csSlot(player info, csUnitBase unit)
    {
        this.info = info;
        this.unit = unit;
        bPingChecked = false;
        tLeftBeforeBan = 5f;
        nSupportedRevision = 0;
    }
    public csUnitBase unit;
    public player info;
    public csGeneralInfo nametag;
    public bool bPingChecked;
    public int miliPing;
    public int nOrder;
    public int nSupportedRevision;

    public float tLeftBeforeBan = 0f;
}
