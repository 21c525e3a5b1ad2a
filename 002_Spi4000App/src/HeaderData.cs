using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// The report header of a test file (SpiModel.HeaderInfo): the tags the Header__TableDef
    /// layout edits, made at start-up so that a file or PowerDB read before the header form is
    /// drawn fills them. No member is read from this object; the form edits the tags.
    /// </summary>
    public class HeaderData
    {
        protected TagMapRecord m_SubstationTag = new TagMapRecord("Substation", "Substation", "", g.m_TagMap);
        protected TagMapRecord m_PositionTag = new TagMapRecord("Position", "Position", "", g.m_TagMap);
        protected TagMapRecord m_LocationTag = new TagMapRecord("Location", "Location", "", g.m_TagMap);
        protected TagMapRecord m_DateTag = new TagMapRecord("Date", "DateString", "", g.m_TagMap);
        protected TagMapRecord m_EquipmentTag = new TagMapRecord("Equipment", "Equipment", "", g.m_TagMap);
        protected TagMapRecord m_TestedByTag = new TagMapRecord("Tested By", "TestedBy", "", g.m_TagMap);
        protected TagMapRecord m_AssetIdTag = new TagMapRecord("Asset ID", "AssetId", "", g.m_TagMap);
        protected TagMapRecord m_AmbientTempTag = new TagMapRecord("Ambient Temp", "AmbientTemp", "", g.m_TagMap);
        protected TagMapRecord m_TempUnitTag = new TagMapRecord("Ambient Temp Unit", "CorF", "", g.m_TagMap);
        protected TagMapRecord m_HumidityTag = new TagMapRecord("Humidity", "Humidity", "", g.m_TagMap);
        protected TagMapRecord m_JobNumTag = new TagMapRecord("Job #", "JobNum", "", g.m_TagMap);
    }
}
