#!/bin/bash
# Starts the agent as the billing software would, against the WebBBS stand-in (stubs/WebBbsStandIn).
# Usage: stubs/run-agent.sh WORKING_FOLDER [/nowait] [/view]
# The working folder stands for C:, where the user has put c:\norrimex\ecs\EcsInfo.ccs; the
# stand-in serves a copy of stubs/data kept there as WebBbsData, on 127.0.0.1:$WEBBBS_PORT.
set -e
sRoot=$(cd "$(dirname "$0")/.." && pwd)
sWork=$(cd "${1:?usage: stubs/run-agent.sh WORKING_FOLDER [/nowait] [/view]}" && pwd)
shift
iPort=${WEBBBS_PORT:-8790}

dotnet build -nologo -v q "$sRoot/stubs/WebBbsStandIn/WebBbsStandIn.csproj" >/dev/null
dotnet build -nologo -v q "$sRoot/src/MedicaidPa.csproj" >/dev/null

if [ -z "$DISPLAY" ]; then
    Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    iXvfb=$!
    export DISPLAY=:97
fi
[ -d "$sWork/WebBbsData" ] || cp -r "$sRoot/stubs/data" "$sWork/WebBbsData"
mono "$sRoot/stubs/WebBbsStandIn/bin/Debug/net48/WebBbsStandIn.exe" "$iPort" "$sWork/WebBbsData" &
iStandIn=$!
trap 'kill $iStandIn ${iXvfb:-} 2>/dev/null' EXIT

sScript="$sWork/c:\\norrimex\\ecs\\MedicaidPa\\MedicaidPaScript.ccs"
if [ ! -f "$sScript" ]; then
    printf '<?xml version="1.0"?>\n<MedicaidPaScript>\n<TestingUrl>http://127.0.0.1:%s/test/</TestingUrl>\n<ProductionUrl>http://127.0.0.1:%s/</ProductionUrl>\n</MedicaidPaScript>\n' "$iPort" "$iPort" > "$sScript"
fi

for i in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$iPort") 2>/dev/null && break; sleep 0.2; done
cd "$sWork"
mono "$sRoot/src/bin/Debug/net48/MedicaidPa.exe" "$@"
