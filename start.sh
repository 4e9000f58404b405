#!/usr/bin/env bash
# Builds, starts the server stand-in (stubs/Server) with the example programs' output folders as the
# release it serves, then starts the example main program. Ctrl-C ends the stand-in.
set -e
cd "$(dirname "$0")"
for project in stubs/Server examples/ExampleUpdater examples/ExampleMain; do dotnet build "$project"; done
mono stubs/Server/bin/Debug/net48/Server.exe 18080 example Main=examples/ExampleMain/bin/Debug/net48 Updater=examples/ExampleUpdater/bin/Debug/net48 &
sleep 2
mono examples/ExampleMain/bin/Debug/net48/ExampleMain.exe
wait
