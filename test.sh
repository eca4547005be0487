#!/bin/bash
# Builds everything and runs the tests under Mono, with a virtual display for the windows.
set -e
cd "$(dirname "$0")"
dotnet build SoraV2Utils.slnx
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe tests/SoraV2Utils.Tests/bin/Debug/net48/SoraV2Utils.Tests.exe
