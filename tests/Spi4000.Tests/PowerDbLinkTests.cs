/*
 * Checks which tags PdbFormTagEditor.TagsToSend picks after the map is marked clean. Only changed,
 * write-enabled tags with a value are sent. The trip time goes under its alternate name when
 * bUseAltTags is set.
 */
using System;
using System.Collections.Generic;
using PelneRix;

namespace Spi4000.Tests
{
    // TagMapRecord.bUseAltTags and s_tagMap are shared, so these run with the other tag-map tests.
    [Collection("TagMap")]
    public class PowerDbLinkTests : IDisposable
    {
        public void Dispose()
        {
            // bUseAltTags is static, so it is reset for the tests that follow.
            TagMapRecord.bUseAltTags = false;
        }

        [Theory]
        [InlineData(false, "TripTime")]
        [InlineData(true, "Text5")]
        public void RefreshSendsOnlyDirtyWrittenTagsUnderTheNamesInUse(bool bUseAltTags, string tripTimeName)
        {
            TagMapCollection map = new TagMapCollection();
            TagMapRecord tripTime = new TagMapRecord("Trip Time", "TripTime", "Text5", map);
            TagMapRecord notes = new TagMapRecord("Notes", map);
            TagMapRecord unchanged = new TagMapRecord("Operator", map);
            TagMapRecord serial = new TagMapRecord("Serial", map, true, false);
            TagMapRecord hidden = new TagMapRecord("Hidden", map) { m_WriteEnabled = false };
            unchanged.m_sValue = "Ann";
            serial.m_sValue = "S1";
            // Sets the baseline; only assignments after this count as changes.
            map.SetAllClean();

            tripTime.m_sValue = "0.25";
            notes.m_sValue = "ok";
            // Assigning the same value again does not cause the tag to be sent.
            unchanged.m_sValue = "Ann";
            // The serial tag is built with two extra flags and set to empty here, and it does not
            // appear in the result.
            serial.m_sValue = "";
            hidden.m_sValue = "x";

            List<KeyValuePair<string, string>> sent = PdbFormTagEditor.TagsToSend(map, bUseAltTags);

            // Sent pairs are expected in the order the records were added to the map.
            Assert.Equal(new[]
            {
                new KeyValuePair<string, string>(tripTimeName, "0.25"),
                new KeyValuePair<string, string>("Notes", "ok"),
            }, sent);
        }
    }
}
