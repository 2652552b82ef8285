/*
 * Checks that CryptoHelper's instance signing methods give the same base64 signature as the static
 * RsaSignString on a fresh RSA key pair. The methods cover raw or base64 input, with output as
 * bytes or as base64 text through a ref parameter. The test then checks that each of the four
 * verify methods accepts that signature under the public key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CryptoUtilities;
using Xunit;

namespace DranoRa.Tests
{
    public class CryptoHelperTests
    {
        [Fact]
        public void SignaturesOfTheOriginalTextMatchRsaSignString()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // ToXmlString(true) includes the private parameters, used for signing.
            // ToXmlString(false) holds only the public ones, used for verifying.
            string privateKey = rsa.ToXmlString(true), publicKey = rsa.ToXmlString(false);
            byte[] data = Encoding.UTF8.GetBytes("SAM0001 的授权");
            string base64Data = Convert.ToBase64String(data);
            // The asserts compare exact text, so each variant must give a signature byte-for-byte
            // equal to this one.
            string expected = CryptoHelper.RsaSignString(privateKey, "SAM0001 的授权");
            CryptoHelper helper = new CryptoHelper();

            // These ref outputs start null and are overwritten by each call.
            byte[] signature = null;
            string text = null;
            helper.SignBytesWithKey(privateKey, data, ref signature);
            Assert.Equal(expected, Convert.ToBase64String(signature));
            helper.SignToBase64(privateKey, data, ref text);
            Assert.Equal(expected, text);
            // base64Data encodes the same bytes as data, so the base64-input variants must sign
            // identical content.
            helper.SignBase64Data(privateKey, base64Data, ref signature);
            Assert.Equal(expected, Convert.ToBase64String(signature));
            helper.SignBase64ToBase64(privateKey, base64Data, ref text);
            Assert.Equal(expected, text);

            // Each verify call gets only the public key. Signatures go in as bytes or as base64
            // text, depending on the method.
            Assert.True(helper.VerifySignatureWithKey(publicKey, data, Convert.FromBase64String(expected)));
            Assert.True(helper.VerifyBase64Data(publicKey, base64Data, Convert.FromBase64String(expected)));
            Assert.True(helper.VerifyBase64Signature(publicKey, data, expected));
            Assert.True(helper.VerifyBase64Pair(publicKey, base64Data, expected));
        }
    }
}
