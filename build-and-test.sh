#!/usr/bin/env bash
# Builds every part of Back end and runs all tests (WinForms tests need an X display: xvfb-run gives one).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Backend.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Backend.Tests.dll -noshadow -parallel none
