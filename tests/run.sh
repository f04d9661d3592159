#!/usr/bin/env bash
# Builds the program, the stand-ins in stubs/ and the tests, then runs the tests under Mono.
# Needs an X display (DISPLAY) and the packages the README lists.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
gcc -shared -fPIC -O2 -o "$top/stubs/ptyshim.so" "$top/stubs/ptyshim.c" -ldl
dotnet build "$top/tests/SZ_alerts.Tests.csproj" -nologo -v q
cd "$top/tests/bin/Debug/net48"
LD_PRELOAD="$top/stubs/ptyshim.so" MONO_IOMAP=all mono xunit.console.exe SZ_alerts.Tests.dll -noappdomain -verbose "$@"
