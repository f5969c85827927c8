#!/bin/bash
# Builds everything and runs the tests under Mono; needs an X display (xvfb-run -a ./test.sh).
set -o pipefail
cd "$(dirname "$0")"
dotnet build SpreadsheetApp.sln -nologo -v q || exit 1
PACKAGES=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
MONO_IOMAP=all mono "$PACKAGES/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/SpreadsheetApp.Tests/bin/Debug/net48/SpreadsheetApp.Tests.dll -parallel none -noshadow | tee /tmp/xunit.out
status=$?
# the plain closing line: N passed, N failed
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit.out |
    tail -1 | { read total errors failed skipped; echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"; }
exit $status
