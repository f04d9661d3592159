#!/usr/bin/env bash
# Starts the program against the device stand-in; builds nothing (run the README's build command
# first). It starts cupsd with a PDF printer as the default when there is none, a socat pty pair
# (/tmp/ttyBSU for the program, /tmp/ttyBSU.dev for the stand-in), the stand-in, then the program.
# Pick /tmp/ttyBSU in "Настройки порта". What it started is stopped when the program exits.
# The stand-in's files live in stubs/data/ (bsu.bin, detector.bin, log.txt).
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$top/stubs/data"
pids=()
cups_up=$(lpstat -r 2>/dev/null | grep -q "is running" && echo yes)
trap 'kill "${pids[@]}" 2>/dev/null; [ -n "$cups_up" ] || pkill -x cupsd' EXIT

bash "$top/stubs/printer.sh"

socat pty,raw,echo=0,link=/tmp/ttyBSU pty,raw,echo=0,link=/tmp/ttyBSU.dev &
pids+=($!)
sleep 1
export LD_PRELOAD="$top/stubs/ptyshim.so" MONO_IOMAP=all
mono "$top/stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe" /tmp/ttyBSU.dev \
  "$top/stubs/data/bsu.bin" "$top/stubs/data/detector.bin" "$top/stubs/data/log.txt" "$@" &
pids+=($!)
mono "$top/src/bin/Debug/net48/SZ_alerts.exe"
