using PelneRix;
using Spi4000App.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
  /// <summary>
  /// Interaction logic for moldedcaserecordcontrol.xaml
  /// </summary>
  public partial class MoldedCaseRecordControl : UserControl
  {

    #region constructors
    public MoldedCaseRecordControl()
    {
      InitializeComponent();
    }
    #endregion

    #region Elements
     /// <summary>
     /// The cell whose test runs now; static, since a refresh rebuilds the record controls before
     /// the screen's OnTestDone writes the result into it.
     /// </summary>
     public static PlayValueVar m_ActiveCell;
    #endregion

    #region Event Handlers
    private void OnPlay(object sender, RoutedEventArgs e)
    {
      Button b = sender as Button;
      m_ActiveCell = b.DataContext as PlayValueVar;
      if (m_ActiveCell.IsPickup())
        RunPickupTest();
      else
        RunTimingTest();
      g.Main.Refresh(); // make sure current test is erased and all selctions are off
    }

    private void RunTimingTest()
    {
      MultiMoldedCaseRecord mcR = this.DataContext as MultiMoldedCaseRecord;
      // A zero or negative rating returns here before any control parameters are changed.
      if (mcR.m_TripRating <= 0)
      {
        mg.Message(Properties.Resources.MustEnterTripRating, false);
        return;
      }


      ContinuousPlayPopup cPlayPopup = new ContinuousPlayPopup();
      // The timing test runs at three times the trip rating, with a maximum of half again above
      // that. A trip rating of 100 gives 300 requested and 450 max; 10000 gives 30000 requested
      // and a max clipped to 40000.
      g.ActiveElementObj.controlParms.fRequestedCurrent = mcR.m_TripRating * 3.0;
      g.ActiveElementObj.controlParms.fMaxCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent * 1.5;

      // Figure out the limits of presented current for 40K
      if (g.ActiveElementObj.controlParms.fMaxCurrent > 40000)
        g.ActiveElementObj.controlParms.fMaxCurrent = 40000;



      // The coefficient switches at a trip rating of about 666.7, where three times the rating
      // reaches 2000.
      if (g.ActiveElementObj.controlParms.fRequestedCurrent < 2000)
        g.ActiveElementObj.controlParms.fFindiConvCoeff = 0.3;
      else
        g.ActiveElementObj.controlParms.fFindiConvCoeff = 0.7;


      // Make sure start is not out of spec.
      g.ActiveElementObj.controlParms.ValidateStartPercent();

      bool? b = cPlayPopup.ShowDialog();
      // A null dialog result counts as a cancel.
      if ((b ?? false) == true)
      {
        if (g.IsSim) // Fake it to click and hold injection current to current pickup 
        {
          g.UpdateSimPercentOut(g.ActiveElementObj.controlParms.fRequestedCurrent);     // Force sim level to new pickup current
          g.UpdateSimCurrent();
        }

        g.Main.StartBackgroundContinuous(g.ActiveElementObj.controlParms);
      }
    }

    private void RunPickupTest()
    {
      MultiMoldedCaseRecord mcr = this.DataContext as MultiMoldedCaseRecord;
      if (mcr.m_InstRating <= 0)
      {
        mg.Message(Properties.Resources.MustEnterInstRating, false);
        return;
      }

      RampPopup rampDlg = new RampPopup();
      // Start the ramp at 95% of the lower tolerance limit; the signed tolerance of -10 gives
      // (100 - 10) * 0.95 = 85.5% of the rating.
      g.ActiveElementObj.controlParms.fStartCurrentPercent = (100.0 + mcr.m_InstMinTolerance) * 0.95;
      g.ActiveElementObj.controlParms.fMaxCurrent = mcr.m_InstRating * 1.5;

      // Make sure start is not out of spec.
      g.ActiveElementObj.controlParms.ValidateStartPercent();

      g.ActiveElementObj.controlParms.fMinPulseTimeMs = 24;
      // The 24 ms minimum gives 28.8 ms ramp pulses.
      g.ActiveElementObj.controlParms.fRampPulseMs = g.ActiveElementObj.controlParms.fMinPulseTimeMs * 1.2;
      if (g.ActiveElementObj.controlParms.fRampPulseMs == 0)
        g.ActiveElementObj.controlParms.fRampPulseMs = 100;

      // The start percent is of the rating, so an instantaneous rating of 1000 with a start of
      // 85.5 requests 855, below the 900 lower limit.
      double dRampPickup = g.ActiveElementObj.controlParms.fStartCurrentPercent / 100.0;
      g.ActiveElementObj.controlParms.fRequestedCurrent = mcr.m_InstRating * dRampPickup;

      bool? b = rampDlg.ShowDialog();
      if ((b ?? false) == true)
      {
        g.Main.StartBackgroundPulseRamp(g.ActiveElementObj.controlParms);
      }
    }

    private void OnOptions(object sender, RoutedEventArgs e)
    {

      List<string> strL = new List<string>();
      Button b = (Button)sender;
      MultiMoldedCaseRecord m = b.DataContext as MultiMoldedCaseRecord;

      // Hide is offered only while the comments are empty; with text present and comments forced
      // visible, neither choice appears.
      if ((m.m_bForceCommentsVisible == true) && (m.m_Comments == ""))
        strL.Add(Properties.Resources.Options_Hide_Comments);
      if (m.m_bForceCommentsVisible == false)
        strL.Add(Properties.Resources.Options_ShowComments);
      strL.Add(Properties.Resources.Options_ClearData);
      strL.Add(Properties.Resources.DeleteBreaker);
      // The page break label depends on the current setting, so it is built once here and the
      // picked text is matched against it.
      string newPageBreak = mg.PageBreakString(m.m_PageBreak);
      strL.Add(newPageBreak);
      Picker p = new Picker(strL, 400);
	  	bool? b2 = p.ShowDialog();
      if((b2 ?? false) == true)
      {
        if (p.RetValStr == Properties.Resources.Options_ShowComments) // show the comments
          m.m_bForceCommentsVisible = true;
        if (p.RetValStr == Properties.Resources.Options_Hide_Comments)  // Hide the comments
          m.m_bForceCommentsVisible = false;
        if (p.RetValStr == Properties.Resources.Options_ClearData)
          if (mg.Message(Properties.Resources.ClearThisBreaker, true))
            m.ClearResults();
        if (p.RetValStr == newPageBreak)
          m.m_PageBreak = mg.ChangePageBreak(m.m_PageBreak) ?? m.m_PageBreak;
        if (p.RetValStr == Properties.Resources.DeleteBreaker)
        {
          if (mg.Message(Properties.Resources.DeleteBreakerPrompt, true) == true)
          {
            g.Data.m_MultiMoldedCaseRecords.Remove(m);
            // Its tags leave the map too; the breakers after it take over its row numbers.
            foreach (TagMapRecord t in g.m_TagMap.Where(t => t.m_Parent == m).ToList())
              g.m_TagMap.Remove(t);
            g.Main.Refresh();

          }
        }
        Refresh();
      }
    }

    public void Refresh()
    {
      UpdatePassFail();
      // Setting the same object back would raise no change, so clearing to null first makes every
      // binding re-read the record.
      var v = this.DataContext;
      this.DataContext = null;
      this.DataContext = v;
    }


    private void OnMinMax(object sender, RoutedEventArgs e)
    {
      TextBox t = (TextBox)sender;
      t.Tag = "Units s/ms/cy"; // Force this one to refresh to the current setting as in Editable Line Controls OnClick
      mg.EntryBoxMouseDown(t);
    }

    private void OnTextEntry(object sender, RoutedEventArgs e)
    {
      mg.AlphaEntryBoxMouseDown(sender, e);
    }

    private void OnNumberEntry(object sender, RoutedEventArgs e)
    {
      TextBox t = (TextBox)sender;
      mg.EntryBoxMouseDown(t);
    }



    #endregion

    #region Utility
    public void UpdatePassFail()
    {
      if (this.DataContext != null)
        (this.DataContext as MultiMoldedCaseRecord).UpdatePassFail();
    }
    #endregion

  }
}
