/*
 * Stands in for the servo motor driver (a device that cannot be attached here): its text command
 * set. One request line gives one reply line (never an echo): a bare integer for values, "." for
 * an accepted command, "?" for an unknown or refused one. $$MP answers 150 raw bytes. Commands and
 * replies follow shared/device_protocol.md, which was taken from the app's own code.
 */
using System.Globalization;

namespace TalteVik.DeviceStub;

public enum ReplyAction { None, EnterUpdateMode, BootRecord }

public readonly struct Reply
{
    public Reply(string? text, byte[]? bytes = null, ReplyAction action = ReplyAction.None)
    {
        Text = text;
        Bytes = bytes;
        Action = action;
    }

    /// <summary>Reply line without its CR; null sends nothing.</summary>
    public string? Text { get; }
    public byte[]? Bytes { get; }
    public ReplyAction Action { get; }
}

public sealed partial class DriverCore
{
    private const string Ack = ".";
    private const string Nak = "?";

    public Reply Handle(string line)
    {
        lock (_lock)
        {
            Advance();
            return HandleCore(line.Trim());
        }
    }

    private static bool TryInt(string s, out int v) =>
        int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);

    private static string Num(long v) => v.ToString(CultureInfo.InvariantCulture);

    private Reply HandleCore(string cmd)
    {
        if (cmd.Length == 0)
            return new Reply(null);

        bool mc110 = Profile.Family == DriverFamily.Mc110;

        // Parameter read "N" / write "N=V" (physical numbers).
        if (char.IsDigit(cmd[0]) || (cmd[0] == '+' && cmd.Length > 1 && char.IsDigit(cmd[1])))
        {
            int eq = cmd.IndexOf('=');
            if (eq < 0)
                return new Reply(TryInt(cmd, out int rn) ? ReadParam(rn) : Nak);
            if (!TryInt(cmd.Substring(0, eq), out int n) || !TryInt(cmd.Substring(eq + 1).Trim(), out int v))
                return new Reply(Nak);
            return new Reply(WriteParam(n, v));
        }

        // MC300 in USB boot mode takes S-records on this port; they get no reply.
        if (Profile.Family == DriverFamily.Mc300 && cmd.Length >= 2 && cmd[0] == 'S' && char.IsDigit(cmd[1]))
            return new Reply(null, null, ReplyAction.BootRecord);

        switch (cmd)
        {
            case "$V": return new Reply(Profile.VersionText);
            case "$S":
                _nvm = new Dictionary<int, int>(_ram);
                SaveNvm();
                return new Reply(Ack);
            case "$Z":
                var defaults = Profile.Defaults();
                foreach (int n in _ram.Keys.ToList())
                    if (!Profile.IsReadOnly(n))
                        _ram[n] = defaults.TryGetValue(n, out int dv) ? dv : 0;
                foreach (var kv in defaults) if (!_ram.ContainsKey(kv.Key)) _ram[kv.Key] = kv.Value;
                return new Reply(Ack);
            case "$X": return new Reply(XLetter.ToString());
            case "$E": return new Reply(Num(ActPos));
            case "$R": return new Reply(Num(CmdPos));
            case "$Edev": return new Reply(Num(CmdPos - ActPos));
            case "$Espd": return new Reply(Num(SpeedRaw(ActRpm)));
            case "$Ecur": return new Reply(Num(CurrentRaw(_actCur)));
            case "$Rcur": return new Reply(Num(CurrentRaw(_cmdCur)));
            case "$i": return new Reply(Num(_din & 0xFF));
            case "$$MP": return Profile.HasMpFrame ? new Reply(null, MpFrame()) : new Reply(Nak);
            case "$O":
                if (_alarmWord != 0) return new Reply(Nak);
                _servo = true;
                return new Reply(Ack);
            case "$F":
                _servo = false;
                return new Reply(Ack);
            case "$C":
                _alarmWord = 0;
                _alarmSub = 0;
                return new Reply(Ack);
            case "$r":
                _motion = Motion.Idle;
                _cmdPos = _actPos = _cmdVel = _actVel = 0;
                return new Reply(Ack);
            case "$Q":
                if (_motion != Motion.Idle) _motion = Motion.Stop;
                return new Reply(Ack);
            case "$j":
                if (!mc110) return new Reply(Nak);
                if (_motion == Motion.Jog) _motion = Motion.Stop;
                return new Reply(Ack);
            case "$H":
                return new Reply(StartMove(0, 30) ? Ack : Nak);
            case "+":
            case "-":
                if (!mc110 || !CanMove) return new Reply(Nak);
                StartJog(cmd == "+" ? 1 : -1, _jogPct);
                return new Reply(Ack);
            // MC110 starts its stream with 120=17, but the app also stops and restarts a
            // high-speed capture with $G* / $G+ on every family when other I/O cuts in.
            case "$G+":
            case "$GGG+":
                SetGraph(true);
                return new Reply(Ack);
            case "$G*":
                SetGraph(false);
                return new Reply(Ack);
            case "$abschk+":
                _absChkUntilMs = _clock.ElapsedMilliseconds + 1000;
                return new Reply(Ack);
            case "$abschk*":
                _absChkUntilMs = 0;
                return new Reply(Ack);
            case "$abschk":
                return new Reply(_clock.ElapsedMilliseconds < _absChkUntilMs ? "1" : "0");
            case "$Update":
                return Profile.Family == DriverFamily.Mc200 ? new Reply(null, null, ReplyAction.EnterUpdateMode) : new Reply(Nak);
        }

        if (cmd.StartsWith("$J", StringComparison.Ordinal) && cmd.Length > 2)
        {
            // "$J+NN" / "$J-NN" start a jog; on MC110 "$JNN" only sets the jog speed for "+"/"-".
            char s = cmd[2];
            if ((s == '+' || s == '-') && TryInt(cmd.Substring(3), out int pct) && pct >= 1 && pct <= 100)
            {
                if (!CanMove) return new Reply(Nak);
                StartJog(s == '+' ? 1 : -1, pct);
                return new Reply(Ack);
            }
            if (mc110 && TryInt(cmd.Substring(2), out int speed) && speed >= 1 && speed <= 100)
            {
                _jogPct = speed;
                return new Reply(Ack);
            }
            return new Reply(Nak);
        }

        if ((cmd.StartsWith("$A", StringComparison.Ordinal) || cmd.StartsWith("$I", StringComparison.Ordinal)) && cmd.Length > 2)
        {
            // "$A<pos>,<speed%>" absolute, "$I<delta>,<speed%>" relative to the command position.
            string[] parts = cmd.Substring(2).Split(',');
            if (parts.Length != 2 || !TryInt(parts[0], out int pos) || !TryInt(parts[1], out int spd) || spd < 1)
                return new Reply(Nak);
            double target = cmd[1] == 'A' ? pos : (_motion == Motion.Move ? _target : CmdPos) + pos;
            return new Reply(StartMove(target, Math.Min(100, spd)) ? Ack : Nak);
        }

        if (cmd.StartsWith("$i", StringComparison.Ordinal) && cmd.Length > 2)
        {
            string[] parts = cmd.Substring(2).Split(',');
            if (parts.Length != 2 || !TryInt(parts[0], out int din) || !TryInt(parts[1], out int on) || din < 1 || din > 4 || on < 0 || on > 1)
                return new Reply(Nak);
            _din = on == 1 ? _din | (1 << (din - 1)) : _din & ~(1 << (din - 1));
            return new Reply(Ack);
        }

        return new Reply(Nak);
    }

    private bool CanMove => _servo && _alarmWord == 0;

    private void StartJog(int dir, int pct)
    {
        _jogDir = dir;
        _jogPct = pct;
        _motion = Motion.Jog;
    }

    private bool StartMove(double target, int pct)
    {
        if (!CanMove) return false;
        _target = target;
        _vmax = RpmToCountsPerMs(MaxRpm * pct / 100.0);
        _motion = Motion.Move;
        return true;
    }

    private string ReadParam(int n)
    {
        if (!Profile.IsValidParam(n)) return Nak;
        if (n == Profile.StatusNo) return Num(StatusWord);
        if (n == Profile.AlarmNo) return Num(_alarmWord);
        if (n == Profile.AlarmSubNo) return Num(_alarmSub);
        if (n == Profile.LimitAlarmNo) return "0";
        return Num(P(n));
    }

    private string WriteParam(int n, int v)
    {
        if (!Profile.IsValidParam(n) || Profile.IsReadOnly(n)) return Nak;
        _ram[n] = v;
        if (Profile.Family == DriverFamily.Mc110 && n == DeviceProfile.Mc110GraphCommandNo)
        {
            // 120=17 starts the 4-token stream, 120=32 (clear) and 120=2 (stop) end it.
            if (v == 17) SetGraph(true);
            else if (v == 32 || v == 2) SetGraph(false);
        }
        return Ack;
    }
}
