#!/usr/bin/env bash
# Starts the stand-in motor driver (stubs/DeviceStub: stands in for the servo driver, a device) and
# bridges it to a serial device with socat, building the stand-in and the serial shim if needed.
#
#   stubs/run-device.sh [--fw 3.03.02|3.02.01|3.01.02|3.02.03B|4.01|2.20|5.00] [--link /dev/ttyUSB0]
#                       [--port 10001] [--write-link /dev/ttyUSB100] [--write-port 11001]
#                       [--fifo /tmp/taltevik-device-10001.cmd] [--state-dir /tmp/taltevik-device-10001]
#                       [other DeviceStub options: --log, --quiet]
# Defaults follow --port (write port = port+1000, fifo and state dir named by port) and --link
# (/dev/ttyUSB<N> -> write link /dev/ttyUSB<N+100>), so several stand-ins can run side by side.
#
# Tester commands (power off|power on|power cycle [ms]|alarm <code> [sub]|status) go to the stand-in's
# stdin when it is a terminal, otherwise to the fifo:  echo "power off" > /tmp/taltevik-device-10001.cmd
# The app is then started with the shim preloaded (see the README):
#   LD_PRELOAD=$PWD/stubs/serialshim/libserialshim.so MONO_IOMAP=all mono .../TalteVikWinUI.exe
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
link=/dev/ttyUSB0
port=10001
wlink=
wport=
fifo=
state=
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

[ -n "$wport" ] || wport=$((port + 1000))
[ -n "$fifo" ] || fifo=/tmp/taltevik-device-$port.cmd
[ -n "$state" ] || state=/tmp/taltevik-device-$port
if [ -z "$wlink" ]; then
  if [[ "$link" =~ ^(.*[^0-9])([0-9]+)$ ]]; then wlink=${BASH_REMATCH[1]}$((BASH_REMATCH[2] + 100)); else wlink=$link-write; fi
fi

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
