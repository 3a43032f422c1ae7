/*
 * Calls the masking and duration converters directly through Convert with InvariantCulture, so
 * they are tested without WPF bindings.
 */
using System;
using System.Globalization;
using System.Reflection;
using CTIWPFControls.Converter;
using NorreVio.Controller;
using Xunit;

namespace NorreVio.Tests.Ui
{
    /// <summary>
    /// The converters the call list and the dialer show numbers and times through.
    /// </summary>
    [Collection("NorreVio host")]
    public class ConverterTests
    {
        [Fact]
        public void MaskedNumbersShowOnlyTheirLastThreeDigits()
        {
            // Masking is switched by the private nullable bool maskPhoneNumbers on the shared
            // UIController.Instance. It is set by reflection and restored in finally so that other
            // tests in the collection see the old value.
            FieldInfo mask = typeof(UIController).GetField("maskPhoneNumbers", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = mask.GetValue(UIController.Instance);
            try
            {
                mask.SetValue(UIController.Instance, (bool?)true);
                var converter = new MaskNumberConverter();
                // Only the last three digits stay visible. In 0301234567 the first seven of the
                // ten digits become X, while + and spaces are kept, and a three-digit number shows
                // unchanged.
                Assert.Equal("XXXXXXX567", converter.Convert("0301234567", typeof(string), null, CultureInfo.InvariantCulture));
                Assert.Equal("+XX XX 123", converter.Convert("+49 89 123", typeof(string), null, CultureInfo.InvariantCulture));
                Assert.Equal("123", converter.Convert("123", typeof(string), null, CultureInfo.InvariantCulture));
            }
            finally
            {
                mask.SetValue(UIController.Instance, before);
            }
        }

        [Fact]
        public void CallDurationsShowHoursOnlyFromTheFirstHour()
        {
            var converter = new DurationConverter();
            // Under an hour the result is mm:ss (40:05). From one hour on it is hh:mm:ss
            // (02:05:09). The parameter "Seconds" returns just the two-digit seconds, 09 for 3:09.
            Assert.Equal("40:05", converter.Convert(new TimeSpan(0, 40, 5), typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("02:05:09", converter.Convert(new TimeSpan(2, 5, 9), typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("09", converter.Convert(new TimeSpan(0, 3, 9), typeof(string), "Seconds", CultureInfo.InvariantCulture));
        }
    }
}
