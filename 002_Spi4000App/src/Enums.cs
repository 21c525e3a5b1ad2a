/*
 * Declares the app's enumerations. Every member has an explicit integer value, so casts to and
 * from int give fixed numbers, and puType takes its values from ELEMENTS by casting.
 */
namespace Spi4000App
{
    public enum AFAL
    {
        Af = 0,
        Al = 1,
        /// <summary>
        /// NUM equals the number of members before it, 2, so it can bound loops over Af and Al.
        /// </summary>
        NUM = 2,
    }

    public enum ActiveTestMode
    {
        FINDI = 0,
        PULSE = 1,
        SMOOTH_RAMP = 2,
        PULSE_RAMP = 3,
        CONTINUOUS = 4,
    }

    public enum ELEMENTS
    {
        MANUAL = 0,
        SHORT_TIME = 1,
        LONG_TIME = 2,
        INSTANT = 3,
        GROUND_FAULT = 4,
        REPORT = 5,
        MOLDED_CASE = 6,
        /// <summary>
        /// NUM is 7, one past MOLDED_CASE, and matches the count of real elements only while no
        /// member is added before it.
        /// </summary>
        NUM = 7,
    }

    public enum LSIG_Enum
    {
        LONG_TIME = 0,
        SHORT_TIME = 1,
        INSTANTANEOUS = 2,
        GROUND = 3,
    }

    public enum MeterRanges
    {
        /// <summary>
        /// Lower values name larger ranges: A40000 is 0 and A40 is 3.
        /// </summary>
        A40000 = 0,
        A4000 = 1,
        A400 = 2,
        A40 = 3,
    }

    public enum ModeEnum
    {
        MOMENT = 0,
        CONT = 1,
        MOMENT_PERCENT_OUT = 2,
        CONT_PERCENT_OUT = 3,
    }

    public enum PHASE
    {
        A = 0,
        B = 1,
        C = 2,
        N = 3,
    }

    public enum PICKUP_MODE
    {
        /// <summary>
        /// NONE is -1, which leaves the real modes numbered 0 to 4 without a gap.
        /// </summary>
        NONE = -1,
        AMPS = 0,
        X_SENSOR_FRAME = 1,
        X_TAP_PLUG = 2,
        X_LTPU = 3,
        X_GND_SENSOR = 4,
    }

    /// <summary>
    /// The slots of SpiModel.TimingPuTests under the names the breaker settings screen uses; each
    /// equals its ELEMENTS value.
    /// </summary>
    public enum puType
    {
        /// <summary>
        /// Because these are casts, renumbering ELEMENTS renumbers puType too; MANUAL, REPORT and
        /// MOLDED_CASE have no puType name.
        /// </summary>
        SHORTTIME = (int)ELEMENTS.SHORT_TIME,
        LONGTIME = (int)ELEMENTS.LONG_TIME,
        INST = (int)ELEMENTS.INSTANT,
        GROUNDFAULT = (int)ELEMENTS.GROUND_FAULT,
    }

    public enum RegKey
    {
        CURVE_FILE = 0,
        CURVE_SOURCE = 1,
        CURVE_DIR = 2,
        MANUFACTURER = 3,
        MODEL = 4,
        FAMILY = 5,
        TRIP_UNIT = 6,
        CURVE_NAME = 7,
        MOM_PERCENT_OUT_START = 8,
        PDB_FORM_GUID = 9,
        PDB_LAST_DIR = 10,
        LAST_DB_CONN_TYPE = 11,
        LAST_CURVE_DATABASE = 12,
    }

    public enum SCREENS
    {
        HOME_SCREEN = 0,
        MANUAL_SCREEN = 1,
        TIMING_SCREEN = 2,
        REPORT = 3,
        NAMEPLATE = 4,
        RESISTANCE = 5,
        SETTINGS = 6,
        BREAKER_SETTINGS = 7,
        HW_TESTING = 8,
        MOLDED_CASE = 9,
    }

    public enum SettingModeEnum
    {
        AS_TESTED = 0,
        AF_AL = 1,
        AFAL_AT = 2,
        AF_ALAT = 3,
    }

    public enum SourceEnum
    {
        GENERIC = 0,
        IMPORTED = 1,
        SCRIPT = 2,
        LIBRARY = 3,
    }

    public enum ToFrom
    {
        TO = 0,
        FROM = 1,
    }
}
