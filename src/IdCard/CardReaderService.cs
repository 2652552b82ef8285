/*
 * Wraps a native ID card reader library behind static methods that return short status strings.
 * OpenReader and CloseReader open and close the reader. CheckCard and ReadCard each first query
 * the reader's SAM id. ReadCard then checks that id against a stored licence, asks
 * IdCardApp.IdCardReader for a new licence if needed and saves it, and only then calls
 * ReadLicensedCard. ReadLicensedCard finds, selects and reads the card, splits its fixed-width
 * text into fields, writes the photo to a file and returns everything as one pipe-separated
 * string. The other helpers cast object arguments and forward to framework calls or to IdCardApp,
 * HexFileIO and DemographicCodes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IdCard
{
    /// <summary>
    /// Holds no instance state, since every member is static. The port 0x3e9 is repeated as a local
    /// in OpenReader, CheckCard, ReadCard and ReadLicensedCard.
    /// </summary>
    internal class CardReaderService
    {
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_ReadNewAppMsg", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_ReadNewAppMsg(int A_1, [In, Out] byte[] A_2, ref uint A_3, int A_4);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_ReadBaseFPMsg", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_ReadBaseFPMsg(int A_1, [In, Out] byte[] A_2, ref uint A_3, [In, Out] byte[] A_4, ref uint A_5, [In, Out] byte[] A_6, ref uint A_7, int A_8);

        /// <summary>
        /// Fills text and photo and reports lengths through the ref arguments, which
        /// ReadLicensedCard ignores. It passes 256- and 1024-byte buffers and treats a return of
        /// 144 as success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_ReadBaseMsg", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_ReadBaseMsg(int port, [In, Out] byte[] text, ref uint textLength, [In, Out] byte[] photo, ref uint photoLength, int ifOpen);

        /// <summary>
        /// Converts the photo bytes read from the card into A_2. ReadLicensedCard passes a
        /// 38862-byte buffer and 0 for A_3, and treats a return of 1 as success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("DLL_File.dll", EntryPoint="unpack", CallingConvention=CallingConvention.StdCall)]
        private static extern int Unpack([In, Out] byte[] A_1, [In, Out] byte[] A_2, int A_3);

        /// <summary>
        /// Writes the SAM id as text into samId. Callers size the builder at 0x41 (65) characters
        /// and treat a return of 144 as success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_GetSAMIDToStr", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_GetSAMIDToStr(int port, System.Text.StringBuilder samId, int ifOpen);

        /// <summary>
        /// Callers treat a return of 159 as a card found. The 8-byte manageInfo buffer filled here
        /// is then handed to SDT_SelectIDCard.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_StartFindIDCard", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_StartFindIDCard(int port, [In, Out] byte[] manageInfo, int ifOpen);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="SDT_SelectIDCard", CallingConvention=CallingConvention.StdCall)]
        private static extern int SDT_SelectIDCard(int port, [In, Out] byte[] manageInfo, int ifOpen);

        /// <summary>
        /// OpenReader treats a zero return as success and anything else as failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="CarderOpen", CallingConvention=CallingConvention.StdCall)]
        private static extern int CarderOpen(int port, int baudRate);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="CarderClose", CallingConvention=CallingConvention.StdCall)]
        private static extern int CarderClose();

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="CardActive", CallingConvention=CallingConvention.StdCall)]
        private static extern int CardActive(byte A_1, [In, Out] byte[] A_2, ref int A_3);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="CardAPDU", CallingConvention=CallingConvention.StdCall)]
        private static extern int CardAPDU(byte A_1, [In, Out] byte[] A_2, int A_3, [In, Out] byte[] A_4, ref int A_5, double A_6);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="PiccMemActive", CallingConvention=CallingConvention.StdCall)]
        private static extern int PiccMemActive(ushort A_1, [In, Out] byte[] A_2, [In, Out] byte[] A_3);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="PiccMemAuthSector", CallingConvention=CallingConvention.StdCall)]
        private static extern int PiccMemAuthSector(byte A_1, byte A_2, [In, Out] byte[] A_3);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="PiccMemReadBlock", CallingConvention=CallingConvention.StdCall)]
        private static extern int PiccMemReadBlock(byte A_1, [In, Out] byte[] A_2);

        [MethodImpl(MethodImplOptions.NoInlining), DllImport("HxgcDeviceApi_J10.dll", EntryPoint="PiccMemWriteBlock", CallingConvention=CallingConvention.StdCall)]
        private static extern int PiccMemWriteBlock(byte A_1, [In, Out] byte[] A_2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string OpenReader()
        {
            // The log goes through IdCardApp.IdCardReader.WriteLog with enabled set to true,
            // before the open is tried.
            WriteLog(true, "HXRearCard");
            // 0x1c200 is 115200 baud, and port 0x3e9 is 1001. The same port value is used again in
            // CheckCard, so both must be changed together.
            int baudRate = 0x1c200;
            int port = 0x3e9;
            int result = CarderOpen(port, baudRate);
            // Only a zero result gives "1"; any non-zero code collapses to "2", so callers cannot
            // see the native error value.
            return (0 == result) ? "1" : "2";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CloseReader()
        {
            // A zero result maps to "1" and anything else to "2", the same way OpenReader does.
            int result = CarderClose();
            return (0 == result) ? "1" : "2";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CheckCard()
        {
            // ifOpen is 1 in both CheckCard and ReadLicensedCard and is passed unchanged to every
            // SDT_ call they make.
            int ifOpen = 1;
            System.Text.StringBuilder samId = new System.Text.StringBuilder(0x41);
            int port = 0x3e9;
            int result = SDT_GetSAMIDToStr(port, samId, ifOpen);
            // Any SAM id result other than 144 ends the check with "3" before the card search is
            // tried.
            if (144 != result)
            {
                return "3";
            }
            byte[] manageInfo = new byte[8];
            result = SDT_StartFindIDCard(port, manageInfo, ifOpen);
            // A search result of 159 gives "8" and any other code gives "7". ReadLicensedCard
            // returns "7" for the same failed search.
            return (159 == result) ? "8" : "7";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadCard(string zpFormat)
        {
            int port = 0x3e9;
            int ifOpen = 1;
            System.Text.StringBuilder samId = new System.Text.StringBuilder(0x41);
            if (144 != SDT_GetSAMIDToStr(port, samId, ifOpen))
            {
                return "3";
            }
            // samNo is the SAM id text that the licence must match in CheckValue and that is sent
            // when a new licence is requested.
            object samNo = samId.ToString();
            // The saved licence must name this reader; else the licence server is asked for one,
            // and a licence it gives is saved. Without one the card is not read, giving "4".
            object licence = GetSettingValue();
            if (!CheckValue(licence, samNo))
            {
                licence = LoadFileText(samNo);
                if (!CheckValue(licence, samNo))
                {
                    return "4";
                }
                TraceMessage(licence);
            }
            return ReadLicensedCard(zpFormat);
        }

        /// <summary>
        /// Reads the card once the licence is checked: "7" no card, "5" not read, "6" no photo, else
        /// name|gender|nation|birth|address|idNumber|authority|validFrom|validTo|photoBase64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadLicensedCard(string zpFormat)
        {
            int port = 0x3e9;
            int ifOpen = 1;
            byte[] manageInfo = new byte[8];
            // Because || short-circuits, SDT_SelectIDCard runs only after the search returns 159,
            // and a failure of either step gives "7".
            if (159 != SDT_StartFindIDCard(port, manageInfo, ifOpen) || 144 != SDT_SelectIDCard(port, manageInfo, ifOpen))
            {
                return "7";
            }
            // The lengths start at zero and are passed by ref. Only the fixed buffer sizes matter
            // afterwards, because the whole text buffer is decoded.
            byte[] text = new byte[256];
            uint textLength = 0;
            byte[] photo = new byte[1024];
            uint photoLength = 0;
            if (144 != SDT_ReadBaseMsg(port, text, ref textLength, photo, ref photoLength, ifOpen))
            {
                return "5";
            }
            // The text is UTF-16, fixed width in characters; 18 reserved characters follow the fields.
            string message = (string) DecodeBytes(GetUnicodeEncoding(), text);
            // Example: the widths add up to 110 characters, with offsets 0, 15, 16, 18, 26, 61,
            // 79, 94 and 102. The 256-byte buffer decodes to 128 UTF-16 characters, so every
            // Substring stays in range and 18 characters are left over.
            int[] widths = { 15, 1, 2, 8, 35, 18, 15, 8, 8 };
            string[] fields = new string[widths.Length];
            // at is advanced by the width of field i before i is incremented, so each field starts
            // at the sum of the widths before it.
            for (int i = 0, at = 0; i < widths.Length; at += widths[i], i++)
            {
                // Trim removes leading and trailing whitespace inside each fixed-width slice. A
                // field that holds only whitespace becomes an empty string.
                fields[i] = (string) TrimString(message.Substring(at, widths[i]));
            }
            // Field 1 (one character) and field 2 (two characters) are codes. They are replaced
            // with text from DemographicCodes before joining, so the order of the steps matters.
            fields[1] = (string) GetGender(fields[1]);
            fields[2] = (string) GetEthnicity(fields[2]);
            // The whole 38862-byte buffer is written, because bmp.Length is passed regardless of
            // how much Unpack filled.
            byte[] bmp = new byte[38862];
            string folder = IdCardApp.IdCardReader.ProgramFolder();
            // Unpack must return 1 and then zp.<zpFormat> in the program folder must be written;
            // either failure gives "6". The file name is fixed, so each read replaces the previous
            // photo.
            if (1 != Unpack(photo, bmp, 0) || !WriteImageFile(System.IO.Path.Combine(folder, "zp." + zpFormat), bmp, zpFormat, bmp.Length))
            {
                return "6";
            }
            // LoadImageAsBase64 reads back the file just written, using the same folder and
            // format. Example: nine fields plus the photo give ten parts joined by "|".
            return string.Join("|", fields) + "|" + LoadImageAsBase64(folder, zpFormat);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEnabled()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDisabled()
        {
            return false;
        }
        /// <summary>
        /// Forwards to IdCardApp.IdCardReader.WriteLog. OpenReader is the only shown caller, and it
        /// passes true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLog(bool enabled, object message)
        {
            IdCardApp.IdCardReader.WriteLog(enabled, message);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetStartupPath()
        {
            // Returns the folder of the running executable as reported by Windows Forms.
            return System.Windows.Forms.Application.StartupPath;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object A_0, object A_1)
        {
            return (((string) A_0) + ((string) A_1));
        }
        /// <summary>
        /// Returns the stored licence from IdCardApp.IdCardReader.ReadLicenseFile. ReadCard checks
        /// this value first, before asking for a new licence.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettingValue()
        {
            return IdCardApp.IdCardReader.ReadLicenseFile();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object TrimString(object text)
        {
            // text must be a string, or the cast throws. A null object gives a
            // NullReferenceException.
            return ((string) text).Trim();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStringEqual(object A_0, object A_1)
        {
            // Uses string ==, which compares by value and accepts null on either side.
            return (((string) A_0) == ((string) A_1));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetConfigText()
        {
            // Makes the same ReadLicenseFile call as GetSettingValue.
            return IdCardApp.IdCardReader.ReadLicenseFile();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SplitString(object text, object separators)
        {
            // separators must be a char[]. Adjacent separators produce empty entries, because no
            // split options are passed.
            return ((string) text).Split((char[]) separators);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStringNotEqual(object A_0, object A_1)
        {
            return (((string) A_0) != ((string) A_1));
        }
        /// <summary>
        /// Saves the given licence through SaveLicense. ReadCard calls it only for a fetched
        /// licence that already passed CheckValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TraceMessage(object A_0)
        {
            IdCardApp.IdCardReader.SaveLicense(A_0);
        }
        /// <summary>
        /// Sends the SAM number through PostSmNoRequest and returns the reply, which ReadCard then
        /// treats as a licence text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LoadFileText(object A_0)
        {
            return IdCardApp.IdCardReader.PostSmNoRequest(A_0);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsStringMatch(object A_0, object A_1)
        {
            // Unlike IsStringEqual, this calls the instance Equals, so a null A_0 throws instead
            // of returning false.
            return ((string) A_0).Equals((string) A_1);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object A_0, object A_1, object A_2)
        {
            return (((string) A_0) + ((string) A_1)) + ((string) A_2);
        }
        /// <summary>
        /// Forwards to HexFileIO.HexFileCodec.ParseHex with the same hex text, target buffer and
        /// count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ParseHex(object hex, object buffer, int count)
        {
            return HexFileIO.HexFileCodec.ParseHex(hex, buffer, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetArray(object array)
        {
            ((System.Array) array).Initialize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToHexString(object bytes, int offset, int count)
        {
            return HexFileIO.HexFileCodec.ToHexString(bytes, offset, count);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArray(object source, int sourceIndex, object destination, int destinationIndex, int length)
        {
            // Array.Copy throws if either range runs past its array or if the element types cannot
            // be converted.
            System.Array.Copy((System.Array) source, sourceIndex, (System.Array) destination, destinationIndex, length);
        }
        /// <summary>
        /// fieldHandle must be a handle to a field holding static initialisation data whose size matches
        /// the array. Otherwise RuntimeHelpers throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeArray(object array, System.RuntimeFieldHandle fieldHandle)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.InitializeArray((System.Array) array, fieldHandle);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int EncodeBase64Blocks(object src, int srcOffset, object dst, int dstOffset, int length, int options)
        {
            // Forwards the offsets, length and options unchanged to
            // HexFileIO.HexFileCodec.EncodeBase64Blocks.
            return HexFileIO.HexFileCodec.EncodeBase64Blocks(src, srcOffset, dst, dstOffset, length, options);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUnicodeEncoding()
        {
            return System.Text.Encoding.Unicode;
        }
        /// <summary>
        /// encoding must be an Encoding and bytes a byte[]. An odd byte count under UTF-16 leaves a
        /// trailing replacement character.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object DecodeBytes(object encoding, object bytes)
        {
            return ((System.Text.Encoding) encoding).GetString((byte[]) bytes);
        }
        /// <summary>
        /// Returns whether the licence matches the SAM number, using HasLicenseFile. ReadCard calls
        /// it on the stored licence and again on any fetched one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckValue(object A_0, object A_1)
        {
            return IdCardApp.IdCardReader.HasLicenseFile(A_0, A_1);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool WriteImageFile(object path, object data, object format, int length)
        {
            // path, data and format pass through unchanged. ReadLicensedCard treats false as a
            // failed photo and returns "6".
            return HexFileIO.HexFileCodec.WriteFile(path, data, format, length);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatFourStrings(object A_0, object A_1, object A_2, object A_3)
        {
            return ((((string) A_0) + ((string) A_1)) + ((string) A_2)) + ((string) A_3);
        }
        /// <summary>
        /// Maps the one-character gender code to the text that takes its place in the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGender(object code)
        {
            return DemographicCodes.PersonDemographics.GetGender(code);
        }
        /// <summary>
        /// Maps the two-character ethnicity code to the text that takes its place in the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEthnicity(object code)
        {
            return DemographicCodes.PersonDemographics.GetEthnicity(code);
        }
        /// <summary>
        /// Reads zp.&lt;zpFormat&gt; from folder and returns it as Base64 text through
        /// IdCardApp.IdCardReader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LoadImageAsBase64(object folder, object zpFormat)
        {
            return IdCardApp.IdCardReader.LoadImageAsBase64(folder, zpFormat);
        }
    }
}
