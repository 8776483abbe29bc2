using ELLEDEX.COMMON;
using Xunit;

namespace ELLEDEX.Tests
{
    public class MMCipherTests
    {
        [Fact]
        public void Password_round_trips_and_encrypts_the_same_each_time_per_user()
        {
            // The user name and its salt key the cipher, so the same password under another user
            // encrypts differently.
            string cipher = MMCipher.Encrypt("s3cret pässword", "admin", MMCipher.GetSalt("admin"));

            Assert.NotEqual("s3cret pässword", cipher);
            Assert.Equal("s3cret pässword", MMCipher.Decrypt(cipher, "admin", MMCipher.GetSalt("admin")));
            // the login compares cipher texts
            Assert.Equal(cipher, MMCipher.Encrypt("s3cret pässword", "admin", MMCipher.GetSalt("admin")));
            Assert.NotEqual(cipher, MMCipher.Encrypt("s3cret pässword", "operator", MMCipher.GetSalt("operator")));
        }
    }
}
