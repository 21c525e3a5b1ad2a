/*
 * Drives an SPI test set over a TCP text protocol in which every command is an ASCII string ending
 * in ';' and every reply is read up to a ';'. Command methods build their strings from
 * controlParms and the latest status, then send them through Write, WriteAndAck or QuerySpi. These
 * three share one static semaphore, so each flush, send and reply read they perform runs as one
 * unit. Query polls a comma-separated status reply, parses its key:value fields into the public
 * measurement fields and latches peak current, trip and abort state. Open has to create m_Sock
 * before any command can be sent, and in simulation Query sets State itself and derives Time from
 * SimTimer.
 */
using PelneRix;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using s = Spi4000App.Properties.Resources;
using System.Threading;

/////////////////////////////////////////////
// SPI 4000 Applications Control Interface //
///////////////////////////////////////////// 

namespace Spi4000App
{
    public class SpiInterface
    {
        /// <summary>
        /// Query turns the state text from the SPI into this enum with Enum.Parse, so the member
        /// names have to match that text exactly; an unknown name throws, and Query catches it and
        /// logs the reply.
        /// </summary>
        public enum STATE
        {
            IDLE,
            START,
            WAIT,
            APPLY,
            REST,
            TRIP,
            DONE,
            ABORT
        };
        /// <summary>
        /// Start point for the simulated Time; Reset sets it and Query measures elapsed seconds
        /// from it when g.IsSim is set.
        /// </summary>
        public DateTime SimTimer;

        /// <summary>
        /// Replaced on every Open call; WriteNoSema, ReadBinary and Read all use it directly, so
        /// they throw if Open has never created it.
        /// </summary>
        public System.Net.Sockets.Socket m_Sock;
        /// <summary>
        /// Returns DeviceInfo string.
        /// </summary>
        public MeggerDeviceInfo DeviceInfo;
        public System.Net.IPAddress m_IpAddress = IPAddress.Parse("127.0.0.1");
        /// <summary>
        /// Default port for Open; if connecting fails here, Open tries once more on the port one
        /// below.
        /// </summary>
        private int m_Port = 8000;

        /// <summary>
        /// Set by Read and QuerySpi when a reply fails outside simulation, and cleared by any
        /// non-empty reply or by Open.
        /// </summary>
        public bool ConnectionLost;

        public ControlParms controlParms;

        /// <summary>
        /// MeasuredCurrent through DcCurrent are overwritten by each successful Query parse, except
        /// SlidingCurrent, which only takes nonzero values.
        /// </summary>
        public double MeasuredCurrent;
        public double MeasuredMaxCurrent;
        public double SlidingCurrent;
        public double AvgCurrent;
        public double DcCurrent;
        /// <summary>
        /// Holds 480 until Query parses a voltage; CheckAdcReset compares this value against 10.
        /// </summary>
        public double InputVoltage = 480.0;
        public double LineFreq = 60.0;

        public double fTap;
        /// <summary>
        /// The integer part is the tap number and the fraction is the timing phase; DoTiming sends
        /// the two separately.
        /// </summary>
        public double fLastTap;
        public int ErrorCode;
        public double Time;
        /// <summary>
        /// Sized by g.NUM_TEMP_SENSORS, while AllTemperaturesStr and MaxTemperatureStr read only
        /// indices 0 to 2.
        /// </summary>
        public double[] fTemperature = new double[g.NUM_TEMP_SENSORS];

        public double MaxTemperature;

        public string FirmwareVersion = "1.0";
        public string HWRev = "1.0";
        public string DSPRev = "1.0";
        public string SCRRev = "1.0";
        public string SerialNum = g.UnsetSn;
        public DateTime CertDate = DateTime.Now;
        public int SpiBuildVersion = 0;
        /// <summary>
        /// Second value of Query's range field; it keeps its last value when that field lacks three
        /// colon parts.
        /// </summary>
        public double OutputMeterSubRange = 1.13;

        public bool Use240VMode = false;

        /// <summary>
        /// Both zero thresholds are read as bare numbers from the last two fields of the status
        /// reply.
        /// </summary>
        public double HighZeroThreshold;
        public double LowZeroThreshold;
        /// <summary>
        /// Peak MeasuredCurrent seen by Query since the last reset to 0; DoTiming, FindI, Pickup,
        /// Bump and Pulse each clear it when they start or change output.
        /// </summary>
        public double LatchMeasuredAC;
        public double LatchEndMeasurement;
        public double LatchEndTime;
        /// <summary>
        /// Both trip flags are volatile so that threads other than the polling thread read current
        /// values; while bSimBreakerTrip is set, Query skips parsing entirely.
        /// </summary>
        public volatile bool bBreakerTrip = false;
        public volatile bool bSimBreakerTrip = false; // Used when electro-mechanical breaker trip request detected....


        /// <summary>
        /// Static, so every SpiInterface instance shares this one lock; it starts free (1 of 1) and
        /// must be released on every path, which is why each user swallows exceptions before
        /// calling Release.
        /// </summary>
        static private System.Threading.Semaphore _SpiSemaphore = new System.Threading.Semaphore(1, 1);

        /// <summary>
        /// Bi1 and Bi2 are parsed as integers from status fields 8 and 9; a missing or non-numeric
        /// value leaves 0.
        /// </summary>
        public int Bi1 = 0;
        public int Bi2 = 0;

        public double ExternalVoltage = 0;

        /// <summary>
        /// Key part of the first status field; Bump sends a bump only while this is "TIMING" or
        /// "PICKUP".
        /// </summary>
        public String SpiMode = "";

        public STATE State;

        /// <summary>
        /// Init already clears the measurement fields; InputVoltage is then set back to 480, the
        /// same value as its initializer.
        /// </summary>
        public SpiInterface()
        {
            Init();
            InputVoltage = 480.0;
        }

        /// <summary>
        /// The range goes out as its enum value plus one. The reply is expected as "gain:offset",
        /// with gain first even though calOffset is the first out parameter, and anything else
        /// yields 0 for both.
        /// </summary>
        public void GetCal(int CalChan, MeterRanges Range, int subRange, out double calOffset, out double calGain)
        {
            double fGain = 0.0;
            double fOffset = 0.0;
            string StrRes = QuerySpi("GETCAL," + CalChan.ToString() + "," + (((int)Range) + 1).ToString() + "," + subRange.ToString() + ";");
            string[] GG = StrRes.Split(new char[] { ':' });
            if (GG.Length == 2)
            {
                Double.TryParse(GG[0], NumberStyles.Float, CultureInfo.InvariantCulture, out fGain);
                Double.TryParse(GG[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fOffset);
            }
            calGain = fGain;
            calOffset = fOffset;
        }

        /// <summary>
        /// Sends gain before offset, matching the order GetCal reads them back in; the range is
        /// sent one-based, as in GetCal.
        /// </summary>
        public void SetCal(int CalChan, MeterRanges Range, int subRange, double calOffset, double calGain)
        {
            Write("SETCAL," + CalChan.ToString() + ", " + (((int)Range) + 1).ToString() +
                ", " + subRange.ToString() +
                "," + calGain.ToString(CultureInfo.InvariantCulture) + "," + calOffset.ToString(CultureInfo.InvariantCulture) + "; ");
        }

        /// <summary>
        /// Shows the latched end value once no test is running. While running, the source depends
        /// on the test mode, a mode with no case keeps NaN, and 0 falls back to MeasuredMaxCurrent.
        /// Values above 1000 are passed with 0 decimals and others with 1. For example, SMOOTH_RAMP
        /// on the short-time element with SlidingCurrent 2000 gives 1700, which gets 0 decimals.
        /// </summary>
        public double CurrentBasedOnTime
        {
            get
            {
                double ret = double.NaN;
                if (!g.bIsRunning)
                {
                    ret = LatchEndMeasurement;
                }
                else
                {
                    switch (g.activeTestMode)
                    {
                        case ActiveTestMode.FINDI:
                            ret = LatchMeasuredAC;
                            break;
                        case ActiveTestMode.CONTINUOUS:
                            // Seconds smaller than 72 is a sliding current, both MeasuredCurrent and SlidingCurrent work well...
                            // This is here because the Current over time data collected over a longer period of time does not look as good.

                            if (Time <= 70)
                                ret = MeasuredCurrent;
                            else
                                ret = SlidingCurrent;

                            break;
                        case ActiveTestMode.PULSE:
                            ret = MeasuredCurrent;

                            break;
                        case ActiveTestMode.PULSE_RAMP:
                            ret = LatchMeasuredAC;
                            break;
                        case ActiveTestMode.SMOOTH_RAMP:
                            ret = SlidingCurrent;

                            if (g.ActiveElement == ELEMENTS.SHORT_TIME)
                            {   // Added per MEG-1804 in case the value is at max current which might not be in the data....
                                // The 0.85 will make it a little under as well.
                                ret *= 0.85;
                            }
                            break;
                    }

                    // NaN compares unequal to 0, so an unmatched mode never falls back to
                    // MeasuredMaxCurrent.
                    if (ret == 0)
                    {
                        ret = MeasuredMaxCurrent;
                    }
                }

                if (ret > 1000)
                {
                    return mg.SetDecimals(ret, 0);
                }
                else
                {
                    return mg.SetDecimals(ret, 1);
                }
            }
        }

        /// <summary>
        /// The setter writes LatchEndTime, which is why ClearData and Reset assigning TestTime = 0
        /// also clear the latched end time.
        /// </summary>
        public double TestTime
        {
            get
            {
                if (g.bIsRunning)
                {
                    return Time;
                }
                else
                {
                    return LatchEndTime;
                }
            }
            set
            {
                LatchEndTime = value;
            }
        }

        /// <summary>
        /// Has to run while g.bIsRunning is still true to capture the mode-specific current; after
        /// that, CurrentBasedOnTime only returns the previous latch.
        /// </summary>
        public void EndTestLatchReading()
        {
            LatchEndMeasurement = CurrentBasedOnTime;
            LatchEndTime = Time;
        }

        public void SetDone()
        {
            Write("DONE;");
        }

        /// <summary>
        /// Returns the larger of the measured current and the sliding current.
        /// </summary>
        public double AcOrSacCurrent
        {
            get
            {
                double ret = SlidingCurrent;
                if (MeasuredCurrent > SlidingCurrent)
                {
                    ret = MeasuredCurrent;
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets temperature sensor text in X, X, X format with a space after every comma.
        /// </summary>
        public string AllTemperaturesStr
        {
            get
            {
                // Formats with the current culture, unlike the protocol strings, which use the
                // invariant culture.
                return (fTemperature[0]).ToString("F1")
                    + ", " + (fTemperature[1]).ToString("F1")
    + ", " + (fTemperature[2]).ToString("F1");
            }
        }

        /// <summary>
        /// Gets curren temperature of highest sensor measurement.
        /// </summary>
        public string MaxTemperatureStr
        {
            get
            {
                // Computed from the array on each read, independently of MaxTemperature, which
                // ParseTemperature sets and which starts from 0 rather than from the first sensor.
                double maxval = fTemperature[0];
                if (fTemperature[1] > maxval)
                {
                    maxval = fTemperature[1];
                }

                if (fTemperature[2] > maxval)
                {
                    maxval = fTemperature[2];
                }

                return maxval.ToString("F1");
            }
        }

        public string TimeStr
        {
            set { }
            get
            {
                return s.Time + " = " + g.TimeAndUnit(TestTime);
            }
        }

        /// <summary>
        /// This and the next two queries discard the reply; their only visible result is the "&lt;
        /// " log line that Read writes.
        /// </summary>
        public void GetQuickLog()
        {
            QuerySpi("QSmpl;");
        }

        public void GetWaveform()
        {
            QuerySpi("QWAVE;");
        }

        public void GetScrInfo()
        {
            QuerySpi("SCR?;");
        }

        /// <summary>
        /// Converts line cycles to milliseconds at the measured line frequency, e.g. 3 cycles at 60
        /// Hz gives 3 / 60 × 1000 = 50 ms.
        /// </summary>
        public double CyToMs(double Cy)
        {
            return (Cy / g.spiInterface.LineFreq) * 1000.0;
        }

        public string ErrorMsg
        {
            set { }
            get
            {
                return g.ErrorMsg(ErrorCode);
            }
        }

        public void SetRange(MeterRanges Range)
        {
            // The SPI numbers ranges from 1, so enum value 0 is sent as "RA,1;"; Thread.Sleep then
            // gives the SPI 100 ms before the next command.
            Write("RA," + ((int)Range + 1).ToString() + ";");
            Thread.Sleep(100);
        }

        public void SetScrFiringAngle(int angle)
        {
            Write("SCRFA," + angle.ToString() + ";");
        }

        /// <summary>
        /// Maximum time is sent with one decimal, then the tap split into its whole and fractional
        /// parts, e.g. fLastTap 12.3456 gives ",12,0.3456"; the EnableDfl part adds the requested
        /// current.
        /// </summary>
        public void DoTiming(bool bUseDflOnTiming)
        {
            string Cmd = "Timing,";
            Cmd += controlParms.fMaxTimeSeconds.ToString("F1", CultureInfo.InvariantCulture);
            Cmd += "," + ((int)fLastTap).ToString();
            Cmd += "," + (fLastTap - (int)fLastTap).ToString("0.0000", CultureInfo.InvariantCulture);
            if (bUseDflOnTiming)
            {
                Cmd += ",EnableDfl," + controlParms.fRequestedCurrent.ToString("F1", CultureInfo.InvariantCulture);
            }
            Cmd += ";";
            Write(Cmd);
            LatchMeasuredAC = 0;
        }

        /// <summary>
        /// Builds both commands from the controlParms field, then sends the trip mode as a separate
        /// command after them.
        /// </summary>
        public void SetOperationParams(ControlParms parms)
        {
            string setup = "ProK,";
            setup = setup + controlParms.fFindiConvCoeff.ToString("N1", CultureInfo.InvariantCulture) + ";";

            // old SPI interface was ;MAXI,xxx	 expected.
            setup = setup + "MAXI," + controlParms.fMaxCurrent.ToString(CultureInfo.InvariantCulture) + ";";

            Write(setup);

            // old SPI did not need this.....
            SetTripMode((int)controlParms.tripmode);
        }

        public void FindI()
        {
            g.Sleep(100);

            // A percent above 100 is replaced by 10 and written back into controlParms, so later
            // tests also see 10.
            if (controlParms.fPercentOutput > 100.0)
            {
                controlParms.fPercentOutput = 10.0;
            }

            // convert the percent output to taps
            double taps = controlParms.fPercentOutput / 100.0 * g.NUM_TAPS;

            // 100% is very close to 31.99 but we don't want to kick that up to 32...
            if (controlParms.fPercentOutput == 100.0) taps = g.NUM_TAPS - 0.02;

            // Set the upper limit of NUM_TAPS....
            if (taps > g.NUM_TAPS) taps = g.NUM_TAPS;

            // tap is the upper 32-bit word
            int nTaps = (int)taps;

            // tp is the lower 32-bit word
            double fTimingPhase = taps - nTaps;

            // convert pulse cycles to milliseconds
            double pulseMs = CyToMs(controlParms.fPulseCycles);

            // convert reset cycles to milliseconds
            double restMs = CyToMs(controlParms.fRestCycles);

            SetOperationParams(controlParms);

            // SetOperationParams sends two writes; the pause separates them from the FindI
            // command.
            g.Sleep(20);

            // initiate fixed time test
            string Cmd = "FindI,";
            Cmd += controlParms.fRequestedCurrent.ToString("F1", CultureInfo.InvariantCulture) + ",";       // requested current in amperes
            Cmd += pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ",";   // pulse time in milliseconds
            Cmd += restMs.ToString("F1", CultureInfo.InvariantCulture) + ",";   // rest time in milliseconds
            Cmd += controlParms.fConvergencePercent.ToString("F3", CultureInfo.InvariantCulture) + ",";    // Current percentage for convergence...
            Cmd += nTaps.ToString() + ",";      // tap position

            Cmd += fTimingPhase.ToString("F3", CultureInfo.InvariantCulture) + ";";  // phase angle starting point in number of tap increments

            Write(Cmd);

            LatchMeasuredAC = 0;
        }

        /// <summary>
        /// Only the rest time is converted from cycles; fRampPulseMs is already in milliseconds.
        /// The fields go out in the order increment, rest, pulse, max current.
        /// </summary>
        public void Pickup(double RestCycles)
        {
            double pulseMs = controlParms.fRampPulseMs;

            // convert reset cycles to milliseconds
            double restMs = CyToMs(RestCycles);

            string Cmd = "Pickup,"
                + controlParms.fPercentIncrement.ToString(CultureInfo.InvariantCulture) + ","   // percent increment
                + restMs.ToString("F1", CultureInfo.InvariantCulture) + ","                           // rest time in milliseconds
                + pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ","                           // pulse time in milliseconds
                                                                         // Max Current for this element...
                + controlParms.fMaxCurrent.ToString(CultureInfo.InvariantCulture) + ";";
            Write(Cmd);
            LatchMeasuredAC = 0;
        }


        /// <summary>
        /// bBumped is set and LatchMeasuredAC cleared even when no command is sent; the SPI only
        /// receives a bump in APPLY state during TIMING or PICKUP, and a downward bump is sent as
        /// the negated k.
        /// </summary>
        public void Bump(bool bUp, double k)
        {
            controlParms.bBumped = true;
            if (State == STATE.APPLY)
            {
                if (SpiMode.Equals("TIMING") || SpiMode.Equals("PICKUP"))
                {
                    if (!bUp)
                    {
                        k *= -1.0;
                    }

                    Write("Bump," + k.ToString("F2", CultureInfo.InvariantCulture) + ";");

                    // In simulation no SPI adjusts the output, so the percent output is scaled
                    // locally and the simulated current is recomputed from it.
                    if (g.IsSim)
                    {
                        controlParms.fPercentOutput *= g.ToK(k);
                        g.UpdateSimCurrent();
                    }
                }
            }
            LatchMeasuredAC = 0;
        }

        public void Init()
        {
            ClearData();
        }

        /// <summary>
        /// Leaves AvgCurrent, DcCurrent, LatchMeasuredAC and the temperatures untouched; only the
        /// fields listed here are zeroed.
        /// </summary>
        public void ClearData()
        {
            MeasuredCurrent = 0.0;
            MeasuredMaxCurrent = 0.0;
            SlidingCurrent = 0;
            Time = 0;
            TestTime = 0;
            bBreakerTrip = false;
            bSimBreakerTrip = false;
        }

        /// <summary>
        /// Sets the current test to use 240Vac. This call will try to set the mode (if the firmware supports it)
        /// otherwise it will set local variables for display.
        /// </summary>
        /// <returns>false if it failed to changed the mode of operation of the SPI</returns>
        public bool SetTo240VacMode(bool b240 = true)
        {
            // Does not change Use240VMode or g.NUM_TAPS; only QueryConfig sets those. A failed
            // query returns "", so this returns false.
            bool bRes = false;

            String mode = null;
            if (b240)
            {
                mode = QuerySpi("LineInputMode,240;");
            }
            else
            {
                mode = QuerySpi("LineInputMode,480;");
            }

            if (mode.Contains("Success"))
            {
                bRes = true;
            }

            return bRes;
        }


        public void SetTripMode(int tripmode)
        {
            Write("TRIPMODE," + tripmode.ToString() + ";");
        }


        public void TestPulse()
        {
            // Every variant is preceded by a MAXI command in the same write; a hardware test mode
            // with no case sends only that MAXI part.
            double pulseMs = controlParms.fPulseCycles;

            // Same tap split as Pulse, e.g. if g.NUM_TAPS is 32: 50% gives 16.0 taps, sent as tap
            // 16 and phase 0.0000, while 100% is pinned to 31.98, giving tap 31 and phase 0.9800.
            double taps = controlParms.fPercentOutput / 100.0 * g.NUM_TAPS;

            // 100% is very close to 31.99 but we don't want to kick that up to 32...
            if (controlParms.fPercentOutput == 100.0) taps = g.NUM_TAPS - 0.02;

            // Set the upper limit of NUM_TAPS....
            if (taps > g.NUM_TAPS) taps = g.NUM_TAPS;

            // tap is the upper 32-bit word
            int nTaps = (int)taps;

            // tp is the lower 32-bit word
            double fTimingPhase = taps - nTaps;

            // convert pulse cycles to milliseconds
            pulseMs = CyToMs(controlParms.fPulseCycles);

            string Cmd = "MAXI," + controlParms.fMaxCurrent.ToString(CultureInfo.InvariantCulture) + ";";

            switch (controlParms.hardwareTestMode)
            {
                case ControlParms.HardwareTestMode.TPWM:
                    Cmd += "TPWM,";
                    Cmd += pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ",";
                    Cmd += fTimingPhase.ToString("F4", CultureInfo.InvariantCulture) + ";";
                    break;
                case ControlParms.HardwareTestMode.TTAP:
                    Cmd += "TTAP,";
                    Cmd += pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ",";
                    Cmd += nTaps.ToString() + ";";
                    break;
                case ControlParms.HardwareTestMode.TPULSE:
                    Cmd += "TPULSE,";
                    Cmd += pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ",";
                    Cmd += nTaps.ToString() + ",";
                    Cmd += fTimingPhase.ToString("F4", CultureInfo.InvariantCulture) + ";";
                    break;
            }

            Write(Cmd);
        }

        public void Pulse()
        {
            double taps = controlParms.fPercentOutput / 100.0 * g.NUM_TAPS;

            // 100% is very close to 31.99 but we don't want to kick that up to 32...
            if (controlParms.fPercentOutput == 100.0) taps = g.NUM_TAPS - 0.02;

            // Set the upper limit of NUM_TAPS....
            if (taps > g.NUM_TAPS) taps = g.NUM_TAPS;

            // tap is the upper 32-bit word
            int nTaps = (int)taps;

            // tp is the lower 32-bit word
            double fTimingPhase = taps - nTaps;

            // convert pulse cycles to milliseconds
            double pulseMs = CyToMs(controlParms.fPulseCycles);

            // Replaces the pulse length with fTimingPulseCycles when g.UseAlternatePulseTime
            // allows it for these parameters.
            if (g.UseAlternatePulseTime(controlParms))
            {
                pulseMs = CyToMs(controlParms.fTimingPulseCycles);
            }

            string Cmd = "MAXI," + controlParms.fMaxCurrent.ToString(CultureInfo.InvariantCulture) + ";Pulse,";
            Cmd += pulseMs.ToString("F1", CultureInfo.InvariantCulture) + ",";
            Cmd += nTaps.ToString() + ",";
            Cmd += fTimingPhase.ToString("F4", CultureInfo.InvariantCulture) + ";";

            Write(Cmd);
            LatchMeasuredAC = 0;
        }


        /// <summary>
        /// Errors from closing are ignored; m_Sock keeps its reference afterwards.
        /// </summary>
        public void CloseSocket()
        {
            try
            {
                if (m_Sock != null)
                {
                    m_Sock.Close();
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// Port -1 means m_Port. If the connection or the "eoff;" echo-off query throws, Open calls
        /// itself once on the port one lower, e.g. 8000 then 7999, and stops there because 7999
        /// equals m_Port - 1. ConnectionLost is cleared after every attempt, whether it worked or
        /// not.
        /// </summary>
        public bool Open(int Port = -1)
        {
            using Profiler profiler = new Profiler("Open ethernet");
            if (Port == -1)
            {
                Port = m_Port;
            }

            try
            {
                if (m_Sock != null)
                {
                    m_Sock.Close();
                }
            }
            catch
            {
            }
            IPEndPoint RemoteEP = new IPEndPoint(m_IpAddress, Port);
            bool bOk = true;
            try
            {
                m_Sock = new System.Net.Sockets.Socket(m_IpAddress.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // Read and ReadBinary set their own receive timeouts on each call, so this value
                // only lasts until the first read.
                m_Sock.ReceiveTimeout = 3000;
            }
            catch (Exception e)
            {
                bOk = false;
                Console.WriteLine(e.ToString());
            }

            if (bOk)
            {
                try
                {
                    m_Sock.Connect(RemoteEP);
                    QuerySpi("eoff;");	// no echo please
                }
                catch (Exception e)
                {
                    bOk = false;
                    if (Port != m_Port - 1)
                    {
                        bOk = Open(Port - 1);
                    }
                    else
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
            }
            ConnectionLost = false;

            return bOk;
        }


        /// <summary>
        /// Takes no lock and does not catch errors, so callers must hold _SpiSemaphore and handle
        /// exceptions themselves.
        /// </summary>
        protected void WriteNoSema(string Cmd)
        {
            byte[] serverMessage = System.Text.Encoding.ASCII.GetBytes(Cmd);

            m_Sock.Send(serverMessage);
            Logger.Log("> " + Cmd);
        }

        public void Write(string Cmd)
        {
            // Send errors are swallowed, so Write gives no sign of failure; a lost connection only
            // shows up through ConnectionLost on a later read.
            _SpiSemaphore.WaitOne();
            try
            {
                WriteNoSema(Cmd);
            }
            catch
            {
            }
            _SpiSemaphore.Release();
        }

        /// <summary>
        /// Flushes stale input first so that the reply read belongs to this command; it returns
        /// true only when the reply, with its ';' removed, is exactly "ok".
        /// </summary>
        public bool WriteAndAck(string Cmd)
        {
            bool bRes = false;
            String str = "";
            _SpiSemaphore.WaitOne();
            try
            {
                Flush();
                WriteNoSema(Cmd);
                str = Read();
            }
            catch
            {
            }
            _SpiSemaphore.Release();

            if (str == "ok")
            {
                bRes = true;
            }
            return bRes;
        }

        /// <summary>
        /// Numeric Half overloads leave 0 when the field is not a key:value pair or its value does
        /// not parse; the double version uses the invariant culture and the int version uses the
        /// current culture.
        /// </summary>
        protected void Half(string str, out string str1, out double f)
        {
            string StrFloat = "";
            Half(str, out str1, out StrFloat);
            double.TryParse(StrFloat, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }

        protected void Half(string str, out string str1, out int i)
        {
            string StrFloat = "";
            Half(str, out str1, out StrFloat);
            int.TryParse(StrFloat, out i);
        }

        /// <summary>
        /// Expects a label followed by three values separated by colons; any other part count
        /// leaves both the array and MaxTemperature unchanged.
        /// </summary>
        protected void ParseTemperature(string str)
        {
            string[] A = str.Split(new char[] { ':' });
            double maxTemperature = 0;
            if (A.Length == 4)
            {
                for (int i = 0; i < g.NUM_TEMP_SENSORS; ++i)
                {
                    double.TryParse(A[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out fTemperature[i]);
                    double fTemp = fTemperature[i];
                    if (fTemp > maxTemperature)
                    {
                        maxTemperature = fTemp;
                    }
                }

                MaxTemperature = maxTemperature;
            }
        }

        /// <summary>
        /// Exactly one ':' is required; otherwise both outputs become "", which blanks any field
        /// passed straight in, such as SerialNum.
        /// </summary>
        protected void Half(string str, out string str1, out string str2)
        {
            str1 = "";
            str2 = "";
            string[] GG = str.Split(new char[] { ':' });
            if (GG.Length == 2)
            {
                str1 = GG[0];
                str2 = GG[1];
            }
        }


        /// <summary>
        /// Reads the configuration fields by position: serial, hardware, firmware, DSP and SCR
        /// revisions with label fields between them, then cert date, line input mode and build
        /// number. A failing int.Parse jumps to the catch block, so CertDate is then not updated.
        /// </summary>
        public void QueryConfig()
        {
            string Row = "";
            string str2 = "";
            string dd = "";
            string str3 = "";
            string str4 = "";
            String Cons = QuerySpi("QCFG;");
            if (Cons.StartsWith("Invalid"))
            {
                return;
            }

            string[] SS = Cons.Split(new char[] { ',' });
            int i = 0;

            try
            {
                Half(SS[i++], out Row, out str2);   // Serial Num;
                Half(SS[i++], out Row, out SerialNum);
                Half(SS[i++], out Row, out HWRev);
                Half(SS[i++], out Row, out FirmwareVersion);
                Half(SS[i++], out Row, out str2);   // DSP;
                Half(SS[i++], out Row, out DSPRev);
                Half(SS[i++], out Row, out str2);   // SCR;
                Half(SS[i++], out Row, out SCRRev);

                Half(SS[i++], out Row, out str2);   // Build #;
                Half(SS[i++], out Row, out dd);   // Cert Date
                Half(SS[i++], out Row, out str3);   // Line Input Mode
                Half(SS[i++], out Row, out str2);   // Build #;
                SpiBuildVersion = int.Parse(str2);

                // Use240VMode is only ever set to true here; a 480 reply leaves an earlier true in
                // place, and g.NUM_TAPS keeps its old value as well.
                if (int.Parse(str3) == 240)
                {
                    Use240VMode = true;

                    // set the maximum number of tap positions for 240V operation
                    g.NUM_TAPS = 32;
                }

                DateTime.TryParse(dd, out CertDate);
            }
            catch
            {   // Ignore parse errors
                Logger.Log("Bad query " + Cons);
            }
        }
        /// <summary>
        /// Asks the SPI for temperature sensor errors; the response is written to the log.
        /// </summary>
        public void QueryTempSensorErrors()
        {
            QuerySpi("QTSE;");
        }

        public void SetSeriesMode(bool enable)
        {
            Write("SERMODE" + (enable ? "1" : "0") + ";");
        }


        public void CalMode(bool bFlag)
        {
            Write("CALMODE," + (bFlag ? "1" : "0") + ";");
        }

        /// <summary>
        /// The reply to CALSAVE is not checked; the wait that follows is part of the save sequence.
        /// </summary>
        public void SaveCal()
        {
            QuerySpi("CALSAVE;");
            g.Sleep(2000);
        }

        /// <summary>
        /// A bare ";" asks for status. Fields are read in a fixed order: mode:state, max, measured,
        /// sliding, average and DC current, voltage, time, Bi1, Bi2, external voltage, tap, a bare
        /// last tap, temperatures, error code, range:subrange, and two bare thresholds. That makes
        /// 18 fields, so a reply with 15 to 17 fields throws once the list runs out, and the fields
        /// already parsed keep their new values.
        /// </summary>
        public void Query()
        {
            string Row = "";

            String Orig = QuerySpi(";");

            // SPI might be buffering strings, so the remaining will likely be valid....
            string[] SS = Orig.Split(new char[] { ',' });
            int i = 0;
            string str3;

            double fSacCurrent = 0;

            // In some cases we are getting events at 0 time and strange values in the JSON data.
            if (SS.Length >= 15 && !bSimBreakerTrip)
            {
                try
                {
                    Half(SS[i++], out SpiMode, out str3);
                    // SpiMode is already assigned when this parse runs, so an unknown state
                    // updates the mode but nothing after it.
                    State = (STATE)Enum.Parse(typeof(STATE), str3);
                    Half(SS[i++], out Row, out MeasuredMaxCurrent);
                    Half(SS[i++], out Row, out MeasuredCurrent);
                    Half(SS[i++], out Row, out fSacCurrent); // sliding current
                    Half(SS[i++], out Row, out AvgCurrent);
                    Half(SS[i++], out Row, out DcCurrent);
                    Half(SS[i++], out Row, out InputVoltage);
                    Half(SS[i++], out Row, out Time);
                    Half(SS[i++], out Row, out Bi1);
                    Half(SS[i++], out Row, out Bi2);
                    Half(SS[i++], out Row, out ExternalVoltage);
                    Half(SS[i++], out Row, out fTap);
                    Double.TryParse(SS[i++], NumberStyles.Float, CultureInfo.InvariantCulture, out fLastTap);
                    ParseTemperature(SS[i++]);
                    Half(SS[i++], out Row, out ErrorCode);

                    // Defaults to 3, so a range field without three parts still maps to range
                    // index 2 when fLastTap is nonzero.
                    int tempRange = 3;
                    {   // New string with all results in one value
                        string[] Stra = SS[i++].Split(new char[] { ':' });
                        if (Stra.Length == 3)
                        {
                            Int32.TryParse(Stra[1], out tempRange);
                            Double.TryParse(Stra[2], NumberStyles.Float, CultureInfo.InvariantCulture, out OutputMeterSubRange);
                        }
                    }

                    // zero thresholds
                    Double.TryParse(SS[i++], NumberStyles.Float, CultureInfo.InvariantCulture, out HighZeroThreshold);
                    Double.TryParse(SS[i++], NumberStyles.Float, CultureInfo.InvariantCulture, out LowZeroThreshold);
                    {
                        // MEG-399
                        if (MeasuredCurrent > LatchMeasuredAC)
                        {
                            LatchMeasuredAC = MeasuredCurrent;
                        }

                        // A zero sliding current is ignored, so SlidingCurrent keeps its last
                        // nonzero value between polls.
                        if ((fSacCurrent != 0))
                        {
                            SlidingCurrent = fSacCurrent;
                        }
                    }

                    if (controlParms != null)
                    {
                        // The meter range reported by the SPI is one-based and is converted back
                        // to the zero-based enum, but only while a tap is reported.
                        if (fLastTap != 0)
                        {
                            // SPI might return OUR64 - n, or OUR64V12 etc, etc, etc
                            controlParms.MeterRange = (MeterRanges)(tempRange - 1);
                        }
                    }
                    // Trip is taken again from every parsed state, while abort only ever sets
                    // g.bAbort and never clears it here.
                    bBreakerTrip = State == STATE.TRIP;
                    if (State == STATE.ABORT)
                    {
                        g.bAbort = true;
                    }
                }
                catch
                {   // Ignore parse errors
                    Logger.Log("Bad query " + Orig);
                }
            }

            // This runs even when parsing was skipped, so in simulation State always follows
            // bBreakerTrip and Time follows the wall clock since Reset.
            if (g.IsSim)
            {
                if (bBreakerTrip)
                {
                    State = STATE.TRIP;
                }
                else
                {
                    State = STATE.APPLY;
                }
                // The fake SPI does not simulate the time.....
                Time = (DateTime.Now - SimTimer).TotalSeconds;
            }
        }


        // Query without ; caller will have to parse the response and issue that when needed.
        private string QuerySpi(string Cmd)
        {
            String ResultStr = "";

            // Flush, send and read run under the semaphore, so no other caller's bytes can land
            // between this command and its reply. Any failure returns "", so callers must treat an
            // empty string as no reply.
            _SpiSemaphore.WaitOne();
            try
            {
                Flush();

                WriteNoSema(Cmd);
                ResultStr = Read();
            }
            catch
            {
                if (!ConnectionLost && !g.IsSim)
                {
                    ConnectionLost = true;
                }
            }

            _SpiSemaphore.Release();

            return ResultStr;
        }

        /// <summary>
        /// used for reseting the SPI after a break...
        /// </summary>
        public void Reset()
        {
            SimTimer = System.DateTime.Now;
            g.bAbort = false;
            MeasuredCurrent = 0.0;
            Time = 0;
            TestTime = 0;
            g.spiInterface.bBreakerTrip = false;
            g.spiInterface.bSimBreakerTrip = false;
            Write("su;");
            g.Sleep(100);

        }

        /// <summary>
        /// Latches the end reading before output is stopped, while the current status is still
        /// available.
        /// </summary>
        public void Off()
        {
            EndTestLatchReading();
            Write("su;");
            g.Sleep(100);

        }

        /// <summary>
        /// Unlike Reset, this leaves Time and SimTimer as they are and sends "su;" without a pause
        /// afterwards.
        /// </summary>
        public void Abort()
        {
            Logger.Log("Abort!");
            g.bAbort = true;
            g.spiInterface.bBreakerTrip = false;
            g.spiInterface.bSimBreakerTrip = false;
            Write("su;");
        }

        public void CheckAdcReset()
        {
            // InputVoltage comes from the last Query, so this check is only meaningful after at
            // least one poll.
            if (InputVoltage < 10)
            {
                QuerySpi("radc;");
            }

        }
        internal void ResetTimers()
        {
            Write("Timer,Rst;");
        }

        /// <summary>
        /// Fills Buffer until a receive returns 0 or Buffer is full. A timeout throws, the
        /// exception is caught, and the number of bytes copied so far is returned, so a timeout is
        /// not reported as an error to the caller.
        /// </summary>
        public int ReadBinary(byte[] Buffer, int timeout = 2500)
        {
            int iIndex = 0;

            try
            {

                byte[] receiveBuffer = new byte[1000];
                m_Sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);

                // blocking receive, stuff comes back very quickly
                int receivedCount = 1;

                while (receivedCount > 0 && iIndex < Buffer.Length)
                {
                    receivedCount = m_Sock.Receive(receiveBuffer);
                    if (receivedCount > 0)
                    {
                        for (int c = 0; c < receivedCount; ++c)
                        {
                            Buffer[iIndex++] = receiveBuffer[c];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("non-blocking socket"))
                {
                    Console.WriteLine("ReadBinary: " + e.Message);
                }
            }

            return iIndex;
        }

        /// <summary>
        /// Each pass waits at most 1 ms; the loop ends on the first pass that gets no bytes, which
        /// discards any leftover reply before a new command.
        /// </summary>
        public void Flush()
        {
            byte[] receiveBuffer = new byte[1000];
            int cnt = 0;
            do
            {
                // This sets the socket timeout to 1 ms, and Read puts it back to 2500 before its
                // own receives, so the two calls have to keep that order.
                cnt = ReadBinary(receiveBuffer, 1);
            } while (cnt > 0);
        }

        /// <summary>
        /// Reads one byte at a time up to the ";" terminator, which is dropped. An empty reply
        /// counts as an error, so a timeout or a bare ";" sets ConnectionLost outside simulation;
        /// a reply clears it unless the read ended in an error.
        /// </summary>
        public string Read()
        {
            bool bErr = false;
            string ResultStr = "";
            string str1 = "";

            try
            {
                // we read one character at a time..
                byte[] receiveBuffer = new byte[1];

                // receive timeout is a safety net, we should not have to wait 2.5s for anything..
                m_Sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2500);

                // blocking receive, stuff comes back very quickly
                int receivedCount = 1;

                while (receivedCount > 0)
                {
                    // A return of 0 means the peer closed the connection, which ends the loop with
                    // whatever text has been gathered.
                    receivedCount = m_Sock.Receive(receiveBuffer);
                    if (receivedCount > 0)
                    {
                        str1 = Encoding.ASCII.GetString(receiveBuffer, 0, receivedCount);

                        // ; is required at the end of the data
                        if (str1 == ";")
                        {
                            break;
                        }

                        ResultStr += str1;
                    }
                }
            }
            catch
            {
                bErr = true;
            }

            if (ResultStr != "")
            {
                Logger.Log("< " + ResultStr);
                ConnectionLost = false;
            }
            else
            {
                bErr = true;
            }

            if ((bErr) && (!ConnectionLost) && (!g.IsSim))
            {
                ConnectionLost = true;
            }
            return ResultStr;
        }
    }
}
