#!/bin/bash
# Builds the agent, the WebBBS stand-in and the tests, then runs every test under Mono.
set -e
sRoot=$(cd "$(dirname "$0")/.." && pwd)
dotnet build -nologo -v q "$sRoot/tests/MedicaidPa.Tests/MedicaidPa.Tests.csproj"
if [ -z "$DISPLAY" ]; then
    Xvfb :98 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    trap "kill $!" EXIT
    export DISPLAY=:98
fi
set +e
mono "$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$sRoot/tests/MedicaidPa.Tests/bin/Debug/net48/MedicaidPa.Tests.dll" -noshadow -noappdomain "$@" | tee /tmp/medicaidpa-tests.log
iResult=${PIPESTATUS[0]}
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) } print t - f - e " passed, " f + e " failed" }' /tmp/medicaidpa-tests.log | tail -1
exit $iResult
