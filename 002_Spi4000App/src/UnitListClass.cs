using System.Linq;

namespace Spi4000App
{
    /// <summary>
    /// The units a value can be entered in, from a spec such as "kA/A|100:40000": units separated
    /// by '/', then "|min:max". The value is kept in the base unit: the unit written with ':'
    /// fields ("s:1:1", "cy:1"), or else the unit of size 1 (s or A). m_Unit is the unit the value
    /// is shown in and starts as the base unit.
    /// </summary>
    public class UnitListClass
    {
        public string m_Unit { get; set; }

        protected string m_BaseUnit;

        public UnitListClass(string spec)
        {
            string[] units = spec.Split('|')[0].Split('/');
            m_BaseUnit = units.Where(u => u.Contains(':')).Select(u => u.Split(':')[0]).FirstOrDefault()
                ?? units.FirstOrDefault(u => UnitSize(u) == 1) ?? units[0];
            m_Unit = m_BaseUnit;
        }

        /// <summary>
        /// Shows the value in unit from now on and returns value (given in that unit) in the base
        /// unit. With base "cy" at 60 Hz, ("ms", 500) gives 30 and ("s", 1) gives 60.
        /// </summary>
        public double SetUnitAndConvert(string unit, double value)
        {
            m_Unit = unit;
            return value * UnitSize(unit) / UnitSize(m_BaseUnit);
        }

        /// <summary>
        /// The size of a time unit in seconds (a cycle at the instrument's line frequency) or of a
        /// current unit in amps. A unit not listed, such as "%" or "", has size 1.
        /// </summary>
        public static double UnitSize(string unit)
        {
            switch (Normalize(unit))
            {
                case "ms": return 0.001;
                case "cy": return 1.0 / g.spiInterface.LineFreq;
                case "kA": return 1000.0;
                default: return 1.0;
            }
        }

        /// <summary>
        /// The usual spelling of a unit typed in any case ("MS" gives "ms", "ka" gives "kA");
        /// other text comes back trimmed.
        /// </summary>
        public static string Normalize(string unit)
        {
            string u = (unit ?? "").Trim();
            foreach (string known in new[] { "s", "ms", "cy", "A", "kA" })
            {
                if (string.Equals(u, known, System.StringComparison.OrdinalIgnoreCase))
                {
                    return known;
                }
            }
            return u;
        }
    }
}
