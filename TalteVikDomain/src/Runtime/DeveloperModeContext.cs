/*
 * Same pattern for developer mode; ParameterInfoContext reads IsEnabled when it is constructed
 * without an explicit flag.
 */
namespace TalteVik.Domain.Runtime;

/// <summary>
/// 開発者モードの Runtime 状態。
/// </summary>
public static class DeveloperModeContext
{
	private static int _enabled;

	public static bool IsEnabled => Volatile.Read(ref _enabled) != 0;

	/// <summary>開発者モードの Runtime 状態を初期化する。</summary>
	public static void Initialize(bool enabled) => Volatile.Write(ref _enabled, enabled ? 1 : 0);
}
