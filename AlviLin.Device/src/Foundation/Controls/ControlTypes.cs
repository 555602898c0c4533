/*
 * Holds the string names of form control kinds, in upper case. Code should compare against these
 * constants, not against the member names. TIMEPICKER_12HR and TIMEPICKER_24HR have values with a
 * space instead of an underscore, and NUMERIC_REFERENCE's value is NUMERICREFERENCE with no
 * underscore. Whether a match ignores case depends on the comparison the caller uses.
 */
namespace AlviLin.Device.Foundation.Controls
{
    public static class ControlTypes
    {
        public const string LABEL = "LABEL";
        public const string TEXTBOX = "TEXTBOX";
        public const string MEMO = "MEMO";
        public const string COMBOBOX = "COMBOBOX";
        public const string CHECKBOX = "CHECKBOX";
        public const string DROPDOWNLIST = "DROPDOWNLIST";
        public const string NUMBER = "NUMBER";
        public const string RADIOBUTTON = "RADIOBUTTON";
        public const string DATEPICKER = "DATEPICKER";
        public const string TIMEPICKER_12HR = "TIMEPICKER 12HR";
        public const string SIGNATUREBOX = "SIGNATUREBOX";
        public const string JOBSTATUS = "JOBSTATUS";
        public const string JOBOUTCOME = "JOBOUTCOME";
        public const string TIMEPICKER_24HR = "TIMEPICKER 24HR";
        public const string PHOTOCAPTURE = "PHOTOCAPTURE";
        public const string NUMERIC_REFERENCE = "NUMERICREFERENCE";
        public const string JOBASSIGNEE = "JOBASSIGNEE";
        public const string BARCODESCANNER = "BARCODESCANNER";
    }
}
