namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum TimeRange
    {
        QuickPick,
        Minutes30,
        OneHour,
        FourHours,
        EightHours,
        EndOfDay,
        EndOfDayLocal,
        Hours24,
        EndOfNextDay,
        EndOfNextDayLocal,
        OneWeek,
        OneMonth,
        Custom
    }
}
