namespace TalteVik.Domain.ValueObjects.Drivers;

/// <summary>写 Flash（BIN 烧录）请求参数（只含端口/路径/基址）。</summary>
public sealed record Mc300WriteFlashRequest(string WritePortName, string FirmwareBinPath, uint? BaseAddress = null);
