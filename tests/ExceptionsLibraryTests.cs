/*
 * Checks the extensions that pull the two 64-character hashes out of an ERROR_BAD_HASH_PREV
 * message: the one after "store" is the new hash, the one after "chk" the old.
 */
using ExceptionsLibrary;
using Xunit;

namespace Tests
{
    public class ExceptionsLibraryTests
    {
        private static readonly string NewHash = new string('a', 62) + "01";
        private static readonly string OldHash = new string('b', 62) + "02";

        [Fact]
        public void BadHashTextGivesTheStoredAndTheSentHash()
        {
            string error = $"ERROR_BAD_HASH_PREV store {NewHash} chk {OldHash}";
            Assert.Equal(NewHash, error.FindNewHashInErrorString());
            Assert.Equal(OldHash, error.FindOldHashInErrorString());
        }

        [Theory]
        [InlineData("ERROR_CHECK something else")]
        [InlineData("ERROR_BAD_HASH_PREV store ABCDEF")]
        public void UnmatchedTextGivesEmptyString(string error)
        {
            // Text without the pattern, or with a six-character hash, gives an empty string.
            Assert.Equal("", error.FindNewHashInErrorString());
            Assert.Equal("", error.FindOldHashInErrorString());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("   ")]
        public void BlankInputGivesNull(string error)
        {
            // Null or whitespace input gives null instead.
            Assert.Null(error.FindNewHashInErrorString());
            Assert.Null(error.FindOldHashInErrorString());
        }
    }
}
