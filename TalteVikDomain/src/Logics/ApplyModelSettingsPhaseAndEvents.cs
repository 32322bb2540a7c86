/*
 * Lists the phases reported while a model is applied to settings: stopping streaming, initializing
 * parameters, waiting for a manual power reset, transferring the model, saving, and finishing.
 * Each step has its own completed and failed values. A separate popup kind tells the UI when the
 * user must act.
 */
using TalteVik.Domain.StaticValues;

namespace TalteVik.Domain.Logics
{
    /// <summary>Phase of the Apply Model to Settings connection workflow.</summary>
    public enum ApplyModelSettingsPhase
    {
        StoppingStreaming,
        InitializingParameters,
        InitCompleted,
        InitFailed,

        /// <summary>初期化後、ユーザーが電源を手動 OFF→ON してリセットするポーリング + 確認ポップアップ</summary>
        PowerResetInProgress,
        /// <summary>旧形式 24-byte INFO の電源OFF検出（後方互換）</summary>
        PowerOffDetected,
        /// <summary>旧形式 24-byte INFO の電源ON検出（後方互換）</summary>
        PowerOnDetected,
        PowerResetConfirmed,

        TransferringModel,
        TransferCompleted,
        TransferFailed,

        Saving,
        SaveCompleted,
        SaveFailed,

        Completed,
        Failed,

        /// <summary>The power reset after initialization (ResetIndex 1) ended without a confirmation.</summary>
        PowerResetBeforeFirstCancelled,
        PowerResetBeforeFirstTimeout,
        PowerResetBeforeFirstMaxRetryExceeded
    }

    /// <summary>Popup kind emitted in StatusChanged when the workflow needs a user decision or human action.</summary>
    public enum ApplyModelPopupKind
    {
        /// <summary>
        /// None is zero, so an unset popup field means no popup is shown.
        /// </summary>
        None = 0,
        PowerResetRequest = 1,
        PowerResetConfirmedInfo = 2,
    }
}
