using CTIWPFControls.ViewModel;
using Xunit;

namespace NorreVio.Tests.Ui
{
    [Collection("NorreVio host")]
    public class PreviewDialerTests
    {
        /// <summary>
        /// The dialer of a list moves through its states only while the list is attached to the
        /// agent.
        /// </summary>
        [Fact]
        public void DialerOfAListNotAttachedStaysInItsState()
        {
            var item = new PDPreviewItem();
            DialerStateEnum state = item.DialerState;

            item.DialerState = DialerStateEnum.Autocalling;

            Assert.False(item.IsListAttached);
            Assert.Equal(state, item.DialerState);
        }
    }
}
