/*
 * Checks the Python channel's message format: an encode and decode round trip, malformed messages
 * that throw KernException, and inputs that decode to no package.
 */
using PocketCoder.ExeCom;
using PocketCoder.LogFile;
using Xunit;

namespace PocketCoder.Tests
{
    public class ExeComTests
    {
        [Fact]
        public void EncodedPackageDecodesToItsParametersAndData()
        {
            DataPackage package = new DataPackage(PythonConfig.OPCODE.DATA, "payload 1.x", "receiver", "sender");
            string message = new PythonEncoder().encode(package);

            DataPackage decoded = new PythonDecoder().decode(message);

            // A package's ToString gives the same text as its encoding.
            Assert.Equal(message, package.ToString());

            Assert.Equal(new[] { "receiver", "sender" }, decoded.Parameter);
            Assert.Equal("payload 1.x", decoded.Daten);
        }

        /// <summary>
        /// Each case breaks one part of the message's framing, as its comment names.
        /// </summary>
        [Theory]
        [InlineData("8abc")]         // no separator
        [InlineData("8x.abc")]       // no length
        [InlineData("810.abc")]      // longer than the rest
        public void MalformedMessagesFailToParse(string message)
        {
            Assert.Throws<KernException>(() => new PythonDecoder().decode(message));
        }

        [Fact]
        public void EmptyMessageOrAnUnknownOpcodeGivesNoPackage()
        {
            LFW_Manager.createInstance(); // the unknown opcode is logged
            PythonDecoder decoder = new PythonDecoder();
            // These two messages differ only in their first character; the unknown one decodes to
            // null rather than throwing.
            Assert.NotNull(decoder.decode("84.namex"));
            Assert.Null(decoder.decode("Z4.namex"));
            Assert.Null(decoder.decode(""));
        }
    }
}
