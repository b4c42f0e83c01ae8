using PocketCoder.ExeCom;
using Xunit;

namespace PocketCoder.Tests
{
    public class ExeComTests
    {
        [Fact]
        public void EncodedPackageDecodesToItsParametersAndData()
        {
            string message = new PythonEncoder().encode(new DataPackage(PythonConfig.OPCODE.DATA, "payload 1.x", "receiver", "sender"));

            DataPackage decoded = new PythonDecoder().decode(message);

            Assert.Equal(new[] { "receiver", "sender" }, decoded.Parameter);
            Assert.Equal("payload 1.x", decoded.Daten);
        }
    }
}
