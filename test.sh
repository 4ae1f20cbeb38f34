#!/usr/bin/env bash
# Builds the program, the stand-in engine and the stand-in server, then runs the tests under Mono.
# Usage: bash test.sh [dotnet test filter]
set -u
cd "$(dirname "$0")"
root=$(pwd)

# Mono runs the net48 tests; gcc builds the stand-in engine.
if ! command -v mono >/dev/null || ! command -v gcc >/dev/null; then
	apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete gcc >/dev/null || exit 1
fi

dotnet build tests/IxveTor.Tests -nologo -v q || exit 1
out=tests/IxveTor.Tests/bin/Debug/net48
gcc -shared -fPIC -O2 -o "$out/libIxveTor.Core.so" stubs/core/core.c || exit 1

dotnet build stubs/server -nologo -v q -o /tmp/ixvetor-server || exit 1
data=$(mktemp -d)
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export IXVETOR_SERVER_URL="http://127.0.0.1:$port/" IXVETOR_SERVER_DATA="$data"
dotnet /tmp/ixvetor-server/StubServer.dll "$IXVETOR_SERVER_URL" "$data" > "$data/server.out" 2>&1 &
server=$!
for i in $(seq 50); do grep -q listening "$data/server.out" && break; sleep 0.2; done

dotnet test tests/IxveTor.Tests --no-build -nologo ${1:+--filter "$1"}
status=$?

kill $server 2>/dev/null
wait $server 2>/dev/null
rm -rf "$data"
exit $status
