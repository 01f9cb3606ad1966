/*
 * Checks through xUnit that MLicHelper.Activate and MLicHelper.Deactivate turn down empty, null or
 * malformed input with their FailedWrongArgs and FailedWrongSerial results, and that a refused
 * activation puts out an empty license text.
 */
using LicHelper;
using Xunit;

namespace BrinoVio.Tests
{
    public class LicHelperTests
    {
        // Activation as ActivateWindow calls it: serial, name, email, company, country, city, subscribe.
        [Fact]
        public void ActivateRefusesMissingFieldsAndBadSerialBeforeAnyNetworkCall()
        {
            string lic;
            Assert.Equal(MLicHelper.eActivateResult.FailedWrongArgs,
                MLicHelper.Activate("", "User", "u@example.com", "Company", "Germany", "Berlin", false, out lic));
            // This call uses the same serial as the next one, so the FailedWrongArgs here comes
            // from the null city alone. With every field given, that serial gives
            // FailedWrongSerial instead.
            Assert.Equal(MLicHelper.eActivateResult.FailedWrongArgs,
                MLicHelper.Activate("0123456789ABCDEF0123456789ABCDEF", "User", "u@example.com", "Company", "Germany", null, false, out lic));
            Assert.Equal(MLicHelper.eActivateResult.FailedWrongSerial,
                MLicHelper.Activate("0123456789ABCDEF0123456789ABCDEF", "User", "u@example.com", "Company", "Germany", "Berlin", false, out lic));
            Assert.Equal(MLicHelper.eActivateResult.FailedWrongSerial,
                MLicHelper.Activate("not-a-serial", "User", "u@example.com", "Company", "Germany", "Berlin", false, out lic));
            // Only the output of the last refused call is checked here.
            Assert.Equal("", lic);
        }

        [Fact]
        public void DeactivateRefusesWhatItCannotCheck()
        {
            Assert.Equal(MLicHelper.eDeActivateResult.FailedWrongArgs, MLicHelper.Deactivate(""));
            Assert.Equal(MLicHelper.eDeActivateResult.FailedWrongArgs, MLicHelper.Deactivate(null));
            // No hardware id can be read here (no MLProxy.dll), so even a well-formed serial is refused.
            Assert.Equal(MLicHelper.eDeActivateResult.FailedWrongArgs,
                MLicHelper.Deactivate("{01234567-89AB-CDEF-0123-456789ABCDEF}"));
        }
    }
}
