using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace SELNEDOR.Moddels
{
    /// <summary>
    /// The time range of a search: Date and Time hold its start, Rq and Sj its end. The range
    /// starts a day before now and ends now.
    /// </summary>
    public partial class PickersModel : ObservableObject
    {
        [ObservableProperty]
        private DateTime date = DateTime.Now.AddDays(-1);

        [ObservableProperty]
        private DateTime time = DateTime.Now.AddDays(-1);

        [ObservableProperty]
        private DateTime rq = DateTime.Now;

        [ObservableProperty]
        private DateTime sj = DateTime.Now;
    }
}
