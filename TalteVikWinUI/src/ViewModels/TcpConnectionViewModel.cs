/*
 * Holds the editable Host, Port and NoDelay values of a TCP connection form and raises
 * PropertyChanged for each edit, plus for the derived CanConnect flag. RequestConnect checks the
 * trimmed host and the port. It can then compare host:port against the endpoint labels returned by
 * an optional query, reading each label through NormalizeEndpointKey. It reports the first failure
 * through ValidationFailed, or else issues ConnectionRequested with a config that has fixed 300 ms
 * timeouts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using TalteVik.Domain.Language;
using TalteVik.Domain.ValueObjects.Transports;
using TalteVik.WinUI.Themes;

namespace TalteVik.WinUI.ViewModels
{
    /// <summary>
    /// TCP 接続設定の ViewModel。
    /// Host / Port / NoDelay を編集し、接続要求を発行する。
    /// </summary>
    public sealed class TcpConnectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the labels of endpoints already open; when null, the in-use check is skipped
        /// entirely.
        /// </summary>
        private readonly Func<IReadOnlyCollection<string>>? _endpointsInUseQuery;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Connect が押されたときに発行する。
        /// </summary>
        public event EventHandler<EndpointOpenConfig.Tcp>? ConnectionRequested;

        /// <summary>
        /// 入力エラーを通知する。
        /// 呼び出し側が UI 向けにメッセージを処理する。
        /// </summary>
        public event EventHandler<string>? ValidationFailed;

        public string Host
        {
            get => _host;
            set
            {
                // Null becomes empty and whitespace is trimmed, so a blank entry leaves CanConnect
                // false.
                var v = (value ?? "").Trim();
                if (string.Equals(_host, v, StringComparison.Ordinal)) return;
                _host = v;
                OnPropertyChanged(nameof(Host));
                // CanConnect is computed from Host, so binders must be told it may have changed
                // too.
                OnPropertyChanged(nameof(CanConnect));
            }
        }

        public int Port
        {
            get => _port;
            set
            {
                // Out-of-range input is pulled into range, e.g. 70000 becomes 65535 and 0 becomes
                // 1.
                var v = Math.Clamp(value, 1, 65535);
                if (_port == v) return;
                _port = v;
                OnPropertyChanged(nameof(Port));
                OnPropertyChanged(nameof(CanConnect));
            }
        }

        public bool NoDelay
        {
            get => _noDelay;
            set
            {
                if (_noDelay == value) return;
                _noDelay = value;
                OnPropertyChanged(nameof(NoDelay));
            }
        }

        public bool CanConnect => !string.IsNullOrWhiteSpace(Host) && Port >= 1 && Port <= 65535;

        /// <summary>
        /// These defaults remain when the constructor gets no previous config.
        /// </summary>
        private string _host = "";
        private int _port = 10001;
        private bool _noDelay = true;

        public TcpConnectionViewModel(EndpointOpenConfig.Tcp? last = null, Func<IReadOnlyCollection<string>>? endpointsInUseQuery = null)
        {
            _endpointsInUseQuery = endpointsInUseQuery;
            if (last is not null)
            {
                // Routing through the setters applies the same trimming and clamping to restored
                // values.
                Host = last.Host;
                Port = last.Port;
                NoDelay = last.NoDelay;
            }
        }

        public void RequestConnect()
        {
            var host = (Host ?? "").Trim();
            if (host.Length == 0)
            {
                ValidationFailed?.Invoke(this, AppText.Err_Tcp_HostRequired);
                return;
            }
            if (Port <= 0 || Port > 65535)
            {
                ValidationFailed?.Invoke(this, AppText.Err_Tcp_PortInvalid);
                return;
            }

            // Example: Host dev1 and Port 10001 give the key dev1:10001, which matches the label
            // "TCP - DEV1:10001" because the comparison ignores case.
            if (_endpointsInUseQuery is not null)
            {
                // If the query or the comparison throws, the check ends without a message and the
                // request below is still issued.
                try
                {
                    var used = _endpointsInUseQuery();
                    // A null result counts as no endpoints in use.
                    used ??= Array.Empty<string>();
                    var key = host + ":" + Port.ToString(CultureInfo.InvariantCulture);
                    foreach (var u in used)
                    {
                        var nk = NormalizeEndpointKey(u);
                        if (nk.Length == 0) continue;
                        if (string.Equals(nk, key, StringComparison.OrdinalIgnoreCase))
                        {
                            ValidationFailed?.Invoke(this, AppText.Err_Tcp_EndpointInUse);
                            return;
                        }
                    }
                }
                catch { }
            }

            // The timeouts are fixed here and are not editable through this view model.
            var cfg = new EndpointOpenConfig.Tcp(
                Host: host,
                Port: Port,
                ReadTimeoutMs: 300,
                WriteTimeoutMs: 300,
                NoDelay: NoDelay
            );
            ConnectionRequested?.Invoke(this, cfg);
        }

        private static string NormalizeEndpointKey(string? raw)
        {
            var s = (raw ?? "").Trim();
            if (s.Length == 0) return "";

            // COMオプション表示のセンチネルは一致判定しない。
            if (s == "-") return "";

            // "Display - host:port" → "host:port" / "RS485 - dev:baud stop odd 8" → "dev:baud"
            var toks = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Scanning from the end means the rightmost token that contains a colon becomes the
            // key.
            for (int i = toks.Length - 1; i >= 0; i--)
            {
                var t = (toks[i] ?? "").Trim();
                if (t.Length == 0) continue;
                if (t.Contains(":")) return t;
            }

            // Display だけ（":" を含まない）はキーにならない。
            if (s.Contains(":")) return s;
            // A label with no colon yields an empty key, which the caller skips.
            return "";
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
