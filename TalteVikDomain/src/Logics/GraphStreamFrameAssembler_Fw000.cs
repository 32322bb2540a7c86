/*
 * Turns each four-token hex stream line into an 11-slot raw array, then has
 * GraphSignalMapper_Fw300 synthesize the delta and in-position values. Configure stores the
 * in-position range and the servo-on callback that synthesis uses. Its mask902 argument is
 * ignored.
 */
using System.Runtime.CompilerServices;

namespace TalteVik.Domain.Logics;

/// <summary>
/// FW 0.500.04 ストリームフレーム組立。
/// 1 行 4 token（16 進 32bit 符号付き）をパースして raw10 を構築する。
/// </summary>
public sealed class GraphStreamFrameAssembler_Fw000
{
    private int _inposRange = -1;
    private readonly long[] _raw10Buffer = new long[GraphMask902.SignalCount];
    /// <summary>
    /// When no callback is set, the servo is assumed to be on.
    /// </summary>
    private Func<bool>? _getServoOn;

    public void Configure(int mask902, int inposRange = -1, Func<bool>? getServoOn = null)
    {
        _inposRange = inposRange;
        _getServoOn = getServoOn;
    }

    /// <summary>
    /// 4 token 行をパースして raw10 を構築する。
    ///   tok[0] → raw10[2]
    ///   tok[1] → raw10[3]
    ///   tok[2] → raw10[4]
    ///   tok[3] → raw10[6]
    /// 偏差と Inposition は GraphSignalMapper_Fw300 で合成する。返す配列は内部バッファを再利用する。
    /// </summary>
    public bool TryPushLine(string line, out long[] raw10)
    {
        raw10 = Array.Empty<long>();
        // A line that does not yield the tokens returns false and leaves the buffer unchanged.
        if (!GraphStreamLineCodec.TryExtractValueTokens(line, 4, 4,
                (string s, out int v) => GraphStreamLineCodec.TryParseHex32Signed(s, out v), out string[] toks))
        {
            return false;
        }

        if (!GraphStreamLineCodec.TryParseHex32Signed(toks[0], out int edof)) return false;
        if (!GraphStreamLineCodec.TryParseHex32Signed(toks[1], out int cmpVelRaw)) return false;
        if (!GraphStreamLineCodec.TryParseHex32Signed(toks[2], out int posRaw)) return false;
        if (!GraphStreamLineCodec.TryParseHex32Signed(toks[3], out int vmon)) return false;

        long[] raw10Local = _raw10Buffer;
        // The buffer is cleared for every line so values from the previous line cannot leak
        // through. The same array is returned each time, so callers must copy it before the next
        // call.
        Array.Clear(raw10Local, 0, raw10Local.Length);

        raw10Local[2] = edof;
        raw10Local[3] = cmpVelRaw;
        raw10Local[4] = posRaw;
        raw10Local[6] = vmon;

        bool servoOn = _getServoOn?.Invoke() ?? true;
        // Synthesis always uses DefaultMask902, whatever mask was passed to Configure.
        GraphSignalMapper_Fw300.SynthesizeDeltaAndInPosition(raw10Local, GraphMask902.DefaultMask902, _inposRange, servoOn);

        raw10 = raw10Local;
        return true;
    }

}
