/*
 * Lets the user pick a day and an optional time of day, then publishes the result through the MVVM
 * Light default messenger under the token "callbackrequest". Picking a calendar date stores the
 * day in selectedDay, and the time combo box stores the time in selectedTime. The OK button
 * re-validates the typed time text before it combines both values into one DateTime. Cancel sends
 * DateTime.MinValue on the same token, so a receiver can tell a cancelled dialog from a chosen
 * date. Past days are blacked out when the calendar loads and are also ignored by the selection
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using GalaSoft.MvvmLight.Messaging;

namespace CTIWPFControls
{
    /// <summary>
    /// Interaction logic for PDCalendar.xaml
    /// </summary>
    public partial class PDCalendar : Window
    {
        /// <summary>
        /// Starts as today's local date; theCal_SelectedDatesChanged replaces it with the picked
        /// day converted to UTC.
        /// </summary>
        DateTime selectedDay = DateTime.Today;
        /// <summary>
        /// TimeSpan.Zero means no time chosen; checkTimeValues and HourCombo_SelectionChanged both
        /// write it, and okButton_Click adds it to the day only when it is non-zero.
        /// </summary>
        TimeSpan selectedTime = TimeSpan.Zero;
        public PDCalendar()
        {
            InitializeComponent();
        }

        private string strError;
        /// <summary>
        /// Holds the message from the last failed checkTimeValues call and is cleared on success;
        /// okButton_Click copies it into ErrorTextBlock.
        /// </summary>
        public string ErrorMessage
        {
            get { return strError; }
            set { strError = value; }
        }

        /// <summary>
        /// Validates an hh:mm string and stores it in selectedTime only on success. For example
        /// "9:05" splits into "9" and "05", giving hour 9 and minute 5, and sets 09:05. "24:00",
        /// "12" or "12:30:00" fail and leave selectedTime unchanged.
        /// </summary>
        private bool checkTimeValues(String strTimeValue)
        {
            // The dash placeholder counts as valid but touches neither selectedTime nor
            // ErrorMessage, so whatever value the combo box handler left stays in effect.
            if (strTimeValue.Equals("--:--"))
            {
                return true;
            }


            String strGermanError = "Geben Sie die Zeit in einem gültigen Format ein (ss:mm).";
            String strEnglishError = "Enter the time in one of the acceptable formats (hh:mm).";

            String tmpError = string.Empty;
            // The error text language follows the culture of the window's dispatcher thread; any
            // tag starting with "de", in any letter case, selects German.
            if (this.Dispatcher.Thread.CurrentCulture.IetfLanguageTag.ToUpper().StartsWith("DE"))
                tmpError = strGermanError;
            else
                tmpError = strEnglishError;

            if (String.IsNullOrEmpty(strTimeValue))
            {
                ErrorMessage = tmpError;
                return false;
            }

            // Exactly one colon is required; a split giving any other count of parts is rejected
            // below.
            string[] tmpArray = strTimeValue.Split(new char[] {':' });

            if (tmpArray.Length != 2)
            {
                ErrorMessage = tmpError;
                return false;
            }
            string tmpHour = tmpArray[0];
            int Hour = 0;
            if (!Int32.TryParse(tmpHour, System.Globalization.NumberStyles.Integer, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat, out Hour))
            {
                ErrorMessage = tmpError;
                return false;
            }
            if (Hour < 0 || Hour > 23)
            {
                ErrorMessage = tmpError;
                return false;
            }

            string tmpMinute = tmpArray[1];
            int Minute = 0;
            if (!int.TryParse(tmpMinute, System.Globalization.NumberStyles.Integer, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat, out Minute))
            {
                ErrorMessage = tmpError;
                return false;
            }
            if (Minute < 0 || Minute > 59)
            {
                ErrorMessage = tmpError;
                return false;
            }

            ErrorMessage = string.Empty;
            selectedTime = new TimeSpan(Hour, Minute, 0);
            return true;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {

            String tmpTime = (this.FindName("TimeComboBox") as ComboBox).Text;
            // An invalid time keeps the dialog open and shows the error text; nothing is sent.
            if (!checkTimeValues(tmpTime))
            {
                (this.FindName("ErrorTextBlock") as TextBlock).Text = ErrorMessage;
                return;
            }

            // Hands focus and top-most status back to the owner window before this dialog closes,
            // so Owner must be set by whoever opened the dialog.
            this.Topmost = false;
            this.Owner.Topmost = true;
            this.Owner.Activate();
            this.Owner.Focus();
            this.Owner.Activate();
            this.Owner.Topmost = true;

            DateTime tmpDate = selectedDay.Date;
            // The selected day is compared with today's date in UTC, matching the UTC conversion
            // applied when a day is picked; an earlier day shows a message and leaves the dialog
            // open.
            DateTime tmp = System.DateTime.Today.ToUniversalTime();  
            if ( (tmpDate.CompareTo(tmp.Date)) >= 0)
            {
                try
                {

                    DateTime datetime = DateTime.MinValue;
                    if (selectedTime != TimeSpan.Zero)
                        datetime = selectedDay.Add(selectedTime);
                    else
                        datetime = selectedDay;

                    // Any exception from sending is swallowed and the finally block still closes
                    // the dialog, so the window closes whenever the date check passes.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DateTime>(datetime, "callbackrequest");

                }
                catch (Exception)
                {
                }
                finally
                {
                    Close();
                }
            }
            else
            {
                MessageBox.Show("Datum ungültig");
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DateTime>(DateTime.MinValue,"callbackrequest");
            this.Topmost = false;
            Close();
        }

        private void theCal_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Moves mouse capture to the OK button, taking it from the calendar, as soon as a date
            // is picked.
            OkButton.CaptureMouse();
            if (e != null)
            {
                // Only the first added item is used, and only if it is a DateTime; a cleared
                // selection leaves selectedDay as it was.
                if (e.AddedItems != null && e.AddedItems.Count > 0 && e.AddedItems[0] is DateTime)
                {
                    DateTime time = (DateTime)e.AddedItems[0];
                    DateTime localTime = time.Date;
                    // Days earlier than today are ignored, keeping the previous
                    // selectedDay.
                    if (localTime.CompareTo(DateTime.Today) < 0)
                    {
                        return;
                    }
                    selectedDay = time.ToUniversalTime();
                }
            }
        }

        private void theCal_Loaded(object sender, RoutedEventArgs e)
        {
            // Blacks out the range from two months before today up to yesterday so those days
            // can't be selected; older past days are still rejected by the selection handler.
            DateCalendar.IsTodayHighlighted = false;
            DateTime tmpYesterday = DateTime.Today.ToLocalTime();
            tmpYesterday = tmpYesterday.AddDays(-1);
            DateTime NeverDate = DateTime.Today;
            NeverDate = NeverDate.AddMonths(-2);
            CalendarDateRange BlackoutDaysInThePast = new CalendarDateRange(NeverDate, tmpYesterday);
            DateCalendar.BlackoutDates.Add(BlackoutDaysInThePast);
            DateCalendar.UpdateLayout();
        }

        /// <summary>
        /// Expects ComboBoxItems whose content reads "hh:mm"; for example "14:30" gives 14 hours 30
        /// minutes. Content starting with a dash resets the time to none.
        /// </summary>
        private void HourCombo_SelectionChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                ComboBox tmpCbx = sender as ComboBox;
                if (tmpCbx != null)
                {
                    ComboBoxItem tmpItem = tmpCbx.SelectedItem as ComboBoxItem;
                    String tmpTime = (tmpItem != null && tmpItem.Content != null) ? tmpItem.Content.ToString() : null;
                    if (!String.IsNullOrEmpty(tmpTime))
                    {
                        tmpTime = tmpTime.Trim();
                        if (tmpTime.StartsWith("-"))
                        {
                            selectedTime = TimeSpan.Zero;
                            return;
                        }
                        String[] splittedTime = tmpTime.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        // Content without two numeric parts separated by a colon makes these
                        // parses throw.
                        Int32 hour = short.Parse(splittedTime[0]);
                        Int32 minute = short.Parse(splittedTime[1]);
                        selectedTime = new TimeSpan(hour, minute, 0);
                    }
                }
            }
        }
    }
}
