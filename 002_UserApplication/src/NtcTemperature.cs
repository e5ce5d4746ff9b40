/*
 * Converts between whole-degree temperatures from -40 to 125 and the matching ADC counts using a
 * lookup table, in either direction. The static array holds one count per degree, and both static
 * methods index it by offsetting the temperature by 40. The counts fall as temperature rises. The
 * instance dictionary holds the same curve at 5-degree steps, keyed by temperature text.
 */
using System;
using System.Collections.Generic;

namespace UserApplication
{
    internal class NtcTemperature
    {
        /// <summary>
        /// Keys are temperature strings, so lookups must use the exact text form, such as "-5" or
        /// "25".
        /// </summary>
        Dictionary<string, int> adcByTemperature = new Dictionary<string, int>();
        public NtcTemperature()
        {
            adcByTemperature.Add("-40", 5438);
            adcByTemperature.Add("-35", 5106);
            adcByTemperature.Add("-30", 4739);
            adcByTemperature.Add("-25", 4347);
            adcByTemperature.Add("-20", 3942);
            adcByTemperature.Add("-15", 3536);
            adcByTemperature.Add("-10", 3139);
            adcByTemperature.Add("-5", 2761);
            adcByTemperature.Add("0", 2409);
            adcByTemperature.Add("5", 2090);
            adcByTemperature.Add("10", 1804);
            adcByTemperature.Add("15", 1551);
            adcByTemperature.Add("20", 1330);
            adcByTemperature.Add("25", 1139);
            adcByTemperature.Add("30", 975);
            adcByTemperature.Add("35", 834);
            adcByTemperature.Add("40", 714);
            adcByTemperature.Add("45", 612);
            adcByTemperature.Add("50", 525);
            adcByTemperature.Add("55", 452);
            adcByTemperature.Add("60", 389);
            adcByTemperature.Add("65", 336);
            adcByTemperature.Add("70", 292);
            adcByTemperature.Add("75", 254);
            adcByTemperature.Add("80", 221);
            adcByTemperature.Add("85", 193);
            adcByTemperature.Add("90", 169);
            adcByTemperature.Add("95", 149);
            adcByTemperature.Add("100", 131);
            adcByTemperature.Add("105", 115);
            adcByTemperature.Add("110", 102);
            adcByTemperature.Add("115", 91);
            adcByTemperature.Add("120", 81);
            adcByTemperature.Add("125", 72);

        }

        /// <summary>
        /// Entry i is the count for temperature i - 40, so index 0 is -40 and index 165 is 125.
        /// </summary>
        static int[] ADCS = new int[] {5438, 5372, 5305, 5239, 5172, 5106, 5033, 4959, 4886, 4812, 4739, 4661, 4582, 4504,
            4425, 4347, 4266, 4185, 4104, 4023, 3942, 3861, 3780, 3698, 3617, 3536, 3457, 3377, 3298, 3218, 3139,
            3063, 2988, 2912, 2837, 2761, 2691, 2620, 2550, 2479, 2409, 2345, 2281, 2218, 2154, 2090, 2033, 1976,
            1918, 1861, 1804, 1753, 1703, 1652, 1602, 1551, 1507, 1463, 1418, 1374, 1330, 1292, 1254, 1215, 1177,
            1139, 1106, 1073, 1041, 1008, 975, 947, 919, 890, 862, 834, 810, 786, 762, 738, 714, 694, 673, 653,
            632, 612, 595, 577, 560, 542, 525, 510, 496, 481, 467, 452, 439, 427, 414, 402, 389, 378, 368, 357,
            347, 336, 327, 318, 310, 301, 292, 284, 277, 269, 262, 254, 247, 241, 234, 228, 221, 215, 210, 204,
            199, 193, 188, 183, 179, 174, 169, 165, 161, 157, 153, 149, 145, 142, 138, 135, 131, 128, 125, 121,
            118, 115, 112, 110, 107, 105, 102, 100, 98, 95, 93, 91, 89, 87, 85, 83, 81, 79, 77, 76, 74, 72 };

        /// <summary>
        /// Example: a temp of 25 gives index 65, which returns 1139. A temp outside -40..125 gives
        /// an index outside the array and throws IndexOutOfRangeException.
        /// </summary>
        public static int GetADCByTemp(int temp)
        {
            int offset = 40;
            int index = temp + offset;
            return ADCS[index];
        }

        /// <summary>
        /// Only counts that appear exactly in the table match. A count between two entries, such as
        /// 1140, finds nothing and returns an empty string. Example: 1139 is found at index 65,
        /// which returns "25".
        /// </summary>
        public static string GetTempByADC(int adc)
        {
            int index = Array.IndexOf(ADCS, adc);
            if (index == -1)
            {
                return "";
            }
            return (index - 40).ToString();
        }

    }
}
