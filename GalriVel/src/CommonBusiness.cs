/*
 * Holds stateless health calculations and fixed-layout byte builders for a scale. The five *Target
 * methods share one private helper, CheckAgeRange, which folds any integer age into one of seven
 * buckets (0–6). Each of those methods then picks a fixed value for that bucket, and all but
 * DairyTarget split by sex. Nothing is stored between calls, so the methods can be called in any
 * order.
 */
namespace GalriVel
{
    public static class CommonBusiness
    {
        /// <summary>
        /// Calculate BMI from weight and height
        /// </summary>
        public static double CalculateBMIValue (double weight, double height, bool isImperial = true)
        {
            double rs;
            if (isImperial) {
                // The default imperial path multiplies by 703, the usual factor for pounds and
                // inches: 150 lb at 65 in gives 150 / 4225 * 703 ≈ 24.96.
                rs = weight / (height * height) * 703;
            } else {
                // There is no scale factor here, so the usual BMI comes out only with height in
                // metres: 70 kg at 1.75 m gives 22.86. A zero height yields Infinity or NaN, not
                // an exception, because this is double division.
                rs = weight / (height * height);
            }
            return rs;
        }

        /// <summary>
        /// Calculate BMR from weight and height
        /// </summary>
        public static double CalculateBMRValue (double weight, double height, double age, bool isMale)
        {
            // Both sexes share one linear sum and differ only in the constant (+5 versus −161).
            // For a male of weight 70, height 175 and age 30, the result is 700 + 1093.75 − 150 +
            // 5 = 1648.75.
            if (isMale) {
                return 10 * weight + 6.25 * height - 5 * age + 5;
            } else {
                return 10 * weight + 6.25 * height - 5 * age - 161;
            }
        }

        /// <summary>
        /// Calculate LBM(lean body mass) from weight and FAT
        /// </summary>
        /// <param name="weight">in kg</param>
        /// <param name="bodyFat">in %</param>
        public static double CalculateLBMValue (double weight, double bodyFat)
        {
            // bodyFat is a percentage, not a fraction: 80 kg at 25 gives 80 − 20 = 60, while 0.25
            // would remove only a quarter of one percent.
            return weight - (weight * (bodyFat / 100.0));
        }

        /// <summary>
        /// Returns the same two bytes every time, in a newly allocated array, so a caller may
        /// change its copy without affecting later calls.
        /// </summary>
        public static byte[] GetDataToRestScale()
        {
            byte[] data = new byte[2];
            data [0] = 0x02;
            data [1] = 0x95;
            return data;
        }

        /// <summary>
        /// Packs the profile into 15 bytes: three fixed leading bytes, the user ID big-endian in
        /// bytes 3–6, one byte each for height, sex, age, waistline and hips, a 16-bit big-endian
        /// weight, and the unit flag last.
        /// </summary>
        public static byte[] GetDataToSetupScale (int userId, int height, bool isMale, int age, int waistline, int hips, int weightKg, bool isMetric)
        {
            byte[] data = new byte[15];
            data [0] = 0x0f;
            data [1] = 0x90;
            data [2] = 0x01;
            // Each shift pair isolates one byte. The left shift drops the higher bytes, the
            // arithmetic right shift by 24 brings the wanted byte down, and the cast discards the
            // sign bits. So 0x01020304 becomes 01 02 03 04.
            data [3] = (byte)(userId >> 24);
            data [4] = (byte)(userId << 8 >> 24);
            data [5] = (byte)(userId << 16 >> 24);
            data [6] = (byte)(userId << 24 >> 24);
            // In the default unchecked context these casts keep only the low 8 bits, so a height
            // of 300 is sent as 44.
            data [7] = (byte)height;
            // Sex is coded 1 for male and 2 otherwise. Byte 14 uses the same 1/2 scheme for
            // isMetric.
            if (isMale) {
                data [8] = 0x01;
            } else {
                data [8] = 0x02;
            }
            data [9] = (byte)age;
            data [10] = (byte)waistline;
            data [11] = (byte)hips;
            // Only the low 16 bits of weightKg are sent, high byte first: 300 becomes 0x01, 0x2C,
            // and values above 65535 wrap.
            data [12] = (byte)(weightKg << 16 >> 24);
            data [13] = (byte)(weightKg << 24 >> 24);
            if (isMetric) {
                data [14] = 0x01;
            } else {
                data [14] = 0x02;
            }
            return data;
        }

        /// <summary>
        /// A male aged 25 falls in bucket 4 and gets 2, and a female aged 40 falls in bucket 5 and
        /// gets 1.5. CheckAgeRange returns only 0–6, so the default, which would leave 0, is never
        /// reached.
        /// </summary>
        public static float FruitsTarget(bool isMale, int age)
        {
            float result = 0;
            if (isMale) {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 1;
                        break;
                    case 1:
                        result = 1.5f;
                        break;
                    case 2:
                        result = 1.5f;
                        break;
                    case 3:
                        result = 2;
                        break;
                    case 4:
                        result = 2;
                        break;
                    case 5:
                        result = 2;
                        break;
                    case 6:
                        result = 2;
                        break;
                    default:
                        break;
                }
            } else {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 1;
                        break;
                    case 1:
                        result = 1;
                        break;
                    case 2:
                        result = 1.5f;
                        break;
                    case 3:
                        result = 1.5f;
                        break;
                    case 4:
                        result = 2;
                        break;
                    case 5:
                        result = 1.5f;
                        break;
                    case 6:
                        result = 1.5f;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// This lookup ignores sex: age 6 gets 2.5, and every age from 9 upward gets 3.
        /// </summary>
        public static float DairyTarget(int age)
        {
            float result = 0;
            switch (CheckAgeRange(age)) {
                case 0:
                    result = 2;
                    break;
                case 1:
                    result = 2.5f;
                    break;
                case 2:
                    result = 3;
                    break;
                case 3:
                    result = 3;
                    break;
                case 4:
                    result = 3;
                    break;
                case 5:
                    result = 3;
                    break;
                case 6:
                    result = 3;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// For males the values peak in buckets 3–5 and fall in bucket 6, so a male of 25 gets 3
        /// and a male of 60 gets 2.5.
        /// </summary>
        public static float VegetablesTarget(bool isMale, int age)
        {
            float result = 0;
            if (isMale) {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 1;
                        break;
                    case 1:
                        result = 1.5f;
                        break;
                    case 2:
                        result = 2.5f;
                        break;
                    case 3:
                        result = 3;
                        break;
                    case 4:
                        result = 3;
                        break;
                    case 5:
                        result = 3;
                        break;
                    case 6:
                        result = 2.5f;
                        break;
                    default:
                        break;
                }
            } else {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 1;
                        break;
                    case 1:
                        result = 1.5f;
                        break;
                    case 2:
                        result = 2;
                        break;
                    case 3:
                        result = 2.5f;
                        break;
                    case 4:
                        result = 2.5f;
                        break;
                    case 5:
                        result = 2.5f;
                        break;
                    case 6:
                        result = 2;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// At 16 (bucket 3) a female gets 5 and a male gets 6.5.
        /// </summary>
        public static float ProteinsTarget(bool isMale, int age)
        {
            float result = 0;
            if (isMale) {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 2;
                        break;
                    case 1:
                        result = 4;
                        break;
                    case 2:
                        result = 5;
                        break;
                    case 3:
                        result = 6.5f;
                        break;
                    case 4:
                        result = 6.5f;
                        break;
                    case 5:
                        result = 6;
                        break;
                    case 6:
                        result = 5.5f;
                        break;
                    default:
                        break;
                }
            } else {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 2;
                        break;
                    case 1:
                        result = 4;
                        break;
                    case 2:
                        result = 5;
                        break;
                    case 3:
                        result = 5;
                        break;
                    case 4:
                        result = 5.5f;
                        break;
                    case 5:
                        result = 5;
                        break;
                    case 6:
                        result = 5;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// At 16 a male gets 8 and a female gets 6. Both sexes drop back in bucket 6.
        /// </summary>
        public static float GrainsTarget(bool isMale, int age)
        {
            float result = 0;
            if (isMale) {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 3;
                        break;
                    case 1:
                        result = 5;
                        break;
                    case 2:
                        result = 6;
                        break;
                    case 3:
                        result = 8;
                        break;
                    case 4:
                        result = 8;
                        break;
                    case 5:
                        result = 7;
                        break;
                    case 6:
                        result = 6;
                        break;
                    default:
                        break;
                }
            } else {
                switch (CheckAgeRange(age)) {
                    case 0:
                        result = 3;
                        break;
                    case 1:
                        result = 5;
                        break;
                    case 2:
                        result = 5;
                        break;
                    case 3:
                        result = 6;
                        break;
                    case 4:
                        result = 6;
                        break;
                    case 5:
                        result = 6;
                        break;
                    case 6:
                        result = 5;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Bounds are inclusive: up to 3 maps to 0, 4–8 to 1, 9–13 to 2, 14–18 to 3, 19–30 to 4,
        /// 31–50 to 5, and 51 and above to 6. Zero and negative ages land in bucket 0, so every
        /// integer is covered. Changing the bucket count means editing every switch in the *Target
        /// methods.
        /// </summary>
        private static int CheckAgeRange(int age)
        {
            if (age <= 3) {
                return 0;
            } else if (age >= 4 && age <= 8) {
                return 1;
            } else if (age >= 9 && age <= 13) {
                return 2;
            } else if (age >= 14 && age <= 18) {
                return 3;
            } else if (age >= 19 && age <= 30) {
                return 4;
            } else if (age >= 31 && age <= 50) {
                return 5;
            } else {
                return 6;
            }
        }
    }
}
