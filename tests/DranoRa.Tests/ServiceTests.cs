/*
 * Integration tests that run the DranoRa service in the test process and drive it over TCP port
 * 6688. Commands are sent as UTF-8 text ending in a zero byte, and the reply is read up to the
 * zero byte the service sends back. A temporary folder named by the HXGC_READER variable stands in
 * for the card reader. The tests create files in it, such as "samid" and "card", or delete it.
 * xUnit builds a new instance for every test, so the constructor starts and Dispose stops a
 * service around each one. Some tests call CardReaderService's static methods directly instead of
 * going over TCP.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using IdCard;
using Xunit;

// One service on port 6688 and one reader folder at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DranoRa.Tests
{
    /// <summary>
    /// Each test starts the service through its own OnStart, with the reader stand-in in a new folder.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The subclass exists only to reach the protected OnStart and OnStop of the service.
        /// </summary>
        private class Service : global::DranoRa.DranoRa
        {
            public void Start() { OnStart(new string[0]); }
            public void Halt() { OnStop(); }
        }

        /// <summary>
        /// A new GUID per instance keeps each test's reader folder apart from every other test's.
        /// </summary>
        private readonly string reader = Path.Combine(Path.GetTempPath(), "hxgc-" + Guid.NewGuid());
        /// <summary>
        /// Photos are looked for in the folder of the assembly that holds CardReader, where zp.jpg
        /// is read and written.
        /// </summary>
        private readonly string program = Path.GetDirectoryName(typeof(CardReader).Assembly.Location);
        private readonly Service service = new Service();

        public ServiceTests()
        {
            Directory.CreateDirectory(reader);
            File.WriteAllText(Path.Combine(reader, "samid"), "SAM0001");
            // Set before Start, so the service is running with this folder named.
            Environment.SetEnvironmentVariable("HXGC_READER", reader);
            service.Start();
        }

        public void Dispose()
        {
            service.Halt();
            // The check is needed because the open-reader test deletes the folder itself.
            if (Directory.Exists(reader))
            {
                Directory.Delete(reader, true);
            }
        }

        private static string Send(string command)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 6688))
            {
                NetworkStream stream = client.GetStream();
                // A reply that takes longer than 10 seconds makes ReadByte throw and fail the
                // test.
                stream.ReadTimeout = 10000;
                byte[] request = Encoding.UTF8.GetBytes(command + "\0");
                stream.Write(request, 0, request.Length);
                MemoryStream reply = new MemoryStream();
                int b;
                // ReadByte gives 0 at the service's terminator and -1 if the connection ends
                // first. The assert turns the second case into a failure.
                while ((b = stream.ReadByte()) > 0)
                {
                    reply.WriteByte((byte) b);
                }
                Assert.Equal(0, b);
                return Encoding.UTF8.GetString(reply.ToArray());
            }
        }

        private void PutCard()
        {
            // Fixed-width fields of 15+1+2+8+35+18+15+8+8+18 = 128 characters. Sex "1" and ethnic
            // code "01" are what the later assert expects as 男 and 汉.
            string text = "张三".PadRight(15) + "1" + "01" + "19900101" + "北京市东城区东长安街1号".PadRight(35) + "11010119900101001X"
                + "北京市公安局东城分局".PadRight(15) + "20200101" + "20300101" + "".PadRight(18);
            byte[] card = new byte[1280];
            // UTF-16LE encoding turns the 128 characters into 256 bytes, filling card[0] to
            // card[255].
            Encoding.Unicode.GetBytes(text, 0, text.Length, card, 0);
            // The remaining 1024 bytes form a repeating ramp: byte 256 is 0, 257 is 1, and 511 is
            // 255.
            for (int i = 256; i < card.Length; i++)
            {
                card[i] = (byte) i;
            }
            File.WriteAllBytes(Path.Combine(reader, "card"), card);
        }

        [Fact]
        public void OpenReaderAnswersOneWithTheReaderAndTwoWithout()
        {
            Assert.Equal("1", Send("SDT_OpenReader"));
            Directory.Delete(reader, true);
            // The same command answers 2 once the reader folder is gone.
            Assert.Equal("2", Send("SDT_OpenReader"));
        }

        [Fact]
        public void CloseReaderAnswersOne()
        {
            Assert.Equal("1", Send("SDT_CloseReader"));
        }

        [Fact]
        public void CheckAnswersEightWithACardAndSevenWithout()
        {
            Assert.Equal("7", Send("SDT_Check"));
            PutCard();
            // With no card file the answer is 7, and after PutCard it is 8.
            Assert.Equal("8", Send("SDT_Check"));
        }

        [Fact]
        public void ReadCardAnswersFourWithoutALicence()
        {
            PutCard();
            Assert.Equal("4", Send("SDT_ReadCard#jpg"));
        }

        [Fact]
        public void CardReadBehindTheLicenceGivesTheFieldsAndSavesThePhoto()
        {
            // Calls the licensed read path directly, not over TCP. With no card it gives 7, the
            // same code as SDT_Check.
            Assert.Equal("7", CardReaderService.ReadLicensedCard("jpg"));
            PutCard();
            string[] reply = CardReaderService.ReadLicensedCard("jpg").Split('|');
            // The first nine fields come back decoded, with the sex and ethnic codes already
            // turned into names.
            Assert.Equal(new[] { "张三", "男", "汉", "19900101", "北京市东城区东长安街1号", "11010119900101001X", "北京市公安局东城分局", "20200101", "20300101" }, reply.Take(9));
            byte[] photo = File.ReadAllBytes(Path.Combine(program, "zp.jpg"));
            // A JPEG file starts with the bytes FF D8, so this checks the saved photo was encoded
            // as JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, photo.Take(2));
            // The tenth field is the base64 text of the photo file that was saved.
            Assert.Equal(Convert.ToBase64String(photo), reply[9]);
        }

        [Fact]
        public void ClearZpAnswersOneThenTwo()
        {
            // A one-byte file is enough, since clearing only needs the file to exist.
            File.WriteAllBytes(Path.Combine(program, "zp.jpg"), new byte[1]);
            Assert.Equal("1", Send("SDT_ClearZP#jpg"));
            Assert.Equal("2", Send("SDT_ClearZP#jpg"));
        }

        [Fact]
        public void UnknownCommandIsNotFound()
        {
            Assert.Equal("Api not find!", Send("SDT_Unknown"));
        }

        [Fact]
        public void StoppedServiceStartsAgainAndAnswers()
        {
            // Stops and restarts the same instance, so the port must be free to listen on again at
            // once.
            service.Halt();
            service.Start();
            Assert.Equal("1", Send("SDT_OpenReader"));
        }

        [Fact]
        public void GenderAndNationCodesGiveTheirNames()
        {
            Assert.Equal("女", CardReaderService.GetGender("2"));
            Assert.Equal("未说明的性别", CardReaderService.GetGender("9"));
            // Unknown codes come back unchanged: "3" here and "57" below, which is past the 56
            // named groups.
            Assert.Equal("3", CardReaderService.GetGender("3"));
            Assert.Equal("基诺", CardReaderService.GetEthnicity("56"));
            Assert.Equal("外国血统中国籍人士", CardReaderService.GetEthnicity("98"));
            Assert.Equal("57", CardReaderService.GetEthnicity("57"));
        }

        [Fact]
        public void LicenceForAnotherReaderFails()
        {
            Assert.False(CardReaderService.CheckValue("SAM0002", "SAM0001"));
            // An empty licence fails even though it equals the empty SAM number.
            Assert.False(CardReaderService.CheckValue("", ""));
        }
    }
}
