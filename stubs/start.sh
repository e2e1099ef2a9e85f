#!/usr/bin/env bash
# Part of the device stand-in's tools: builds the app, starts the backend stand-in in the background on
# 127.0.0.1:5080 and runs the device stand-in (stubs/AndroidHost) with the app in this terminal, the vendor's
# host names pointed at the backend (ANDROID_HOSTS). Typed lines drive the app (see README, "Start").
#   stubs/start.sh [device data folder (default /tmp/valrivio-device)] [--width-dp 800]
set -euo pipefail
cd "$(dirname "$0")/.."
DATA="${1:-/tmp/valrivio-device}"
[ $# -gt 0 ] && shift
PORT=5080
URL="http://127.0.0.1:$PORT"

dotnet build stubs/AndroidHost/AndroidHost.csproj -v quiet -nologo -clp:NoSummary >&2
dotnet build stubs/Backend/Backend.csproj -v quiet -nologo -clp:NoSummary >&2

if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    echo "start.sh: something already listens on $URL; stop it first" >&2
    exit 1
fi
mkdir -p "$DATA"
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls "$URL" > "${DATA%/}-backend.log" 2>&1 &
BACKEND=$!
trap 'kill $BACKEND 2>/dev/null; wait $BACKEND 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
    kill -0 $BACKEND 2>/dev/null || { echo "start.sh: the backend stand-in did not start" >&2; exit 1; }
    sleep 0.1
done

export ANDROID_HOSTS="login.vendor.example=$URL;info.vendor.example=$URL;info.vendor-alt.example=$URL"
dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll --data "$DATA" "$@"
