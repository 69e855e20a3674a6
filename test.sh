#!/usr/bin/env bash
# Builds everything into bin/ and runs the tests there (MariaDB with the dev target's database must be running; see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/FlushingConfigs.Tests -nologo -v q
cd bin
PATH="$PWD/../stubs:$PATH" MONO_IOMAP=all MONO_TRACE_LISTENER=Console.Error \
    xvfb-run -a mono xunit.console.exe FlushingConfigs.Tests.dll -noappdomain
