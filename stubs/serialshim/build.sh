#!/usr/bin/env bash
# Builds the serial shim (stands in for a real adapter's modem lines, see serialshim.c) into libserialshim.so.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libserialshim.so serialshim.c -ldl
echo "$(pwd)/libserialshim.so"
