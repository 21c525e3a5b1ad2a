using System.Collections.Generic;

namespace Spi4000App
{
    /// <summary>
    /// Reference traces pasted from the clipboard as Key followed by this object in JSON. Each
    /// point is written as "x,y".
    /// </summary>
    public class ReferenceTraces
    {
        public const string Key = "SPI4000ReferenceTraces:";

        public List<System.Windows.Point> m_MinGnd = new List<System.Windows.Point>();
        public List<System.Windows.Point> m_MaxGnd = new List<System.Windows.Point>();
        public List<System.Windows.Point> m_MinPhase = new List<System.Windows.Point>();
        public List<System.Windows.Point> m_MaxPhase = new List<System.Windows.Point>();
    }
}
