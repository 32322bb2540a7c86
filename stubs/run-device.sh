#!/usr/bin/env bash
# Starts the stand-in motor driver (stubs/DeviceStub: stands in for the servo driver, a device) and
# bridges it to a serial device with socat, building the stand-in and the serial shim if needed.
#
#   stubs/run-device.sh [--fw 3.03.02|3.02.01|3.01.02|3.02.03B|4.01|2.20] [--link /dev/ttyUSB0]
#                       [--port 10001] [--write-link /dev/ttyUSB1] [--write-port 10002]
#                       [--fifo /tmp/taltevik-device.cmd] [other DeviceStub options: --state-dir, --log, --quiet]
#
# Tester commands (power off|power on|power cycle [ms]|alarm <code> [sub]|status) go to the stand-in's
# stdin when it is a terminal, otherwise to the fifo:  echo "power off" > /tmp/taltevik-device.cmd
# The app is then started with the shim preloaded (see the README):
#   LD_PRELOAD=$PWD/stubs/serialshim/libserialshim.so MONO_IOMAP=all mono .../TalteVikWinUI.exe
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
link=/dev/ttyUSB0
port=10001
wlink=/dev/ttyUSB1
wport=10002
fifo=/tmp/taltevik-device.cmd
state=/tmp/taltevik-device
args=()
while [ $# -gt 0 ]; do
  case "$1" in
    --link) link=$2; shift 2 ;;
    --port) port=$2; shift 2 ;;
    --write-link) wlink=$2; shift 2 ;;
    --write-port) wport=$2; shift 2 ;;
    --fifo) fifo=$2; shift 2 ;;
    --state-dir) state=$2; shift 2 ;;
    *) args+=("$1"); shift ;;
  esac
done

[ -f "$here/serialshim/libserialshim.so" ] || "$here/serialshim/build.sh" >/dev/null
exe="$here/DeviceStub/bin/Debug/net48/DeviceStub.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here/DeviceStub" -name '*.cs' -newer "$exe")" ]; then
  dotnet build "$here/DeviceStub/DeviceStub.csproj" -nologo -v q >/dev/null
fi

# The bridge: socat connects first, then makes the pty link, so the link exists only while the
# stand-in is powered; when power off drops the connection socat ends and the loop waits for power on.
( while :; do socat "tcp:127.0.0.1:$port" "pty,raw,echo=0,link=$link" 2>/dev/null || true; sleep 0.2; done ) &
bridge=$!
cleanup() { kill "$bridge" 2>/dev/null || true; pkill -P "$bridge" 2>/dev/null || true; rm -f "$link"; }
trap cleanup EXIT INT TERM

cmd=(mono "$exe" --port "$port" --state-dir "$state" --write-port "$wport" --write-link "$wlink" "${args[@]}")
echo "stand-in: ${cmd[*]}"
echo "bridge:   socat tcp:127.0.0.1:$port pty,raw,echo=0,link=$link (restarted after each power cycle)"
if [ -t 0 ]; then
  "${cmd[@]}"
else
  [ -p "$fifo" ] || { rm -f "$fifo"; mkfifo "$fifo"; }
  echo "commands: echo 'power off' > $fifo"
  "${cmd[@]}" <> "$fifo"
fi
