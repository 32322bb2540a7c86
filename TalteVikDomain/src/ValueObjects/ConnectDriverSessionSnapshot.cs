using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Drivers;

namespace TalteVik.Domain.ValueObjects;

/// <summary>
/// ドライバー接続セッションの共有スナップショット
/// （INITIAL / WAKE_UP / MODEL_NO_ENCODE 系動機後の商品識別・機能コード・FW 分類を一括で運ぶ型）。
/// 詳細表示には利用しないドライバーの基本情報。
/// <see cref="DriverConnectionSnapshot"/> はモード・インターフェース・ボーレート等の拡張用。
/// </summary>
public sealed record ConnectDriverSessionSnapshot(DriverKind DriverKind, FirmwareVersion Firmware, DriverConnectionSnapshot Connection);
