namespace TalteVik.Domain.ValueObjects.Drivers;

/// <summary>USB-BOOT小喇叭转移请求参数（只含端口）。</summary>
public sealed record Mc300UsbBootSetupTransferRequest(string BootPortName);
