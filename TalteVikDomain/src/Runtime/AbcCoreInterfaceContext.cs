/*
 * Keeps a process-wide on/off flag as an int accessed through Volatile, so the latest value from
 * Initialize is visible to IsEnabled on other threads.
 */
namespace TalteVik.Domain.Runtime;

/// <summary>
/// ABC Core Interface が有効かを表す Runtime 状態。
/// </summary>
public static class AbcCoreInterfaceContext
{
	private static int _enabled;

	/// <summary>現在の ABC Core Interface 状態。</summary>
	public static bool IsEnabled => Volatile.Read(ref _enabled) != 0;

	/// <summary>現在の状態を初期化する。</summary>
	public static void Initialize(bool enabled) => Volatile.Write(ref _enabled, enabled ? 1 : 0);
}
