/*
 * Formats and parses the values the program shows from the SDK. Positions in seconds become
 * editable text and can be read back, and durations become short labels. Player states, item
 * types, date-times and audio and video formats become localized text. All methods are static and
 * keep no state. The editable form ignores culture, so PosToString output reads back unchanged
 * through ParsePos.
 */
using System;
using System.Globalization;
using MPLATFORMLib;

namespace BrinoVio
{
    /// <summary>
    /// Text forms of the SDK's positions, states, item types and formats.
    /// </summary>
    public static class MHelpers
    {
        /// <summary>
        /// A position in seconds as editable text: hh:mm:ss.fff (hours may pass 24).
        /// </summary>
        public static string PosToString(double pos)
        {
            string sign = pos < 0 ? "-" : "";
            // Milliseconds are rounded once and every field comes from that integer, so 59.9996
            // gives 00:01:00.000 rather than 00:00:60.000.
            long ms = (long)Math.Round(Math.Abs(pos) * 1000);
            // Hours are not taken modulo 24; for example 90061.5 s gives 25:01:01.500.
            long hours = ms / 3600000;
            long minutes = ms / 60000 % 60;
            long seconds = ms / 1000 % 60;
            return sign + string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}.{3:D3}", hours, minutes, seconds, ms % 1000);
        }

        /// <summary>
        /// Reads a position typed as [[hh:]mm:]ss[.fff] (a comma may stand for the point); 0 when the text holds none.
        /// </summary>
        public static double ParsePos(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            string trimmed = text.Trim().Replace(',', '.');
            // The minus is removed before splitting, so it applies to the whole value.
            bool negative = trimmed.StartsWith("-", StringComparison.Ordinal);
            if (negative)
                trimmed = trimmed.Substring(1);

            string[] parts = trimmed.Split(':');
            // More than three fields, or any field that does not parse, gives 0.
            if (parts.Length > 3)
                return 0;

            double result = 0;
            foreach (string part in parts)
            {
                double value;
                // No sign is allowed inside a field, and each new field multiplies the total by
                // 60. For example, "1:02:03.5" gives (1×60+2)×60+3.5 = 3723.5. Fields are not
                // range-checked, so "1:75" reads as 135.
                if (!double.TryParse(part.Trim(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                    return 0;
                result = result * 60 + value;
            }
            return negative ? -result : result;
        }

        /// <summary>
        /// A duration in seconds as a label, e.g. "1 h 05 mn 03 s"; under a second as "250 ms".
        /// </summary>
        public static string PosToReadableString(double pos)
        {
            var span = TimeSpan.FromSeconds(pos);
            // Under one second only milliseconds are shown, so 0.25 gives 250 ms.
            if (span.TotalSeconds < 1)
                return span.Milliseconds + " " + Properties.Resources.ms;

            string result = "";
            if (span.TotalHours >= 1)
                result = (int)span.TotalHours + " " + Properties.Resources.h + " ";
            if (span.TotalMinutes >= 1)
                result += span.Minutes.ToString(result.Length > 0 ? "D2" : "D1") + " " + Properties.Resources.mn + " ";
            result += span.Seconds.ToString(result.Length > 0 ? "D2" : "D1") + " " + Properties.Resources.s;
            return result;
        }

        public static string StateToString(eMState state)
        {
            switch (state)
            {
                case eMState.eMS_Error:
                    return Properties.Resources.StateError;
                case eMState.eMS_Closed:
                    return Properties.Resources.StateClosed;
                case eMState.eMS_Stopped:
                    return Properties.Resources.StateStopped;
                case eMState.eMS_Paused:
                    return Properties.Resources.StatePause;
                case eMState.eMS_Running:
                    return Properties.Resources.StateRunning;
                case eMState.eMS_Break:
                    return Properties.Resources.StateBreak;
                default:
                    // A state with no resource text falls back to its enum name, as do the item
                    // types below.
                    return state.ToString();
            }
        }

        public static string TypeToString(eMItemType type)
        {
            switch (type)
            {
                case eMItemType.eMPIT_File:
                    return Properties.Resources.TypeFile;
                case eMItemType.eMPIT_Live:
                    return Properties.Resources.TypeLive;
                case eMItemType.eMPIT_Playlist:
                    return Properties.Resources.TypePlaylist;
                case eMItemType.eMPIT_Command:
                    return "Command";
                default:
                    return type.ToString();
            }
        }

        /// <summary>
        /// The time of day of a date-time (an item's start offset in a playlist): hh:mm:ss.
        /// </summary>
        public static string ToString(M_DATETIME dateTime)
        {
            // Only the hour, minute and second are shown; the date part is left out.
            return string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}", dateTime.nHour, dateTime.nMinute, dateTime.nSecond);
        }

        /// <summary>
        /// e.g. "HD1080_50i 1920x1080 25.00 FPS Field1 first 16:9".
        /// </summary>
        public static string ToString(M_VID_PROPS props)
        {
            string format = props.eVideoFormat.ToString();
            // The enum prefix is removed, so eMVF_HD1080_50i becomes HD1080_50i.
            if (format.StartsWith("eMVF_", StringComparison.Ordinal))
                format = format.Substring(5);

            // The height is shown as an absolute value, so a negative stored height prints as
            // positive.
            string result = format + " " + props.nWidth + "x" + Math.Abs(props.nHeight) + " " +
                            props.dblRate.ToString("0.00", CultureInfo.InvariantCulture) + " " + Properties.Resources.FPS;

            // Interlace modes not listed here add nothing.
            switch (props.eInterlace)
            {
                case eMInterlace.eMI_Progressive:
                    result += " " + Properties.Resources.Progressive;
                    break;
                case eMInterlace.eMI_Field1First:
                    result += " " + Properties.Resources.Field1First;
                    break;
                case eMInterlace.eMI_Field2First:
                    result += " " + Properties.Resources.Field2First;
                    break;
                case eMInterlace.eMI_Inverse:
                    result += " " + Properties.Resources.Inverse;
                    break;
                case eMInterlace.eMI_OneField:
                    result += " " + Properties.Resources.SingleFieldMode;
                    break;
            }

            // The aspect ratio is added only when both of its parts are positive.
            if (props.nAspectX > 0 && props.nAspectY > 0)
                result += " " + props.nAspectX + ":" + props.nAspectY;
            return result;
        }

        /// <summary>
        /// e.g. "Channels: 2 48 kHz 16 Bits".
        /// </summary>
        public static string ToString(M_AUD_PROPS props)
        {
            // The sample rate is shown in kHz with at most one decimal: 48000 gives 48 and 44100
            // gives 44.1.
            return Properties.Resources.Channels + " " + props.nChannels + " " +
                   (props.nSamplesPerSec / 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + " " + Properties.Resources.KHz + " " +
                   props.nBitsPerSample + " " + Properties.Resources.Bits;
        }
    }
}
