using System.Runtime.InteropServices;
using System.Text;
using Dratanor.ConnectionManager.SecureStrings;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Common
{
    public class SecStrTests
    {
        [Fact]
        public void StoredValueReadsBackComparesAndIsClearedOnDispose()
        {
            var secret = new SecStr("p@ssw0rd-é");
            var same = "p@ssw0rd-é".ToSecStr();
            var other = new SecStr("p@ssw0rd-e");

            Assert.Equal("p@ssw0rd-é", secret.GetPlainText());
            Assert.Equal(10, secret.UseSpan(chars => chars.Length));
            Assert.True(secret == same);
            Assert.False(secret.Equals(other));
            Assert.Equal(secret.GetHashCode(), same.GetHashCode());

            secret.Dispose();
            Assert.Throws<ObjectDisposedException>(() => secret.GetPlainText());
        }

        [Fact]
        public void NativeBufferHoldsNoClearTextAndRoundTripsThroughHandle()
        {
            var plain = "correct horse battery staple, correct horse battery staple, correct horse";
            using var secret = new SecStr(plain);

            var (pointer, length) = secret.GetHandle();
            try
            {
                var stored = new byte[length];
                Marshal.Copy(pointer, stored, 0, length);
                Assert.NotEqual(Encoding.UTF8.GetBytes(plain), stored);

                using var copy = SecStr.FromHandle(pointer, length);
                Assert.Equal(plain, copy.GetPlainText());
                Assert.Equal(secret, copy);
            }
            finally
            {
                SecStr.FreeHandle(pointer, length);
            }
        }

    }
}
