/*
 * Builds the minimum and maximum trip curves for g.Data.BreakerInfo from the breaker data in
 * m_Curve.mBreakerData. LoadCurve is the entry point: after ReadFromDatabase succeeds, it stops
 * early and marks the source SCRIPT when the first long-time or ground trace is a script.
 * Otherwise it fills each element's band and pickup lists and computes both tolerance bounds.
 * Digitized point traces go through GetCurvePointsForDigitizedCurve, which shifts, tolerances,
 * extends and combines the traces and then clips them at the instantaneous pickup. Line, equation
 * and instantaneous traces go through GetCurvePoints, which builds one part per element with
 * GetElementPoints and joins the parts with CombineCurves. Results are copied into CurvePoint
 * lists before CurveHelper.PrepareCurve runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Media;
using Microsoft.CSharp.RuntimeBinder;

namespace Spi4000App
{
    /// <summary>
    /// Uses the inherited m_Curve and ReadFromDatabase. Most methods here dereference
    /// m_Curve.mBreakerData without a null check, so the breaker data must be loaded before they
    /// are called.
    /// </summary>
    public class CurveLibraryLoader : CurveLibrary 
    {
        public double m_fLTY_Max { get; private set; }
        public object m_fSTY_Max { get; private set; }
        public double m_fSTX_Max { get; private set; }

        /// <summary>
        /// Writes NewScriptText only when the long-time trace list is non-empty and its first trace
        /// reports the script trace type. In every other case the call changes nothing.
        /// </summary>
        public void UpdateCurveScript(string NewScriptText)
        {
            bool HasScript = false;
            // Only the first long-time trace is examined, so ground traces and later long-time
            // traces are never updated here.
            CheckTracesForScriptCount(LSIG_Enum.LONG_TIME, ref HasScript);
            if ( HasScript )
            {
                // Indexing [0] cannot fail here because HasScript only becomes true when the
                // long-time count was above zero; the as-cast still yields null if the object is
                // not an OPdbTraceScript.
                OPdbTraceScript ScriptTrace = m_Curve?.mBreakerData?.m_LTTraces?.m_Traces[0] as OPdbTraceScript;
                if (ScriptTrace != null)
                {
                    ScriptTrace.m_Script = NewScriptText;
                }
            }
        }

        /// <summary>
        /// Uses the same checks as UpdateCurveScript but reads m_Script instead of writing it. When
        /// any check fails, the value ScriptString was initialised with is returned.
        /// </summary>
        public string GetScriptCurveText()
        {
            string ScriptString = "";
            bool HasScript = false;
            CheckTracesForScriptCount(LSIG_Enum.LONG_TIME, ref HasScript);
            if (HasScript)
            {
                OPdbTraceScript ScriptTrace = m_Curve?.mBreakerData?.m_LTTraces?.m_Traces[0] as OPdbTraceScript;
                if (ScriptTrace != null)
                {
                    ScriptString = ScriptTrace.m_Script;
                }
            }

            return ScriptString;
        }

        /// <summary>
        /// Returns the trace count for the group eLSIGType maps to and reports through bHasScript
        /// whether that group's first trace is a script. LONG_TIME, SHORT_TIME and INSTANTANEOUS
        /// all read m_LTTraces; GROUND reads m_GndTraces. A null anywhere in the chain gives -1, an
        /// empty list gives 0, and an enum value outside these cases leaves 0. Example: three LT
        /// traces whose first is a script returns 3 with bHasScript true.
        /// </summary>
        public int CheckTracesForScriptCount(LSIG_Enum eLSIGType, ref System.Boolean bHasScript)
        {
            int iNumTraces = 0;
            // Reset first so a caller's stale true never survives a missing or empty list.
            bHasScript = false;

            switch (eLSIGType)
            {
                case LSIG_Enum.LONG_TIME:
                case LSIG_Enum.SHORT_TIME:
                case LSIG_Enum.INSTANTANEOUS:
                    // The ?? -1 separates a missing chain from an empty list. Both fail the > 0
                    // test, so the [0] access below only runs with at least one trace.
                    iNumTraces = m_Curve?.mBreakerData?.m_LTTraces?.m_Traces?.Count ?? -1;
                    if (iNumTraces > 0)
                        bHasScript = m_Curve.mBreakerData.m_LTTraces.m_Traces[0].GetTraceType() == OPdbTrace.TraceType.CURVE_TRACETYPE_SCRIPT;
                    break;
                case LSIG_Enum.GROUND:
                    iNumTraces = m_Curve?.mBreakerData?.m_GndTraces?.m_Traces?.Count ?? -1;
                    if (iNumTraces > 0)
                        bHasScript = m_Curve.mBreakerData.m_GndTraces.m_Traces[0].GetTraceType() == OPdbTrace.TraceType.CURVE_TRACETYPE_SCRIPT;
                    break;
            }
            return iNumTraces;
        }

        /// <summary>
        /// Returns false only when ReadFromDatabase fails; every other path returns true. Order
        /// matters: element parameters are filled before any trace is chosen, because the band each
        /// element holds afterwards selects the ST and LT traces. MinCurve and MaxCurve are then
        /// written, IsCurveCurrent is set, and PrepareCurve is called last.
        /// </summary>
        public bool LoadCurve()
        {
            // Set before the read. This method changes it afterwards only to SCRIPT, and only when
            // a script trace is found.
            g.Data.BreakerInfo.BreakerSource = SourceEnum.LIBRARY;

            if (!ReadFromDatabase(g.Data.BreakerInfo))
            {
                return false;
            }
            bool bHasLTScript = false;
            bool bHasGndScript = false;
            int iNumLTTraces = CheckTracesForScriptCount(LSIG_Enum.LONG_TIME, ref bHasLTScript);
            int iNumGndTraces = CheckTracesForScriptCount(LSIG_Enum.GROUND, ref bHasGndScript);

            // && binds tighter than ||, so this means (LT traces exist and the first is a script)
            // or (ground traces exist and the first is a script). The script path returns before
            // any points are computed and before IsCurveCurrent is set.
            if(  iNumLTTraces > 0 && bHasLTScript || iNumGndTraces > 0 && bHasGndScript)
            {
                g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                return true;
            }
            bool WasStArrayClipped = false;

            // Gives each element its band and pickup-factor options and defaults empty selections
            // to the first option. FindTraceByLabel below uses the resulting m_Band values.
            foreach(TestElement Element in g.Elements)
            {
                GetBreakerCurveParams(Element);
            }

            System.Collections.Generic.List<Point> StArray = new System.Collections.Generic.List<Point>();
            OPdbTrace InstTrace = null;
            OPdbTrace STTrace = null;
            OPdbTrace LTTrace = null;
            OPdbBreakerCurveData bd = m_Curve.mBreakerData;
            System.Collections.Generic.List<Point> zeroCurve = new System.Collections.Generic.List<Point>();

            // Both ground bounds are reset to a single origin point; LoadCurve computes no ground
            // tolerance curve.
            zeroCurve.Add(new Point(0.0, 0.0));
            ToCurvePointArray(ref g.Data.BreakerInfo.MinGndCurve, zeroCurve);
            ToCurvePointArray(ref g.Data.BreakerInfo.MaxGndCurve, zeroCurve);
            // Used only on the digitized path, where it scales the long-time shift ratio.
            float fLTBase = (float)g.LongTimeElement.SensorMultiple;

            // For discrete long-time pickups, each discrete multiple is appended as a string to
            // the element's existing pickup-factor list.
            if (bd.m_LTPickup.m_ePickupDef == OPdbPickupData.PICKUP_DEF.PICKUP_DEF_DISCRETE)
            {
                foreach (OPdbDiscreteData discr in bd.m_LTPickup.m_DiscreteData)
                {
                    g.LongTimeElement.m_PickupFactorList.Add(discr.m_fMultiple.ToString());
                }
            }
            // The instantaneous part is used only when a trace exists and the inst pickup factor
            // is positive. A factor of 0 leaves InstTrace null, so the curve gets no instantaneous
            // section.
            if (0 < bd.m_InstTraces.m_Traces.Count() && g.InstElement.dPickupFactor > 0)
            {
                InstTrace = bd.m_InstTraces.m_Traces[0];
            }
            // Traces are picked by the band label each element currently holds, after
            // GetBreakerCurveParams has filled any empty band.
            STTrace = bd.m_STTraces.FindTraceByLabel(g.ShortTimeElement.m_Band);
            LTTrace = bd.m_LTTraces.FindTraceByLabel(g.LongTimeElement.m_Band);
            double fPickup = bd.m_bUseLTMultipleForST ? g.LongTimeElement.dPickupFactor : g.ShortTimeElement.dPickupFactor;
            bool bHasLinear = false;

            // A straight-line short-time trace with I²t disabled forces I2tOptions to "none".
            if (STTrace != null && (STTrace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_STLINE))
            {
                if (((OPdbTraceSTLine)STTrace).bISquareTEnabled == false)
                    g.Data.BreakerInfo.I2tOptions = "none";
            }

            // A point-list trace in either the LT or ST slot sends the whole curve down the
            // digitized path; otherwise the line/equation path below is used.
            if (LTTrace != null && LTTrace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_POINTS)
            {
                bHasLinear = true;
            }
            if (STTrace != null && STTrace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_POINTS)
            {
                bHasLinear = true;
            }

            if (bHasLinear)
            {
                System.Collections.Generic.List<Point> CombinedCurve = new System.Collections.Generic.List<Point>();  
                
                // The MIN pass fills MinCurve and the MAX pass fills MaxCurve; both passes use
                // identical inputs apart from the tolerance type.
                GetCurvePointsForDigitizedCurve(LTTrace, STTrace, InstTrace, bd, fPickup, OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN, fLTBase, ref CombinedCurve);
                ToCurvePointArray(ref g.Data.BreakerInfo.MinCurve, CombinedCurve);


                CombinedCurve.Clear();
                GetCurvePointsForDigitizedCurve(LTTrace, STTrace, InstTrace, bd, fPickup, OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX, fLTBase, ref CombinedCurve);
                ToCurvePointArray(ref g.Data.BreakerInfo.MaxCurve, CombinedCurve);

                // The digitized path sets I2tOptions to "none" in every case, regardless of the ST
                // line check above.
                g.Data.BreakerInfo.I2tOptions = "none";
            }
            else 
            {
                float fStartYValue = 1f;
                float fEndYValue = 1f;

                // The short-time option is IN when the element's m_I2t is non-zero and OUT
                // otherwise.
                GetCurvePoints(ref StArray,
                    bd,
                    LTTrace, STTrace, InstTrace,
                    bd.m_LTPickup, bd.m_STPickup, bd.m_InstPickup,
                    (float)g.LongTimeElement.dPickupFactor,
                    (float)g.ShortTimeElement.dPickupFactor,
                    (float)g.InstElement.dPickupFactor,
                    (float)g.Data.BreakerInfo.TapOrPlugRating,
                    fStartYValue,
                    fEndYValue,
                   g.ShortTimeElement.m_I2t != 0 ? ST_CURVE_OPTION.ST_CURVE_OPTION_IN : ST_CURVE_OPTION.ST_CURVE_OPTION_OUT,
                    OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN,
                    WasStArrayClipped);
                ToCurvePointArray(ref g.Data.BreakerInfo.MinCurve, StArray);

                StArray.Clear();
                GetCurvePoints(ref StArray,
                   bd,
                   LTTrace, STTrace, InstTrace,
                   bd.m_LTPickup, bd.m_STPickup, bd.m_InstPickup,
                   (float)g.LongTimeElement.dPickupFactor,
                   (float)g.ShortTimeElement.dPickupFactor,
                   (float)g.InstElement.dPickupFactor,
                   (float)g.Data.BreakerInfo.TapOrPlugRating,
                   fStartYValue,
                   fEndYValue,
                   g.ShortTimeElement.m_I2t != 0 ? ST_CURVE_OPTION.ST_CURVE_OPTION_IN : ST_CURVE_OPTION.ST_CURVE_OPTION_OUT,
                   OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX,
                   WasStArrayClipped);
                ToCurvePointArray(ref g.Data.BreakerInfo.MaxCurve, StArray);

                // Makes both curves start at the same height by raising the lower first Y to the
                // higher one. Example: Min[0].Y 5000 and Max[0].Y 10000 set Min[0].Y to 10000.
                // Assigning a member through the list indexer only compiles because CurvePoint is
                // a reference type.
                if( g.Data.BreakerInfo.MinCurve.Count() > 0 && g.Data.BreakerInfo.MaxCurve.Count() > 0 )
                {
                    double fMin = g.Data.BreakerInfo.MinCurve[0].Y;
                    double fMax = g.Data.BreakerInfo.MaxCurve[0].Y;
                    if( fMin < fMax )
                    {
                        g.Data.BreakerInfo.MinCurve[0].Y = fMax;
                    } else
                    {
                        g.Data.BreakerInfo.MaxCurve[0].Y = fMin;
                    }
                }
            }

            // Reached on both the digitized and the line/equation paths. It is set before
            // PrepareCurve runs.
            g.Data.BreakerInfo.IsCurveCurrent = true;

            CurveHelper.PrepareCurve();
            return true;
        }

        public void LoadGroundCurve()
        {
        }

        /// <summary>
        /// Min and Max start from the sentinels 99999 and -99999 and are then narrowed point by
        /// point. An empty list leaves them at those sentinels, and Min only moves when a
        /// coordinate is below 99999. Example: points (1,50) and (3,2) give Min (1,2) and Max
        /// (3,50).
        /// </summary>
        public void GetMinMaxXYExtents(System.Collections.Generic.List<Point> Points, ref Point Min, ref Point Max )
        {
            Min.X = 99999;
            Min.Y = 99999;
            Max.X = -99999;
            Max.Y = -99999;
            foreach(Point pt in Points)
            {
                if( pt.X < Min.X)
                {
                    Min.X = pt.X;
                }
                if( pt.X > Max.X)
                {
                    Max.X = pt.X;
                }
                if (pt.Y < Min.Y)
                {
                    Min.Y = pt.Y;
                }
                if (pt.Y > Max.Y)
                {
                    Max.Y = pt.Y;
                }
            }
        }

        private void GetHorizontalLine(ref System.Collections.Generic.List<System.Windows.Point> Array, double dFromX, double dToX, double dY, int NumPoints)
        {
            int i;
            double dDelta = (dToX - dFromX);
            if( dDelta > 0)
            {
                dDelta = dDelta / (NumPoints - 1);
                for( i = 0; i < NumPoints; i++)
                {
                    double dX = dFromX + (i * dDelta);
                    Array.Add(new System.Windows.Point(dX, dY));
                }
            }

        }

        /// <summary>
        /// Tests each segment of Curve against each segment of Curve2, in list order, and stops at
        /// the first pair for which g.FindLogSegmentIntersection returns true. Since intersectPt is
        /// an out argument of every call, a false result leaves it holding whatever the last call
        /// wrote, so callers must check the return value. A list with fewer than two points has no
        /// segments, which yields false with (0,0).
        /// </summary>
        public static bool FindIntersection(System.Collections.Generic.List<Point> Curve, System.Collections.Generic.List<Point> Curve2,out Point intersectPt)
        {
            bool bFound = false;
            int numPoints = Curve.Count();
            int numPoints2 = Curve2.Count();

            intersectPt = new Point(0d, 0d);

            // The !bFound condition together with the inner break ends both loops at the first
            // hit.
            for( int ii = 1; ii < numPoints && ! bFound; ii++)
            {
                for (int jj = 1; jj < numPoints2; jj++)
                {
                    if( g.FindLogSegmentIntersection(Curve[ii-1], Curve[ii], Curve2[jj - 1], Curve2[jj], out intersectPt ) )
                    {
                        bFound = true;
                        break;
                    }
                }

            }

            return bFound;
        }

        /// <summary>
        /// Returns the first trace whose m_Label equals Label under ordinal, case-sensitive string
        /// equality. When labels repeat the earliest trace wins; with no match the result is null.
        /// </summary>
        public OPdbTrace FindTraceByLabel(System.Collections.Generic.List<OPdbTrace> Traces, string Label)
        {
            OPdbTrace Trace = null;

            foreach(OPdbTrace tr in Traces)
            {
                if( tr.m_Label == Label )
                {
                    Trace = tr;
                    break;
                }
            }

            return Trace;
        }
        /// <summary>
        /// Labels are returned in trace order, with duplicates kept. FindTraceByLabel therefore
        /// resolves a repeated band to its first trace.
        /// </summary>
        public System.Collections.Generic.List<string> GetBandOptions(System.Collections.Generic.List<OPdbTrace> Traces)
        {
            System.Collections.Generic.List<string> Bands = new System.Collections.Generic.List<string>();
            foreach( OPdbTrace tr in Traces )
            {
                Bands.Add(tr.m_Label);
            }
            return Bands;
        }
        /// <summary>
        /// Tests the element kind in the order long time, instantaneous, short time, ground and
        /// uses the first match. An element matching none of them yields null.
        /// </summary>
        public OPdbTraceData GetTraceData(TestElement Element)
        {
            OPdbBreakerCurveData bd = m_Curve.mBreakerData;

            OPdbTraceData Traces = null;
            if (Element.IsLongTime())
            {
                Traces = bd.m_LTTraces;
            }
            else if (Element.IsInst())
            {
                Traces = bd.m_InstTraces;
            }
            else if (Element.IsShortTime())
            {
                Traces = bd.m_STTraces;
            }
            else if (Element.IsGround())
            {
                Traces = bd.m_GndTraces;
            }

            return Traces;
        }
        /// <summary>
        /// Uses the same test order as GetTraceData, so for the same element both return data from
        /// the same group.
        /// </summary>
        public OPdbPickupData GetPickupData(TestElement Element)
        {
            OPdbBreakerCurveData bd = m_Curve.mBreakerData;

            OPdbPickupData Pickups = null;
            if (Element.IsLongTime())
            {
                Pickups = bd.m_LTPickup;
            }
            else if (Element.IsInst())
            {
                Pickups = bd.m_InstPickup;
            }
            else if (Element.IsShortTime())
            {
                Pickups = bd.m_STPickup;
            }
            else if (Element.IsGround())
            {
                Pickups = bd.m_GndPickup;
            }

            return Pickups;
        }
        /// <summary>
        /// Fills the band and pickup lists from the element's group, then fills an empty
        /// m_PickupFactor or m_Band with the first option. When Pickups is null the lists stay as
        /// they were and only the defaulting runs. Because both lookups test the element in the
        /// same order, Traces is non-null whenever Pickups is, as long as the matching bd field is
        /// set.
        /// </summary>
        private void GetBreakerCurveParams(TestElement Element)
        {

            OPdbTraceData Traces = GetTraceData(Element);
            OPdbPickupData Pickups = GetPickupData(Element);

            if (Pickups != null)
            {
                Element.m_BandList = GetBandOptions(Traces.m_Traces);
                Element.TranslateBandList();
                Element.m_PickupFactorList = Pickups.GetPickupList();

                // An element group without traces gets "none" as an extra pickup choice.
                if( Traces.m_Traces.Count() == 0 )
                {
                    Element.m_PickupFactorList.Add("none");
                }

            }

            if (Element.m_PickupFactor == "" && Element.m_PickupFactorList.Count > 0)
            {
                Element.m_PickupFactor = Element.m_PickupFactorList[0];
            }
            if (Element.m_Band == "" && Element.m_BandList.Count > 0)
            {
                Element.m_Band = Element.m_BandList[0];
            }
        }
        //
        // Can't just add points, because when LT (finite) curve is x>=pickup then drops vertically
        // to the ST pickup level, then trails off to the left .  
        // So, when curve is dropping below pickup, then it see's the ST pickup and continues
        // curving down (when it should have ended
        private void CombineCurves(System.Collections.Generic.List<System.Collections.Generic.List<System.Windows.Point>> CurveParts,
                                   ref System.Collections.Generic.List<System.Windows.Point> CombinedCurve)
        {
            // Joins the parts in order, for example LT then ST then Inst, into one curve. For each
            // part it finds where the next part crosses it. It copies the points from the previous
            // crossing up to, but not including, the first point at or right of the next
            // crossing's X. It then appends the crossing so the next part starts exactly there.
            // dPrecision is the tolerance for treating X or Y values as equal.
            const double dPrecision = 0.000001;
            bool bStartOnInt = false;

            int iNumCurves = CurveParts.Count();
            int iNumPoints;
            int iStartId, iEndId;
            double dIntX = 0;
            double dIntY = 0;

            CombinedCurve.Clear();

            for (int j = 0; j < iNumCurves; j++)
            {
                System.Collections.Generic.List<System.Windows.Point> Array = CurveParts[j];
                
                iNumPoints = Array.Count();
                iStartId = 0;
                iEndId = iNumPoints - 1;

                // Only parts after a crossing are trimmed at the start. An exact match starts at
                // that point. A point on the crossing's vertical whose next point lies across the
                // crossing Y starts one later. Otherwise the first point right of the crossing is
                // the start. If nothing qualifies, iStartId stays 0 and the whole part is scanned.
                if( bStartOnInt )
                {
                    for( int i = 0; i < iNumPoints; i++)
                    {
                        Point pt = Array[i];
                        double dtX = pt.X - dIntX;
                        double dtY = pt.Y - dIntY;

                        if( Math.Abs(dtX) < dPrecision )
                        {
                            // Basically same x
                            if( Math.Abs(dtY) < dPrecision )
                            {
                                // Along with same y
                                iStartId = i;
                                break;
                            } else
                            {
                                // entering vertical, need to preven duplicaltes
                                if( (i+1) < iNumPoints )
                                {
                                    Point Next = Array[i + 1];
                                    double dX = pt.X - Next.X;
                                    double dY = Next.Y - dIntY;
                                    // A negative product means pt and Next lie on opposite sides
                                    // of the crossing Y. Example: crossing Y 0.5, pt.Y 10 and
                                    // Next.Y 0.2 give -9.5 × (-0.3) < 0 ... wait the product is
                                    // (10-0.5)×(0.2-0.5) < 0, so the copy starts at Next and skips
                                    // the portion above the crossing.
                                    double dXY = dtY * dY;
                                    if ( Math.Abs(dX) < dPrecision && dXY < 0 )
                                    { 
                                        iStartId = i + 1;
                                        break;
                                    }
                                }
                            }
                        }
                        else if( dtX > 0)
                        {
                            iStartId = i;
                            break;
                        }
                    }
                }

                // find next intersection, if possible
                if (j < (iNumCurves - 1))
                {
                    // The crossing point is kept in dIntX/dIntY so the next loop pass can use it
                    // as that part's start.
                    System.Collections.Generic.List<System.Windows.Point> Curve2 = CurveParts[j + 1];
                    Point pt;
                    bStartOnInt = FindIntersection(Array, Curve2,out pt);
                    dIntX = pt.X;
                    dIntY = pt.Y;
                }
                else
                {
                    bStartOnInt = false;
                }
                // Ends this part one point before the first point at or right of the crossing X.
                // If that point is index 0, iEndId becomes -1 and only the crossing itself is
                // added. If no point reaches the crossing X, the part is kept to its end.
                if( bStartOnInt)
                {
                    for( int ii = 0; ii < iNumPoints ; ii++)
                    {
                        Point pt = Array[ii];
                        if( pt.X >= dIntX)
                        {
                            iEndId = ii - 1;
                            break;
                        }
                    }
                }
                for (int i = iStartId; i <= iEndId; i++)
                {
                    Point pt = Array[i];
                    if( CombinedCurve.Count() > 0 )
                    {
                        // Skips any point above the last kept one. Example: last kept Y 0.08 drops
                        // a following point at 0.3, so a later part cannot climb back up the time
                        // axis.
                        if( pt.Y > CombinedCurve.Last().Y + dPrecision)
                        {
                            continue;
                        }
                    }
                    CombinedCurve.Add(new Point(pt.X, pt.Y));
                }
                if ( bStartOnInt )
                {
                    // The crossing closes this part and becomes the join to the next one.
                    CombinedCurve.Add(new Point(dIntX, dIntY));
                }
            }
        }


        private bool FindY(System.Collections.Generic.List<System.Windows.Point> Array, double dX, ref double dY)
        {
            bool bFound = false;
            int numPoints = Array.Count();
            for (int i = 1; i < numPoints; i++ )
            {
                if( Array[i].X >= dX)
                {
                    LogLine line = new LogLine(Array[i-1], Array[i]);
                    dY = line.FofX(dX);
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }
        /// <summary>
        /// Fits a digitized trace to the span fFrom..fTo and caps its left end. If the last X is at
        /// most fTo, it appends a point at fTo + 1 extrapolated along the final segment. It then
        /// starts the trace at fFrom, interpolating a point there when none exists, and finally
        /// inserts a top point above the first one. Lists with fewer than two points are returned
        /// unchanged. Points past fTo are kept.
        /// </summary>
        private void ExtendTrace(ref System.Collections.Generic.List<System.Windows.Point>Array, float fFrom, float fTo, float fStartY)
        {
            int i, iNumPoints;
            double dY, dX;
            int iStart = 0;

            iNumPoints = Array.Count();

            if( iNumPoints < 2 )
            {
                return ;
            }

            System.Windows.Point pt = Array.First();
            System.Windows.Point last = Array.Last();

            // Only extends the tail, and only by a single point. Example: last X 8 with fTo 10
            // adds X 11, valued on the LogLine through the last two points.
            if( last.X <= fTo )
            {
                dX = fTo + 1;
                LogLine line = new LogLine(Array[Array.Count() - 2], last);
                dY = line.FofX(dX);
                Array.Add(new Point(dX, dY));

            }
            iNumPoints = Array.Count();

            // Finds the first point at fFrom within 1e-6, or the first point past it. Example: X
            // values 1, 2, 4 with fFrom 3 insert an interpolated X 3 at index 2, and the loop
            // below removes the two points before it. When the very first point is already past
            // fFrom, the first segment is extrapolated leftwards instead. When no point reaches
            // fFrom, nothing is removed.
            for (i = 0; i < iNumPoints; i++ )
            {
                pt = Array[i];
                double dt = pt.X - fFrom;
                double prec = 0.000001;
                if ( Math.Abs(dt) < prec)
                {
                    iStart = i;
                    break;
                }
                if( dt > 0)
                {
                    Point p1, p2;
                    if (i == 0)
                    {
                        p1 = pt;
                        p2 = Array[i + 1];
                    } else
                    {
                        p1 = Array[i - 1];
                        p2 = pt;
                    }
                    LogLine line = new LogLine(p1, p2);
                    dY = line.FofX((double)fFrom);
                    Array.Insert(i, new Point((double)fFrom, dY));
                    iStart = i;
                    break;
                }
            }
            // Removing from index 0 iStart times drops every point before the start point.
            for (i = 0; i < iStart; i++)
            {
                Array.RemoveAt(0);
            }

            if (Array.Count() > 0)
            {
                pt = Array.First();
                // The cap uses fStartY when it is larger than the first Y, otherwise ten times
                // that Y. Example: fStartY 5000 with first Y 120 gives 5000; fStartY 50 with first
                // Y 120 gives 1200.
                dY = fStartY > pt.Y ? fStartY : pt.Y * 10;
                Array.Insert(0, new Point(pt.X, dY)); 
            }
        }


        /// <summary>
        /// System.Windows.Point is a struct, so each element is copied, changed and stored back;
        /// changing the copy alone would leave the list as it was.
        /// </summary>
        public void MultiplyCurveX(ref System.Collections.Generic.List<System.Windows.Point> curve, float fMultiplyBy)
        {
        int iNumPoints = curve.Count();
            for (int i = 0; i < iNumPoints; i++)
            {
                Point pt = curve[i];
                pt.X *= fMultiplyBy;
                curve[i] = pt;
            }
        }
        /// <summary>
        /// Uses the same copy-and-store-back pattern as MultiplyCurveX, applied to Y.
        /// </summary>
        public void MultiplyCurveY(ref System.Collections.Generic.List<System.Windows.Point> curve, float fMultiplyBy)
        {
            int iNumPoints = curve.Count();
            for (int i = 0; i < iNumPoints; i++)
            {
                Point pt = curve[i];
                pt.Y *= fMultiplyBy;
                curve[i] = pt;
            }

        }
        /// <summary>
        /// Adds a constant to every Y. GetElementPoints uses it to apply an absolute time tolerance
        /// after scaling.
        /// </summary>
        public void AddCurveY(ref System.Collections.Generic.List<System.Windows.Point> curve, float AddY)
        {
            int iNumPoints = curve.Count();
            for (int i = 0; i < iNumPoints; i++)
            {
                Point pt = curve[i];
                pt.Y += AddY;
                curve[i] = pt ;
            }
        }
        /// <summary>
        /// Evaluates an equation by inserting it at the replacement marker in the EquationScript
        /// resource. The script object from CurveHelper.GetScriptObject receives operationParams as
        /// "p", and UpdateLogCurve is then run. The first NumPoints entries of
        /// operationParams.CurveList are appended to Curve. Because script is dynamic, its members
        /// are bound at run time through the C# runtime binder.
        /// </summary>
        private void CalculateCurvePoints(ref System.Collections.Generic.List<System.Windows.Point> Curve, 
            string Equation,
            float fStartX,
            float fEndX,
            float fTdm,
            float fPickup,
            bool bLinear,
            int NumPoints = 50)
        {
            dynamic script = CurveHelper.GetScriptObject();

            VbScriptParamsEq operationParams = new VbScriptParamsEq();

            operationParams.FromX = fStartX;
            operationParams.ToX = fEndX;
            operationParams.NumPoints = NumPoints;
            operationParams.Tdm = fTdm;
            operationParams.Pickup = fPickup;

            string vbscript = Spi4000App.Properties.BaseScript.EquationScript.Replace("<EquationStringReplacement>", Equation);

            try
            {
                script.AddObject("p", operationParams, false);
                script.AddCode(vbscript);
                script.Run("UpdateLogCurve");
            } catch
            {
                // Reports a failure only when the engine gives a positive error line. The message
                // carries the description, line, column and the text of that line; lines are
                // counted from 1, hence error - 1.
                int error = script.Error.line;

                if (error > 0)
                {
                    string[] lines = vbscript.Split(new char[] { '\n' });
                    g.Message(Spi4000App.Properties.Resources.ScriptError + script.Error.description + "\n"
                        +  "Line " + error.ToString() + "\n"
                        + "Column " + script.Error.column.ToString() + "\n"
                        + lines[error - 1]);
                }

            }

            //
            // Now GetPoints (now that CurveList has been updated on valid script)
            //
            for (int i = 0; i < NumPoints; i++)
                Curve.Add(new Point(operationParams.CurveList[i].X, operationParams.CurveList[i].Y));

        }

        private void CalculateEquation(ref System.Collections.Generic.List<System.Windows.Point> Curve, 
                    OPdbTrace Trace, 
                    float fStartX ,
                    float fEndX ,
                    float fPickup,
                    OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType,
                    bool bLinear,
                    int NumPoints = 100,
                    bool bISquareX = false
                    )
        {
            string Equation;
            switch (Trace.traceType)
            {
                case OPdbTrace.TraceType.CURVE_TRACETYPE_POINTS:
                    OPdbTracePoints Points = (OPdbTracePoints)Trace;
                    System.Collections.Generic.List<Point> Array = null;
                    Array = Points.m_XYData;
                    if( Trace.m_Tolerance.m_eType == OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_MIN_MAX && ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
                    {
                        Array = Points.m_MinXYData;
                    }
                    int num = Array.Count();
                    break;
                case OPdbTrace.TraceType.CURVE_TRACETYPE_EQUATION:
                    // Renames the Prefix__ marker to CurveLib__ before evaluation, then computes
                    // the points with a time dial of 1.
                    Equation = ((OPdbTraceEquation)Trace).m_Equation;
                    //
                    // Temporary update to curvelibrary
                    //
                    Equation = Equation.Replace("Prefix__", "CurveLib__");

                    CalculateCurvePoints(ref Curve, Equation, fStartX, fEndX, (float) 1, fPickup, bLinear, NumPoints);
                    // A first point above 100000 is removed. The [0] access requires
                    // CalculateCurvePoints to have appended at least one point.
                    if (Curve[0].Y > 100000)
                    {
                        Curve.RemoveAt(0);
                    }
                    break;

            }

        }

        /// <summary>
        /// Builds one part per element and combines them. LT is always built. ST is built only with
        /// a trace, a positive ST pickup, and either no inst trace or an inst pickup above ST. Inst
        /// is built whenever its trace exists. Each later part receives the previous part as
        /// PrevCurve. STArray starts as LTArray, so when ST is skipped the inst part is checked
        /// against LT. Example: ST 6 with inst 4 skips ST. The method returns true on every path.
        /// </summary>
        private bool GetCurvePoints(ref System.Collections.Generic.List<Point> Curve,
                    OPdbBreakerCurveData bd,
                    OPdbTrace LTTrace, OPdbTrace STTrace, OPdbTrace InstTrace,
                    OPdbPickupData LTPickup, OPdbPickupData STPickup, OPdbPickupData InstPickup,
                    float fLTPickup, float fSTPickup, float fInstPickup,
                    float fSensorRating,
                    float fLTSensorMultiple, float fSTSensorMultiple,
                    ST_CURVE_OPTION InOut,
                    OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType,
                    bool bLinear)
        {
            System.Collections.Generic.List<Point> LTArray = new System.Collections.Generic.List<Point>();
            System.Collections.Generic.List<Point> STArray = null;
            System.Collections.Generic.List<Point> TempSTArray = new System.Collections.Generic.List<Point>(); ;
            System.Collections.Generic.List<Point> InstArray = new System.Collections.Generic.List<Point>();
            System.Collections.Generic.List<System.Collections.Generic.List<Point>> CurveParts =
                new System.Collections.Generic.List<System.Collections.Generic.List<Point>>();


            GetElementPoints(ref LTArray, null, bd, LTTrace, LTPickup, fLTPickup, fLTPickup, fSensorRating, fLTSensorMultiple, ToleranceType, bLinear );
            CurveParts.Add(LTArray);
            STArray = LTArray;

            if (STTrace != null && fSTPickup > 0 )
            {
                if (InstTrace == null || fInstPickup > fSTPickup)
                {
                    GetElementPoints(ref TempSTArray, LTArray, bd, STTrace, STPickup, fSTPickup, fLTPickup, fSensorRating, fSTSensorMultiple, ToleranceType, bLinear);
                    STArray = TempSTArray;
                    CurveParts.Add(TempSTArray);
                }
            }

            if ( InstTrace != null )
            { 
                GetElementPoints(ref InstArray, STArray, bd, InstTrace, InstPickup, fInstPickup, fLTPickup, fSensorRating, 1f,  ToleranceType, bLinear);
                CurveParts.Add(InstArray);
            }
            CombineCurves(CurveParts, ref Curve);

            return true;
        }


        /// <summary>
        /// Builds a short-time band. It starts with a top point at (Pickup × fTol, 10000), then
        /// either an I²t slope up to st.m_fMultiple or an immediate flat start, then a flat run to
        /// 50 × Pickup. The flat time is m_fTime plus dTY, the second value from m_Tolerance.Get.
        /// </summary>
        protected void ProcssStLine(ref System.Collections.Generic.List<Point> ST,
            System.Collections.Generic.List<Point> LT,
            OPdbBreakerCurveData bd,
            OPdbTrace Trace,
            OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType,
            double fTol,
            float fPickup,
            float fLtPickup )
        {
            double dTX = 0;
            double dTXOut = 0;
            double dTY = 0;
            double dYOut = 0;
            OPdbTraceSTLine st = (OPdbTraceSTLine)Trace;

            // Default should be the "in" tolerance - any other can be specified
            st.m_Tolerance.Get(ToleranceType, out dYOut, out dTY);
            st.m_ISquareTTolerance.Get(ToleranceType, out dTX, out dTXOut);

            double Pickup = fPickup;

            // With m_bUseLTMultipleForST, the ST setting is a multiple of the LT pickup. Example:
            // LT 0.8 and ST 4 give 3.2.
            if (bd.m_bUseLTMultipleForST)
            {
                Pickup = fLtPickup * fPickup;
            }
            ST.Add(new Point(Pickup * fTol, 10000));
            if (st.bISquareTEnabled)
            {
                double dComputedExponent = st.m_fExponent * -1;
                double Multiple = st.m_fMultiple;
                // A Multiple above 50 is divided by fLtPickup, and Pickup with it, so both sit on
                // the same scale. Example: Multiple 200 with LT pickup 0.5 becomes 400. The third
                // point below still uses the unscaled st.m_fMultiple.
                if (Multiple > 50)
                {
                    Multiple = Multiple / fLtPickup;
                    Pickup = Pickup / fLtPickup;
                }

                // The exponent is negated before the LogLine is built, and the line is then
                // evaluated at Pickup for the I²t start time.
                LogLine line = new LogLine(dComputedExponent, Multiple, st.m_fTime);

                double dYVal = line.FofX(Pickup);
                ST.Add(new Point(Pickup * fTol, (dYVal * g.ToK(dTX))));
                ST.Add(new Point(st.m_fMultiple * fTol, st.m_fTime + dTY));
            } else {
                ST.Add(new Point(Pickup * fTol, st.m_fTime + dTY));
            }

            // The band ends at 50 × Pickup without fTol applied.
            ST.Add(new Point(Pickup * 50,  st.m_fTime + dTY));

        }

        /// <summary>
        /// Produces one element's points according to its trace type. If PrevCurve is given and the
        /// new points never cross it, they are replaced by a horizontal line at the last Y, running
        /// from X 0.1 to 10 × pickup.
        /// </summary>
        protected void GetElementPoints(ref System.Collections.Generic.List<System.Windows.Point> Curve,
            System.Collections.Generic.List<System.Windows.Point> PrevCurve,
            OPdbBreakerCurveData bd,
            OPdbTrace Trace,
            OPdbPickupData PickupData,
            float fPickup, float fLtPickup, float fSensorRating, float fSensorMultiple,
            OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType, bool bLinear)
        {
            float fMinTol = -10;
            float fMaxTol = 10;
            float fMinPer = 0;
            float fMaxPer = 0;
            int iPointsPerLine = 30;

            // fPickup is passed by ref, so whatever GetToleranceForPickup leaves in it becomes the
            // pickup for every point below.
            PickupData.GetToleranceForPickup(ref fPickup, out fMinTol, out fMaxTol, false);


            PickupData.GetToleranceForPickup(ref fPickup, out fMinPer,out fMaxPer, true);

            // The MAX pass takes the max pickup tolerance and any other pass takes the min. The
            // g.ToK result becomes the X factor fk.
            double fk = (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX) ? fMaxTol : fMinTol;
            fk = g.ToK(fk);

            if (Trace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_EQUATION)
            {
                // Evaluates the equation from the pickup to 50 × pickup with 30 points, then
                // scales X by fk.
                CalculateEquation(ref Curve, Trace, fPickup, fPickup * 50, fPickup, ToleranceType, bLinear, iPointsPerLine, true);
                MultiplyCurveX(ref Curve, (float)fk);
            }
            else if (Trace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_LTLINE)
            {
                OPdbTraceLine line = (OPdbTraceLine)Trace;
                double dMinTol = 0;
                double dMaxTol = 0;


                // A Multiple above 50 is divided by fLtPickup, as in ProcssStLine.
                double dComputedExponent = line.m_fExponent * -1;
                double Multiple = line.m_fMultiple;
                if(Multiple > 50 )
                {
                    Multiple = Multiple / fLtPickup;
                }
                LogLine logline = new LogLine(dComputedExponent, Multiple, line.m_fTime);
                // myPickup is relative to the LT pickup. Example: fPickup 0.8 with fLtPickup 0.8
                // gives 1.
                double myPickup = fPickup / fLtPickup;
                
                double fTime = logline.FofX(myPickup);
                double fTolMax = fTime * 5;
                line.m_Tolerance.Get(ToleranceType, out dMinTol,out dMaxTol);

                // Three points: a vertical drop at myPickup from five times the pickup time down
                // to that time, then the line's value at X 100. X is then scaled by fLtPickup ×
                // fk, Y is multiplied by g.ToK(dMinTol), and dMaxTol is added.
                Curve.Add(new Point(myPickup, fTolMax));
                Curve.Add(new Point(myPickup, fTime));
                Curve.Add(new Point(100, logline.FofX(100)));


                MultiplyCurveX(ref Curve, (float)(fLtPickup * fk));
                MultiplyCurveY(ref Curve, (float)g.ToK(dMinTol));
                AddCurveY(ref Curve, (float)dMaxTol);
            }
            else if (Trace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_STLINE)
            {
                ProcssStLine(ref Curve, PrevCurve, bd, Trace, ToleranceType, fk, fPickup, fLtPickup);
            }
            else if (Trace.traceType == OPdbTrace.TraceType.CURVE_TRACETYPE_INST)
            {
                OPdbTraceInst Inst = (OPdbTraceInst)Trace;
                double dMinTolerance =  0;
                double dMaxTolerance =  0;
                double dTime = Inst.m_fClearingTime;

                // The MIN pass uses the opening time, or 0.01 when the opening time is 0 or not
                // below the clearing time. Any other pass keeps the clearing time.
                if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
                {
                    if (Inst.m_fOpeningTime >= Inst.m_fClearingTime || Inst.m_fOpeningTime == 0)
                    {
                        dTime = 0.01;
                    }
                    else
                    {
                        dTime = Inst.m_fOpeningTime;
                    }
                }

                // Draws a vertical line at the tolerance-scaled pickup from 10000 down to dTime,
                // then a horizontal line out to 10 × the unscaled pickup.
                Curve.Add(new Point(fPickup * fk, 10000));
                Curve.Add(new Point(fPickup * fk, dTime));
                Curve.Add(new Point(fPickup * 10, dTime));
            }

            Point FirstIntersectPoint;
            // FindIntersection runs only when PrevCurve is given. Its point is unused here; only
            // whether a crossing exists matters.
            if (PrevCurve != null && !FindIntersection(Curve, PrevCurve, out FirstIntersectPoint))
            {
                double dLastY = Curve.Last().Y;
                Curve.Clear();
                Curve.Add(new Point(0.1, dLastY));
                Curve.Add(new Point(fPickup * 10, dLastY));
            }
        }

        /// <summary>
        /// Builds one bound from digitized traces. It first checks the LT, ST and inst multiples
        /// against their pickup tables, collecting their tolerances. Next, LT and ST are each
        /// shifted in X, tolerance-adjusted in Y, fitted between their own pickup and the next
        /// element's pickup, and combined. Inst then clips the result at its pickup. Finally, X is
        /// multiplied by TapOrPlugRating when the curve starts below 20. A pickup lookup that fails
        /// twice returns with CombinedCurve left as the caller passed it.
        /// </summary>
        private void GetCurvePointsForDigitizedCurve(OPdbTrace ltTrace, OPdbTrace stTrace, OPdbTrace instTrace, OPdbBreakerCurveData bd, double stMultiple, OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType, float fLTSensorMultiple, ref System.Collections.Generic.List<System.Windows.Point> CombinedCurve)
        {
            bool bLtIsDigitized = false;

            float fLTMinTol = 0, fLTMaxTol = 0, fSTMinTol = 0, fSTMaxTol = 0;
            float fLTTempX = 0, fSTTempX = 0, fLTTempY = 0, fSTTempY = 0, fInstTempX = 0, fInstTempY = 0; 
            float fLTDigitizedAt = 0, fSTDigitizedAt = 0;
            float dMinPickup = 0, dMaxPickup = 0;
            System.Collections.Generic.List<System.Collections.Generic.List<System.Windows.Point>> CurveParts = new System.Collections.Generic.List<System.Collections.Generic.List<System.Windows.Point>>();
            float fLTMultiple = 1;
            float fSTMultiple = (float)g.ShortTimeElement.dPickupFactor;
            float fInstMultiple = (float)g.InstElement.dPickupFactor;
            Point ltMin = new System.Windows.Point();
            Point ltMax = new System.Windows.Point();
            Point stMin = new System.Windows.Point();
            Point stMax = new System.Windows.Point();

            if (ltTrace != null)
            {
                float local_fLTMultiple = (float)g.LongTimeElement.dPickupFactor;
                
                // does local_fLTMultiple need to be changed?
                if( !bd.m_LTPickup.GetToleranceForPickup(ref local_fLTMultiple,out fLTTempX,out fLTTempY, true)   )
                {
                    // local_fLTMultiple went in by ref, so after a failed lookup it holds what
                    // GetToleranceForPickup left there. That value is written back to the element
                    // and looked up again; a second failure returns.
                    g.LongTimeElement.dPickupFactor = local_fLTMultiple;
                    Logger.Log("Requested long time pickup  not found! - Setting to default");
                    if ( !bd.m_LTPickup.GetToleranceForPickup(ref local_fLTMultiple, out fLTTempX, out fLTTempY, true) ){
                        return;
                    }
                }
                float.TryParse(bd.m_LTDigitizedAt, out fLTDigitizedAt);
            }

            // ST tolerances are collected only with an ST trace and a pickup factor other than the
            // OFF resource text; otherwise they stay 0.
            if (stTrace != null && g.ShortTimeElement.m_PickupFactor != Spi4000App.Properties.Resources.OFF)
            {
                float local_fSTMultiple = (float)g.ShortTimeElement.dPickupFactor;
                if (!bd.m_STPickup.GetToleranceForPickup(ref local_fSTMultiple,out fSTTempX,out fSTTempY, true)){
                    g.ShortTimeElement.dPickupFactor = local_fSTMultiple;
                    // fSTMultiple follows the replaced value because the ST section below reads
                    // it.
                    fSTMultiple = local_fSTMultiple;
                    bool r = bd.m_STPickup.GetToleranceForPickup(ref local_fSTMultiple, out fSTTempX, out fSTTempY, true);
                    Logger.Log("Requested short time pickup  not found! - setting to default");
                    if( !r)
                    {
                        return;
                    }
                }

                float.TryParse(bd.m_STDigitizedAt, out fSTDigitizedAt);
            }
            else
            {
                fSTTempX = 0;
                fSTTempY = 0;
            }

            if (instTrace != null)
            {
                float local_fInstMultiple = (float)g.InstElement.dPickupFactor;
                if( !bd.m_InstPickup.GetToleranceForPickup(ref local_fInstMultiple, out fInstTempX, out fInstTempY, true))
                {
                    // As with LT and ST, the replaced value is kept in the element and in
                    // fInstMultiple, which the ST span and the clipping below use.
                    g.InstElement.dPickupFactor = local_fInstMultiple;
                    fInstMultiple = local_fInstMultiple;
                    bool r =  bd.m_InstPickup.GetToleranceForPickup(ref local_fInstMultiple, out fInstTempX, out fInstTempY, true);
                    Logger.Log("Requested inst time pickup  not found! - reset to default");
                    if( !r )
                    {
                        return;
                    }
                }

            }else
            {
                fInstTempX = 0;
                fInstTempY = 0;
            }
            if (ltTrace != null)
            {
                float local_fLTMultiple = (float)g.LongTimeElement.dPickupFactor;
                // Rescales digitized X from the multiple the trace was digitized at to the
                // selected one. Example: sensor multiple 1, pickup 0.8, digitized at 1 gives 0.8.
                // It is forced to 1 when m_bLTShiftTimeBand is false.
                float fShiftRatio = fLTSensorMultiple * local_fLTMultiple / fLTDigitizedAt;
                System.Collections.Generic.List<System.Windows.Point> ArrayLT = new System.Collections.Generic.List<System.Windows.Point>();

                // The LT span runs from the LT pickup to the ST pickup, or the inst pickup, or 10
                // × LT pickup when neither exists. The start takes the LT tolerance and the end
                // takes the next element's tolerance. Example: LT 1, ST 4, MAX pass with LT max
                // 0.1 and ST max 0.4 gives 1.1 to 4.4.
                dMinPickup = (float)g.LongTimeElement.dPickupFactor;
                dMaxPickup = (float)g.LongTimeElement.dPickupFactor * 10;

                bool bHasST = stTrace != null;
                bool bHasInst = instTrace != null;
                if (bHasST)
                {
                    dMaxPickup = (float)g.ShortTimeElement.dPickupFactor;

                    fLTMinTol = fSTTempX;
                    fLTMaxTol = fSTTempY;
                }
                else if (bHasInst)
                {
                    dMaxPickup = (float)g.InstElement.dPickupFactor;
                    fLTMinTol = fInstTempX;
                    fLTMaxTol = fInstTempY;
                }
                else
                {
                    fLTMinTol = fLTMaxTol = 0;
                }


                if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
                {
                    dMinPickup += fLTTempY;
                    dMaxPickup += fLTMaxTol;
                }
                else if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
                {
                    dMinPickup += fLTTempX;
                    dMaxPickup += fLTMinTol;
                }
                if (!bd.m_bLTShiftTimeBand)
                {
                    fShiftRatio = 1;
                }
                OPdbTracePoints Points = (OPdbTracePoints)ltTrace;

                // GetShiftedTrace works on a copy, so the stored digitized points stay unchanged
                // between the MIN and MAX passes.
                GetShiftedTrace(Points, fShiftRatio,  ToleranceType, ref ArrayLT);

                if (ArrayLT.Count() > 0)
                {
                    GetMinMaxXYExtents(ArrayLT, ref ltMin, ref ltMax);
                    // Start height for ExtendTrace: the highest Y times 1000 when it is below 100,
                    // otherwise times 10. Example: 50 gives 50000 and 300 gives 3000.
                    float fTemp = (float)ltMax.Y;
                    if(fTemp < 100 )
                    {
                        fTemp *= 1000;
                    } else
                    {
                        fTemp *= 10;
                    }
                    ExtendTrace(ref ArrayLT, dMinPickup, dMaxPickup, fTemp);
                    CurveParts.Add(ArrayLT);
                    bLtIsDigitized = true;
                }

            }
            if (stTrace != null && fSTMultiple > 0)
            {
                OPdbTracePoints Points = (OPdbTracePoints)stTrace;
                // fLTMultiple is 1 here, so the ratio is the ST multiple over the digitized-at
                // value. Example: ST 4 digitized at 2 gives 2.
                float fShiftRatio = fLTMultiple * fSTMultiple / fSTDigitizedAt;
                System.Collections.Generic.List<System.Windows.Point> ArrayST = new System.Collections.Generic.List<System.Windows.Point>();

                dMinPickup = fSTMultiple;
                float fInstPickup = fInstMultiple;
                // The ST span runs from the ST pickup to the inst pickup, or to 10 × ST pickup
                // without an inst trace. Both ends, and the inst pickup used in the test below,
                // get their tolerances in the branches that follow.
                dMaxPickup = instTrace != null ? fInstMultiple : dMinPickup * 10;

                fSTMinTol = instTrace != null ? fInstTempX : 0;
                fSTMaxTol = instTrace != null ? fInstTempY : 0;

                if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
                {
                    dMinPickup = fSTMultiple + fSTTempY;
                    dMaxPickup += fSTMaxTol;
                    fInstPickup += fInstTempY;
                }
                else if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
                {
                    dMinPickup = fSTMultiple + fSTTempX;
                    dMaxPickup += fSTMinTol;
                    fInstPickup += fInstTempX;
                }
                if (!bd.m_bSTShiftTimeBand)
                {
                    fShiftRatio = 1;
                }
                // ST is skipped when the tolerance-adjusted inst pickup does not exceed the ST
                // start. ArrayST then stays empty and adds no part.
                if (instTrace == null || fInstPickup > dMinPickup)
                {
                    GetShiftedTrace(Points, fShiftRatio, ToleranceType, ref ArrayST);
                } else
                {
                    Logger.Log("Skipping ST curve since it starts after Inst pickup");
                }

                if (ArrayST.Count() > 0)
                {
                    GetMinMaxXYExtents(ArrayST, ref stMin, ref stMax);
                    // Uses the LT's highest Y when LT was built, so both parts rise to the same
                    // height; otherwise uses 10 × ST's highest Y.
                    float fTemp = (float)(bLtIsDigitized ? ltMax.Y : stMax.Y * 10f );
                    ExtendTrace(ref ArrayST, dMinPickup, dMaxPickup, fTemp );
                    CurveParts.Add(ArrayST);
                }

            }
            // Only LT and ST are combined here; the instantaneous section is added to the result
            // by ClipInst.
            CombineCurves(CurveParts, ref CombinedCurve);
            if (instTrace != null)
            {
                OPdbTraceInst Inst = (OPdbTraceInst)instTrace;
                dMinPickup = fInstMultiple;
                // The inst span starts at the tolerance-adjusted inst pickup and ends at 10 times
                // that.
                dMinPickup = dMinPickup + ((ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX) ? fInstTempY : fInstTempX);
                dMaxPickup = dMinPickup * 10;

                // The time is 0 for an instantaneous trip, otherwise the opening time. The MAX
                // pass uses the clearing time instead. A time of 0 makes ClipInst end the curve
                // with a vertical drop to 0.01.
                double dTime = Inst.m_bInstantaneous ? 0: Inst.m_fOpeningTime;
                if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
                {
                    dTime = Inst.m_fClearingTime;
                }
                ClipInst(ref CombinedCurve, dMinPickup, dMaxPickup,dTime);
            }


            if( CombinedCurve.Count() > 0 )
            {
                // The threshold 20 on the first X decides whether every X is multiplied by
                // TapOrPlugRating. Example: 1.1 with rating 800 becomes 880.
                if (CombinedCurve[0].X < 20)
                {
                    MultiplyCurveX(ref CombinedCurve, (float)g.Data.BreakerInfo.TapOrPlugRating);
                }
            }

        }
        
        /// <summary>
        /// Finds the first point whose X exceeds FromX and passes the curve to g.Resize with that
        /// index. It then adds a point at FromX on the LogLine through that point and its
        /// predecessor, followed by a vertical drop to dTime and a run to ToX. With dTime 0 the
        /// drop ends at 0.01 and nothing more is added. If no point lies past FromX, the curve
        /// stays unchanged.
        /// </summary>
        private void ClipInst(ref System.Collections.Generic.List<System.Windows.Point> Curve,
            float FromX, float ToX, double dTime)
        {
            int iSize = Curve.Count();
            for( int i = 1 ; i<iSize ; i++)
            {
                Point pt = Curve[i];
                if( pt.X > FromX )
                {
                    LogLine line = new LogLine(Curve[i-1], pt);
                    g.Resize<Point>(Curve, i);
                    Curve.Add(new Point(FromX, line.FofX(FromX)));
                    if (dTime == 0)
                    {
                        Curve.Add(new Point(FromX, 0.01));
                        return;
                    }
                    Curve.Add(new Point(FromX, dTime));
                    Curve.Add(new Point(ToX, dTime));
                    break;
                }
            }
        }
        /// <summary>
        /// LoadCurve picks IN or OUT from the short-time element's m_I2t.
        /// </summary>
        private enum ST_CURVE_OPTION
        {
            ST_CURVE_OPTION_IN,
            ST_CURVE_OPTION_OUT,
            ST_CURVE_OPTION_INOUT,
            ST_CURVE_OPTION_OFF
        };
        /// <summary>
        /// Copies the trace's point list into a new list that replaces Array. The copy is the min
        /// list for a MIN pass on a MIN_MAX tolerance, and the main list otherwise. Each X is then
        /// multiplied by fShiftRatio and each Y passed through GetTolerance. Example: X 2 with
        /// ratio 0.8 becomes 1.6.
        /// </summary>
        private void GetShiftedTrace(OPdbTracePoints PointsTrace,float fShiftRatio, 
            OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType, ref System.Collections.Generic.List<System.Windows.Point> Array)
        {
         
            if( PointsTrace.m_Tolerance.m_eType == OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_MIN_MAX && ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
            {
                Array = new System.Collections.Generic.List<System.Windows.Point>(PointsTrace.m_MinXYData);
            }
            else
            {
                Array = new System.Collections.Generic.List<System.Windows.Point>(PointsTrace.m_XYData);
            }

                int numPoints = Array.Count();
            
            for(int  i = 0; i < numPoints; i++)
            {
                Point temp = Array[i];
                temp.X = temp.X * fShiftRatio;
                temp.Y = GetTolerance((float)temp.Y, ref PointsTrace.m_Tolerance, ToleranceType);
                Array[i] = temp;
            }
        }
        /// <summary>
        /// Returns the value unchanged for MIN_MAX tolerances, which GetShiftedTrace covers by
        /// reading m_MinXYData, and for the NONE pass. MAX adds the tolerance and MIN subtracts it.
        /// ABS uses the absolute amount, PERC the percentage of the value, ABS_OR_PERC the larger
        /// of the two, and ABS_PLUS_PERC their sum. Example: value 10, absolute 0.5, percent 10 on
        /// the MAX pass gives 11 for ABS_OR_PERC and 11.5 for ABS_PLUS_PERC.
        /// </summary>
        public double GetTolerance(float fValue, ref OPdbTraceTolerance Tolerance ,OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE eMinMax)
        {
            float Tol = 0;
            float ftemp = 0;
            float fTol2 = 0;
            float fReturn = fValue;

            if (Tolerance.m_eType == OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_MIN_MAX)
            {
                return fValue;
            }
            else if(eMinMax == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_NONE)
            {
                fReturn = fValue;
            }
            else if (eMinMax == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
            {
                ftemp = Tolerance.m_fAbsoluteMax;
                fTol2 = (float)(fValue * (Tolerance.m_fPercentMax / 100));
            }
            else if (eMinMax == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
            {
                ftemp = Tolerance.m_fAbsoluteMin;
                fTol2 = (float)(fValue * (Tolerance.m_fPercentMin / 100));
            }

            switch (Tolerance.m_eType)
            {
                case OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_ABS:
                    Tol = ftemp;
                    break;
                case OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_PERC:
                    Tol = fTol2;
                    break;
                case OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_ABS_OR_PERC:
                    Tol = (ftemp > fTol2) ? ftemp : fTol2;
                    break;
                case OPdbTraceTolerance.TOLERANCE_TYPE.TOLERANCE_TYPE_ABS_PLUS_PERC:
                    Tol = ftemp + fTol2;
                    break;
                // An unlisted tolerance type leaves Tol at 0, so the value is returned unchanged.
                default:
                    break;
            }

            if (eMinMax == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
            {
                fReturn = fValue + Tol ;

            } else if (eMinMax == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MIN)
            {
                 fReturn = fValue - Tol ;
            }

            return fReturn;

        }

        /// <summary>
        /// Clears the target list in place and adds a new CurvePoint for each point. The caller's
        /// list object is reused, and an empty input leaves it empty.
        /// </summary>
        private void ToCurvePointArray(ref System.Collections.Generic.List<CurvePoint> CurvePointArray, System.Collections.Generic.List<System.Windows.Point> PointArray)
        {
            CurvePointArray.Clear();
            foreach(Point p in PointArray )
            {
                CurvePointArray.Add(new CurvePoint(p.X, p.Y));
            }
        }
    }
}
