/*
 * Runs the hardware testing screen: manual PWM and tap pulses at a percent held in the active
 * element's controlParms, meter range picking, display refreshes, and an accelerated test driven
 * by a script. The script is parsed into a list of cases, each with its own ControlParms.
 * StartNextPhase alternates between running a case and waiting its after-time, and OnTestDone
 * either starts the next phase or stops the run, looping from the last case back to the first
 * while time is left.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelneRix;


namespace Spi4000App
{
    public partial class HardwareTestingScreen : BaseScreen
    {
		/// <summary>
		/// controlParms goes to both the run and the wait after it, and LatchPercentOutput keeps
		/// the starting percent so each rerun can restore it.
		/// </summary>
		abstract class CaseTemplate
        {
			public ControlParms controlParms;
			public double LatchPercentOutput;
			public abstract int RunCase();
			public void WaitAfterCase()
            {
				g.Main.StartBackgroundWait(controlParms);
            }
		}

		class CaseFindi : CaseTemplate
		{
			public CaseFindi(int time, double maxi, double startpct, double resttime, double pulsetime, double reqi, double tolerance)
			{
				controlParms = new ControlParms();
				controlParms.iWaitAfterMs = time * 1000;
				controlParms.LogMessages = true;
				controlParms.fMaxCurrent = maxi;
				controlParms.fPercentOutput = startpct;
				LatchPercentOutput = startpct;
				controlParms.fRestCycles = resttime;
				controlParms.fPulseCycles = pulsetime;
				controlParms.fRequestedCurrent = reqi;
				controlParms.fConvergencePercent = tolerance;
			}

			/// <summary>
			/// Time is in seconds and is stored as milliseconds, so 30 gives 30000; args 0 to 5 are
			/// max current, start percent, rest cycles, pulse cycles, requested current and
			/// convergence percent.
			/// </summary>
			public CaseFindi(int time, double[] args)
			{
				controlParms = new ControlParms();
				controlParms.iWaitAfterMs = time * 1000;
				controlParms.LogMessages = true;
				controlParms.fMaxCurrent = args[0];
				controlParms.fPercentOutput = args[1];
				LatchPercentOutput = args[1];
				controlParms.fRestCycles = args[2];
				controlParms.fPulseCycles = args[3];
				controlParms.fRequestedCurrent = args[4];
				controlParms.fConvergencePercent = args[5];
			}

			/// <summary>
			/// Only starts the background run and returns 0 at once; the test moves on when
			/// OnTestDone calls StartNextPhase.
			/// </summary>
			public override int RunCase()
			{
				g.Main.StartBackgroundFindi(controlParms);
				return 0;
			}
		}

		class CasePulseRamp : CaseTemplate
		{
			/// <summary>
			/// Args 0 to 5 are laid out as in CaseFindi, then 6 is the percent increment and 7 the
			/// ramp pulse in ms.
			/// </summary>
			public CasePulseRamp(int time, double[] args)
			{
				controlParms = new ControlParms();
				controlParms.iWaitAfterMs = time * 1000;
				controlParms.LogMessages = true;
				controlParms.fMaxCurrent = args[0];
				controlParms.fPercentOutput = args[1];
				LatchPercentOutput = args[1];
				controlParms.fRestCycles = args[2];
				controlParms.fPulseCycles = args[3];
				controlParms.fRequestedCurrent = args[4];
				controlParms.fConvergencePercent = args[5];
				controlParms.fPercentIncrement = args[6];
				controlParms.fRampPulseMs = args[7];
			}

			public override int RunCase()
			{
				g.Main.StartBackgroundPulseRamp(controlParms);
				return 0;
			}
		}

		class CaseContinuous : CaseTemplate
		{
			/// <summary>
			/// Args 0 to 5 are laid out as in CaseFindi, then 6 is the pretest seconds and 7 the
			/// maximum time in seconds.
			/// </summary>
			public CaseContinuous(int time, double[] args)
			{
				controlParms = new ControlParms();
				controlParms.iWaitAfterMs = time * 1000;
				controlParms.LogMessages = true;
				controlParms.fMaxCurrent = args[0];
				controlParms.fPercentOutput = args[1];
				LatchPercentOutput = args[1];
				controlParms.fRestCycles = args[2];
				controlParms.fPulseCycles = args[3];
				controlParms.fRequestedCurrent = args[4];
				controlParms.fConvergencePercent = args[5];
				controlParms.fPretestSeconds = args[6];
				controlParms.fMaxTimeSeconds = args[7];
			}

			public override int RunCase()
			{
				g.Main.StartBackgroundContinuous(controlParms);
				return 0;
			}
		}

		/// <summary>
		/// CurrentCaseidx indexes CaseList, WaitNext means the next phase is the wait after the
		/// current case, and TryCaseAgain makes the next run repeat the same case.
		/// </summary>
		List<CaseTemplate> CaseList;
		int CurrentCaseidx;
		bool WaitNext;
		bool TryCaseAgain;

		public HardwareTestingScreen()
        {
			// The shared hardware view model is both the binding source and the active screen
			// model, and the shared percent starts at 0 for the manual pulse buttons.
			DataContext = g.hardwareViewModel;
			InitializeComponent();
			g.hardwareViewModel.Init();
			g.ActiveScreenViewModel = g.hardwareViewModel;
			g.ActiveElementObj.controlParms.fPercentOutput = 0;
			CaseList = new List<CaseTemplate>();
		}

		protected override void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
			g.Main.ClearFocus();
        }

		private void OnMeterRange(object sender, RoutedEventArgs e)
		{
			// RetVal is cast straight to MeterRanges, and MeterRangeStr is raised so the shown
			// range updates.
			Picker picker = new Picker(new List<string>(g.Settings.RangeStrings), 200);
			bool? result = picker.ShowDialog();
			if (result == true)
			{
				g.Settings.MeterRange = (MeterRanges)picker.RetVal;
				g.hardwareViewModel.OnPropertyChanged("MeterRangeStr");
			}
		}

		private void OnPlayPercent(object sender, RoutedEventArgs e)
		{
			g.spiInterface.ClearData();
		}

		/// <summary>
		/// PWM and TAP share one percent output: TestPulse sends its fraction of a tap for PWM and
		/// its whole taps for TAP.
		/// </summary>
		private void OnSetPWMPercent(object sender, RoutedEventArgs e)
		{
			NumberPad numpad = new NumberPad() { Description = Properties.Resources.PercentOfTotalOutput };
			numpad.m_InitialValue = g.ActiveElementObj.controlParms.fPercentOutput.ToString("N2") + " %";
			numpad.ShowDialog();
			// A discarded pad leaves the percent unchanged.
			if (numpad.ResultValue != numpad.Discard)
			{
				g.ActiveElementObj.controlParms.fPercentOutput = numpad.GetResultAsDouble();
				PowerWheel.Refresh();
			}
		}

		private void OnSetTapPercent(object sender, RoutedEventArgs e)
        {
			OnSetPWMPercent(sender, e);
        }

		private void OnPlayPWMPercent(object sender, RoutedEventArgs e)
		{
			g.ActiveElementObj.controlParms.hardwareTestMode = ControlParms.HardwareTestMode.TPWM;
			// The range picked on this screen, as the Manual screen sets it before each pulse.
			g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;
			g.Main.TestPulse(g.ActiveElementObj.controlParms);
		}

		private void OnPlayTapPercent(object sender, RoutedEventArgs e)
		{
			g.ActiveElementObj.controlParms.hardwareTestMode = ControlParms.HardwareTestMode.TTAP;
			// The range picked on this screen, as the Manual screen sets it before each pulse.
			g.ActiveElementObj.controlParms.MeterRange = g.Settings.MeterRange;
			g.Main.TestPulse(g.ActiveElementObj.controlParms);
		}

		public override void FastRefresh(double I)
		{
			g.hardwareViewModel.OnPropertyChanged("TimeStr");
			g.hardwareViewModel.OnPropertyChanged("MeasuredCurrentStr");
			g.hardwareViewModel.OnPropertyChanged("Temperatures");
			PowerWheel.Refresh();
			OnPropertyChanged();
		}

		public override void Refresh()
		{
			object item = DataContext;
			DataContext = null;
			DataContext = item;
			g.hardwareViewModel.OnPropertyChanged();
			PowerWheel.Refresh();
		}

		private void OnStartAcceleratedTesting(object sender, RoutedEventArgs e)
		{
			g.hardwareViewModel.NumTSErr = 0;
			g.hardwareViewModel.CalculateFinishTime();

			// A failed load returns before bTestRunning is touched.
			if (!BuildCaseSetFromFile())
				return;

			g.hardwareViewModel.bTestRunning = CaseList.Count > 0;
			WaitNext = true;
			if(CaseList.Count > 0)
            {
				// Starts one before the first case so the increment in StartNextPhase wraps to 0:
				// with 3 cases the index goes from 2 to 3, which wraps to 0.
				CurrentCaseidx = CaseList.Count - 1;
				WaitNext = false;
				TryCaseAgain = false;
				StartNextPhase();
			}
		}

		void StartNextPhase()
        {
			// With cases A and B the phases run A, wait A, B, wait B, A, and so on.
			if (WaitNext)
            {
				WaitNext = false;
				CaseList[CurrentCaseidx].WaitAfterCase();
            }
			else
            {
				if (!TryCaseAgain)
				{
					CurrentCaseidx++;
					if (CurrentCaseidx >= CaseList.Count)
						CurrentCaseidx = 0;
				}
				else
					TryCaseAgain = false;
				
				// Restores the script's starting percent, whatever value the last run left in
				// controlParms.
				CaseList[CurrentCaseidx].controlParms.fPercentOutput = CaseList[CurrentCaseidx].LatchPercentOutput;
				WaitNext = true;
				CaseList[CurrentCaseidx].RunCase();
			}
        }

		public override void OnTestDone()
		{
			// The run goes on only with no simulated breaker trip and time left; a real breaker
			// trip is cleared, and after an abort the run continues only for ErrorCode 4 or 0.
			if ((g.spiInterface.bSimBreakerTrip == false) && g.hardwareViewModel.TimeLeft())
			{
				if (g.spiInterface.bBreakerTrip)
					g.spiInterface.bBreakerTrip = false;
				if (g.bAbort == false)
				{
					StartNextPhase();
				}
				else if ((g.spiInterface.ErrorCode == 4) || (g.spiInterface.ErrorCode == 0))
				{
					StartNextPhase();
				}
				else
					g.hardwareViewModel.bTestRunning = false;
			}
			else
				g.hardwareViewModel.bTestRunning = false;

			Refresh();
			
		}

		bool BuildCaseSet()
        {
			// Four Findi cases stepping the requested current from 2000 to 8000, the last waiting
			// 60 seconds instead of 30.
			CaseList.Add(new CaseFindi(30, 40000, 0.2f, 30, 8, 2000, 1));
			CaseList.Add(new CaseFindi(30, 40000, 0.2f, 30, 8, 4000, 1));
			CaseList.Add(new CaseFindi(30, 40000, 0.2f, 30, 8, 6000, 1));
			CaseList.Add(new CaseFindi(60, 40000, 0.2f, 30, 8, 8000, 1));
			return true;
        }


		bool BuildCaseSetFromFile()
        {
			// Clearing first keeps cases from an earlier run out of the new list.
			CaseList.Clear();
			string[] lines;
			try
			{
				lines = System.IO.File.ReadAllLines(@"C:\ProgramData\Dalleno\SPI4000\TestScript\TestScript.txt");
				for (int i = 0; i < lines.Length; i++)
					lines[i] = lines[i].ToLower();
			}
			catch
			{
				g.Message("Unable to load script file");
				return false;
			}
			
			try
			{
				foreach (string line in lines)
				{
					if (!line.StartsWith("#"))
					{
						// Lines starting with # and lines of ten characters or fewer are skipped;
						// tokens are not trimmed, so the keyword must start the line.
						if (line.Length > 10)
						{
							int time = 0;
							double[] args = new double[8];
							string[] tokens = line.Split(new char[] { ',' });
							// Keywords other than findi, pulseramp and continuous add nothing.
							switch (tokens[0])
							{
								case "findi":
									{
										// Fields that fail to parse stay 0. A line with too few
										// fields throws on tokens[i], and the catch returns false,
										// keeping any cases already added. For example,
										// findi,30,40000,0.2,30,8,2000,1 gives a 30 s wait and
										// requests 2000 starting at 0.2 percent.
										int.TryParse(tokens[1], out time);
										for (int i = 2; i < 8; i++)
											double.TryParse(tokens[i], out args[i - 2]);
										CaseList.Add(new CaseFindi(time, args));
									}
									break;
								case "pulseramp":
									{
										int.TryParse(tokens[1], out time);
										// Tokens 8 and 9 fill args 6 and 7.
										for (int i = 2; i < 10; i++)
											double.TryParse(tokens[i], out args[i - 2]);
										CaseList.Add(new CasePulseRamp(time, args));
									}
									break;
								case "continuous":
									{
										int.TryParse(tokens[1], out time);
										for (int i = 2; i < 10; i++)
											double.TryParse(tokens[i], out args[i - 2]);
										CaseList.Add(new CaseContinuous(time, args));
									}
									break;
							}
						}
					}
				}
			}
			catch
            {
				g.Message("Error reading script file");
				return false;
			}
			return true;
		}
	}
}
