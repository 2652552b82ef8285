/*
 * Maps sex codes and ethnic-group codes to their Chinese names. Any code it does not know comes
 * back as the same object it was given. Ethnic codes 01 to 56 are looked up by position in a
 * 56-name table, and 97 and 98 are matched one by one.
 */
namespace DemographicCodes
{
    /// <summary>
    /// 性别代码（GB/T 2261.1）与民族代码（GB/T 3304）的名称
    /// </summary>
    internal static class PersonDemographics
    {
        /// <summary>
        /// Entry i holds the name for code i + 1, so "01" reads index 0 and "56" reads index 55,
        /// the last one.
        /// </summary>
        private static readonly string[] Ethnicities =
        {
            "汉", "蒙古", "回", "藏", "维吾尔", "苗", "彝", "壮", "布依", "朝鲜",
            "满", "侗", "瑶", "白", "土家", "哈尼", "哈萨克", "傣", "黎", "傈僳",
            "佤", "畲", "高山", "拉祜", "水", "东乡", "纳西", "景颇", "柯尔克孜", "土",
            "达斡尔", "仫佬", "羌", "布朗", "撒拉", "毛南", "仡佬", "锡伯", "阿昌", "普米",
            "塔吉克", "怒", "乌孜别克", "俄罗斯", "鄂温克", "德昂", "保安", "裕固", "京", "塔塔尔",
            "独龙", "鄂伦春", "赫哲", "门巴", "珞巴", "基诺"
        };

        /// <summary>
        /// 性别名称；不认识的代码原样返回
        /// </summary>
        internal static object GetGender(object code)
        {
            // A non-string argument throws InvalidCastException here. A null string matches no
            // case and falls to default, which returns null.
            switch ((string) code)
            {
                case "0": return "未知的性别";
                case "1": return "男";
                case "2": return "女";
                case "9": return "未说明的性别";
                // Returns the original argument object, so an unknown "3" comes back unchanged.
                default: return code;
            }
        }

        /// <summary>
        /// 民族名称；不认识的代码原样返回
        /// </summary>
        internal static object GetEthnicity(object code)
        {
            string text = (string) code;
            int number;
            // Only an exactly two-digit string from "01" to "56" takes the table path.
            // NumberStyles.None rejects signs and spaces, so "1" and " 1" fall through. "00"
            // parses but fails the range check, and so does "57", since the table length is 56.
            if (text != null && text.Length == 2 && int.TryParse(text, System.Globalization.NumberStyles.None, null, out number) && number >= 1 && number <= Ethnicities.Length)
            {
                return Ethnicities[number - 1];
            }
            // Reached for null, for anything of the wrong length, and for two-digit codes outside
            // 01 to 56. Only 97 and 98 have names here.
            switch (text)
            {
                case "97": return "其他";
                case "98": return "外国血统中国籍人士";
                default: return code;
            }
        }
    }
}
