using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using Spi4000App;
using Spi4000Sim;

namespace Spi4000.Tests
{
    // The program's one link, g.spiInterface, against the stand-in instrument on 127.0.0.1. g
    // makes tag-map records, so these run in the tag-map collection.
    [Collection("TagMap")]
    public class InstrumentTests : IDisposable
    {
        private readonly SimServer m_Sim = new SimServer(IPAddress.Loopback, 0, 0);
        private readonly SpiInterface m_Spi = g.spiInterface;

        public InstrumentTests()
        {
            g.IsSim = false;
            m_Spi.m_IpAddress = IPAddress.Loopback;
            Assert.True(m_Spi.Open(m_Sim.TcpPort));
        }

        public void Dispose()
        {
            g.bIsRunning = false;
            m_Spi.CloseSocket();
            m_Sim.Dispose();
        }

        // The run loop of the main window: start as its Start does, poll until g.bExit (or, for
        // find-I, DONE), then latch the end reading with Off while the run still counts as running.
        private void Run(ActiveTestMode mode, ControlParms parms, Action command)
        {
            m_Spi.Reset();
            m_Spi.controlParms = parms;
            g.activeTestMode = mode;
            g.bIsRunning = true;
            command();
            m_Spi.Query();
            Stopwatch sw = Stopwatch.StartNew();
            while (!g.bExit && m_Spi.State != SpiInterface.STATE.DONE && sw.ElapsedMilliseconds < 10000)
            {
                g.Sleep(50);
                m_Spi.Query();
            }
            m_Spi.Off();
            g.bIsRunning = false;
        }

        [Fact]
        public void ConnectReadsTheConfigurationAndTheStatus()
        {
            m_Spi.QueryConfig();
            m_Spi.Query();

            Assert.Equal(m_Sim.Instrument.SerialNumber, m_Spi.SerialNum);
            Assert.Equal(m_Sim.Instrument.FirmwareVersion, m_Spi.FirmwareVersion);
            Assert.Equal(SpiInterface.STATE.IDLE, m_Spi.State);
            Assert.Equal(480, m_Spi.InputVoltage);
            Assert.False(m_Spi.ConnectionLost);
        }

        [Fact]
        public void OpenFallsBackToThePortBelow()
        {
            Assert.True(m_Spi.Open(m_Sim.TcpPort + 1));
            m_Spi.QueryConfig();
            Assert.Equal(m_Sim.Instrument.SerialNumber, m_Spi.SerialNum);
        }

        [Fact]
        public void FindIConvergesOnTheRequestedCurrent()
        {
            ControlParms parms = new ControlParms { fRequestedCurrent = 2000, fPercentOutput = 2, fConvergencePercent = 1, fMaxCurrent = 10000 };
            Run(ActiveTestMode.FINDI, parms, m_Spi.FindI);

            Assert.Equal(SpiInterface.STATE.DONE, m_Spi.State);
            Assert.True(g.OkToContinue());
            Assert.InRange(m_Spi.CurrentBasedOnTime, 1980, 2020);
        }

        [Fact]
        public void FindIConvergesUnderACommaDecimalLocale()
        {
            // Commands and replies keep the instrument's decimal point whatever the user's locale.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ControlParms parms = new ControlParms { fRequestedCurrent = 2000, fPercentOutput = 2, fConvergencePercent = 1, fMaxCurrent = 10000 };
                Run(ActiveTestMode.FINDI, parms, m_Spi.FindI);

                Assert.Equal(SpiInterface.STATE.DONE, m_Spi.State);
                Assert.InRange(m_Spi.CurrentBasedOnTime, 1980, 2020);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RunAfterAReadWithNothingPendingReachesItsEnd()
        {
            // Settings reads with nothing pending; the link still answers, so the run goes on.
            m_Spi.Read();
            ControlParms parms = new ControlParms { fRequestedCurrent = 2000, fPercentOutput = 2, fConvergencePercent = 1, fMaxCurrent = 10000 };
            Run(ActiveTestMode.FINDI, parms, m_Spi.FindI);

            Assert.Equal(SpiInterface.STATE.DONE, m_Spi.State);
            Assert.False(m_Spi.ConnectionLost);
        }

        [Fact]
        public void CalibrationPulseKeepsItsCyclesAfterAManualMomentaryPulse()
        {
            // A momentary pulse on the manual screen leaves the active element on timing pulse
            // cycles (8); the calibration dialog's own parameters pulse 30 cycles, 0.5 s at 60 Hz.
            g.ActiveElementObj.controlParms.bUseTimingPulseCycles = true;
            Run(ActiveTestMode.PULSE, new ControlParms { fPulseCycles = 30, fPercentOutput = 2 }, m_Spi.Pulse);
            g.ActiveElementObj.controlParms.bUseTimingPulseCycles = false;

            Assert.Equal(SpiInterface.STATE.DONE, m_Spi.State);
            Assert.Equal(0.5, m_Spi.TestTime, 2);
        }

        [Fact]
        public void TimingRunEndsInATripWithItsTimeLatched()
        {
            // Five times the stand-in breaker's 1000 A pickup trips on its short-time band, 0.2 s.
            ControlParms parms = new ControlParms { fMaxTimeSeconds = 30 };
            m_Spi.fLastTap = 5000.0 / 40000 * g.NUM_TAPS;
            Run(ActiveTestMode.CONTINUOUS, parms, () => m_Spi.DoTiming(false));

            Assert.True(m_Spi.bBreakerTrip);
            Assert.False(g.OkToContinue());
            Assert.Equal(0.2, m_Spi.TestTime, 3);
            Assert.InRange(m_Spi.CurrentBasedOnTime, 4950, 5050);
        }

        [Fact]
        public void LinkThatGoesAwayIsReportedAsLost()
        {
            m_Sim.Dispose();
            m_Spi.Query();

            Assert.True(m_Spi.ConnectionLost);
            Assert.True(g.bExit);
            Assert.False(g.OkToContinue());
        }
    }
}
