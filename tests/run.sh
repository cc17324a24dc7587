#!/usr/bin/env bash
# Builds every project and runs the tests under Mono (in Xvfb, for WinForms);
# prints "N passed, N failed" and exits non-zero on a build error or a failed test.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build ManageMySoftware.slnx -nologo -v q -clp:ErrorsOnly || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mktemp)
for attempt in 1 2; do
  xvfb-run -a mono "$runner" tests/ManageMySoftwareBL.Tests/bin/Debug/net48/ManageMySoftwareBL.Tests.dll -noshadow "$@" 2>&1 | tee "$out"
  rc=${PIPESTATUS[0]}
  # Mono now and then aborts (ThreadAbortException in a named-pipe WCF listener thread) as the runner
  # unloads the test domain: after "Finished", before the summary. Such a run is made once more.
  grep -q 'Finished: ' "$out" && ! grep -qE 'Total: [0-9]+' "$out" && grep -q 'Native Crash Reporting' "$out" || break
done
total=$(grep -oE 'Total: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
skipped=$(grep -oE 'Skipped: [0-9]+' "$out" | tail -1 | grep -oE '[0-9]+')
rm -f "$out"
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ -n "$total" ] || exit 1
exit "$rc"
