/*
 * Stands in for the servo motor driver (a device that cannot be attached here): its state. Holds
 * the parameter RAM and the saved table (a file in the state dir), servo/alarm/DIN state, and a
 * motion model stepped in 1 ms ticks: the command position follows jog/move/home/stop with an
 * acceleration limit, the actual position follows it with a first-order lag, speeds and currents
 * come from that motion. Status words, $X letters, the $$MP frame and graph samples are read from
 * this state. Text commands are in DriverCommands.cs.
 */
using System.Diagnostics;
using System.Globalization;

namespace TalteVik.DeviceStub;

public sealed partial class DriverCore
{
    private enum Motion { Idle, Jog, Move, Stop }

    private readonly object _lock = new();
    private readonly DeviceLog _log;
    private readonly string _nvmPath;
    private readonly Stopwatch _clock = Stopwatch.StartNew();

    private Dictionary<int, int> _ram = new();
    private Dictionary<int, int> _nvm = new();

    private bool _servo;
    private uint _alarmWord;
    private int _alarmSub;
    private int _din;
    private long _absChkUntilMs;

    private Motion _motion;
    private double _cmdPos, _actPos, _cmdVel, _actVel, _cmdAcc, _cmdCur, _actCur;
    private double _target, _vmax;
    private int _jogDir, _jogPct = 10;
    private long _simMs;

    private bool _graphOn;
    private int _graphTick;
    private readonly List<string> _graphLines = new();
    public long GraphLinesMade { get; private set; }

    public DeviceProfile Profile { get; }

    public DriverCore(DeviceProfile profile, string stateDir, DeviceLog log)
    {
        Profile = profile;
        _log = log;
        Directory.CreateDirectory(stateDir);
        _nvmPath = Path.Combine(stateDir, profile.Id + ".nvm");
        PowerOn();
    }

    /// <summary>Power on: RAM from the saved table, servo off, alarms cleared, counters at 0.</summary>
    public void PowerOn()
    {
        lock (_lock)
        {
            _nvm = Profile.Defaults();
            if (File.Exists(_nvmPath))
            {
                foreach (string line in File.ReadAllLines(_nvmPath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && int.TryParse(line.Substring(0, eq), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
                        && int.TryParse(line.Substring(eq + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)
                        && Profile.IsValidParam(n))
                        _nvm[n] = v;
                }
            }
            _nvm[Profile.FirmNo] = Profile.VersionNo;
            _ram = new Dictionary<int, int>(_nvm);
            _servo = false;
            _alarmWord = 0;
            _alarmSub = 0;
            _din = 0;
            _motion = Motion.Idle;
            _cmdPos = _actPos = _cmdVel = _actVel = _cmdAcc = _cmdCur = _actCur = 0;
            _graphOn = false;
            _graphLines.Clear();
            _simMs = _clock.ElapsedMilliseconds;
        }
    }

    public void PowerOff()
    {
        lock (_lock)
        {
            _graphOn = false;
            _graphLines.Clear();
        }
    }

    private int P(int n) => _ram.TryGetValue(n, out int v) ? v : 0;

    private void SaveNvm()
    {
        var lines = _nvm.OrderBy(kv => kv.Key).Select(kv => kv.Key.ToString(CultureInfo.InvariantCulture) + "=" + kv.Value.ToString(CultureInfo.InvariantCulture));
        File.WriteAllLines(_nvmPath, lines);
    }

    /// <summary>Raises alarm number code (bit code-1) with a sub code; the history keeps it across power cycles.</summary>
    public void RaiseAlarm(int code, int sub)
    {
        lock (_lock)
        {
            Advance();
            uint bit = 1u << (Math.Max(1, Math.Min(32, code)) - 1);
            _alarmWord |= bit;
            _alarmSub = sub;
            _servo = false;
            _motion = Motion.Idle;
            int h = Profile.HistoryNo;
            for (int i = 4; i > 0; i--)
                _ram[h + i] = _nvm[h + i] = P(h + i - 1);
            _ram[h] = _nvm[h] = unchecked((int)bit);
            SaveNvm();
            _log.Event($"alarm {code} raised (word=0x{_alarmWord:X8}, sub={sub}), servo off");
        }
    }

    /// <summary>Records a flashed image: its checksum becomes the checksum parameter.</summary>
    public void ImageFlashed(int sum16)
    {
        lock (_lock)
        {
            if (Profile.ChecksumNo >= 0)
            {
                _ram[Profile.ChecksumNo] = _nvm[Profile.ChecksumNo] = sum16;
                SaveNvm();
            }
        }
    }

    // ---- motion model -------------------------------------------------------------------

    private int Pulses => Profile.PulsesPerRev(P);
    private double MaxRpm => Math.Max(1, P(Profile.MaxRpmNo));
    private double RpmToCountsPerMs(double rpm) => rpm * Pulses / 60000.0;
    private double CountsPerMsToRpm(double v) => v * 60000.0 / Pulses;

    /// <summary>Runs the model up to now in 1 ms steps (at most 5 s of catch-up per call).</summary>
    private void Advance()
    {
        long now = _clock.ElapsedMilliseconds;
        if (now - _simMs > 5000) _simMs = now - 5000;
        while (_simMs < now)
        {
            Step();
            _simMs++;
        }
    }

    private void Step()
    {
        double accel = RpmToCountsPerMs(MaxRpm) / 100.0; // 0 -> max speed in 100 ms
        double prevVel = _cmdVel;
        if (_servo && _alarmWord == 0)
        {
            double want = 0;
            switch (_motion)
            {
                case Motion.Jog:
                    want = _jogDir * RpmToCountsPerMs(MaxRpm * _jogPct / 100.0);
                    break;
                case Motion.Move:
                    double rem = _target - _cmdPos;
                    want = Math.Sign(rem) * Math.Min(_vmax, Math.Sqrt(2 * accel * Math.Abs(rem)));
                    break;
            }
            _cmdVel += Math.Max(-accel, Math.Min(accel, want - _cmdVel));
            double before = _cmdPos;
            _cmdPos += _cmdVel;
            if (_motion == Motion.Move && (Math.Sign(_target - _cmdPos) != Math.Sign(_target - before) || Math.Abs(_target - _cmdPos) < 0.5))
            {
                _cmdPos = _target;
                _cmdVel = 0;
                _motion = Motion.Idle;
            }
            if (_motion == Motion.Stop && _cmdVel == 0)
                _motion = Motion.Idle;
        }
        else
        {
            _cmdVel = 0;
            _motion = Motion.Idle;
            _cmdPos = _actPos;
        }
        _cmdAcc = _cmdVel - prevVel;

        double prevAct = _actPos;
        _actPos += (_cmdPos - _actPos) * 0.25;
        if (Math.Abs(_cmdPos - _actPos) < 0.01) _actPos = _cmdPos;
        _actVel = _actPos - prevAct;

        double cur = 0;
        if (_servo && _alarmWord == 0)
            cur = (accel > 0 ? _cmdAcc / accel * 2500 : 0) + Math.Sign(_cmdVel) * 150 + (_cmdPos - _actPos) * 0.5;
        _cmdCur = Math.Max(-9000, Math.Min(9000, cur));
        _actCur += (_cmdCur - _actCur) * 0.3;

        if (_graphOn && ++_graphTick >= Math.Max(1, P(Profile.GraphPeriodNo)))
        {
            _graphTick = 0;
            if (_graphLines.Count < 20000)
            {
                _graphLines.Add(GraphLine());
                GraphLinesMade++;
            }
        }
    }

    private int CmdPos => (int)Math.Round(_cmdPos);
    private int ActPos => (int)Math.Round(_actPos);
    private double ActRpm => CountsPerMsToRpm(_actVel);
    private double CmdRpm => CountsPerMsToRpm(_cmdVel);
    private bool InPosition => _servo && _alarmWord == 0 && _motion == Motion.Idle && Math.Abs(CmdPos - ActPos) <= P(Profile.InposNo);

    private uint StatusWord
    {
        get
        {
            if (Profile.Family == DriverFamily.Mc110)
                return (_servo ? 1u : 0u) | (_alarmWord != 0 ? 0x400u : 0u);
            return (_servo ? 1u : 0u) | (_alarmWord != 0 ? 2u : 0u)
                | (_motion != Motion.Idle ? 0x80u : 0u) | (InPosition ? 0x100u : 0u);
        }
    }

    private char XLetter => _alarmWord != 0 ? 'E' : _motion != Motion.Idle ? 'B' : 'R';

    /// <summary>Current in the unit the profile reports: mA peak, or the 40.3/32768 scale on MC200 3.00-3.01.</summary>
    private int CurrentRaw(double mA) => (int)Math.Round(Profile.LegacyCurrentScale ? mA / 1000.0 * 32768.0 / 40.3 : mA);

    /// <summary>MC110 speed counts per sampling period (param 36: 250/500/1000 us); the app shows -raw*us*60/pulses rpm.</summary>
    private int Mc110SpeedRaw(double rpm)
    {
        double us = P(36) switch { 1 => 500.0, 2 => 1000.0, _ => 250.0 };
        return (int)Math.Round(-rpm * Pulses / (us * 60.0));
    }

    private int SpeedRaw(double rpm) => Profile.Family == DriverFamily.Mc110 ? Mc110SpeedRaw(rpm) : (int)Math.Round(rpm * 100);

    // ---- graph samples --------------------------------------------------------------------

    private static string Hex32(long v) => unchecked((uint)(int)v).ToString("X8", CultureInfo.InvariantCulture);

    private string GraphLine()
    {
        if (Profile.Family == DriverFamily.Mc110)
        {
            double arms = _actCur / 1000.0 / Math.Sqrt(2);
            float armsF = (float)arms;
            if (armsF == 0) armsF = 0; // no -0 on the wire
            long curTok = Profile.Mc110FloatCurrent
                ? BitConverter.ToInt32(BitConverter.GetBytes(armsF), 0)
                : (long)Math.Round(arms * 3072.0 * Math.Sqrt(2));
            // The app puts the 4 tokens in its deviation, command speed, actual speed and actual current slots.
            long Speed(double rpm) => Profile.Mc110FloatCurrent ? (long)Math.Round(rpm) : -Mc110SpeedRaw(rpm);
            return string.Join(",", Hex32(CmdPos - ActPos), Hex32(Speed(CmdRpm)), Hex32(Speed(ActRpm)), Hex32(curTok));
        }

        int mask = P(Profile.GraphMaskNo) & 0x1FF;
        long[] values =
        {
            CmdPos, ActPos, CmdPos - ActPos, (long)Math.Round(CmdRpm * 100), (long)Math.Round(ActRpm * 100),
            (long)Math.Round(_cmdCur), (long)Math.Round(_actCur), (long)Math.Round(Math.Abs(_cmdCur)), (long)Math.Round(Math.Abs(_actCur))
        };
        var tokens = new List<string>(10);
        if (Profile.Family == DriverFamily.Mc300)
            tokens.Add(Hex32(_alarmWord != 0 ? 1 : 0));
        for (int bit = 0; bit < 9; bit++)
            if ((mask & (1 << bit)) != 0) tokens.Add(Hex32(values[bit]));
        return string.Join(",", tokens);
    }

    /// <summary>Takes the graph lines made since the last call (empty while no stream is on).</summary>
    public List<string> DrainGraphLines()
    {
        lock (_lock)
        {
            Advance();
            var lines = new List<string>(_graphLines);
            _graphLines.Clear();
            return lines;
        }
    }

    public bool GraphOn { get { lock (_lock) return _graphOn; } }

    private void SetGraph(bool on)
    {
        if (on && !_graphOn) _graphTick = 0;
        _graphOn = on;
        if (!on) _graphLines.Clear();
    }

    // ---- $$MP ----------------------------------------------------------------------------

    private byte[] MpFrame()
    {
        var b = new byte[150];
        b[0] = (byte)XLetter;
        void Put(int at, long v) { int x = unchecked((int)v); b[at] = (byte)x; b[at + 1] = (byte)(x >> 8); b[at + 2] = (byte)(x >> 16); b[at + 3] = (byte)(x >> 24); }
        Put(1, ActPos);
        Put(5, (long)Math.Round(ActRpm * 100));
        Put(9, (long)Math.Round(_actCur));
        Put(17, CmdPos);
        Put(21, (long)Math.Round(_cmdCur));
        Put(25, StatusWord);
        Put(29, _alarmWord);
        Put(33, _alarmSub);
        for (int i = 0; i < 5; i++) Put(37 + 4 * i, P(Profile.HistoryNo + i));
        b[57] = (byte)_din;
        return b;
    }

    public string Describe()
    {
        lock (_lock)
        {
            Advance();
            return $"{Profile.ModelText} {Profile.VersionText}: servo={(_servo ? "on" : "off")} alarm=0x{_alarmWord:X8} sub={_alarmSub} " +
                   $"motion={_motion} R={CmdPos} E={ActPos} rpm={ActRpm:F1} cur={_actCur:F0}mA status=0x{StatusWord:X4} X={XLetter} " +
                   $"din={_din} graph={(_graphOn ? "on" : "off")}";
        }
    }
}
