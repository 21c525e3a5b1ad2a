using System.Linq;
using System.Text;
using Spi4000App;

namespace Spi4000.Tests
{
    public class TripleDESImpTests
    {
        [Fact]
        public void DecryptGivesBackWhatTheEncryptorMade()
        {
            // A curve blob is eight zero bytes (the IV) followed by the encrypted data.
            byte[] plain = Encoding.UTF8.GetBytes("curve blob payload of more than one block");
            byte[] blob = new byte[8].Concat(TripleDESImp.TripleDesEncryptBytes(plain)).ToArray();

            Assert.Equal(plain, TripleDESImp.TripleDesDecrypt(System.Convert.ToBase64String(blob)));
        }
    }
}
