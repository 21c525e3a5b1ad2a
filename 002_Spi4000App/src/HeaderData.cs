namespace Spi4000App
{
    /// <summary>
    /// The report header of a test file (SpiModel.HeaderInfo). The header's fields come from the
    /// Header__TableDef layout and its tags, so no member is read from this object.
    /// </summary>
    public class HeaderData
    {
    }
}
