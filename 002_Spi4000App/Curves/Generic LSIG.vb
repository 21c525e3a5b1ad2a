' Manufacturer: Generic
' Family: Solid State LSIG
' Model: LSIG-1
' Type: SolidState
'UserNotes
' A plain trip unit with long time, short time, instantaneous and ground elements.
' Currents are multiples of the sensor rating; the long time band is the time at 6x pickup.
'EndUserNotes

Sub GetSettings
    p.Manufacturer = "Generic"
    p.Family = "Solid State LSIG"
    p.Model = "LSIG-1"
    p.TripUnit = "LSIG-1"
    p.CurveName = "LSIG-1"
    p.IsAirFrame = True
    p.IsAmpCurve = False
    p.IsGndAmpCurve = False
    p.HasLtPickupTest = True
    p.HasGroundSensor = False
    p.HasNeutralTests = False
    p.LtPickupOptions = "min:0.5,max:1.0,step:0.1,default:1.0"
    p.LtCurveOptions = "default:4,values:2,4,7,10,12,15,20,24"
    p.StPickupOptions = "min:1.5,max:10,step:0.5,default:4"
    p.StCurveOptions = "default:0.2,values:0.1,0.2,0.3,0.4"
    p.InstOptions = "min:2,max:15,step:1,default:8"
    p.GroundPickupOptions = "min:0.2,max:0.6,step:0.1,default:0.3"
    p.GroundCurveOptions = "default:0.2,values:0.1,0.2,0.3,0.4"
    p.LtPickupMode = "X_SENSOR_FRAME"
    p.StPickupMode = "X_LTPU"
    p.InstPickupMode = "X_SENSOR_FRAME"
    p.GndPickupMode = "X_SENSOR_FRAME"
    p.LtMinPuTol = -10
    p.LtMaxPuTol = 10
End Sub

' A band setting as a number whatever the decimal separator of the machine.
Function Num(s)
    Num = CDbl(Replace(s, ".", Mid(CStr(1.5), 2, 1)))
End Function

Sub AddPoint(isMax, x, y)
    If isMax Then
        Curve.AddMax x, y
    Else
        Curve.AddMin x, y
    End If
End Sub

' One band with X rising: pickups scaled by k, times by tk. An element set Off has pickup 0 and is
' left out; without instantaneous the band ends at 100x long time pickup.
Sub PhaseBand(isMax, k, tk, clearTime)
    Dim lt, st, inst, xEnd, ltBand, stBand, m, t
    lt = Settings.LT_PU * k
    st = Settings.ST_PU * Settings.LT_PU * k
    inst = Settings.INST_PU * k
    xEnd = lt * 100
    If inst > 0 Then xEnd = inst
    ltBand = Num(Settings.LTBand) * tk
    stBand = Num(Settings.STBand) * tk
    ' m is where the long time slope comes down to the short time delay. With I2t in, short time
    ' follows that slope down to its delay; a short time no faster than long time is left out.
    m = lt * Sqr(ltBand * 36 / stBand)
    If Settings.I2T <> 0 And st > lt And st < m Then st = m
    If st <= lt Or st > m Or st > xEnd Then st = xEnd
    Call AddPoint(isMax, lt, 10000)
    m = lt
    Do While m < st
        t = ltBand * 36 / ((m / lt) ^ 2)
        If t > 10000 Then t = 10000
        Call AddPoint(isMax, m, t)
        m = m * 1.25
    Loop
    Call AddPoint(isMax, st, ltBand * 36 / ((st / lt) ^ 2))
    If st < xEnd Then
        Call AddPoint(isMax, st, stBand)
        Call AddPoint(isMax, xEnd, stBand)
    End If
    If inst > 0 Then
        Call AddPoint(isMax, inst, clearTime)
        Call AddPoint(isMax, inst * 10, clearTime)
    End If
    p.LogLines = p.LogLines & "Phase band built, max=" & isMax & vbLf
End Sub

Sub PhaseCurve
    Call PhaseBand(False, 0.9, 0.8, 0.01)
    Call PhaseBand(True, 1.1, 1.2, 0.05)
End Sub

Sub GroundBand(isMax, k, tk)
    Dim gpu, gBand
    gpu = Num(Settings.GND_PU) * k
    gBand = Num(Settings.GNDBand) * tk
    Call AddPoint(isMax, gpu, 10000)
    Call AddPoint(isMax, gpu, gBand)
    Call AddPoint(isMax, gpu * 100, gBand)
End Sub

Sub GroundCurve
    Call GroundBand(False, 0.9, 0.8)
    Call GroundBand(True, 1.1, 1.2)
End Sub
