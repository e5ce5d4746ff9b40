/*
 * Converts between rpm and a raw speed value using the subdivision setting in
 * CommonEntity.Instance, and derives acceleration or acceleration time from the configured max and
 * min speeds. GetRpm and GetVACTUAL apply the same factors in opposite directions.
 */
using System;

namespace UserApplication
{
    internal class Utils
    {
        /// <summary>
        /// 转速
        /// </summary>
        public static int GetRpm(int num)
        {
            var subInt = GetSUBDIVISION(CommonEntity.Instance.SUBDIVISION);

            // The 60d literal makes the arithmetic floating point, and rounding afterwards makes
            // GetRpm and GetVACTUAL approximate inverses.
            var res = num * 60d / 200 / 1.398101 / subInt;
            return (int)Math.Round(res);
        }

        /// <summary>
        /// 原始值
        /// </summary>
        public static int GetVACTUAL(int num)
        {
            var subInt = GetSUBDIVISION(CommonEntity.Instance.SUBDIVISION);

            var res = num / 60d * 200 * 1.398101 * subInt;
            return (int)Math.Round(res);
        }

        public static int GetSUBDIVISION(string sub)
        {
            int.TryParse(sub, out var val);
            // A setting of "8" gives 1 and "0" gives 256; unparsable text also yields 0, so 256.
            return 1 << (8 - val);
        }

        public static int GetAcceleration(int accTime)
        {
            int.TryParse(CommonEntity.Instance.MAX_SPD, out var maxInt);
            int.TryParse(CommonEntity.Instance.MIN_SPD, out var minInt);
            // Integer division truncates the result; an accTime of zero throws
            // DivideByZeroException.
            return (GetVACTUAL(maxInt) - GetVACTUAL(minInt)) / accTime;
        }


        public static int GetAccTime(int acceleration)
        {
            int.TryParse(CommonEntity.Instance.MAX_SPD, out var maxInt);
            int.TryParse(CommonEntity.Instance.MIN_SPD, out var minInt);
            // Uses the same raw speed span as GetAcceleration, so the two methods invert each
            // other up to truncation.
            return (GetVACTUAL(maxInt) - GetVACTUAL(minInt)) / acceleration;
        }
    }
}
