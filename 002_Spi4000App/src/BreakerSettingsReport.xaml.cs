using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
    /// <summary>
    /// The breaker settings as printed in the report: name and curve, the ratings and the four
    /// protection elements. SetToAsLeft(true) makes it show the alternate set (Alt ratings and
    /// g.Data.m_AlternateSettings) that the Breaker Settings screen edits as its second set.
    /// </summary>
    public partial class BreakerSettingsReport : UserControl
    {
        protected bool m_bAsLeft = false;

        public BreakerSettingsReport()
        {
            InitializeComponent();
            Refresh();
        }

        public void SetToAsLeft(bool bAsLeft)
        {
            m_bAsLeft = bAsLeft;
            Refresh();
        }

        /// <summary>
        /// The panel inside binds to this control; the control's own DataContext stays the
        /// report's, which decides its Visibility.
        /// </summary>
        public void Refresh()
        {
            Root.DataContext = null;
            Root.DataContext = this;
        }

        /// <summary>
        /// In a dual-settings mode the title is the screen's button text for this set: the part
        /// after the '-' for the main set, the part before it for the alternate one.
        /// </summary>
        public string Title
        {
            get
            {
                string[] SA = g.ResourceStr(g.Data.BreakerInfo.m_SettingMode.ToString()).Split('-');
                if (g.Data.BreakerInfo.m_SettingMode == SettingModeEnum.AS_TESTED || SA.Length != 2)
                    return "";
                return m_bAsLeft ? SA[0] : SA[1];
            }
        }

        public string BreakerName { get { return g.Data.BreakerInfo.Name; } }
        public string CurveName { get { return g.Data.BreakerInfo.CurveName; } }
        public string SensorOrFrameLbl { get { return g.Data.BreakerInfo.SensorOrFrameLbl; } }
        public string SensorOrFrameStr { get { return m_bAsLeft ? g.Data.BreakerInfo.AltSensorOrFrameStr : g.Data.BreakerInfo.SensorOrFrameStr; } }
        public string TapOrPlugLbl { get { return g.Data.BreakerInfo.TapOrPlugLbl; } }
        public string TapOrPlugStr { get { return m_bAsLeft ? g.Data.BreakerInfo.AltTapOrPlugStr : g.Data.BreakerInfo.TapOrPlugStr; } }
        public string PlugRatingLbl { get { return g.Data.BreakerInfo.PlugRatingLbl; } }
        public string PlugRatingStr { get { return g.Data.BreakerInfo.PlugRatingStr; } }
        public Visibility PlugRatingVisible { get { return g.Data.BreakerInfo.PlugRatingEnabled ? Visibility.Visible : Visibility.Collapsed; } }
        public string GroundSensorOrFrameLbl { get { return g.Data.BreakerInfo.GroundSensorOrFrameLbl; } }
        public string GroundSensorOrFrameStr { get { return g.Data.BreakerInfo.GroundSensorOrFrameStr; } }
        public string GroundTapOrPlugLbl { get { return g.Data.BreakerInfo.GroundTapOrPlugLbl; } }
        public string GroundTapOrPlugStr { get { return m_bAsLeft ? g.Data.BreakerInfo.AltGroundTapOrPlugStr : g.Data.BreakerInfo.GroundTapOrPlugStr; } }
        public Visibility GroundSensorVisible { get { return g.Data.BreakerInfo.UseGroundSensor ? Visibility.Visible : Visibility.Collapsed; } }

        public List<TestElement> Elements
        {
            get
            {
                if (m_bAsLeft)
                    return new List<TestElement> { g.Data.m_AlternateSettings.m_LongTime, g.Data.m_AlternateSettings.m_ShortTime, g.Data.m_AlternateSettings.m_Inst, g.Data.m_AlternateSettings.m_GroundFault };
                return new List<TestElement> { g.Data.TimingPuTests[(int)ELEMENTS.LONG_TIME], g.Data.TimingPuTests[(int)ELEMENTS.SHORT_TIME], g.Data.TimingPuTests[(int)ELEMENTS.INSTANT], g.Data.TimingPuTests[(int)ELEMENTS.GROUND_FAULT] };
            }
        }
    }
}
