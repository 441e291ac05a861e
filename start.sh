#!/usr/bin/env bash
# Builds and starts the client with the lab server stand-in beside it (see README.md).
# LIMS_PORT sets the stand-in's port (8090); with no DISPLAY the client runs under xvfb-run.
set -eu
cd "$(dirname "$0")"
port=${LIMS_PORT:-8090}
dotnet build src -v q -nologo
dotnet build stubs/LimsServer -v q -nologo
mono stubs/LimsServer/bin/Debug/net48/LimsServer.exe "$port" &
server=$!
trap 'kill $server' EXIT
export PATH="$PWD/stubs/bin:$PATH" MONO_IOMAP=all
cd src/bin/Debug/net48
if [ -n "${DISPLAY:-}" ]; then
  mono Pridabex.LIMS.exe
else
  xvfb-run -a -s "-screen 0 1920x1080x24" mono Pridabex.LIMS.exe
fi
