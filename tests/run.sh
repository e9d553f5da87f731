#!/usr/bin/env bash
# Builds the solution and runs every test under Xvfb with a temporary HOME and registry;
# prints "N passed, N failed" from the runner's summary and fails when a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build CalsaTro.slnx -nologo -v q || exit 1
tmp=$(mktemp -d)
mkdir -p "$tmp/home" "$tmp/registry"
out="$tmp/xunit.log"
HOME="$tmp/home" MONO_REGISTRY_PATH="$tmp/registry" LANG=C.UTF-8 MONO_IOMAP=all \
  timeout 3000 xvfb-run -a -s "-screen 0 1600x1000x24" \
  mono tests/bin/Debug/runner/xunit.console.exe tests/bin/Debug/CalsaTro.Tests.dll -noshadow -parallel none -noappdomain 2>&1 | tee "$out"
line=$(grep -E "^=== TEST EXECUTION SUMMARY|Total: [0-9]+" "$out" | grep -Eo "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" | tail -1)
total=$(sed -E 's/Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
if [ -z "$line" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$failed" = 0 ] && [ "$errors" = 0 ] && [ "$total" -gt 0 ]
