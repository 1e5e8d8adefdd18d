#!/usr/bin/env bash
# Builds the page and the stand-in of the RRS web service (stubs/), starts the stand-in, fastcgi-mono-server4 on src/
# and nginx on 127.0.0.1, and stops all three on Ctrl-C or TERM.
# With a command after it (./start.sh dotnet test tests), runs that command while they are up, then stops them.
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
dotnet build stubs -v q -nologo
mkdir -p obj

# The port and the key match the service URL and the API key in src/Web.config.
dotnet stubs/bin/Debug/net10.0/RrsStub.dll 8089 local-stand-in-key Age:Double "Hours per week:Double" Occupation:String &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9088 &
nginx -p "$PWD/" -c nginx.conf -e stderr &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 143' INT TERM

for try in $(seq 120); do
    (exec 3<>/dev/tcp/127.0.0.1/8089) 2>/dev/null && curl -sf -o /dev/null http://127.0.0.1:8088/Default.aspx && break
    [ "$try" -lt 120 ] || { echo "the page did not come up" >&2; exit 1; }
    sleep 1
done
echo "RRS client page: http://127.0.0.1:8088/Default.aspx"

if [ $# -gt 0 ]; then "$@"; else wait; fi
