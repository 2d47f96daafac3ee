#!/usr/bin/env bash
# Builds everything and runs all tests under Mono; the last line reads "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
out=$(dotnet build Hermes.sln -c Release -nologo -v quiet 2>&1) || { echo "$out"; exit 1; }
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mkdir -p .test-results
rm -f .test-results/results.xml
status=0
mono "$runner" tests/Hermes.Tests/bin/Release/net48/Hermes.Tests.dll -parallel none -noshadow -xml .test-results/results.xml || status=$?
summary=$(grep -o '<assembly [^>]*>' .test-results/results.xml)
passed=$(sed -E 's/.* passed="([0-9]+)".*/\1/' <<<"$summary")
failed=$(sed -E 's/.* failed="([0-9]+)".*/\1/' <<<"$summary")
errors=$(sed -E 's/.* errors="([0-9]+)".*/\1/' <<<"$summary")
echo "$passed passed, $((failed + errors)) failed"
exit $status
