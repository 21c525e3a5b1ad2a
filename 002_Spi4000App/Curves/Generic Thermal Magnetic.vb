' Manufacturer: Generic
' Family: Thermal Magnetic
' Model: TM-1
' Type: MoldedCase
'UserNotes
' A plain molded-case breaker with a thermal band and an instantaneous (magnetic) pickup.
' Currents are multiples of the trip rating; the thermal band is the time at 3x pickup.
'EndUserNotes

Sub GetSettings
    p.Manufacturer = "Generic"
    p.Family = "Thermal Magnetic"
    p.Model = "TM-1"
    p.TripUnit = "TM-1"
    p.CurveName = "TM-1"
    p.IsAirFrame = False
    p.IsAmpCurve = False
    p.IsGndAmpCurve = False
    p.HasLtPickupTest = False
    p.HasGroundSensor = False
    p.HasNeutralTests = False
    p.LtPickupOptions = "default:1.0,values:1.0"
    p.LtCurveOptions = "default:20,values:20"
    p.InstOptions = "min:5,max:10,step:1,default:10"
    p.LtPickupMode = "X_SENSOR_FRAME"
    p.StPickupMode = "NONE"
    p.InstPickupMode = "X_SENSOR_FRAME"
    p.GndPickupMode = "NONE"
    p.LtMinPuTol = 0
    p.LtMaxPuTol = 35
    p.InstMinPuTol = -20
    p.InstMaxPuTol = 20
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

' One band with X rising: the thermal pickup scaled by k and its times by tk, the magnetic pickup
' by km. A magnetic pickup set Off has pickup 0 and is left out; the band then ends at 100x.
Sub PhaseBand(isMax, k, tk, km, clearTime)
    Dim lt, inst, xEnd, ltBand, m
    lt = Settings.LT_PU * k
    inst = Settings.INST_PU * km
    xEnd = lt * 100
    If inst > 0 Then xEnd = inst
    ltBand = Num(Settings.LTBand) * tk
    Call AddPoint(isMax, lt, 10000)
    m = lt
    Do While m < xEnd
        Call AddPoint(isMax, m, ltBand * 9 / ((m / lt) ^ 2))
        m = m * 1.25
    Loop
    Call AddPoint(isMax, xEnd, ltBand * 9 / ((xEnd / lt) ^ 2))
    If inst > 0 Then
        Call AddPoint(isMax, inst, clearTime)
        Call AddPoint(isMax, inst * 10, clearTime)
    End If
    p.LogLines = p.LogLines & "Phase band built, max=" & isMax & vbLf
End Sub

' The thermal element never trips below the rating and trips by 135%; the magnetic pickup is
' within 20% of its setting.
Sub PhaseCurve
    Call PhaseBand(False, 1.0, 0.8, 0.8, 0.01)
    Call PhaseBand(True, 1.35, 1.2, 1.2, 0.05)
End Sub

' No ground element.
Sub GroundCurve
End Sub
