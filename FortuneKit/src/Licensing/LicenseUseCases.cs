/*
 * The activation steps the app offers: make a request code for this PC, activate with the
 * returned key, and read the current state. The request code is base64url (no padding) of the
 * UTF-8 JSON {"licenseKey", "machineHash"} that the vendor's issue command decodes.
 */
using System.Text.Json;

namespace FortuneKit.Licensing;

public sealed record ManualActivationRequestDto(string RequestCode);

public sealed class CreateManualActivationRequestUseCase
{
    private readonly ILicenseService _service;

    public CreateManualActivationRequestUseCase(ILicenseService service) => _service = service;

    public ManualActivationRequestDto Execute(string licenseKey, string machineLabel)
    {
        var machineHash = _service.ComputeMachineHash(machineLabel);
        var json = JsonSerializer.SerializeToUtf8Bytes(new { licenseKey, machineHash });
        return new ManualActivationRequestDto(LicenseService.ToBase64Url(json));
    }
}

public sealed class ActivateLicenseUseCase
{
    private readonly ILicenseManager _manager;

    public ActivateLicenseUseCase(ILicenseManager manager) => _manager = manager;

    public LicenseStatusDto Execute(string compact) => _manager.Activate(compact);
}

public sealed class GetLicenseStatusUseCase
{
    private readonly ILicenseManager _manager;

    public GetLicenseStatusUseCase(ILicenseManager manager) => _manager = manager;

    public LicenseStatusDto Execute() => _manager.GetStatus();
}
