// Stand-in for the Acr.UserDialogs package, which is not served here: only the members FileSearch calls.
using System;

namespace Acr.UserDialogs
{
    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }
}
