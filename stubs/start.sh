#!/usr/bin/env bash
# Starts the program against the balance stand-in: builds the stand-ins and the program, puts stubs/balance
# behind a pseudo-terminal with socat, points COM1 at it, and runs the program from its output folder.
# Arguments go on to the stand-in, e.g. stubs/start.sh -f LD1.30CG   or   stubs/start.sh -u 01
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
make -s -C "$root/stubs"
dotnet build -v q -nologo "$root/src/CalvaDor.csproj"
pty=$(mktemp -u /tmp/calvador-com1.XXXXXX)
socat PTY,link="$pty",raw,echo=0 EXEC:"$root/stubs/balance $*" &
trap 'kill $! 2>/dev/null' EXIT
while [ ! -e "$pty" ]; do sleep 0.1; done
cd "$root/src/bin/Debug/net48"
COM1=$pty MONO_IOMAP=all LD_LIBRARY_PATH="$root/stubs" mono CalvaDor.exe
