/*
 * The start route and the first-run diagnostics. Ask for the route before running the
 * diagnostics: running them marks the first run as done. Without a valid licence the route is the
 * trial when the edition allows one, else the activation screen.
 */
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

public enum StartupRoute
{
    FirstRunDiagnostics,
    Activation,
    Trial,
    Dashboard,
}

public sealed class RunFirstDiagnosticsUseCase
{
    private readonly IDiagnosticsService _diagnostics;

    public RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics) => _diagnostics = diagnostics;

    public DiagnosticsReport Execute()
    {
        var report = _diagnostics.Run();
        if (report.CanWriteDataFolder)
        {
            _diagnostics.MarkFirstRunCompleted(report);
        }
        return report;
    }
}

public sealed class GetStartupRouteUseCase
{
    private readonly IDiagnosticsService _diagnostics;
    private readonly ILicenseManager _license;

    public GetStartupRouteUseCase(IDiagnosticsService diagnostics, ILicenseManager license)
    {
        _diagnostics = diagnostics;
        _license = license;
    }

    public StartupRoute Execute(bool allowTrialUsage)
    {
        if (_diagnostics.IsFirstRun())
        {
            return StartupRoute.FirstRunDiagnostics;
        }
        if (!_license.GetStatus().IsActivated)
        {
            return allowTrialUsage ? StartupRoute.Trial : StartupRoute.Activation;
        }
        return StartupRoute.Dashboard;
    }
}
