// A stand-in for the SPI4000 instrument (a device), not a model of its firmware. It keeps what the
// program's ';'-terminated commands set (output taps, range, limits, calibration) and answers the
// program's queries from that state: a run moves through APPLY/REST to DONE, or to TRIP when a
// simulated breaker picks up or trips on a simple inverse curve of the output current.
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Spi4000Sim
{
    public class Instrument
    {
        private enum STATE { IDLE, START, WAIT, APPLY, REST, TRIP, DONE, ABORT }

        // Full output drives this current through the breaker and the leads.
        private const double FullScaleAmps = 40000;
        private static readonly double[] RangeAmps = { 40000, 4000, 400, 40 };
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string SerialNumber = "SIM00001";
        public string FirmwareVersion = "2.0.0";
        /// <summary>
        /// Long-time pickup of the simulated breaker; short time picks up at 4x, instantaneous at 10x.
        /// </summary>
        public double PickupAmps = 1000;

        private readonly object m_Lock = new object();
        private readonly Stopwatch m_Clock = new Stopwatch();
        private DateTime m_RebootUntil;
        private int m_LineMode = 480;
        private int m_Range = 2;
        private int m_ScrAngle;
        private bool m_CalMode;
        private readonly Dictionary<string, double[]> m_Cal = new Dictionary<string, double[]>();

        private string m_Mode = "IDLE";
        private STATE m_State = STATE.IDLE;
        private double m_Taps;              // output setting: whole taps plus a fraction
        private double m_MaxAmps = FullScaleAmps;
        private double m_ProK = 0.7;

        // The present run. Times are seconds since its command.
        private double m_T;
        private double m_PhaseEnd;
        private double m_PulseS, m_RestS, m_Incr, m_Ireq, m_ConvPct, m_RampMax;
        private int m_Pulses;
        private double m_Heat;              // part of the trip time used up; 1 trips
        private double m_Live, m_Measured, m_Max, m_Time;
        private bool m_Open;

        private int NumTaps { get { return m_LineMode == 240 ? 32 : 24; } }

        public bool Rebooting { get { return DateTime.UtcNow < m_RebootUntil; } }

        /// <summary>
        /// The answer to a discovery probe.
        /// </summary>
        public string Announce()
        {
            lock (m_Lock)
            {
                return "SPI4000,SN:" + SerialNumber + ",FW:" + FirmwareVersion + ",Sim:0";
            }
        }

        /// <summary>
        /// Carries out one command (without its ';') and returns the reply, or null for the
        /// commands the program sends without reading a reply.
        /// </summary>
        public string Handle(string cmd)
        {
            string[] a = cmd.Split(',');
            lock (m_Lock)
            {
                Advance();
                switch (a[0].Trim())
                {
                    case "":
                        return Status();
                    case "eoff":
                    case "radc":
                    case "CALSAVE":
                        return "ok";
                    case "QCFG":
                        return "Unit:SPI4000,SN:" + SerialNumber + ",HW:1.0,FW:" + FirmwareVersion +
                            ",DSP:1,DSPRev:1.0,SCR:1,SCRRev:1.0,Build:1,CertDate:2024-01-15,LineMode:" + m_LineMode + ",BuildNum:4001";
                    case "LineInputMode":
                        int mode = int.Parse(a[1]);
                        if (mode != 240 && mode != 480)
                        {
                            return "Invalid line mode";
                        }
                        m_LineMode = mode;
                        return "Success";
                    case "GETCAL":
                        double[] cal = Cal(a[1], a[2], a[3]);
                        return cal[0].ToString("F6", Inv) + ":" + cal[1].ToString("F6", Inv);
                    case "SETCAL":
                        m_Cal[Key(a[1], a[2], a[3])] = new double[] { D(a[4]), D(a[5]) };
                        return null;
                    case "CALMODE":
                        m_CalMode = a[1].Trim() == "1";
                        return null;
                    case "QSmpl":
                        return "Smpl:" + G(Read(m_Measured)) + ":" + G(Read(m_Max)) + ":" + G(m_Time);
                    case "QWAVE":
                        return "WavePeak:" + G(Read(m_Live) * Math.Sqrt(2));
                    case "SCR?":
                        return "SCRFA:" + m_ScrAngle;
                    case "QTSE":
                        return "TSE:0";
                    case "RA":
                        m_Range = Math.Clamp(int.Parse(a[1]), 1, RangeAmps.Length);
                        return null;
                    case "SCRFA":
                        m_ScrAngle = int.Parse(a[1]);
                        return null;
                    case "ProK":
                        m_ProK = D(a[1]);
                        return null;
                    case "MAXI":
                        m_MaxAmps = D(a[1]);
                        return null;
                    case "TRIPMODE":
                    case "SERMODE0":
                    case "SERMODE1":
                    case "Timer":
                        return null;
                    case "FindI":
                        m_Ireq = D(a[1]);
                        m_PulseS = D(a[2]) / 1000;
                        m_RestS = D(a[3]) / 1000;
                        m_ConvPct = D(a[4]);
                        Start("FINDI", int.Parse(a[5]) + D(a[6]));
                        return null;
                    case "Pulse":
                    case "TPULSE":
                        m_PulseS = D(a[1]) / 1000;
                        Start("PULSE", int.Parse(a[2]) + D(a[3]));
                        return null;
                    case "TPWM":
                        m_PulseS = D(a[1]) / 1000;
                        Start("PULSE", D(a[2]));
                        return null;
                    case "TTAP":
                        m_PulseS = D(a[1]) / 1000;
                        Start("PULSE", int.Parse(a[2]));
                        return null;
                    case "Pickup":
                        m_Incr = D(a[1]);
                        m_RestS = D(a[2]) / 1000;
                        m_PulseS = D(a[3]) / 1000;
                        m_RampMax = D(a[4]);
                        Start("PICKUP", m_Taps);
                        return null;
                    case "Timing":
                        m_PulseS = D(a[1]);
                        double taps = int.Parse(a[2]) + D(a[3]);
                        if (a.Length > 5 && a[4].Trim() == "EnableDfl")
                        {
                            // Dynamic feedback: hold the requested current.
                            taps = D(a[5]) / FullScaleAmps * NumTaps;
                        }
                        Start("TIMING", taps);
                        return null;
                    case "Bump":
                        if (m_State == STATE.APPLY && (m_Mode == "TIMING" || m_Mode == "PICKUP"))
                        {
                            double before = m_Measured;
                            m_Taps *= 1 + D(a[1]) / 100;
                            Output();
                            PickedUp(before);
                        }
                        return null;
                    case "DONE":
                        if (m_State == STATE.APPLY || m_State == STATE.REST)
                        {
                            m_State = STATE.DONE;
                        }
                        return null;
                    case "su":
                        m_State = STATE.IDLE;
                        m_Live = 0;
                        m_Time = 0;
                        m_Heat = 0;
                        m_Open = false;
                        return null;
                    default:
                        Console.WriteLine("Unknown command: " + cmd);
                        return null;
                }
            }
        }

        /// <summary>
        /// Takes an uploaded .LDR file: the version is read from the hex text between its markers,
        /// and the instrument then restarts (discovery is silent for two seconds).
        /// </summary>
        public string LoadFirmware(byte[] file)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in Encoding.ASCII.GetString(file).Split('\n'))
            {
                string l = line.TrimEnd('\r');
                if (l.Length > 11)
                {
                    sb.Append(l, 9, l.Length - 11);
                }
            }
            string hex = sb.ToString();
            string header = Convert.ToHexString(Encoding.ASCII.GetBytes("948655CC6FC6-"));
            string footer = Convert.ToHexString(Encoding.ASCII.GetBytes("-948655CC6FC6"));
            int start = hex.IndexOf(header);
            int end = start < 0 ? -1 : hex.IndexOf(footer, start + header.Length);
            if (end < 0 || (end - start - header.Length) % 2 != 0)
            {
                return "Invalid firmware";
            }
            lock (m_Lock)
            {
                start += header.Length;
                FirmwareVersion = Encoding.ASCII.GetString(Convert.FromHexString(hex.Substring(start, end - start)));
                m_State = STATE.IDLE;
                m_Live = 0;
                m_RebootUntil = DateTime.UtcNow.AddSeconds(2);
            }
            return "ok";
        }

        private void Start(string mode, double taps)
        {
            m_Mode = mode;
            m_Taps = taps;
            m_Clock.Restart();
            m_T = 0;
            m_Time = 0;
            m_Heat = 0;
            m_Pulses = 0;
            m_Max = 0;
            Apply();
        }

        /// <summary>
        /// Runs the simulation up to now: phases end, the breaker trips when its heat reaches 1.
        /// </summary>
        private void Advance()
        {
            double now = m_Clock.Elapsed.TotalSeconds;
            while (m_State == STATE.APPLY || m_State == STATE.REST)
            {
                double end = Math.Min(now, m_PhaseEnd);
                if (m_State == STATE.APPLY)
                {
                    double tripS = TripSeconds(m_Live);
                    double tripAt = m_Open ? m_T : m_T + (1 - m_Heat) * tripS;
                    if (tripAt <= end)
                    {
                        m_T = tripAt;
                        Trip();
                        return;
                    }
                    m_Heat += (end - m_T) / tripS;
                }
                m_T = end;
                m_Time = m_T;
                if (m_T < m_PhaseEnd)
                {
                    return;
                }
                PhaseEnded();
            }
        }

        private void PhaseEnded()
        {
            if (m_Mode == "FINDI" && m_State == STATE.APPLY)
            {
                // Converge on the requested current from the measured one, by the ProK share of
                // the error at each pulse.
                double read = Read(m_Live);
                double old = m_Taps;
                m_Taps = Math.Clamp(m_Taps + m_ProK * (m_Ireq - read) / FullScaleAmps * NumTaps, 0, NumTaps - 0.01);
                if (Math.Abs(read - m_Ireq) <= m_Ireq * m_ConvPct / 100 || m_Taps == old || m_Pulses >= 50)
                {
                    m_Taps = old;
                    m_State = STATE.DONE;
                }
                else
                {
                    Rest();
                }
            }
            else if (m_Mode == "FINDI")
            {
                Apply();
            }
            else if (m_Mode == "PICKUP" && m_State == STATE.APPLY && m_RestS > 0)
            {
                Rest();
            }
            else if (m_Mode == "PICKUP")
            {
                // Next step of the ramp; at the ramp's maximum current the run is done.
                double taps = m_Taps * (1 + m_Incr / 100);
                if (taps / NumTaps * FullScaleAmps > m_RampMax || taps >= NumTaps || taps < 0.001)
                {
                    m_State = STATE.DONE;
                    return;
                }
                double before = m_Measured;
                m_Taps = taps;
                Apply();
                PickedUp(before);
            }
            else
            {
                m_State = STATE.DONE;
            }
        }

        private void Apply()
        {
            m_State = STATE.APPLY;
            m_PhaseEnd = m_T + m_PulseS;
            m_Pulses++;
            Output();
        }

        private void Output()
        {
            m_Live = m_Open ? 0 : Math.Min(m_Taps / NumTaps * FullScaleAmps, m_MaxAmps);
            m_Measured = m_Live;
            m_Max = Math.Max(m_Max, m_Live);
        }

        private void Rest()
        {
            m_State = STATE.REST;
            m_PhaseEnd = m_T + m_RestS;
            m_Live = 0;
            m_Heat = 0;
        }

        private void Trip()
        {
            m_State = STATE.TRIP;
            m_Open = true;
            m_Time = m_T;
        }

        /// <summary>
        /// A ramp ends in TRIP when the current rises through one of the breaker's pickups, and is
        /// done when it falls back through one (drop-out).
        /// </summary>
        private void PickedUp(double before)
        {
            if (m_Mode != "PICKUP" || m_CalMode)
            {
                return;
            }
            foreach (double k in new double[] { 1, 4, 10 })
            {
                double pickup = k * PickupAmps;
                if (before < pickup && m_Live >= pickup)
                {
                    Trip();
                    return;
                }
                if (before >= pickup && m_Live < pickup)
                {
                    m_State = STATE.DONE;
                    return;
                }
            }
        }

        /// <summary>
        /// Trip time of the breaker at a steady current: inverse above pickup, 0.2 s short time
        /// from 4x, 0.03 s instantaneous from 10x. In calibration mode a shorting bar replaces it.
        /// </summary>
        private double TripSeconds(double amps)
        {
            double m = amps / PickupAmps;
            if (m_CalMode || m <= 1)
            {
                return double.PositiveInfinity;
            }
            if (m >= 10)
            {
                return 0.03;
            }
            double t = 350 / (m * m - 1);
            return m >= 4 ? Math.Min(t, 0.2) : t;
        }

        private double SubRange(double amps)
        {
            return amps / RangeAmps[m_Range - 1] * 10;
        }

        // The meter's reading of a current, through the calibration of the range and sub-range.
        private double Read(double amps)
        {
            int sub = Math.Clamp((int)Math.Round(SubRange(amps)) - 1, 0, 9);
            double[] cal = Cal("0", m_Range.ToString(), sub.ToString());
            return amps * cal[0] + cal[1];
        }

        private double[] Cal(string ch, string range, string sub)
        {
            double[] cal;
            return m_Cal.TryGetValue(Key(ch, range, sub), out cal) ? cal : new double[] { 1, 0 };
        }

        private static string Key(string ch, string range, string sub)
        {
            return ch.Trim() + "," + range.Trim() + "," + sub.Trim();
        }

        private string Status()
        {
            double measured = Read(m_Measured);
            string temp = G(25 + 40 * m_Live / FullScaleAmps);
            double zero = RangeAmps[m_Range - 1] / 1000;
            return string.Join(",",
                m_Mode + ":" + m_State,
                "MaxI:" + G(Read(m_Max)),
                "I:" + G(measured),
                "SAC:" + G(m_Live == 0 ? 0 : Read(m_Live)),
                "Avg:" + G(measured),
                "DC:0.00",
                "Vin:" + m_LineMode,
                "T:" + m_Time.ToString("F3", Inv),
                "BI1:" + (m_Open ? 0 : 1),
                "BI2:" + (m_Open ? 1 : 0),
                "Vext:0.00",
                "Tap:" + (int)m_Taps,
                m_Taps.ToString("F4", Inv),
                "Temp:" + temp + ":" + temp + ":" + temp,
                "Err:0",
                "Range:" + m_Range + ":" + G(SubRange(m_Measured)),
                G(zero),
                G(-zero));
        }

        private static double D(string s)
        {
            return double.Parse(s.Trim(), Inv);
        }

        private static string G(double v)
        {
            return v.ToString("F2", Inv);
        }
    }
}
