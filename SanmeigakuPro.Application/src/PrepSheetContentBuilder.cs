/*
 * Turns one appointment into a prep sheet entry using the matched customer's birth chart. With no
 * customer, or if the chart calculation throws, only the appointment fields are filled and the
 * change list is empty. Otherwise the chart yields the target-date snapshot and a change timeline
 * that runs from the last session, or six months back, to the target date.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Application.Operations;

public static class PrepSheetContentBuilder
{
    public sealed record CustomerLookup(
        string CustomerId,
        string DisplayName,
        DateOnly BirthDate,
        Gender Gender);

    public static PrepSheetAppointmentInput Build(
        ISanmeigakuCalculationEngine engine,
        ISolarTermProvider solarTerms,
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        CalculationProfile? calcProfile = null)
    {
        // Without a customer there is no birth data to calculate from.
        if (customer is null)
        {
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                null,
                null,
                null,
                null,
                Array.Empty<ChangeEvent>());
        }

        ChartResult chart;
        // Any engine exception yields the same appointment-only entry instead of escaping Build.
        try
        {
            chart = engine.Calculate(
                new BirthProfile(customer.DisplayName, customer.BirthDate, customer.Gender),
                calcProfile ?? FollowUpDetector.DefaultProfile,
                targetDate.Year);
        }
        catch
        {
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                null,
                null,
                null,
                null,
                Array.Empty<ChangeEvent>());
        }

        var cockpit = LiveCockpitSnapshotBuilder.Build(engine, solarTerms, chart, targetDate);

        var sinceDate = lastSession is not null
            ? DateOnly.FromDateTime(lastSession.CreatedAt.LocalDateTime)
            : targetDate.AddMonths(-6);
        // A session on or after the target date would leave no forward window, so the start moves
        // to the day before.
        if (sinceDate >= targetDate)
            sinceDate = targetDate.AddDays(-1);

        // Only the first three changes, in the builder's order, are kept.
        var timeline = FortuneChangeTimelineBuilder.Build(
                engine,
                solarTerms,
                chart,
                sinceDate,
                targetDate)
            .Take(3)
            .ToList();

        // The session line is the session's local creation date as yyyy/MM/dd, followed by its
        // theme.
        return new PrepSheetAppointmentInput(
            appointment.CustomerName,
            appointment.ScheduledAt,
            appointment.Theme,
            appointment.Status,
            appointment.Memo,
            chart,
            cockpit,
            lastSession is null
                ? null
                : $"{lastSession.CreatedAt.ToLocalTime():yyyy/MM/dd} {lastSession.Theme}",
            lastNote is null ? null : Truncate(lastNote.Text, 220),
            timeline);
    }

    private static string Truncate(string text, int maxLength)
    {
        var trimmed = text.Trim();
        // Trimmed text longer than maxLength keeps that many characters plus '…', so a note cut at
        // 220 shows at most 221.
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "…";
    }
}
