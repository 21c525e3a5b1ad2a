using System;
using Spi4000App.Properties;

namespace Spi4000App
{
    /// <summary>
    /// The hardware (accelerated) test screen's view model (g.hardwareViewModel). A run cycles
    /// through the script's cases until RunTime has passed since it started.
    /// </summary>
    public class HardwareViewModel : ViewModelBase
    {
        public bool bTestRunning;

        /// <summary>
        /// Temperature-sensor errors counted during a run; cleared when a run starts.
        /// </summary>
        public int NumTSErr { get; set; }

        public TimeSpan RunTime = TimeSpan.FromHours(24);

        public DateTime FinishTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Called when the screen is built. A run in progress keeps its finish time.
        /// </summary>
        public void Init()
        {
            if (!bTestRunning)
            {
                FinishTime = DateTime.MinValue;
            }
            OnPropertyChanged(null);
        }

        public void CalculateFinishTime()
        {
            FinishTime = DateTime.Now + RunTime;
        }

        public bool TimeLeft()
        {
            return DateTime.Now < FinishTime;
        }

        public string MeterRangeStr
        {
            get { return Resources.MeterRagnge + ": " + g.Settings.MeterRangeStr; }
        }

        public string TimeStr
        {
            get { return g.spiInterface.TimeStr; }
        }

        public string MeasuredCurrentStr
        {
            get { return g.FormatIEqual(g.spiInterface.CurrentBasedOnTime); }
        }

        public string Temperatures
        {
            get { return Resources.TemperatureLbl + ": " + g.spiInterface.MaxTemperatureStr; }
        }
    }
}
