/*
 * Runs the diagnostics service against a temp data folder and checks its report lines and AI-mode
 * recommendation. It also checks how the startup route changes as first diagnostics run and a
 * licence is activated. Each test instance gets its own temp folder, which is deleted recursively
 * on dispose.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;

namespace SanmeigakuPro.Tests.Diagnostics;

public sealed class DiagnosticsTests : IDisposable
{
    // An absolute folder name makes the probe's data folder this temp folder.
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("sanmei-diag-");

    public void Dispose() => _dir.Delete(true);

    [Fact]
    public void Diagnostics_ProduceTheirLinesAndARecommendation()
    {
        // The probe is given the temp folder, so the writability line is expected to name that
        // exact path.
        var report = new DiagnosticsService(new SystemEnvironmentProbe(_dir.FullName)).Run();

        Assert.True(report.CanWriteDataFolder);
        Assert.Contains(report.Lines, line => line.StartsWith("OS: "));
        Assert.Contains(report.Lines, line => line.Contains(_dir.FullName) && line.Contains("書き込み可"));
        // The recommendation line must equal the prefix plus the report's own RecommendedAiMode,
        // which ties the printed line to the property.
        Assert.Contains(report.Lines, line => line == "推奨AIモード: " + report.RecommendedAiMode);
    }

    [Fact]
    public void StartRoute_FollowsFirstRunAndLicenceState()
    {
        using var vendorKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var service = new LicenseService();
        // The token path lives in the temp folder, so no token exists when the test starts.
        var manager = new LicenseManager(service, vendorKey.ExportSubjectPublicKeyInfoPem(), Path.Combine(_dir.FullName, "license-premium.token"), null);
        var diagnostics = new DiagnosticsService(new SystemEnvironmentProbe(_dir.FullName));
        var route = new GetStartupRouteUseCase(diagnostics, manager);

        // Before any first diagnostics run, the route is FirstRunDiagnostics even when trial use
        // is allowed.
        Assert.Equal(StartupRoute.FirstRunDiagnostics, route.Execute(allowTrialUsage: true));
        // Running first diagnostics is the step that moves the same route object off
        // FirstRunDiagnostics.
        new RunFirstDiagnosticsUseCase(diagnostics).Execute();
        Assert.Equal(StartupRoute.Trial, route.Execute(allowTrialUsage: true));
        // With no licence, only the allowTrialUsage flag separates Trial from Activation.
        Assert.Equal(StartupRoute.Activation, route.Execute(allowTrialUsage: false));
        // The token carries no machine hashes and is signed by the key whose public PEM the
        // manager holds; after activation, the route is Dashboard even with trial use disallowed.
        manager.Activate(service.IssueToken("SMP-00001", Array.Empty<string>(), vendorKey, "batch").Compact);
        Assert.Equal(StartupRoute.Dashboard, route.Execute(allowTrialUsage: false));
    }
}
